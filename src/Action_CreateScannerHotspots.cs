/*
 * After generation, places a random number of scanner hotspots inside the event room, each
 * carrying a random scannable-hotspot text for the current map quest. A private helper builds a
 * survey objective line and shows it through the message display. That line counts the parent
 * quest's event rooms whose random event is completed.
 */
using UnityEngine;

public class Action_CreateScannerHotspots : EventAction
{
  public Action_CreateScannerHotspots()
  {
    ignoreWhenCompleted = true;
  }

  public override void PostGenerate()
  {
    if (!happened) return;

    Room eventRoom = randomEvent.eventRoom;
    MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
    GameMap map = (GameMap)MonoSingleton<IMap>.instance;

    OutsideZoneType targetZone;
    InsideRoomType[] targetRooms;
    Utils.GetRoomTypeForEnemyGroup(quest.enemyGroup, out targetZone, out targetRooms);

    // Integer Range excludes its upper bound, so this yields one to four hotspots.
    int numHotspots = UnityEngine.Random.Range(1, 5);
    for (int j = 0; j < numHotspots; j++)
    {
      // Normalized room coordinates between 0.1 and 0.9 keep each hotspot at least a tenth of the
      // room away from its edges.
      Vector3 pos = eventRoom.GetPosition(new Vector2(UnityEngine.Random.Range(0.1f, 0.9f), UnityEngine.Random.Range(0.1f, 0.9f)));
      string description = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestRandomText(quest.data.quest.mapQuestType, quest.enemyGroup, MapQuestManager.MapQuestRandomTextType.ScannableHotspotDescription);
      eventRoom.hotspots.AddHotspot(pos, description, eventRoom);
    }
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
    // With no quest event rooms both counts stay 0, so the objective reads as complete (0/0) and
    // is wrapped in the strike-through tags.
    bool targetCompletedObjective = targetsDone == targetsToDo;
    string targetDescription = $"Use the environment scanner to find all anomalies in each area.{System.Environment.NewLine}{System.Environment.NewLine}*{(targetCompletedObjective ? "[s]" : string.Empty)} Areas surveyed ({targetsDone}/{targetsToDo}){(targetCompletedObjective ? "[/s]" : string.Empty)}";

    MessageDisplay.instance.ShowQuestObjective(quest, targetDescription);
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_CreateScannerHotspots clone = new Action_CreateScannerHotspots();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
