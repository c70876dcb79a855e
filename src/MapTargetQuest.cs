/*
 * Builds and holds one map target's quest: the constructor reseeds Unity's global random generator
 * with a stored seed, then either fills the quest with random content for its quest type or copies
 * fixed text and rolls fixed collectible counts. Each random initializer draws enemy group, item
 * or enemy choices and then fills template text by replacing placeholder tokens, so the order of
 * random draws decides the generated quest. Reward getters read the parent target's initial danger
 * level, which the kill-enemies initializer may set. Completion, collected counts and the recent
 * flag are changed afterwards through the setters and ResetState.
 */
using System;
using System.Collections.Generic;
using Extensions;

public class MapTargetQuest
{
	/// <summary>
	/// One individual sample that the collect-samples initializer creates, one per unit of each
	/// group's count; a null zone or room type means the sample definition listed none.
	/// </summary>
	public class MapTargetCollectible
	{
		public string ItemName;

		public string PrefabName;

		public OutsideZoneType? outsideZoneType;

		public InsideRoomType? insideRoomType;

		public bool Collected;

		/// <summary>
		/// Starts as null for every entry created here.
		/// </summary>
		public EnvironmentSample instantiatedSample;

		/// <summary>
		/// Sequential across all groups of one quest, starting at 0, so each sample of a quest has
		/// a distinct index.
		/// </summary>
		public int index;
	}

	private EventData questData;

	private QuestGiverType questGiverType;

	private bool isCompleted;

	/// <summary>
	/// Stays null until SetCollectedItemCounts is called; nothing here allocates it.
	/// </summary>
	private byte[] collectedItemCounts;

	private Dictionary<string, int> questVariables;

	private MapTarget parent;

	public int questSeed;

	public int questLevel;

	public string questName;

	public string questDescription;

	public string enemyGroup;

	public string questCompletionMessage;

	/// <summary>
	/// One (item name, count) entry per group, filled by the fixed path and both collect
	/// initializers; GetCollectibleItemsString reads it to build the loot text.
	/// </summary>
	public List<KeyValuePair<string, int>> Collectibles = new List<KeyValuePair<string, int>>();
	/// <summary>
	/// One entry per individual sample; only the collect-samples initializer fills it.
	/// </summary>
	public List<MapTargetCollectible> RealCollectibles = new List<MapTargetCollectible>();

	public string bountyTargetName;

	/// <summary>
	/// Each entry holds the enemy stats, the number to kill and a third value that starts at 0 for
	/// every entry added here.
	/// </summary>
	public List<Extensions.Tuple<EntityStats, int, int>> killTargets;

	public int numSurveyRooms;

	public List<Extensions.Tuple<Room, bool>> surveyRooms;

	/// <summary>
	/// Starts true but the constructor always overwrites it; MarkAsOld is the only way it turns
	/// false afterwards.
	/// </summary>
	private bool questRecentlyRequested = true;

	public EventData data
	{
		get
		{
			return questData;
		}
	}

	public bool recentlyRequested
	{
		get
		{
			return questRecentlyRequested;
		}
	}

	public QuestGiverType questGiver
	{
		get
		{
			return questGiverType;
		}
	}

	public bool completed
	{
		get
		{
			return isCompleted;
		}
	}

	public byte[] collectedItems
	{
		get
		{
			return collectedItemCounts;
		}
	}

	public Dictionary<string, int> variables
	{
		get
		{
			return questVariables;
		}
	}

	public int questCompletionCredits
	{
		get
		{
			// Scales with the parent's initial danger level, so its value depends on whether the
			// kill-enemies initializer has already filled that level in.
			return ScaleQuestCredits(data.quest.BaseCredits, parent.mapGenerationInitialDangerLevel);
		}
	}

	/// <summary>
	/// Uses a base-2.145 logarithm of the level, so the credits grow slowly with level. Example:
	/// base 10 at level 1 gives log 0, factor 2, so 10 × 6.5 × 2 = 130.
	/// </summary>
	public static int ScaleQuestCredits(int baseCredits, int level)
	{
		return (int)((float)baseCredits * 6.5f * (UnityEngine.Mathf.Log((float)level, 2.145f) * 2f + 2f));
	}

