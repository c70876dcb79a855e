/*
 * Spawns the bounty target for the current map quest after generation. It prefers deep rooms with
 * event danger that fit the quest's enemy group, and otherwise uses any deep map room. A random
 * valid model is spawned there, given the quest's bounty name, the bounty modifier plus random
 * extras, and registered with the event's item handler. A coroutine adds it to the room's event
 * once that event exists.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Extensions;

public class Action_SpawnBountyTarget : EventAction
{
  private Room targetRoom = null;
  private GameEntity bountyTarget = null;

  public Action_SpawnBountyTarget()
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
        List<Room> rooms = map.GetRoomsOfType(t, true, RoomType.elevator, RoomType.slopeRoom);
        potentialRooms.AddRange(rooms);
      }
    }
    if (targetZone != OutsideZoneType.numTypes)
    {
      potentialRooms.AddRange(map.GetAllOutsideRooms());
    }
    potentialRooms.RemoveAll(r => r.secretRoom || r == map.startRoom);

    float totalDanger = 0f;
    float highestDanger = 0f;
    // Deepest distance from the start room among the candidates; it stays 0 when there are none.
    int lastDistance = 0;
    foreach (Room room in potentialRooms)
    {
      totalDanger += room.dangerLevel;
      if (room.dangerLevel > highestDanger) highestDanger = room.dangerLevel;
      if (lastDistance < room.distanceFromStartRoom) lastDistance = room.distanceFromStartRoom;
    }
    float averageDanger = totalDanger / potentialRooms.Count;

    List<Room> preferedRooms = new List<Room>();
    if (potentialRooms.Count > 0)
    {
      // With a deepest distance of 10 the cutoff is 7, so only rooms at distance 8 or more
      // qualify, and they also need a positive event danger level.
      foreach (Room room in potentialRooms)
      {
        // Don't allow rooms close to the entrance floor, nor the entrance floor
        if (room.distanceFromStartRoom > lastDistance * 0.7f && room.eventDangerLevel > 0f)
        {
          preferedRooms.Add(room);
        }
      }
    }

    targetRoom = preferedRooms.GetRandom(false);
    if (targetRoom == null)
    {
      // The fallback keeps the depth cutoff from the first pass but drops the danger requirement
      // and considers every map room except secret rooms and the start room.
      Debug.LogError("[Action_SpawnBountyTarget] Could not find a valid spawn room for bounty target, using highest danger room (this may cause some weird faction related conflicts)...");
      potentialRooms.Clear();
      potentialRooms.AddRange(map.rooms);
      potentialRooms.RemoveAll(r => r.secretRoom || r == map.startRoom);
      foreach (Room r in potentialRooms)
      {
        if (r.distanceFromStartRoom > lastDistance * 0.7f)
        {
          preferedRooms.Add(r);
        }
      }
      targetRoom = preferedRooms.GetRandom(false);
    }

    if (targetRoom != null)
    {
      GameObject model = null;
      // Because continue in a do-while jumps to the loop condition, a null model also uses up a
      // retry; the loop makes at most 21 attempts.
      int safetyNet = 20;
      do
      {
        model = EntityModelManager.instance.GetRandomModel(quest.enemyGroup, 1);
        if (model == null) continue;

        EntityStats stats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(model.GetComponent<ModelInfo>().modelName);
        GameEntity entity = model.GetComponent<GameEntity>();
        // Rejects models lacking an entity or stats, critters by either flag, and those not
        // allowed as random spawns or bounty targets.
        if (entity == null || stats == null ||
            entity.isCritter ||
            stats.critter ||
            !stats.randomSpawn ||
            !stats.validBountyTarget)
        {
          model = null;
        }
      }
      while (model == null && safetyNet-- > 0);
      if (model == null)
      {
        Debug.LogError("[Action_SpawnBountyTarget] Something went really wrong and the bounty target could not be spawned!");
        return;
      }
      bountyTarget = Enemy.Spawn(model, null, targetRoom, new Vector2(UnityEngine.Random.Range(0.1f, 0.9f), UnityEngine.Random.Range(0.1f, 0.9f)), Vector2.zero, Singleton<SettingsManager>.instance.GetContentLevel()) as GameEntity;
      bountyTarget.name = quest.bountyTargetName;
      bountyTarget.stats.SetName(quest.bountyTargetName);

      Enemy enemyComponent = bountyTarget as Enemy;
      if (enemyComponent != null)
      {
        enemyComponent.AddModifier(EnemyModifierHandler.instance.GetModifier("Bounty Target"));
        List<EnemyModifier> allModifiers = EnemyModifierHandler.instance.GetAllModifiers();
        // One to three extra modifiers are drawn from all modifiers, on top of the bounty
        // modifier.
        for (int i = 0, randomAmount = UnityEngine.Random.Range(1, 4); i < randomAmount; i++)
        {
          EnemyModifier potentialModifier = allModifiers.GetRandom(true);
          if (potentialModifier != null)
          {
            enemyComponent.AddModifier(potentialModifier);
          }
        }
      }

      randomEvent.itemHandler.SetBountyTarget(bountyTarget);

      // The target room may have no random event yet, so the coroutine polls each frame until one
      // is set.
      NetworkManager.instance.StartCoroutine(AddBountyTargetToRoomEnemyListSometimeInTheFuture(targetRoom, bountyTarget));
    }

    // Reached when no room was found at all, since the model failure path returns earlier.
    if (bountyTarget == null)
    {
      Debug.LogError("[Action_SpawnBountyTarget] Something went really wrong and the bounty target could not be spawned!");
    }
  }

  private System.Collections.IEnumerator AddBountyTargetToRoomEnemyListSometimeInTheFuture(Room room, GameEntity entity)
  {
    while (room.randomEvent == null) yield return null;

    room.randomEvent.AddEntity(entity);
  }

  public override void Prepare()
  {
    // Acts only when this action spawned a target and the room's event is already completed.
    if (targetRoom != null && targetRoom.IsRandomEventCompleted() && bountyTarget != null)
    {
      targetRoom.RegisterThreatEntity(bountyTarget, true);
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_SpawnBountyTarget clone = new Action_SpawnBountyTarget();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
