/*
 * Describes one event template: when it may be generated (danger, crew level, uniqueness, room and
 * map requirements) and the action lists that run for its stages, endings, cutscene and
 * completion. After all templates are loaded, FindPrerequisites turns the stored names into
 * references through the event handler and links chain events to each other. During generation,
 * MeetsRequirementsFor checks a room or a map target, and GetNextEventInChain picks the next chain
 * event not yet generated or completed. The shared empty instance stands for no event.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EventData {
	string eventName; // name of the event
	float eventMinDanger; // minimum dangerlevel in region to generate event
	int eventMinLevel; // minimum crew level to generate event
	int eventMaxLevel; // maximum crew level to generate event
	bool matchPlayerLevel;
	/// <summary>
	/// Computed once from the name in the constructor; two events with the same name get the same
	/// identifier.
	/// </summary>
	int eventIdentifier; // hash code of eventName
	bool isUnique;			 // event exists only once in a run
	bool isActuallyUnique; // if event cannot be a prerequisite for a subevent
	bool isOncePerMap;	// event only allowed to be generated once per expedition
	// eventActionLists represent multiple actionlists for different event stages
	EventActionList eventActionList; // list of event actions that trigger on event success
	EventActionList eventCutsceneActionList; // list of event actions that trigger when the cutscene plays
	EventActionList eventCompletedActionList; // list of event actions that trigger when the event is marked completed
	List<EventActionList> eventStageList; // list of event actions that trigger on succesful adventuring
	List<EventActionList> eventEndingList;
	List<EventGlobalTrigger> eventGlobalTriggerList;
	List<EventReward> eventRewards;
	List<EventCondition> eventRequirements;

	EventQuest eventQuest;
	EventHint eventHint;

	List<EventData> eventPrerequisites;
	List<EventData> eventChainList;
	List<string> eventPrerequisiteNameList;
	List<string> eventChainNameList;

	/// <summary>
	/// Created lazily by the empty property and then shared by all callers.
	/// </summary>
	static EventData emptyEvent;

	public EventData(
		string name, 
		List<string> prerequisites, 
		List<string> eventChain, 
		bool unique, 
		bool actuallyUnique, 
		bool once, 
		float dngrLvl, 
		int minLvl, 
		int maxLvl, 
		bool matchLevel, 
		EventActionList actionList, 
		EventActionList cutsceneActionList,
		EventActionList completedActionList, 
		List<EventActionList> stageList, 
		List<EventActionList> endingList, 
		List<EventGlobalTrigger> globalTriggerList, 
		List<EventReward> rewardList, 
		List<EventCondition> requirementList, 
		EventQuest quest, 
		EventHint hint
    ){
		eventName = name;
		eventPrerequisiteNameList = prerequisites;
		eventChainNameList = eventChain;
		eventMinDanger = dngrLvl;
		eventMinLevel = minLvl;
		eventMaxLevel = maxLvl;
		matchPlayerLevel = matchLevel;
		eventActionList = actionList;
		eventCutsceneActionList = cutsceneActionList;
		eventCompletedActionList = completedActionList;
		eventStageList = stageList;
		eventEndingList = endingList;
		eventGlobalTriggerList = globalTriggerList;
		eventRewards = rewardList;
		eventRequirements = requirementList;
		eventQuest = quest;
		eventHint = hint;

		isUnique = unique;
		isActuallyUnique = actuallyUnique;
		isOncePerMap = once;

		eventIdentifier = name.GetHashCode();
	}

	#region Accessors
	public string name {get { return eventName; }}
	public float minDanger {get { return eventMinDanger; }}
	public int minLevel {get { return eventMinLevel; }}
	public int maxLevel {get { return eventMaxLevel; }}
	public bool matchLevel {get { return matchPlayerLevel; }}
	public int identifier {get { return eventIdentifier; }}
	public bool unique {get { return isUnique; }}
	public bool actuallyUnique {get { return isActuallyUnique; }}
	public bool oncePerMap {get { return isOncePerMap; }}
	public EventActionList actionListTemplate {get { return eventActionList; }}
	public EventActionList cutsceneActionList {get { return eventCutsceneActionList; }}
	public EventActionList completedActionList {get { return eventCompletedActionList; }}
	public List<EventActionList> stageListTemplate {get { return eventStageList; }}
	public List<EventActionList> endingList {get { return eventEndingList; }}
	public List<EventGlobalTrigger> globalTriggers {get { return eventGlobalTriggerList; }}
	public List<EventReward> rewards {get { return eventRewards; }}
	public List<EventCondition> requirements {get { return eventRequirements; } }
	public EventQuest quest {get { return eventQuest; }}
	public EventHint hint {get { return eventHint; }}
	public List<EventData> prerequisites {get { return eventPrerequisites; }}
	/// <summary>
	/// Only true after FindPrerequisites has resolved at least one chain name.
	/// </summary>
	public bool definesEventChain {get { return (eventChainList != null && eventChainList.Count!=0); }}
	#endregion

	#region Functions

	// validate this event
	public bool Validate(){
		// The identifier still holds the hash of the name given to the constructor; only the
		// stored name changes.
		if(eventName.Length == 0) eventName = "Event";
		return true;
	}

	// find related event data and build eventChain/Prerequiste lists from template
	public bool FindPrerequisites(){
		// find the prerequisites
		if(eventPrerequisiteNameList != null && eventPrerequisiteNameList.Count != 0)
        {
			eventPrerequisites = new List<EventData>();
			foreach(string prerequisite in eventPrerequisiteNameList){
				EventData validPrerequisite = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(prerequisite);
				// Returns false on the first name the event handler cannot find, keeping the lists
				// built so far and skipping the chain step.
				if(validPrerequisite == null) return false;
				eventPrerequisites.Add(validPrerequisite);
			}
		}

		if(eventChainNameList != null && eventChainNameList.Count != 0){
			eventChainList = new List<EventData>();
			// An event that defines a chain becomes unique, and so does every event in its chain.
			isUnique = true;
			foreach(string chainEvent in eventChainNameList){
				EventData nextEvent = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(chainEvent);
				if(nextEvent == null) return false;
				nextEvent.isUnique = true;
				nextEvent.isActuallyUnique = this.isActuallyUnique;
				// add previous chain events as prerequisites
				nextEvent.eventPrerequisites = new List<EventData>();
				// Each chain event's prerequisites are replaced by this event plus every chain
				// event before it; for a chain B, C on event A, B needs A and C needs A and B.
				nextEvent.eventPrerequisites.Add(this);
				eventChainList.ForEach((e)=>{
					nextEvent.prerequisites.Add(e);
				});
				eventChainList.Add(nextEvent);
			}
		}
		return true;
	}

	public EventData GetNextEventInChain(Room room){
		if(definesEventChain){
			GameMap gameMap = (GameMap)MonoSingleton<IMap>.instance;
			// Only the first chain event that is neither generated on this map nor completed and
			// whose prerequisites are met is considered; if it fails the room requirements, the
			// method returns null instead of trying later ones.
			foreach(EventData chainEvent in eventChainList){
				if(!gameMap.HasUniqueEventBeenGenerated(chainEvent) && !MonoSingletonMultiScene<GameManager>.instance.IsUniqueEventCompleted(chainEvent)){
					if(MonoSingletonMultiScene<GameManager>.instance.UniqueEventMeetsPrerequisites(chainEvent)){
						if(chainEvent.MeetsRequirementsFor(room))
                        {
							return chainEvent;
						}else{
							return null;
						}
					}
				}
			}
		}
		return null;
	}

	public bool MeetsRequirementsFor(Room room)
    {
		// When the map's event generator is overridden, the event's own room conditions are
		// skipped, but the action list and danger checks still apply.
		if(!MonoSingleton<IMap>.instance.eventGenerator.overrideGenerator){
			foreach(EventCondition condition in eventRequirements){
				if(!condition.TestRoom(room)) return false;
			}
		}
		if(!ActionListRequirementsMetBy(room)) return false;
		// An already instantiated room passes regardless of danger; otherwise a minimum of 2
		// rejects a room at danger 1.5.
		if(!(room.instantiated || eventMinDanger <= room.eventDangerLevel)) return false;
		return true;
	}

	bool ActionListRequirementsMetBy(Room room){
		// The main action list must be non-null and the stage and ending lists must exist, since
		// they are used without checks; the cutscene list may be null.
		if(!eventActionList.RoomMeetsRequirements(room)) return false;
		if(eventCutsceneActionList != null && !eventCutsceneActionList.RoomMeetsRequirements(room)) return false;
		foreach(EventActionList stage in eventStageList){
			if(!stage.RoomMeetsRequirements(room)) return false;
		}
		foreach(EventActionList ending in eventEndingList){
			if(!ending.RoomMeetsRequirements(room)) return false;
		}
		return true;
	}

    public bool MeetsRequirementsFor(MapTarget target)
	{
		// check danger level
		// check if the map target is of the correct type
		// check if all prerequisite collectibles are present

		// false if they are not match
		if(eventQuest == null || eventQuest.mapQuest == false) return false;

		// The higher of target danger and crew level must reach the minimum: minimum 5 with danger
		// 3 and crew level 4 gives 4, so the event is rejected.
		if (eventMinLevel > Mathf.Max(target.dangerLevel, Singleton<CrewManager>.instance.GetCrewLevel())) return false;

		if(eventQuest.collectibles.Count != 0)
		{
			var mapType = target.mapType;
			// The map type value indexes the game manager's map prefabs; a prefab without an
			// OutsideMap component rejects the event.
			OutsideMap om = MonoSingletonMultiScene<GameManager>.instance.mapPrefabs[(int)mapType].GetComponent<OutsideMap>();
			if(om == null) return false;
			OutsideZoneType ozt = om.zoneType;
			InsideRoomType irt = target.GetDeterministicBunkerType();
			// Every collectible must be spawnable in the target's outdoor zone type and bunker
			// type, or the event is rejected.
			foreach(EventQuest.Collectible collectible in eventQuest.collectibles)
			{
				if(!MonoSingletonMultiScene<MapQuestManager>.instance.CanQuestItemBeSpawnedInMap(collectible, ozt, irt))
					return false;
			}
		}
		return true;
	}
	#endregion

	public static EventData empty
	{	// the nothing event
		get {
			// Built on first access with no prerequisites, no chain, a level range up to 200 and
			// empty lists.
			if (EventData.emptyEvent == null)
				EventData.emptyEvent = new EventData("empty_event", null, null, false, false, false, 0, 0, 200, false, new EventActionList(), null, null, new List<EventActionList>(), new List<EventActionList>(), new List<EventGlobalTrigger>(), new List<EventReward>(), new List<EventCondition>(), null, null);
			return EventData.emptyEvent;
		}
	}
}