	/// <summary>
	/// Builds a cubic base from the danger level and scales it by crew size. Example: danger 5
	/// gives 500 + 240 + 960 + 200 = 1900, times 0.15 is 285, times (1 + 0.855) is about 528.7, and
	/// a crew of 4 triples that to 1586.
	/// </summary>
	public int QuestCompletionXP(int crewCount)
	{
		float dangerLevel = parent.mapGenerationInitialDangerLevel;
		// Danger levels 1 to 3 are each raised by one, so level 1 yields the same XP as level 2.
		if (dangerLevel == 1f || dangerLevel == 2f || dangerLevel == 3f)
		{
			dangerLevel += 1f;
		}
		float baseXP = dangerLevel * 100f + dangerLevel * (dangerLevel - 1f) * 12f + dangerLevel * (dangerLevel - 1f) * (dangerLevel - 1f) * 12f + 200f;
		// The last factor exceeds 1 below danger 100, equals 1 at 100 and falls as the level rises
		// above it.
		float xp = baseXP * 0.15f * (1f - 0.9f * (dangerLevel - 100f) / 100f);
		// Crews of 2 to 12 multiply by crew size minus one and a crew of 1 halves the XP; any
		// other count, including 0, leaves it unscaled.
		switch (crewCount)
		{
		case 12:
			xp *= 11f;
			break;
		case 11:
			xp *= 10f;
			break;
		case 10:
			xp *= 9f;
			break;
		case 9:
			xp *= 8f;
			break;
		case 8:
			xp *= 7f;
			break;
		case 7:
			xp *= 6f;
			break;
		case 6:
			xp *= 5f;
			break;
		case 5:
			xp *= 4f;
			break;
		case 4:
			xp *= 3f;
			break;
		case 3:
			xp *= 2f;
			break;
		case 2:
			xp *= 1f;
			break;
		case 1:
			xp *= 0.5f;
			break;
		}
		return (int)xp;
	}

	/// <summary>
	/// A seed or level of 0 means "not given": the seed then comes from Unity's current random
	/// state and the level from the crew manager, if one exists.
	/// </summary>
	public MapTargetQuest(EventData data, MapTarget parent, QuestGiverType questGiver, bool completed, bool recentlyRequested, int seed = 0, int questLevel = 0)
	{
		this.parent = parent;
		questData = data;
		isCompleted = completed;
		questRecentlyRequested = recentlyRequested;
		questGiverType = questGiver;
		questVariables = new Dictionary<string, int>();
		if (seed == 0)
		{
			seed = UnityEngine.Random.seed;
		}
		if (questLevel == 0 && Singleton<CrewManager>.instance != null)
		{
			questLevel = Singleton<CrewManager>.instance.GetCrewLevel();
		}
		questSeed = seed;
		this.questLevel = questLevel;
		// Reseeding the global generator makes every random draw below repeat for the same seed,
		// so the stored questSeed regenerates the same quest; it also changes the random state for
		// any later caller.
		UnityEngine.Random.seed = questSeed;
		// Non-randomized quest types are copied from the event data instead.
		if (data.quest.isRandomized)
		{
			// A quest type with no case here gets no name, description or targets.
			switch (data.quest.mapQuestType)
			{
			case MapQuestType.collectDrops:
				InitRandomCollectDropsQuest();
				break;
			case MapQuestType.collectSamples:
				InitRandomCollectSamplesQuest();
				break;
			case MapQuestType.killBounty:
				InitRandomKillBountyQuest();
				break;
			case MapQuestType.killEnemies:
				InitRandomKillEnemiesQuest();
				break;
			case MapQuestType.surveyEnvironment:
				InitRandomSurveyEnvironmentQuest();
				break;
			case MapQuestType.rescuePrisoners:
				InitRandomRescuePrisonersQuest();
				break;
			}
		}
		else
		{
			foreach (EventQuest.Collectible collectible in data.quest.collectibles)
			{
				// Unity's integer Range excludes its maximum, so the count falls between minCount
				// and maxCount minus one, and equals minCount when the two match.
				Collectibles.Add(new KeyValuePair<string, int>(collectible.itemName, UnityEngine.Random.Range((int)collectible.minCount, (int)collectible.maxCount)));
			}
			questName = data.quest.name;
			questDescription = data.quest.description;
		}
	}

