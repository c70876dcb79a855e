/*
 * Picks kill targets for the current map quest. It collects rooms fitting the quest's enemy group,
 * takes the random-spawn, non-critter entities already in them, and spawns more of each required
 * model when too few exist. Each target's death is hooked to a handler that raises the kill count
 * and redraws the objective text. A coroutine hands newly spawned entities to their room's random
 * event once one exists.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Extensions;

public class Action_InitEnemyTargets : EventAction
{
  private List<Entity> spawnedEntities = new List<Entity>();
  private Room targetRoom = null;
  private GameEntity bountyTarget = null;

  public Action_InitEnemyTargets()
  {
    ignoreWhenCompleted = true;
  }


  public override void PostGenerate()
  {
    if (!happened) return;

    MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
    GameMap map = (GameMap)MonoSingleton<IMap>.instance;

    OutsideZoneType targetZone;
    InsideRoomType[] targetRooms;
    Utils.GetRoomTypeForEnemyGroup(quest.enemyGroup, out targetZone, out targetRooms);

    List<Room> potentialRooms = new List<Room>();
    if (!targetRooms.Contains(InsideRoomType.any))
    {
      foreach (InsideRoomType t in targetRooms)
      {
        List<Room> rooms = map.GetRoomsOfType(t, true, RoomType.elevator);
        potentialRooms.AddRange(rooms);
      }
    }
    // numTypes acts as the marker for no outside zone; any other value adds every outside room as
    // a candidate.
    if (targetZone != OutsideZoneType.numTypes)
    {
      potentialRooms.AddRange(map.GetAllOutsideRooms());
    }
    // Only rooms that already hold entities and whose event is not completed stay candidates;
    // spawning below uses this same list unless it is empty.
    potentialRooms.RemoveAll(r => r.secretRoom || r == map.startRoom || r.entities.Count == 0 || r.IsRandomEventCompleted());

    List<Entity> potentialTargets = new List<Entity>();
    foreach (Room r in potentialRooms)
    {
      potentialTargets.AddRange(r.entities);
    }
    potentialTargets.RemoveAll(x => x == null || x.stats == null || x.isCritter || !x.stats.randomSpawn);

    foreach (Tuple<EntityStats, int, int> entry in quest.killTargets)
    {
      List<Entity> targets = potentialTargets.FindAll(x => ((GameEntity)x).model.modelName == entry.Item1.entityModelName);
      // Item2 is the required kill count and Item3 the kills so far, so with 5 required and 2
      // killed at least 3 living targets must exist.
      int targetsToSpawn = entry.Item2 - entry.Item3;
      if (targets.Count < targetsToSpawn)
      {
        if (potentialRooms.Count == 0)
        {
          Debug.Log("Unfortunately there was no suitable bunker for quest enemy type, so we will just spawn them anywhere");
          // Fallback pool: every map room except secret rooms and the start room, with no type or
          // entity filter.
          potentialRooms = new List<Room>(MonoSingleton<IMap>.instance.rooms);
          potentialRooms.RemoveAll(x => x.secretRoom || x == x.parentMap.startRoom);
        }
        while (targets.Count < targetsToSpawn)
        {
          Room r = potentialRooms.GetRandom(false);
          GameObject model = EntityModelManager.instance.GetModel(entry.Item1.entityModelName);
          Entity ent = Enemy.Spawn(model, null, r, false, false, null, -1f, -1f, 0f, 0f, false, -1, null);
          targets.Add(ent);
          spawnedEntities.Add(ent);
        }
      }

      // Register callbacks to check when the target entities are killed
      foreach (Entity ent in targets)
      {
        ent.OnEntityDeath += OnTargetKilled;
      }
    }

    UpdateQuestObjectiveText();

    NetworkManager.instance.StartCoroutine(AddSpawnedEntitiesToListSometimeInTheFutureLol());
  }

  private System.Collections.IEnumerator AddSpawnedEntitiesToListSometimeInTheFutureLol()
  {
    // A spawned entity may not have a room or a room event yet, so each one is polled once per
    // frame before being added; later entities wait behind earlier ones.
    foreach (Entity ent in spawnedEntities)
    {
      while(ent.currentRoom == null || ent.currentRoom.randomEvent == null) yield return null;
      ent.currentRoom.randomEvent.AddEntity(ent);
    }
  }

  private void OnTargetKilled(Entity victim, Entity killer)
  {
    MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
    GameEntity v = victim as GameEntity;

    var target = quest.killTargets.Find(x => x.Item1.entityModelName == v.model.modelName);
    // Caps the count at the required number, so extra kills of the same model do not push it past
    // the goal.
    if (target.Item3 < target.Item2)
    {
      target.Item3++;
    }

    UpdateQuestObjectiveText();
  }

  private void UpdateQuestObjectiveText()
  {
    MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

    string updatedQuestDescription = quest.questDescription + "\n\n";
    foreach (var target in quest.killTargets)
    {
      bool targetCompletedObjective = target.Item3 == target.Item2;
      string targetDescription = $"* {(targetCompletedObjective ? "[s]" : string.Empty)}{target.Item1.entityName} ({target.Item3}/{target.Item2}){(targetCompletedObjective ? "[/s]" : string.Empty)}";

      // Blank lines go between entries but not after the last one.
      if (quest.killTargets.IndexOf(target) != quest.killTargets.Count - 1)
      {
        targetDescription += "\n\n";
      }

      updatedQuestDescription += targetDescription;

      // Called once per target with the text built so far, so the final call shows the full list.
      MessageDisplay.instance.ShowQuestObjective(quest, updatedQuestDescription);
    }
  }

  public override void Prepare()
  {
    if (targetRoom != null && targetRoom.IsRandomEventCompleted() && bountyTarget != null)
    {
      targetRoom.RegisterThreatEntity(bountyTarget, true);
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_InitEnemyTargets clone = new Action_InitEnemyTargets();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
