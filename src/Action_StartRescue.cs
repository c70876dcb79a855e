/*
 * After generation, gives the player one environment scanner as a mission consumable and shows the
 * rescue objective. That objective counts the parent quest's event rooms whose random event is
 * completed against their total.
 */
using UnityEngine;

public class Action_StartRescue : EventAction
{
  public Action_StartRescue()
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

    Singleton<InventoryManager>.instance.CreateMissionConsumable(ConsumableType.environmentScanner, 1);

    UpdateQuestObjectiveText();
  }

  private void UpdateQuestObjectiveText()
  {
    MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

    string updatedQuestDescription = quest.questDescription + "\n\n";
    RandomEvent parent = randomEvent.quest.parent;
    int targetsDone = 0;
    int targetsToDo = 0;
    if (parent.questEventRooms != null)
    {
      // Each key of questEventRooms is a room, and the count checks that room's random event.
      targetsToDo = parent.questEventRooms.Count;
      foreach (var entry in parent.questEventRooms)
      {
        if (entry.Key.randomEvent.completed)
        {
          targetsDone++;
        }
      }
    }
    // For 3 rooms with 1 completed the line reads (1/3); at 3/3, or 0/0 when there are no rooms,
    // it is wrapped in strike-through tags.
    bool targetCompletedObjective = targetsDone == targetsToDo;
    string targetDescription = $"*{(targetCompletedObjective ? "[s]" : string.Empty)} Prisoner locations cleared ({targetsDone}/{targetsToDo}){(targetCompletedObjective ? "[/s]" : string.Empty)}";

    MessageDisplay.instance.ShowQuestObjective(quest, targetDescription);
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_StartRescue clone = new Action_StartRescue();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