	/// <summary>
	/// Only a true value removes the parent from the galaxy map's recent list; setting false leaves
	/// that list alone.
	/// </summary>
	public void SetCompleted(bool completed)
	{
		isCompleted = completed;
		if (GalaxyMap.instance != null && isCompleted)
		{
			GalaxyMap.instance.RemoveQuestFromRecentList(parent);
		}
	}

	public void SetCollectedItemCounts(byte[] counts)
	{
		collectedItemCounts = counts;
	}

	public void MarkAsOld()
	{
		questRecentlyRequested = false;
	}

	private void InitRandomCollectDropsQuest()
	{
		// Integer Range excludes the maximum, so this gives 3 to 12, replaced below level 10 by a
		// smaller cap.
		int totalCount = UnityEngine.Random.Range(3, 13);
		if (questLevel < 10)
		{
			// The remapped upper bound gets +1 so that the remapped value itself can be drawn.
			totalCount = UnityEngine.Random.Range(3, (int)Utils.RemapValue(questLevel, 1f, 10f, 3f, 10f) + 1);
		}
		int groupCount = 1;
		// FlipCoin is evaluated before the level test, so any random draw it makes happens at
		// every level; swapping the operands would change what a given seed produces.
		if (Utils.FlipCoin(0.33f) && questLevel >= 5)
		{
			groupCount++;
		}
		// A third group needs level 10 or higher and a second, independent 5% flip.
		if (Utils.FlipCoin(0.05f) && questLevel >= 10)
		{
			groupCount++;
		}
		// The enemy group chosen here also selects the name, description and message templates
		// below.
		enemyGroup = Utils.GetRandomPrimaryModelGroup(parent.GetDeterministicZoneType(), parent.GetDeterministicBunkerType());
		List<string> allQuestItemNames = MonoSingletonMultiScene<MapQuestManager>.instance.GetAllQuestItemNames(new string[] { enemyGroup });
		List<int> counts = Utils.DivideIntRandomly(totalCount, groupCount, 1, true);
		for (int i = 0; i < counts.Count; i++)
		{
			// Checked before every pick, so an empty list for the enemy group falls back to the
			// generic item names.
			if (allQuestItemNames.Count == 0)
			{
				allQuestItemNames.AddRange(MonoSingletonMultiScene<MapQuestManager>.instance.GetAllQuestItemNames(new string[] { "generic" }));
			}
			string itemName = allQuestItemNames.GetRandom(true);
			Collectibles.Add(new KeyValuePair<string, int>(itemName, counts[i]));
		}
		MapQuestType mapQuestType = data.quest.mapQuestType;
		questName = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestName(mapQuestType, enemyGroup);
		questName = questName.Replace("%map%", parent.targetName);
		questDescription = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestDescription(mapQuestType, enemyGroup);
		questDescription = questDescription.Replace("%map%", parent.targetName);
		// %loot% must be replaced after the loop, because the text is built from Collectibles.
		questDescription = questDescription.Replace("%loot%", GetCollectibleItemsString());
		// Each Replace argument is evaluated even when the token is absent, so these random word
		// calls always run, and the description and the completion message each get their own
		// draws.
		questDescription = questDescription.Replace("%noun%", Utils.GetRandomNoun());
		questDescription = questDescription.Replace("%verb%", Utils.GetRandomVerb());
		questDescription = questDescription.Replace("%tech%", Utils.GetRandomTech());
		questDescription = questDescription.Replace("%adjective%", Utils.GetRandomAdjective());
		questCompletionMessage = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestCompletionMessage(mapQuestType, enemyGroup);
		questCompletionMessage = questCompletionMessage.Replace("%map%", parent.targetName);
		questCompletionMessage = questCompletionMessage.Replace("%noun%", Utils.GetRandomNoun());
		questCompletionMessage = questCompletionMessage.Replace("%verb%", Utils.GetRandomVerb());
		questCompletionMessage = questCompletionMessage.Replace("%tech%", Utils.GetRandomTech());
		questCompletionMessage = questCompletionMessage.Replace("%adjective%", Utils.GetRandomAdjective());
	}

