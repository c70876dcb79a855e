/*
 * Describes a quest attached to an event: texts, reward values, whether it is a map or room quest,
 * room requirements for subevents, collectibles, and a table of named integer variables. Variables
 * are created or updated through SetVariable and read back with defaults when missing. Clone gives
 * each event instance its own collectibles and variable table while sharing the requirement list.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventQuest {
	string questName;
	string questDescription;
	string questCompletionMessage;
	bool isMapQuest;	// is this a mapquest or roomquest
	bool randomized;	// are optional subevents being selected on run intialization (player action requirement)
	int baseExp;
	int baseCredits;
	string rewardTableName;
	MapQuestType questType;	// if mapquest, what is the goal?
	bool questResetsSubEvents; // if the main questevent is regenerated should subevents also be regenerated.
	List<Requirement> requirementList;
	List<Collectible> collectibleList;

	/// <summary>
	/// Only set through Clone, so the template itself has no parent.
	/// </summary>
	RandomEvent parentEvent;	// parentEvent is set when a instance of quest gets attached to an event

	Dictionary<string, QuestVar> questVariables;

	public EventQuest(string name, string description, string completionMessage, bool mapQuest, bool randomized = false, MapQuestType questType = MapQuestType.none, int baseExp = 0, int baseCredits = 0, string rewardTableName = null, bool resetSubEvents = true){
		questName = name;
		questDescription = description;
		questCompletionMessage = completionMessage;
		isMapQuest = mapQuest;
		questResetsSubEvents = resetSubEvents;
		requirementList = new List<Requirement>();
		collectibleList = new List<Collectible>();
		questVariables = new Dictionary<string, QuestVar>();
		this.randomized = randomized;
		this.questType = questType;
		this.baseCredits = baseCredits;
		this.baseExp = baseExp;
		this.rewardTableName = rewardTableName;
	}

	#region Class

	public class Requirement{
		public EventData template;
		public RoomType roomType;
		public List<InsideRoomType> bunkerTypes;
		public int minRooms;
		public int maxRooms;
		public int preferredDistance;
		public string enemyGroup;

		public Requirement(EventData data, RoomType type, List<InsideRoomType> bunkerTypes, int minRooms, int maxRooms, int preferredDistance, string enemyGroup){
			template = data;
			roomType = type;
			this.bunkerTypes = bunkerTypes;
			this.minRooms = minRooms;
			this.maxRooms = maxRooms;
			this.preferredDistance = preferredDistance;
			this.enemyGroup = enemyGroup;
		}
	}

	public class Collectible{
		public string itemName;
		public string enemyType;
		/// <summary>
		/// Counts are bytes, so each bound lies between 0 and 255.
		/// </summary>
		public byte minCount;
		public byte maxCount;

		public Collectible(string item, byte min, byte max, string enemyType = null){
			itemName = item;
			minCount = min;
			maxCount = max;
			this.enemyType = enemyType;
		}
	}

	public class QuestVar{
		public int value;
		public int maxValue;
		public bool save;

		public QuestVar(int val, int max, bool toBeSaved){
			value = val;
			maxValue = max;
			save = toBeSaved;
		}
	}

	#endregion

	#region Accessors

	public string name {get { return questName; }}
	public string description {get { return questDescription; }}
	public string completionMessage {get { return questCompletionMessage; }}
	public bool mapQuest {get { return isMapQuest; }}
	public bool isRandomized{get {return randomized;}}
	public int BaseExp{get {return baseExp;}}
	public int BaseCredits {get {return baseCredits;}}
	public string RewardTableName {get {return rewardTableName;}}
	public MapQuestType mapQuestType {get { return questType; }}
	public bool resetSubEvents {get { return questResetsSubEvents; }}
	public List<Requirement> requirements {get { return requirementList; }}
	public List<Collectible> collectibles {get { return collectibleList; }}
	public RandomEvent parent {get { return parentEvent; }}

	public bool HasSubEventsForEnemyGroup(string enemyGroup)
	{
		// Matches by string equality, so a null group matches requirements whose group is also
		// null.
		return requirementList.Find(x => x.enemyGroup == enemyGroup) != null;
	}

	public Dictionary<string, QuestVar> variables {get { return questVariables; }}

	#endregion

	#region Functions

	public void AddRequirement(Requirement requirement){requirementList.Add(requirement);}
	
	public void AddCollectible(Collectible collectible){collectibleList.Add(collectible);}

	/// <summary>
	/// A missing name reads as 0, the same as a stored zero; GetVariableData tells them apart by
	/// returning null.
	/// </summary>
	public int GetVariable(string name){
		if (questVariables.ContainsKey(name))
			return questVariables[name].value;
		return 0;
	}

	public QuestVar GetVariableData(string name){
		if (questVariables.ContainsKey(name))
			return questVariables[name];
		return null;
	}
	
	public void SetVariable(string name, int value = 0, int maxValue = 0, bool save = false){
		if (!questVariables.ContainsKey(name))
		{
			// On first creation a map quest takes its starting value from the current map target's
			// quest when that quest has the variable, overriding the value passed in.
			if (isMapQuest)
			{
				MapTargetQuest gameMapQuest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
				if (gameMapQuest != null && gameMapQuest.variables.ContainsKey(name))
					value = gameMapQuest.variables[name];
			}
			questVariables.Add (name, new QuestVar (value, maxValue, save));
		} else {
			// An existing variable always takes the new value but keeps its max when maxValue is 0
			// and keeps its save flag; SetVariable(x, 4) after SetVariable(x, 0, 5) leaves value
			// 4, max 5.
			questVariables[name].value = value;
			if (maxValue != 0)
				questVariables[name].maxValue = maxValue;
		}
	}

	/// <summary>
	/// Unknown names are ignored and the value is not capped at maxValue.
	/// </summary>
	public void IncVariable(string name){
		if (questVariables.ContainsKey(name))
			questVariables[name].value++;
	}

	public EventQuest Clone(RandomEvent parent){
		EventQuest clonedQuest = new EventQuest(questName, questDescription, questCompletionMessage, isMapQuest, randomized, questType, baseExp, baseCredits, rewardTableName, questResetsSubEvents);
		// Requirements are shared by reference, collectibles are copied into new objects, and
		// variables start empty.
		clonedQuest.requirementList = this.requirementList;
		clonedQuest.parentEvent = parent;
		foreach(Collectible item in collectibleList){
			Collectible i = new Collectible(item.itemName, item.minCount, item.maxCount, item.enemyType);
			clonedQuest.AddCollectible(i);
		}
		return clonedQuest;
	}
	#endregion
}
