/*
 * Chooses the event data for a room and builds the room's RandomEvent from it. CreateEvent takes
 * the event from boss data, the empty event for an eligible start room, or a random pick from the
 * event table. It screens unique, once-per-map and quest picks and rerolls plain events when a
 * pick is rejected. CreateEventFromTemplate screens a given event without retries. Both fall back
 * to the empty event, derive a crew level from the scene, and attach any quest rooms.
 */
using System.Collections.Generic;

public class EventGenerator : IEventGenerator
{
    public EventGenerator()
    {
    }

    public override RandomEvent CreateEvent(Room room)
    {
        GameMap map = (GameMap)IMap.instance;

        EventData mainEvent = null;
        Dictionary<Room, EventData> questEventRooms = null;

        // A boss room with no boss data leaves mainEvent null, so it ends with the empty event
        // below.
        if (room.hasBoss)
        {
            BossDataContainer bossData = BossData.instance.Get(room.boss);
            if (bossData != null)
            {
                mainEvent = EventHandler.instance.FindEvent(bossData.eventName);
                if (mainEvent == null)
                {
                    UnityEngine.Debug.LogError("Could not find event '" + bossData.eventName + "' for boss " + bossData.type + "!");
                    mainEvent = EventData.empty;
                }
            }
        }
        else
        {
            // On ordinary maps the original start room gets no event. Starting zones, the main
            // ship, the tutorial forest and rooms with an assigned override still roll from the
            // table.
            if (room == map.originalStartRoom && map.mapTarget.mapType != MapType.startingZone && map.mapTarget.mapType != MapType.mainShip && map.mapTarget.mapType != MapType.tutorialForest && !room.overrideEventAssigned)
                mainEvent = EventData.empty;
            else
                mainEvent = room.eventTable.GetRandomItem();

            if (mainEvent != null)
            {
                if (mainEvent.unique || mainEvent.oncePerMap || mainEvent.quest != null)
                {
                    // BeginRandom and EndRandom bracket every check and reroll, and each path
                    // through this block reaches EndRandom.
                    Utils.BeginRandom();

                    bool questEventRoomsOK = true;
                    if (mainEvent.quest != null)
                    {
                        // A null result means the quest's rooms could not be placed, which rejects
                        // the pick.
                        questEventRooms = map.FindEmptyRoomsForQuestEvents(room, mainEvent);
                        questEventRoomsOK = questEventRooms != null;
                    }

                    bool uniqueEventCompleted = GameManager.instance.IsUniqueEventCompleted(mainEvent);
                    bool uniqueEventCompletedOnPlanet = GameManager.instance.IsUniqueEventCompletedOnPlanet(mainEvent, (ushort)map.mapTarget.ID);
                    bool uniqueEventHasBeenGeneratedOnCurrentRun = map.HasUniqueEventBeenGenerated(mainEvent);

                    bool uniquePrerequisitesMet = GameManager.instance.UniqueEventMeetsPrerequisites(mainEvent);

                    // A pick is rejected when it was already generated this run, was completed but
                    // not on this planet, has unmet prerequisites, has no quest rooms, is a map
                    // quest, or is unique, uncompleted and this room's state flag is set.
                    if (uniqueEventHasBeenGeneratedOnCurrentRun || (uniqueEventCompleted && !uniqueEventCompletedOnPlanet) || !uniquePrerequisitesMet 
                        || !questEventRoomsOK || (mainEvent.quest != null && mainEvent.quest.mapQuest) || (mainEvent.unique && !uniqueEventCompleted && map.mapTarget.GetRoomState(room.roomID)))
                    {
                        mainEvent = null;
                        questEventRooms = null;

                        // Try to create event again.
                        if (mainEvent == null)
                        {
                            // Up to eleven rerolls, counting 10 down to 0, keep only an event that
                            // is neither unique nor a quest; once-per-map picks are accepted. If
                            // every reroll fails, mainEvent stays null.
                            for (int attempts = 10; attempts >= 0; --attempts)
                            {
                                mainEvent = room.eventTable.GetRandomItem();
                                if (!mainEvent.unique && mainEvent.quest == null)
                                    break;
                                mainEvent = null;
                            }
                        }
                    }

                    Utils.EndRandom();

                    if (mainEvent != null)
                    {
                        // Only the surviving pick is recorded, so a rejected pick does not block
                        // later rooms, while a once-per-map reroll is recorded.
                        if (mainEvent.unique || mainEvent.oncePerMap)
                            map.AddGeneratedUniqueEvent(mainEvent);
                    }
                }
            }
        }

        if (mainEvent == null)
        {   
            UnityEngine.Debug.LogWarning("No suitable event found for room " + room.name + " (using event table: " + (room.eventTableTemplate != null ? room.eventTableTemplate.name : "NULL") + ")!");
            mainEvent = EventData.empty;
        }

        int crewLevel = 1;
        // In combat mode the level is the crew's level for matchLevel events and the current map's
        // danger level otherwise. In other scenes it is the map target's danger level.
        if (GameManager.instance.scene == GameManager.Scene.combatMode)
        {
            if (mainEvent.matchLevel)
                crewLevel = CrewManager.instance.GetCrewLevel();
            else
                crewLevel = MapManager.instance.map.dangerLevel;
        }
        else
            crewLevel = map.mapTarget.dangerLevel;

        RandomEvent roomsEvent = RandomEvent.CreateFromEventData(mainEvent, room, crewLevel);
        // questEventRooms stays null unless a quest pick survived.
        roomsEvent.SetQuestEventRooms(questEventRooms);
        return roomsEvent;
    }