	private void InitRandomCollectSamplesQuest()
	{
		MapQuestType mapQuestType = data.quest.mapQuestType;
		// The clamp limits the exclusive maximum to 3–10: a level of 3 or less gives Range(3, 3),
		// which returns 3; level 7 gives 3 to 6; level 10 or more gives 3 to 9.
		int totalCount = UnityEngine.Random.Range(3, UnityEngine.Mathf.Clamp(questLevel, 3, 10));
		int groupCount = 1;
		if (Utils.FlipCoin(0.33f) && questLevel >= 5)
		{
			groupCount++;
		}
		if (Utils.FlipCoin(0.05f) && questLevel >= 10)
		{
			groupCount++;
		}
		// Fetched once so that every sample of this quest uses the same zone and bunker type.
		OutsideZoneType deterministicZoneType = parent.GetDeterministicZoneType();
		InsideRoomType deterministicBunkerType = parent.GetDeterministicBunkerType();
		List<MapQuestManager.EnvironmentSampleDefinition> definitions = MonoSingletonMultiScene<MapQuestManager>.instance.GetValidEnvironmentSampleDefinitions(deterministicZoneType, deterministicBunkerType);
		List<int> counts = Utils.DivideIntRandomly(totalCount, groupCount, 1, true);
		int nextIndex = 0;
		for (int i = 0; i < counts.Count; i++)
		{
			if (definitions.Count == 0)
			{
				// The fallback asks for definitions with numTypes and any, the values this method
				// also treats as "any zone" and "any room".
				definitions.AddRange(MonoSingletonMultiScene<MapQuestManager>.instance.GetValidEnvironmentSampleDefinitions(OutsideZoneType.numTypes, InsideRoomType.any));
			}
			MapQuestManager.EnvironmentSampleDefinition definition = definitions.GetRandom(true);
			Collectibles.Add(new KeyValuePair<string, int>(definition.name, counts[i]));
			// Each unit of a group's count becomes its own RealCollectibles entry with the
			// definition's name and prefab.
			for (int j = 0; j < counts[i]; j++)
			{
				MapTargetCollectible mapTargetCollectible = new MapTargetCollectible();
				mapTargetCollectible.ItemName = definition.name;
				mapTargetCollectible.PrefabName = definition.prefabName;
				mapTargetCollectible.Collected = false;
				mapTargetCollectible.instantiatedSample = null;
				mapTargetCollectible.index = nextIndex++;
				if (definition.insideRoomTypes.Count > 0)
				{
					// Room type: a definition allowing any room keeps any, a single listed room is
					// used as is, and several listed rooms resolve to the map's bunker type.
					if (definition.insideRoomTypes.Contains(InsideRoomType.any))
					{
						mapTargetCollectible.insideRoomType = InsideRoomType.any;
					}
					else if (definition.insideRoomTypes.Count == 1)
					{
						mapTargetCollectible.insideRoomType = definition.insideRoomTypes[0];
					}
					else
					{
						mapTargetCollectible.insideRoomType = deterministicBunkerType;
					}
				}
				else
				{
					mapTargetCollectible.insideRoomType = null;
				}
				if (definition.outsideZoneTypes.Count > 0)
				{
					// Zone type: numTypes in the definition's list is kept as the wildcard; any
					// other non-empty list resolves to the map's zone type.
					if (definition.outsideZoneTypes.Contains(OutsideZoneType.numTypes))
					{
						mapTargetCollectible.outsideZoneType = OutsideZoneType.numTypes;
					}
					else
					{
						mapTargetCollectible.outsideZoneType = deterministicZoneType;
					}
				}
				else
				{
					mapTargetCollectible.outsideZoneType = null;
				}
				RealCollectibles.Add(mapTargetCollectible);
			}
		}
		questName = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestName(mapQuestType, enemyGroup);
		questName = questName.Replace("%map%", parent.targetName);
		questDescription = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestDescription(mapQuestType, enemyGroup);
		questDescription = questDescription.Replace("%map%", parent.targetName);
		questDescription = questDescription.Replace("%loot%", GetCollectibleItemsString());
		questDescription = questDescription.Replace("%noun%", Utils.GetRandomNoun());
		questDescription = questDescription.Replace("%verb%", Utils.GetRandomVerb());
		questDescription = questDescription.Replace("%tech%", Utils.GetRandomTech());
		questDescription = questDescription.Replace("%adjective%", Utils.GetRandomAdjective());
		questCompletionMessage = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestCompletionMessage(mapQuestType, enemyGroup);
		questCompletionMessage = questCompletionMessage.Replace("%map%", parent.targetName);
		questCompletionMessage = questCompletionMessage.Replace("%noun%", Utils.GetRandomNoun());
		questCompletionMessage = questCompletionMessage.Replace("%verb%", Utils.GetRandomVerb());
		questCompletionMessage = questCompletionMessage.Replace("%tech%", Utils.GetRandomTech());
		questCompletionMessage = questCompletionMessage.Replace("%adjective%", Utils.GetRandomAdjective());
	}

