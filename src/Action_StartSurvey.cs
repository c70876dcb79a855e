/*
 * After generation, gives the player one environment scanner as a mission consumable, refreshes
 * the skill bar's consumables and shows the survey objective. That objective is a scanner
 * instruction plus the number of the parent quest's event rooms with a completed random event out
 * of their total.
 */
using UnityEngine;

public class Action_StartSurvey : EventAction
{
  public Action_StartSurvey()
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
    // Runs after the scanner is created so the rebuilt consumable list can include it.
    SkillBar.instance.InitConsumables();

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
      targetsToDo = parent.questEventRooms.Count;
      foreach (var entry in parent.questEventRooms)
      {
        if (entry.Key.randomEvent.completed)
        {
          targetsDone++;
        }
      }
    }
    // With no quest event rooms both counts are 0, so the line already shows as done (0/0); with 4
    // rooms and 2 completed it reads (2/4).
    bool targetCompletedObjective = targetsDone == targetsToDo;
    string targetDescription = $"Use the environment scanner to find all anomalies in each area.{System.Environment.NewLine}{System.Environment.NewLine}*{(targetCompletedObjective ? "[s]" : string.Empty)} Areas surveyed ({targetsDone}/{targetsToDo}){(targetCompletedObjective ? "[/s]" : string.Empty)}";

    MessageDisplay.instance.ShowQuestObjective(quest, targetDescription);
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_StartSurvey clone = new Action_StartSurvey();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