    public override RandomEvent CreateEventFromTemplate(Room room, EventData data)
    {
        GameMap map = (GameMap)IMap.instance;
        Dictionary<Room, EventData> questEventRooms = null;

        if (data != null)
        {
            // Only unique and quest events are screened here; a oncePerMap flag alone is neither
            // checked nor recorded.
            if (data.unique || data.quest != null)
            {
                Utils.BeginRandom();

                bool questEventRoomsOK = true;
                if (data.quest != null)
                {
                    questEventRooms = map.FindEmptyRoomsForQuestEvents(room, data);
                    questEventRoomsOK = questEventRooms != null;
                }

                bool uniqueEventCompleted = GameManager.instance.IsUniqueEventCompleted(data);
                bool uniqueEventCompletedOnPlanet = GameManager.instance.IsUniqueEventCompletedOnPlanet(data, (ushort)map.mapTarget.ID);
                bool uniqueEventHasBeenGeneratedOnCurrentRun = map.HasUniqueEventBeenGenerated(data);

                bool uniquePrerequisitesMet = GameManager.instance.UniqueEventMeetsPrerequisites(data);

                // These are the same rejection rules as CreateEvent, minus the map-quest and
                // room-state checks and with no reroll, so a rejected template becomes the empty
                // event.
                if (uniqueEventHasBeenGeneratedOnCurrentRun || (uniqueEventCompleted && !uniqueEventCompletedOnPlanet) || !uniquePrerequisitesMet || !questEventRoomsOK)
                {
                    data = null;
                    questEventRooms = null;
                }

                Utils.EndRandom();

                if (data != null && data.unique)
                    map.AddGeneratedUniqueEvent(data);
            }
        }

        if (data == null)
        {
            UnityEngine.Debug.LogWarning("No suitable event found for room " + room.name + " while creating map quests!");
            data = EventData.empty;
        }

        int crewLevel = 1;
        if (GameManager.instance.scene == GameManager.Scene.combatMode)
        {
            if (data.matchLevel)
                crewLevel = CrewManager.instance.GetCrewLevel();
            else
                crewLevel = MapManager.instance.map.dangerLevel;
        }
        else
            crewLevel = map.mapTarget.dangerLevel;

        RandomEvent roomsEvent = RandomEvent.CreateFromEventData(data, room, crewLevel);
        roomsEvent.SetQuestEventRooms(questEventRooms);
        return roomsEvent;
    }
}