	private void InitRandomSurveyEnvironmentQuest()
	{
		enemyGroup = Utils.GetRandomPrimaryModelGroup(parent.GetDeterministicZoneType(), parent.GetDeterministicBunkerType());
		MapQuestType mapQuestType = data.quest.mapQuestType;
		questName = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestName(mapQuestType, enemyGroup);
		questName = questName.Replace("%map%", parent.targetName);
		questDescription = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestDescription(mapQuestType, enemyGroup);
		questDescription = questDescription.Replace("%map%", parent.targetName);
		// This path never assigns bountyTargetName, and String.Replace with a null replacement
		// removes the token.
		questDescription = questDescription.Replace("%bounty%", bountyTargetName);
		questDescription = questDescription.Replace("%noun%", Utils.GetRandomNoun());
		questDescription = questDescription.Replace("%verb%", Utils.GetRandomVerb());
		questDescription = questDescription.Replace("%tech%", Utils.GetRandomTech());
		questDescription = questDescription.Replace("%adjective%", Utils.GetRandomAdjective());
		questCompletionMessage = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestCompletionMessage(mapQuestType, enemyGroup);
		questCompletionMessage = questCompletionMessage.Replace("%map%", parent.targetName);
		questCompletionMessage = questCompletionMessage.Replace("%bounty%", bountyTargetName);
		questCompletionMessage = questCompletionMessage.Replace("%noun%", Utils.GetRandomNoun());
		questCompletionMessage = questCompletionMessage.Replace("%verb%", Utils.GetRandomVerb());
		questCompletionMessage = questCompletionMessage.Replace("%tech%", Utils.GetRandomTech());
		questCompletionMessage = questCompletionMessage.Replace("%adjective%", Utils.GetRandomAdjective());
		// Room count is drawn after all text is filled, from 3 to 7 since the maximum is
		// exclusive.
		numSurveyRooms = UnityEngine.Random.Range(3, 8);
	}

	/// <summary>
	/// Only picks the enemy group and fills text; no targets or counts are drawn here.
	/// </summary>
	private void InitRandomRescuePrisonersQuest()
	{
		enemyGroup = Utils.GetRandomPrimaryModelGroup(parent.GetDeterministicZoneType(), parent.GetDeterministicBunkerType());
		MapQuestType mapQuestType = data.quest.mapQuestType;
		questName = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestName(mapQuestType, enemyGroup);
		questName = questName.Replace("%map%", parent.targetName);
		questDescription = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestDescription(mapQuestType, enemyGroup);
		questDescription = questDescription.Replace("%map%", parent.targetName);
		questDescription = questDescription.Replace("%bounty%", bountyTargetName);
		questDescription = questDescription.Replace("%noun%", Utils.GetRandomNoun());
		questDescription = questDescription.Replace("%verb%", Utils.GetRandomVerb());
		questDescription = questDescription.Replace("%tech%", Utils.GetRandomTech());
		questDescription = questDescription.Replace("%adjective%", Utils.GetRandomAdjective());
		questCompletionMessage = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestCompletionMessage(mapQuestType, enemyGroup);
		questCompletionMessage = questCompletionMessage.Replace("%map%", parent.targetName);
		questCompletionMessage = questCompletionMessage.Replace("%bounty%", bountyTargetName);
		questCompletionMessage = questCompletionMessage.Replace("%noun%", Utils.GetRandomNoun());
		questCompletionMessage = questCompletionMessage.Replace("%verb%", Utils.GetRandomVerb());
		questCompletionMessage = questCompletionMessage.Replace("%tech%", Utils.GetRandomTech());
		questCompletionMessage = questCompletionMessage.Replace("%adjective%", Utils.GetRandomAdjective());
	}

	private void InitRandomKillEnemiesQuest()
	{
		enemyGroup = Utils.GetRandomPrimaryModelGroup(parent.GetDeterministicZoneType(), parent.GetDeterministicBunkerType());
		MapQuestType mapQuestType = data.quest.mapQuestType;
		questName = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestName(mapQuestType, enemyGroup);
		questName = questName.Replace("%map%", parent.targetName);
		questDescription = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestDescription(mapQuestType, enemyGroup);
		questDescription = questDescription.Replace("%map%", parent.targetName);
		questDescription = questDescription.Replace("%bounty%", bountyTargetName);
		questDescription = questDescription.Replace("%noun%", Utils.GetRandomNoun());
		questDescription = questDescription.Replace("%verb%", Utils.GetRandomVerb());
		questDescription = questDescription.Replace("%tech%", Utils.GetRandomTech());
		questDescription = questDescription.Replace("%adjective%", Utils.GetRandomAdjective());
		questCompletionMessage = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestCompletionMessage(mapQuestType, enemyGroup);
		questCompletionMessage = questCompletionMessage.Replace("%map%", parent.targetName);
		questCompletionMessage = questCompletionMessage.Replace("%bounty%", bountyTargetName);
		questCompletionMessage = questCompletionMessage.Replace("%noun%", Utils.GetRandomNoun());
		questCompletionMessage = questCompletionMessage.Replace("%verb%", Utils.GetRandomVerb());
		questCompletionMessage = questCompletionMessage.Replace("%tech%", Utils.GetRandomTech());
		questCompletionMessage = questCompletionMessage.Replace("%adjective%", Utils.GetRandomAdjective());
		List<string> modelNames = EntityModelManager.instance.GetModelNames(enemyGroup);
		List<EntityStats> validTypeStats = new List<EntityStats>();
		// Number of distinct enemy types wanted, 1 to 3.
		int targetTypeCount = UnityEngine.Random.Range(1, 4);
		// A zero initial danger level on the parent is replaced by the larger of its danger level
		// and the crew level; this writes to the parent, so later credit and XP results use the
		// new value.
		if (parent.mapGenerationInitialDangerLevel == 0)
		{
			parent.mapGenerationInitialDangerLevel = UnityEngine.Mathf.Max(parent.dangerLevel, Singleton<CrewManager>.instance.GetCrewLevel());
		}
		// Keeps only the group's models that have stats, a minimum level no higher than the
		// initial danger level and random spawning turned on.
		modelNames.ForEach(delegate(string x)
		{
			EntityStats entityStats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(x);
			if (entityStats != null && entityStats.minLevel <= parent.mapGenerationInitialDangerLevel && entityStats.randomSpawn)
			{
				validTypeStats.Add(entityStats);
			}
		});
		killTargets = new List<Extensions.Tuple<EntityStats, int, int>>();
		float dangerBudget = 30f;
		switch (targetTypeCount)
		{
		// A single type takes the first random candidate costing under 15, half of the 30 budget,
		// and gets as many kills as fit, rounded down: cost 4 gives 30 / 4 = 7 kills.
		case 1:
		default:
			dangerBudget = 30f;
			while (validTypeStats.Count > 0)
			{
				EntityStats candidate = validTypeStats.GetRandom(true);
				if (candidate.dangerCost < 0.5f * dangerBudget)
				{
					int count = (int)(dangerBudget / candidate.dangerCost);
					killTargets.Add(new Extensions.Tuple<EntityStats, int, int>(candidate, count, 0));
					break;
				}
			}
			break;
		case 2:
		case 3:
			dangerBudget = 50f;
			while (validTypeStats.Count > 0)
			{
				EntityStats candidateStats = validTypeStats.GetRandom(true);
				// Each type's share is the remaining budget split by the type count, minus the
				// number of targets already chosen. Example with 2 types: the first share is 25,
				// and a cost-5 enemy gets 5 kills, leaving 25. The next share is 12.5 − 1 = 11.5,
				// so a cost-5 enemy gets 2 kills.
				float budgetShare = dangerBudget / (float)targetTypeCount - (float)killTargets.Count;
				if (candidateStats.dangerCost < 0.5f * budgetShare)
				{
					int targetCount = (int)(budgetShare / candidateStats.dangerCost);
					killTargets.Add(new Extensions.Tuple<EntityStats, int, int>(candidateStats, targetCount, 0));
					// The budget drops by what was actually spent, so later types get smaller
					// shares.
					dangerBudget -= (float)targetCount * candidateStats.dangerCost;
					// The loop exits once enough types are chosen or the candidate list is empty.
					if (killTargets.Count == targetTypeCount)
					{
						break;
					}
				}
			}
			break;
		}
		// When no candidate qualifies, one enemy of a random model in the group becomes the
		// target, with a count of 1 and no level or spawn check.
		if (killTargets.Count == 0)
		{
			UnityEngine.Debug.Log("No suitable spawn entity was found for quest! Using fallback");
			string fallbackModelName = modelNames.GetRandom(false);
			EntityStats fallbackStats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(fallbackModelName);
			killTargets.Add(new Extensions.Tuple<EntityStats, int, int>(fallbackStats, 1, 0));
		}
	}

	private void InitRandomKillBountyQuest()
	{
		enemyGroup = Utils.GetRandomPrimaryModelGroup(parent.GetDeterministicZoneType(), parent.GetDeterministicBunkerType());
		MapQuestType mapQuestType = data.quest.mapQuestType;
		// The bounty name is drawn before any text, so %bounty% can be filled in the name as well
		// as in the description and the completion message.
		bountyTargetName = Utils.GetRandomBountyName();
		questName = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestName(mapQuestType, enemyGroup);
		questName = questName.Replace("%map%", parent.targetName);
		questName = questName.Replace("%bounty%", bountyTargetName);
		questDescription = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestDescription(mapQuestType, enemyGroup);
		questDescription = questDescription.Replace("%map%", parent.targetName);
		questDescription = questDescription.Replace("%bounty%", bountyTargetName);
		questDescription = questDescription.Replace("%noun%", Utils.GetRandomNoun());
		questDescription = questDescription.Replace("%verb%", Utils.GetRandomVerb());
		questDescription = questDescription.Replace("%tech%", Utils.GetRandomTech());
		questDescription = questDescription.Replace("%adjective%", Utils.GetRandomAdjective());
		questCompletionMessage = MonoSingletonMultiScene<MapQuestManager>.instance.GetRandomQuestCompletionMessage(mapQuestType, enemyGroup);
		questCompletionMessage = questCompletionMessage.Replace("%map%", parent.targetName);
		questCompletionMessage = questCompletionMessage.Replace("%bounty%", bountyTargetName);
		questCompletionMessage = questCompletionMessage.Replace("%noun%", Utils.GetRandomNoun());
		questCompletionMessage = questCompletionMessage.Replace("%verb%", Utils.GetRandomVerb());
		questCompletionMessage = questCompletionMessage.Replace("%tech%", Utils.GetRandomTech());
		questCompletionMessage = questCompletionMessage.Replace("%adjective%", Utils.GetRandomAdjective());
	}

	/// <summary>
	/// Enum.Parse throws when the string isn't a Faction member name.
	/// </summary>
	private Faction GetFactionFromEnemyOrGroupName(string enemyType)
	{
		return (Faction)(int)Enum.Parse(typeof(Faction), enemyType);
	}

	/// <summary>
	/// Joins the pluralized collectible names: one name alone, two as "A and B", three or more as
	/// "A, B and C" with no comma before "and". An empty list gives the empty string.
	/// </summary>
	private string GetCollectibleItemsString()
	{
		string collectiblesText = string.Empty;
		if (Collectibles.Count == 1)
		{
			return Utils.PluralizeNoun(Collectibles[0].Key);
		}
		if (Collectibles.Count == 2)
		{
			return string.Format("{0} and {1}", Utils.PluralizeNoun(Collectibles[0].Key), Utils.PluralizeNoun(Collectibles[1].Key));
		}
		for (int i = 0; i < Collectibles.Count; i++)
		{
			if (i == 0)
			{
				collectiblesText += Utils.PluralizeNoun(Collectibles[i].Key);
			}
			else if (i == Collectibles.Count - 1)
			{
				collectiblesText = collectiblesText + " and " + Utils.PluralizeNoun(Collectibles[i].Key);
			}
			else
			{
				collectiblesText = collectiblesText + ", " + Utils.PluralizeNoun(Collectibles[i].Key);
			}
		}
		return collectiblesText;
	}

	/// <summary>
	/// Clears completion and every sample's collected flag only; collected counts, targets and the
	/// recent flag keep their values, and the galaxy map's recent list isn't touched.
	/// </summary>
	public void ResetState()
	{
		isCompleted = false;
		RealCollectibles.ForEach(delegate(MapTargetCollectible x)
		{
			x.Collected = false;
		});
	}
}
