/*
 * Loads event definitions from XML into two lookup tables and hands them out by name or by numeric
 * identifier. For each <event> element, ParseXml reads its settings and nested lists, then
 * registers the result only if its name is new and its data validates. ParseEventActionList,
 * ParseFork, ParseAction and ParseCondition turn nested XML into action lists, weighted forks,
 * actions and conditions, and they call one another recursively for cutscenes and fork options.
 * After the base load, LoadFiles removes every event whose prerequisites or chain can't be
 * resolved, from both tables together. The only shared state is the pair of dictionaries, which
 * Awake creates before any parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using Extensions;

/// <summary>
/// Singleton-style data handler that turns event XML into EventData objects; the generic argument
/// to DataHandler names this class itself.
/// </summary>
public class EventHandler : DataHandler<EventHandler> {

	/// <summary>
	/// Primary table keyed by the &lt;name&gt; text of each event. It and eventIdentifiers must
	/// always hold the same set of events: ParseXml adds to both, and LoadFiles removes from both.
	/// </summary>
	Dictionary<string, EventData> eventList;
	/// <summary>
	/// Secondary table keyed by EventData.identifier. A new event is rejected if its identifier is
	/// already present, even when its name differs.
	/// </summary>
	Dictionary<int, EventData> eventIdentifiers;

	/// <summary>
	/// Set from each &lt;name&gt; element while ParseXml runs, so once parsing ends it holds the
	/// last name read.
	/// </summary>
	string currentlyParsedEvent = null;

	#region Properties

	/// <summary>
	/// Returns the live dictionary rather than a copy. A caller that adds or removes through it
	/// updates eventList only, which leaves eventIdentifiers and FindEvent(int) out of step.
	/// </summary>
	public Dictionary<string, EventData> EventList { get{ return eventList; } }

	#endregion

	/// <summary>
	/// base.Awake runs first, then both tables are created. The tables must exist before any file
	/// is parsed, because ParseXml reads and writes them with no null checks.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		eventList = new Dictionary<string, EventData>();
		eventIdentifiers = new Dictionary<int, EventData>();
	}

	/// <summary>
	/// Runs the base loading first so that every event is registered, then prunes the events whose
	/// prerequisites or chained events can't be resolved against the loaded set.
	/// </summary>
	public override void LoadFiles()
	{
		base.LoadFiles();

		// Removals are collected first because removing from a Dictionary while a foreach walks it
		// throws InvalidOperationException.
		List<EventData> removableEvents = new List<EventData>();
		foreach(KeyValuePair<string, EventData> currentEvent in eventList)
		{
			// A false result logs a warning, and the event is removed below. The check runs only
			// once, so if an event is removed here, another event that needs it has already passed
			// its own check.
			if (!currentEvent.Value.FindPrerequisites()) {
				removableEvents.Add(currentEvent.Value);
				Debug.LogWarning("[EventHandler] Could not find all prerequisites or the rest of the event chain for '" + currentEvent.Value.name + "', removing it from the list");
			}
		}

		// Removes each pruned event from both tables using its own name and identifier, which
		// keeps the two tables in step.
		foreach (EventData eventData in removableEvents) {
			eventList.Remove(eventData.name);
			eventIdentifiers.Remove(eventData.identifier);
		}
	}

	/// <summary>
	/// Each &lt;event&gt; element becomes one EventData. Child elements are read in document order.
	/// Single-valued parts such as cutscene, completed, hint and quest keep only the last
	/// occurrence, while stages, end lists, global triggers and rewards accumulate.
	/// </summary>
	protected override void ParseXml(XmlDocument xmlDoc, string fileName)
	{
		// GetElementsByTagName matches <event> elements at any depth, in document order, not only
		// the direct children of the root.
		XmlNodeList itemList = xmlDoc.GetElementsByTagName("event");
		if(itemList != null)
		{
			foreach(XmlNode itemNode in itemList)
			{
				// Data to fill
				XmlNodeList contentList = itemNode.ChildNodes;
				// Stays null if the event has no <name> child. Such an event is built anyway but
				// fails the registration check below.
				string eventName = null;
				List<string> prerequisites = new List<string>();
				List<string> chainedEvents = new List<string>();
				// Defaults that apply when a tag is absent: no danger threshold, a level range of
				// 0 to 100, and no level matching.
				float minDanger = 0.0f;
				int minLevel = 0;
				int maxLevel = 100;
				bool matchLevel = false;
				// unique becomes true whenever a <unique> tag is present, while actuallyUnique
				// needs an explicit nonzero actuallyUnique attribute on that tag.
				bool unique = false;
				bool actuallyUnique = false;
				bool oncePerMap = false;

				// Parsed nodes
				EventActionList actionList = new EventActionList ();
				// Both scenes stay null unless a <cutscene> or <completed> tag appears. A second
				// tag of either kind replaces the first.
				EventActionList cutscene = null;
				EventActionList gameOverScene = null;
				List<EventActionList> stages = new List<EventActionList>();
				// Gathers the conditions from every <wait> tag, and the actions of a deprecated
				// <endscene>, into one list that is appended to endScenes only after all children
				// have been read.
				EventActionList waitStage = new EventActionList ();
				List<EventActionList> endScenes = new List<EventActionList>();
				List<EventGlobalTrigger> globalTriggers = new List<EventGlobalTrigger>();
				List<EventReward> rewards = new List<EventReward> ();
				List<EventCondition> unlockConditions = new List<EventCondition> ();

				// Stays null unless a <quest> tag produces a quest; see the creation rule after
				// the quest children are read.
				EventQuest quest = null;

				EventHint initialHint = null;

				// Gather all the event setup
				foreach( XmlNode content in contentList )
				{
					// The name is also used in the quest and endscene warnings below. If <name>
					// comes after those tags, the warnings print an empty name because eventName
					// is still null.
					if( content.Name == "name" )
					{
						eventName = content.InnerText;
						currentlyParsedEvent = eventName;
					}
					else if( content.Name == "prerequisite" )
					{
						// Prerequisite names are kept as plain strings here. They are resolved
						// later, by FindPrerequisites in LoadFiles.
						prerequisites.Add( content.InnerText );
					}
					else if( content.Name == "unique" )
					{
						// unique events are not repeatable
						foreach(XmlAttribute currentAttribute in content.Attributes)
						{
							// int.Parse throws FormatException on anything but an integer, so
							// actuallyUnique="true" fails; "1" or any nonzero integer means true.
							if(currentAttribute.Name == "actuallyUnique")
							{
								actuallyUnique = int.Parse(currentAttribute.InnerText) != 0;
							}
						}

						// Chained events are only read from inside <unique>, so an event without a
						// <unique> tag always gets a null chain list.
						foreach( XmlNode childContent in content.ChildNodes )
						{
							if( childContent.Name == "chain" )
							{
								chainedEvents.Add( childContent.InnerText );
							}
						}
						// Set after the attribute and chain loops, so a bare <unique/> with no
						// attributes or children still marks the event unique.
						unique = true;
					}
					else if (content.Name == "oncePerMap") {
						// these events can repeat, but only once per map
						oncePerMap = int.Parse(content.InnerText) != 0;
					}
					else if( content.Name == "minDanger" )
					{
						// float.Parse without a culture argument uses the current culture's
						// decimal separator. The same holds for every float attribute below except
						// fork weights.
						minDanger = float.Parse( content.InnerText );
					}
					else if( content.Name == "minLevel" )
					{
						// minLevel and maxLevel are stored as given; nothing here checks that
						// minLevel is at most maxLevel.
						minLevel = int.Parse( content.InnerText );
					}
					else if( content.Name == "maxLevel" )
					{
						maxLevel = int.Parse( content.InnerText );
					}
					else if( content.Name == "matchPlayerLevel" )
					{
						// Any nonzero integer enables matchLevel, for example "1" or "2"; "0" or
						// an absent tag leaves it off.
						matchLevel = int.Parse( content.InnerText ) != 0;
					}
					else if(content.Name == "requirement" ) {
						// A requirement is parsed like any other condition. Unknown condition
						// keywords return null and are dropped without a warning.
						EventCondition requiredCondition = ParseCondition(content);
						if (requiredCondition != null) {
							unlockConditions.Add (requiredCondition);
						}
					}
					else if( content.Name == "fork" )
					{
						// A fork with no usable options comes back null and is skipped, so an
						// empty <fork> leaves no trace in the action list.
						EventFork fork = ParseFork( content );
						if( fork != null )
						{
							actionList.AddFork( fork );
						}
					}
					else if( content.Name == "action" )
					{
						// Top-level <action>, <trigger> and <fork> tags all go into the main
						// action list, in document order within their own kinds.
						EventAction action = ParseAction( content );
						if( action != null )
						{
							actionList.AddAction( action );
						}
					}
					else if( content.Name == "trigger" )
					{
						// Top-level conditions use the tag name <trigger>, whereas nested lists in
						// ParseEventActionList use <condition>.
						EventCondition condition = ParseCondition( content );
						if( condition != null )
						{
							actionList.AddCondition( condition );
						}
					}
					else if( content.Name == "wait" )
					{
						// Each <wait> adds one condition to the shared wait stage; several <wait>
						// tags stack into the same list.
						EventCondition endCondition = ParseCondition( content );
						if( endCondition != null )
						{
							waitStage.AddCondition( endCondition );
						}
					}
					else if( content.Name == "hint" )
					{
						// The hint text is the element's whole InnerText, including the text of
						// any child elements.
						string message = content.InnerText;
						int distance = 1;
						EventHint.Type type = EventHint.Type.dialogue;

						// See if we need to instruct the player more on what to do
						foreach(XmlAttribute currentAttribute in content.Attributes)
						{
							if(currentAttribute.Name == "type")
							{
								// Only "event" and "generate" change the type; any other value, or
								// no type attribute, keeps dialogue.
								if(currentAttribute.InnerText == "event")
									type = EventHint.Type.subEvent;
								else if(currentAttribute.InnerText == "generate")
									type = EventHint.Type.generate;
							}
							else if(currentAttribute.Name == "distance")
							{
								// Defaults to 1 when the attribute is absent.
								distance = int.Parse(currentAttribute.InnerText);
							}
						}

						// A later <hint> replaces an earlier one, since only one initial hint is
						// kept.
						initialHint = new EventHint(type, message, distance);
					}
					else if( content.Name == "quest" )
					{
						// Per-quest defaults; resetSubEvents starts true, so sub-events reset
						// unless resetSubEvents="0" is given.
						string questName = null;
						string questDescription = null;
						string completionMessage = null;
						bool mapQuest = false;
						bool resetSubEvents = true;
						int baseCredits = 0;
						int baseExperience = 0;
						string rewardTable = null;
						MapQuestType questType = MapQuestType.none;
						bool randomize = false;

						// Elements reached by name always cast to XmlElement, which gives access
						// to HasAttribute and GetAttribute.
						XmlElement xmlContent = content as XmlElement;

						// bool.Parse accepts only "true" or "false" in any letter case, unlike the
						// 0/1 integer flags used elsewhere in a quest.
						if(xmlContent.HasAttribute("randomize"))
							randomize = bool.Parse(xmlContent.GetAttribute("randomize"));

						List<EventQuest.Requirement> questRequirements = new List<EventQuest.Requirement>();
						List<EventQuest.Collectible> questCollectibles = new List<EventQuest.Collectible>();

						// Gather all the quest setup
						foreach( XmlNode questContent in content.ChildNodes )
						{
							if( questContent.Name == "name" )
							{
								questName = questContent.InnerText;
							}
							else if(questContent.Name == "questType") {
								// Enum.Parse is case-sensitive here and throws ArgumentException
								// for a name MapQuestType does not define.
								questType = (MapQuestType) System.Enum.Parse(typeof(MapQuestType), questContent.InnerText);
							}
							else if( questContent.Name == "description" )
							{
								questDescription = questContent.InnerText;
							}
							else if( questContent.Name == "completionMessage" )
							{
								completionMessage = questContent.InnerText;
							}
							else if( questContent.Name == "baseExp" )
							{
								baseExperience = int.Parse( questContent.InnerText );
							}
							else if( questContent.Name == "baseCredits" )
							{
								baseCredits = int.Parse( questContent.InnerText );
							}
							else if(questContent.Name == "rewardTableName") {
								rewardTable = questContent.InnerText;
							}
							else if(questContent.Name == "mapQuest")
							{
								// Integer flag: "1" gives a map quest, "0" or absence does not.
								mapQuest = int.Parse(questContent.InnerText) != 0;
							}
							else if(questContent.Name == "resetSubEvents")
							{
								// Only an explicit "0" turns resetting off; the default stays
								// true.
								resetSubEvents = int.Parse(questContent.InnerText) != 0;
							}
							else if( questContent.Name == "requires" )
							{
								// Defaults for one quest requirement: exactly one room, distance
								// 0, no room type or target group, and an empty bunker-type list.
								int minRooms = 1;
								int maxRooms = 1;
								int distance = 0;

								RoomType questRoomRequirementType = RoomType.notSet;
								List<InsideRoomType> questRoomRequirementBunkerTypes = new List<InsideRoomType>();
								string questTargetGroup = null;

								foreach(XmlAttribute currentAttribute in questContent.Attributes)
								{
									if(currentAttribute.Name == "roomType")
									{
										// roomType stays RoomType.notSet when the attribute is
										// absent.
										questRoomRequirementType = Utils.ParseEnum(currentAttribute.InnerText, RoomType.room);
									}
									else if(currentAttribute.Name == "bunkerType")
									{
										// Fills the list in place from the attribute text; the
										// list starts empty for each <requires>.
										Utils.ParseEnumList(currentAttribute.InnerText, questRoomRequirementBunkerTypes);
									}
									else if(currentAttribute.Name == "minRooms")
									{
										minRooms = int.Parse(currentAttribute.InnerText);
									}
									else if(currentAttribute.Name == "maxRooms")
									{
										maxRooms = int.Parse(currentAttribute.InnerText);
									}
									else if(currentAttribute.Name == "distance")
									{
										distance = int.Parse(currentAttribute.InnerText);
									}
									else if(currentAttribute.Name == "enemyGroup")
									{
										questTargetGroup = currentAttribute.InnerText;
									}
								}

								// The required event is looked up in eventList at this moment, so
								// it must be defined earlier: before this event in the same file,
								// or in a file loaded before it. A later definition is not found
								// and only produces the warning below.
								if( eventList.ContainsKey( questContent.InnerText ) )
								{
									questRequirements.Add( new EventQuest.Requirement( eventList[ questContent.InnerText ], questRoomRequirementType, questRoomRequirementBunkerTypes, minRooms, maxRooms, distance, questTargetGroup ) );
								}
								else
								{
									// A missing required event is skipped, but the quest is still
									// built from its other requirements.
									Debug.LogWarning( "[EventHandler] Missing definition for event '" + questContent.InnerText + "' required by quest '" + eventName + "'!" );
								}
							}
							else if(questContent.Name == "collectibleItem")
							{
								string itemName = questContent.InnerText;
								// Both counts start at 0 and are bytes, so byte.Parse throws
								// OverflowException for values above 255 or below 0.
								byte count = 0;
								byte maxCount = 0;
								string enemyType = null;

								foreach(XmlAttribute currentAttribute in questContent.Attributes)
								{
									// Attributes are applied in document order. count="3"
									// maxCount="5" gives 3 and 5, but maxCount="5" count="3" gives
									// 3 and 3, because count overwrites both values.
									if(currentAttribute.Name == "count")
									{
										count = byte.Parse(currentAttribute.InnerText);
										maxCount = count;
									}
									else if(currentAttribute.Name == "minCount")
									{
										count = byte.Parse(currentAttribute.InnerText);
									}
									else if(currentAttribute.Name == "maxCount")
									{
										maxCount = byte.Parse(currentAttribute.InnerText);
									}
									else if(currentAttribute.Name == "enemyType")
									{
										// Reads Value rather than InnerText; for an attribute the
										// two return the same text.
										enemyType = currentAttribute.Value;
									}
								}

								// An entry needs an item name or an enemy type. The continue only
								// skips this collectible; the other quest children are still read.
								if(string.IsNullOrEmpty(itemName) && string.IsNullOrEmpty(enemyType))
								{
									Debug.LogWarning( "[EventHandler] Invalid collectible item '" + itemName + "' required by quest '" + eventName + "'!" );
									continue;
								}

								questCollectibles.Add(new EventQuest.Collectible(itemName, count, maxCount, enemyType));
							}
						}

						// A quest is created only if it has a name or randomize is true. Otherwise
						// the requirements and collectibles gathered above are discarded without a
						// warning.
						if (!string.IsNullOrEmpty(questName) || randomize)
						{
							quest = new EventQuest(questName, questDescription, completionMessage, mapQuest, randomize, questType, baseExperience, baseCredits, rewardTable, resetSubEvents);
							foreach (EventQuest.Requirement questRequirement in questRequirements)
							{
								quest.AddRequirement(questRequirement);
							}
							foreach (EventQuest.Collectible questCollectible in questCollectibles)
							{
								quest.AddCollectible(questCollectible);
							}
						}
					}
					else if(content.Name == "cutscene") {
						// controls="1" makes ParseEventActionList put a toggle-controls action at
						// the start of the cutscene list.
						bool allowControlsDuringCutscene = false;
						foreach(XmlAttribute currentAttribute in content.Attributes)
						{
							if(currentAttribute.Name == "controls")
							{
								allowControlsDuringCutscene = int.Parse(currentAttribute.InnerText) != 0;
							}
						}
						// Parsed as cinematic; a later <cutscene> tag replaces this one.
						EventActionList scene = ParseEventActionList(content, true, allowControlsDuringCutscene);
						cutscene = scene;
					}
					else if(content.Name == "endscene") {
						// Note: deprecated. Use end tags instead.
						EventActionList scene = ParseEventActionList(content, true);
						// The deprecated <endscene> only contributes when it has actions; the
						// deprecation warning below is logged either way.
						if (scene.actions.Count > 0) {
							waitStage.CopyFrom(scene);
						}
						Debug.LogWarning("[EventHandler] Event '" + eventName + "' is using a deprecated <endscene> tag. Please use <end> instead.");
					}
					else if(content.Name == "stage") {
						// Stages keep document order; each <stage> is one action list.
						EventActionList stage = ParseEventActionList(content);
						stages.Add(stage);
					}
					else if(content.Name == "globaltrigger") {
						// The trigger's action list is parsed from its children, and its name
						// comes from the name attribute.
						EventActionList triggerActionList = ParseEventActionList(content);
						string triggerName = string.Empty;
						foreach(XmlAttribute currentAttribute in content.Attributes)
						{
							if(currentAttribute.Name == "name")
							{
								triggerName = currentAttribute.InnerText;
								// Stops at the first name attribute; the trigger keeps an empty
								// name if there is none.
								break;
							}
						}
						globalTriggers.Add(new EventGlobalTrigger(triggerName, triggerActionList));
					}
					else if( content.Name == "rewards" )
					{
						// Only direct children are examined; text, comments and elements other
						// than <reward> are skipped.
						foreach(XmlNode rewardNode in content.ChildNodes)
						{
							// The node-type test also drops whitespace and comment nodes, whose
							// names never equal "reward".
							if(rewardNode.NodeType != XmlNodeType.Element || rewardNode.Name != "reward")
							{continue;}

							// The reward's action list is parsed before the attributes are
							// checked, so a reward without a name or description is still parsed
							// and then thrown away.
							EventActionList rewardActionList = ParseEventActionList(rewardNode);
							string rewardDescription = null;
							string rewardName = null;
							float rewardCost = 0;
							foreach(XmlAttribute currentAttribute in rewardNode.Attributes)
							{
								if(currentAttribute.Name == "name")
								{
									rewardName = currentAttribute.InnerText;
								}
								else if(currentAttribute.Name == "description")
								{
									rewardDescription = currentAttribute.InnerText;
								}
								else if(currentAttribute.Name == "cost")
								{
									// Cost defaults to 0 and is parsed with the current culture.
									rewardCost = float.Parse(currentAttribute.InnerText);
								}
							}
							// A reward is dropped, with no warning, if its name or description is
							// missing or empty.
							if(!string.IsNullOrEmpty(rewardName) && !string.IsNullOrEmpty(rewardDescription))
							{
								rewards.Add(new EventReward(rewardName, rewardDescription, rewardCost, rewardActionList));
							}
						}
					}
					else if( content.Name == "end" )
					{
						// Each <end> adds one cinematic end list, in document order and ahead of
						// the wait stage.
						EventActionList endScene = ParseEventActionList(content, true);
						endScenes.Add(endScene);
					}
					else if( content.Name == "completed" )
					{
						// A later <completed> tag replaces an earlier one.
						EventActionList gameOverList = ParseEventActionList( content, true );
						gameOverScene = gameOverList;
					}
				}
				// Add the wait stage to the end scenes if it has any conditions
				if (waitStage.conditions.Count > 0) {
					// Appended after all <end> lists, so the wait stage is always last in
					// endScenes.
					endScenes.Add (waitStage);
				}

				// Empty prerequisite and chain lists are passed as null rather than as empty
				// lists. The EventData is built before validation, even if it is then rejected.
				EventData eventData = new EventData( eventName, prerequisites.Count > 0 ? prerequisites : null, chainedEvents.Count > 0 ? chainedEvents : null, unique, actuallyUnique, oncePerMap, minDanger, minLevel, maxLevel, matchLevel, actionList, cutscene, gameOverScene, stages, endScenes, globalTriggers, rewards, unlockConditions, quest, initialHint );

				// Do some validation
				if( !string.IsNullOrEmpty( eventName ) && (!eventList.ContainsKey( eventName ) && !eventIdentifiers.ContainsKey( eventData.identifier ) && eventData.Validate() ) )
				{
					// Registered only if the name is non-empty, neither the name nor the
					// identifier is taken, and Validate passes. A rejected event is dropped
					// without a log, so the first definition of a duplicate name wins.
					eventList.Add( eventName, eventData );
					eventIdentifiers.Add ( eventData.identifier, eventData );
				}
			}
		}
	}

	/// <summary>
	/// Builds one action list from the child elements of any list-shaped node: actions, conditions,
	/// forks and nested cutscenes. It calls itself for nested cutscenes and is also called from
	/// ParseFork for each option.
	/// </summary>
	EventActionList ParseEventActionList(XmlNode listNode, bool parseAsCinematic = false, bool allowControlsDuringCutscene = false)
	{
		EventActionList actionList = new EventActionList ();
		XmlNodeList listContent = listNode.ChildNodes;

		// Both flags must be set. A top-level <cutscene controls="1"> or a stage's nested cutscene
		// thus starts by toggling controls on, ahead of all parsed children.
		if(parseAsCinematic && allowControlsDuringCutscene)
		{
			actionList.AddAction (new Action_ToggleCutsceneControls(true));
		}

		foreach( XmlNode content in listContent )
		{
			// Comment nodes are skipped explicitly; text nodes and unknown tags fall through every
			// branch and are ignored.
			if(content.NodeType == XmlNodeType.Comment)
			{continue;}

			// Here actions, conditions and forks are each appended in document order within their
			// own kind.
			if( content.Name == "action" )
			{
				EventAction action = ParseAction( content );
				// An unknown action keyword returns null and is dropped without a warning.
				if(action == null)
				{
					continue;
				}
				actionList.AddAction( action );
			}
			else if( content.Name == "condition" )
			{
				// Nested lists use the tag <condition>, whereas the event's top level uses
				// <trigger>.
				EventCondition condition = ParseCondition( content );
				if( condition != null )
				{
					actionList.AddCondition( condition );
				}
			}
			else if(content.Name == "fork") {
				// Forks can nest, since each option is parsed by this same method.
				EventFork fork = ParseFork(content);
				if (fork != null) {
					actionList.AddFork(fork);
				}
			}
			else if(content.Name == "cutscene") {
				// The controls flag is read separately for the nested cutscene, so it can differ
				// from the enclosing list's flag.
				bool allowControlsDuringStageCutscene = false;
				foreach(XmlAttribute currentAttribute in content.Attributes)
				{
					if(currentAttribute.Name == "controls")
					{
						allowControlsDuringStageCutscene = int.Parse(currentAttribute.InnerText) != 0;
					}
				}
				EventActionList stageCutscene = ParseEventActionList(content, true, allowControlsDuringStageCutscene);
				// An empty nested cutscene is dropped. With controls="1" the prepended toggle
				// counts as an action, so even a cutscene with no children is kept in that case.
				if (stageCutscene != null && stageCutscene.actions.Count > 0) {
					actionList.SetStageCutscene(stageCutscene);
				}
			}
		}
		// Never returns null, though the list may be empty; callers check actions.Count where that
		// matters.
		return actionList;
	}

	/// <summary>
	/// Builds a weighted choice between action lists, one per &lt;option&gt; child; it returns null
	/// when no option has any actions.
	/// </summary>
	EventFork ParseFork(XmlNode forkNode) {
		EventFork fork = new EventFork();
		XmlNodeList forkContent = forkNode.ChildNodes;
		foreach( XmlNode content in forkContent ) {
			// Skips comments and anything not named option, including text nodes.
			if (content.NodeType == XmlNodeType.Comment || content.Name != "option") {continue;}
			float weight = 0;
			foreach(XmlAttribute currentAttribute in content.Attributes)
			{
				if(currentAttribute.Name == "weight")
				{
					// Unlike the other float attributes here, weights parse with the invariant
					// culture, so "0.25" reads the same on every system locale. A missing weight
					// stays 0.
					weight = float.Parse(currentAttribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			EventActionList optionList = ParseEventActionList(content);
			// The weight is stored on the option's own action list before the list is checked for
			// emptiness.
			optionList.SetWeight(weight);

			// An option without actions is dropped, and its weight goes with it. For options
			// weighted 1, 3 and 2, where the second is empty, only 1 and 2 remain for the sums.
			if (optionList.actions.Count > 0) {
				fork.AddOption(optionList);
			}
		}

		// Runs over the kept options even when none are left; the null return below happens
		// afterwards.
		fork.options.CalculateWeightSums();
		// A null result makes both callers skip the fork entirely.
		return fork.options.Count > 0 ? fork : null;
	}

	/// <summary>
	/// Maps an &lt;action&gt; element to an EventAction by exact match on its InnerText, reads that
	/// type's attributes, and then applies the shared chance, delay and ignoreWhenCompleted
	/// attributes. An unknown keyword returns null.
	/// </summary>
	EventAction ParseAction( XmlNode actionNode )
	{
		EventAction action = null;

		// The comparison is exact and untrimmed, and InnerText includes all descendant text, so a
		// keyword with surrounding whitespace or child elements matches no branch.
		if( actionNode.InnerText == "do_nothing" )
		{
			action = new Action_DoNothing();
		}
		else if( actionNode.InnerText == "spawn_entity" || actionNode.InnerText == "spawn_entities")
		{
			// Both keywords share one attribute set; spawn_entity differs only in forcing a count
			// of 1 below.
			string model = null;
			string modelGroup = null;
			float floorX = -1;
			float floorY = -1;
			float xOffset = 0;
			float yOffset = 0;
			string id = null;
			string idGroup = null;
			int minCount = 0;
			int maxCount = 0;
			int count = 0;
			string aiProfile = null;
			string aiGroup = null;
			bool npc = false;
			string spawnEffect = null;
			string entityName = null;
			// numTypes is kept when no hatchType attribute is given.
			RoomHatch.Type hatchType = RoomHatch.Type.numTypes;
			bool attacksOnlyWhenProvoked = false;
			bool dontRegisterAsThreat = false;
			bool disableOnStart = false;
			bool targetableBeforeTrigger = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "model")
				{
					model = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "modelGroup")
				{
					modelGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "floorX")
				{
					// -1 is kept for any floor coordinate whose attribute is absent, both here and
					// in the other spawn branches.
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "xOffset")
				{
					xOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "yOffset")
				{
					yOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "idGroup")
				{
					idGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "minCount")
				{
					minCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "maxCount")
				{
					maxCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "count")
				{
					count = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiGroup")
				{
					aiGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "npc")
				{
					npc = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "spawnEffect")
				{
					spawnEffect = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "name")
				{
					entityName = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "hatchType")
				{
					// Utils.ParseEnum receives RoomHatch.Type.any as its second argument, while
					// the default without the attribute remains numTypes.
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.any);
				}
				else if(currentAttribute.Name == "attacksOnlyWhenProvoked")
				{
					attacksOnlyWhenProvoked = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "dontRegisterAsThreat")
				{
					dontRegisterAsThreat = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "disableOnStart")
				{
					disableOnStart = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "targetableBeforeTrigger")
				{
					targetableBeforeTrigger = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			// Applied after the attribute loop, so count="5" on spawn_entity still ends up as 1.
			if (actionNode.InnerText == "spawn_entity") {
				count = 1;
			}

			// The arguments follow the constructor's own order, in which entityName comes before
			// spawnEffect, unlike the order of the local declarations.
			action = new Action_SpawnEntities( model, modelGroup, floorX, floorY, xOffset, yOffset, id, idGroup, minCount, maxCount, count, aiProfile, aiGroup, npc, entityName, spawnEffect, hatchType, attacksOnlyWhenProvoked, dontRegisterAsThreat, disableOnStart, targetableBeforeTrigger );
		}
		else if(actionNode.InnerText == "spawn_random_enemies")
		{
			// group defaults to an empty string rather than null.
			string group = string.Empty;
			string aiGroup = null;
			bool disable = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "group")
				{
					group = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiGroup")
				{
					aiGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "disable")
				{
					disable = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			// Reuses the entity spawner: group goes into the modelGroup slot and disable into
			// disableOnStart, with floors, offsets and all counts at 0, hatch type numTypes, and
			// targetableBeforeTrigger true.
			action = new Action_SpawnEntities ( null, group, 0, 0, 0, 0, null, null, 0, 0, 0, null, aiGroup, false, null, null, RoomHatch.Type.numTypes, false, false, disable, true );
		}
		else if(actionNode.InnerText == "spawn_simulacrum_mirror_match")
		{
			action = new Action_SpawnSimulacrumMirrorMatch();
		}
		else if( actionNode.InnerText == "spawn_enemies" )
		{
			// min and max both default to 1, so a bare spawn_enemies asks for exactly one enemy.
			string group = null;
			string type = null;
			string aiProfile = null;
			string aiGroup = null;
			int minCount = 1;
			int maxCount = 1;
			bool aiOverride = false;
			bool position = false;
			bool spawnOffScreen = false;
			string spawnEffect = null;
			bool disable = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "group")
				{
					group = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "type")
				{
					type = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiGroup")
				{
					aiGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "minCount")
				{
					minCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "maxCount")
				{
					maxCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "count")
				{
					// count sets both bounds, in document order: minCount="2" count="4" gives 4
					// and 4, while count="4" minCount="2" gives 2 and 4.
					minCount = maxCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "aiOverride")
				{
					aiOverride = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "position")
				{
					// Only the exact text "ceiling" sets position; any other value leaves it
					// false.
					position = currentAttribute.InnerText == "ceiling";
				}
				else if(currentAttribute.Name == "SpawnOffScreen")
				{
					// The attribute name starts with a capital S, and its value uses bool.Parse,
					// so it must be "true" or "false".
					spawnOffScreen = bool.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "spawnEffect")
				{
					spawnEffect = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "disable")
				{
					disable = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SpawnEnemies ( type, group, minCount, maxCount, aiProfile, aiGroup, aiOverride, position, spawnOffScreen, spawnEffect, disable );
		}
		else if( actionNode.InnerText == "spawn_enemy" )
		{
			// Single-enemy spawn with no counts or placement. position again becomes true only for
			// "ceiling".
			string group = null;
			string type = null;
			string id = null;
			string aiProfile = null;
			string aiGroup = null;
			bool aiOverride = false;
			bool position = false;
			bool attacksOnlyWhenProvoked = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "group")
				{
					group = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "type")
				{
					type = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiGroup")
				{
					aiGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiOverride")
				{
					aiOverride = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "position")
				{
					position = currentAttribute.InnerText == "ceiling";
				}
				else if(currentAttribute.Name == "attacksOnlyWhenProvoked")
				{
					attacksOnlyWhenProvoked = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SpawnEnemy ( type, group, id, aiProfile, aiGroup, aiOverride, position, attacksOnlyWhenProvoked );
		}
		else if( actionNode.InnerText == "spawn_enemy_at_position" )
		{
			// Like spawn_enemy, plus floor placement, offsets and the threat and disable flags.
			// Floor coordinates default to -1 and offsets to 0.
			string group = null;
			string type = null;
			string id = null;
			string aiProfile = null;
			string aiGroup = null;
			bool aiOverride = false;
			bool position = false;
			float floorX = -1;
			float floorY = -1;
			float xOffset = 0;
			float yOffset = 0;
			bool attacksOnlyWhenProvoked = false;
			bool dontRegisterAsThreat = false;
			bool disableOnStart = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "group")
				{
					group = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "type")
				{
					type = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiGroup")
				{
					aiGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiOverride")
				{
					aiOverride = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "position")
				{
					position = currentAttribute.InnerText == "ceiling";
				}
				else if(currentAttribute.Name == "floorX")
				{
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "xOffset")
				{
					xOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "yOffset")
				{
					yOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "attacksOnlyWhenProvoked")
				{
					attacksOnlyWhenProvoked = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "dontRegisterAsThreat")
				{
					dontRegisterAsThreat = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "disableOnStart")
				{
					disableOnStart = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SpawnEnemyAtPosition ( type, group, id, aiProfile, aiGroup, aiOverride, position, floorX, floorY, xOffset, yOffset, attacksOnlyWhenProvoked, dontRegisterAsThreat, disableOnStart );
		}
		else if(actionNode.InnerText == "spawn_enemies_into_hatches")
		{
			// Counts default to 0 and the hatch type to any.
			string enemyType = null;
			string enemyGroup = null;
			string idGroup = null;
			int minCount = 0;
			int maxCount = 0;
			string aiProfile = null;
			RoomHatch.Type hatchType = RoomHatch.Type.any;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "group")
				{
					enemyGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "type")
				{
					enemyType = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "idGroup")
				{
					idGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "minCount")
				{
					minCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "maxCount")
				{
					maxCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "count")
				{
					// Same rule as in spawn_enemies: a later minCount or maxCount can override one
					// bound after count has set both.
					minCount = maxCount = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "hatchType")
				{
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.any);
				}
			}

			action = new Action_SpawnEnemiesIntoHatches(enemyType, enemyGroup, minCount, maxCount, hatchType, aiProfile, idGroup);
		}
		else if(actionNode.InnerText == "spawn_prisoners_into_hatches")
		{
			// No count attributes are read; only type, idGroup, aiProfile and hatch type.
			string prisonerType = null;
			string idGroup = null;
			string aiProfile = null;
			RoomHatch.Type hatchType = RoomHatch.Type.any;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "type")
				{
					prisonerType = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "idGroup")
				{
					idGroup = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "hatchType")
				{
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.any);
				}
			}

			action = new Action_SpawnPrisonersIntoHatches(prisonerType, hatchType, aiProfile, idGroup);
		}
		else if( actionNode.InnerText == "spawn_npc" )
		{
			// Floor coordinates default to -1 and offsets to 0, as in the other spawn branches.
			string type = null;
			string id = null;
			string aiProfile = null;
			string name = null;
			float floorX = -1;
			float floorY = -1;
			float xOffset = 0;
			float yOffset = 0;
			bool disable = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "type")
				{
					type = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "aiProfile")
				{
					aiProfile = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "name")
				{
					name = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "floorX")
				{
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "xOffset")
				{
					xOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "yOffset")
				{
					yOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "disable")
				{
					disable = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			// Spawns made from event XML always pass ignoreWhenCompleted: true.
			action = new Action_SpawnNPC ( type, id, aiProfile, name, floorX, floorY, xOffset, yOffset, disable, ignoreWhenCompleted: true );
		}
		else if(actionNode.InnerText == "spawn_effect" )
		{
			// The effect can target an entity id, an object id, or a floor position with offsets;
			// overrideZ defaults to 0.
			string type = null;
			string targetEntity = null;
			string targetObject = null;
			float floorX = -1;
			float floorY = -1;
			float xOffset = 0;
			float yOffset = 0;
			float overrideZ = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "type")
				{
					type = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "targetEntity")
				{
					targetEntity = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "targetObject")
				{
					targetObject = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "floorX")
				{
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "xOffset")
				{
					xOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "yOffset")
				{
					yOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "overrideZ")
				{
					overrideZ = float.Parse(currentAttribute.InnerText);
				}
			}

			// Effects spawned from events always use ignoreWhenCompleted: true.
			action = new Action_SpawnEffect ( type, targetObject, targetEntity, floorX, floorY, xOffset, yOffset, overrideZ, ignoreWhenCompleted: true );
		}
		else if(actionNode.InnerText == "create_environmental_effect")
		{
			// activeAtStart uses bool.Parse, so it takes "true" or "false" rather than 0 or 1.
			string type = null;
			bool activeAtStart = false;
			string id = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "type")
				{
					type = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "activeAtStart")
				{
					activeAtStart = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_CreateEnvironmentalEffect ( type, id, activeAtStart );
		}
		else if( actionNode.InnerText == "spawn_static_object" )
		{
			// model starts as an empty string rather than null when the attribute is absent.
			string model = string.Empty;
			string id = null;
			float floorX = -1;
			float floorY = -1;
			float xOffset = 0;
			float yOffset = 0;
			float overrideZ = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "model")
				{
					model = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "floorX")
				{
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "xOffset")
				{
					xOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "yOffset")
				{
					yOffset = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "overrideZ")
				{
					overrideZ = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SpawnStaticObject ( model, id, floorX, floorY, xOffset, yOffset, overrideZ );
		}
		else if(actionNode.InnerText == "destroy_static_object" )
		{
			// smooth is an integer flag in which any nonzero value means true.
			string objectId = null;
			bool smooth = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					objectId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "smooth")
				{
					smooth = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_DestroyStaticObject( objectId, smooth );
		}
		else if(actionNode.InnerText == "spawn_money")
		{
			// Both bounds default to 0. Only minCount and maxCount are read; a plain count
			// attribute is ignored here.
			int minMoney = 0;
			int maxMoney = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "minCount")
				{
					minMoney = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "maxCount")
				{
					maxMoney = int.Parse(currentAttribute.InnerText);
				}
			}
			action = new Action_SpawnMoney( minMoney, maxMoney );
		}
		else if( actionNode.InnerText == "gain_xp" )
		{
			// The amount is parsed as a float and defaults to 0; gain_rp below follows the same
			// pattern.
			float amount = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "amount")
				{
					amount = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_GainXP( amount );
		}
		else if( actionNode.InnerText == "gain_rp" )
		{
			float amount = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "amount")
				{
					amount = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_GainRP( amount );
		}
		else if( actionNode.InnerText == "modify_reputation" ) {
			// The two attribute checks are separate ifs rather than an else-if chain; since an
			// attribute has only one name, the effect is the same.
			float amount = 0;
			string faction = string.Empty;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "amount") {
					amount = float.Parse(currentAttribute.InnerText);
				}
				if (currentAttribute.Name == "faction") {
					faction = currentAttribute.InnerText;
				}
			}

			action = new Action_ModifyReputation( amount, faction );
		}
		else if(actionNode.InnerText == "buy_reward_item")
		{
			// dropEntity defaults to an empty string; drop_reward_item below uses the same
			// attribute and default.
			string dropEntity = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "dropEntity")
				{
					dropEntity = currentAttribute.InnerText;
				}
			}

			action = new Action_BuyRewardItem(dropEntity);
		}
		else if(actionNode.InnerText == "drop_reward_item")
		{
			string dropEntity = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "dropEntity")
				{
					dropEntity = currentAttribute.InnerText;
				}
			}

			action = new Action_DropRewardItem(dropEntity);
		} 
		else if(actionNode.InnerText == "set_reward_item")
		{
			// unidentified starts true, so reward items are unidentified unless
			// unidentified="false" is given.
			string item = null;
			string lootTable = null;

			QualityTable quality = null;

			bool unidentified = true;
			bool replicated = false;
			string uniqueName = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "item")
				{
					item = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "lootTable")
				{
					lootTable = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "quality")
				{
					// The nine quality names are matched exactly and case-sensitively. Any other
					// text leaves quality null, which then selects the default table below.
					if(currentAttribute.InnerText == "poor")
					{
						quality = new QualityTable(ItemQuality.poor);
					}
					else if(currentAttribute.InnerText == "common")
					{
						quality = new QualityTable(ItemQuality.common);
					}
					else if(currentAttribute.InnerText == "uncommon")
					{
						quality = new QualityTable(ItemQuality.uncommon);
					}
					else if(currentAttribute.InnerText == "exceptional")
					{
						quality = new QualityTable(ItemQuality.exceptional);
					}
					else if(currentAttribute.InnerText == "rare")
					{
						quality = new QualityTable(ItemQuality.rare);
					}
					else if(currentAttribute.InnerText == "epic")
					{
						quality = new QualityTable(ItemQuality.epic);
					}
					else if(currentAttribute.InnerText == "artifact")
					{
						quality = new QualityTable(ItemQuality.artifact);
					}
					else if(currentAttribute.InnerText == "legendary")
					{
						quality = new QualityTable(ItemQuality.legendary);
					}
					else if(currentAttribute.InnerText == "ultimate")
					{
						quality = new QualityTable(ItemQuality.ultimate);
					}
				}
				else if(currentAttribute.Name == "unidentified")
				{
					// Both unidentified and replicated use bool.Parse, so they take "true" or
					// "false".
					unidentified = bool.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "replicated")
				{
					// Value and InnerText give the same text for an attribute.
					replicated = bool.Parse(currentAttribute.Value);
				}
				else if(currentAttribute.Name == "uniqueName")
				{
					uniqueName = currentAttribute.InnerText;
				}
			}

			// Default rarity if we don't specify anything
			if(quality == null)
			{
				// Also used when the quality attribute is present but matches none of the nine
				// names.
				quality = new QualityTable(.08f,.22f,.2f,.1f,.05f,.015f,.0025f,.000225f,.00002f);
			}

			action = new Action_SetRewardItem(item, lootTable, quality, unidentified, replicated, uniqueName);
		}
		else if(actionNode.InnerText == "drop_quest_item")
		{
			// All three parts stay null unless given; the constructor receives them in the order
			// item, dropEntity, dropObject.
			string questItem = null;
			string dropEntity = null;
			string dropObject = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "item")
				{
					questItem = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "dropEntity")
				{
					dropEntity = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "dropObject")
				{
					dropObject = currentAttribute.InnerText;
				}
			}

			action = new Action_DropQuestItem (questItem, dropEntity, dropObject);
		}
		else if( actionNode.InnerText == "stop_landing_party_movement" )
		{
			action = new Action_StopLandingPartyMovement();
		}
		else if( actionNode.InnerText == "set_landing_party_controllability" )
		{
			// Defaults to true; the value uses bool.Parse.
			bool controllability = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "controllability")
				{
					controllability = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetLandingPartyControllability( controllability );
		}
		else if( actionNode.InnerText == "set_tutorial_flag" )
		{
			string flag = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "flag")
				{
					flag = currentAttribute.InnerText;
				}
			}

			action = new Action_SetTutorialFlag( flag );
		}
		else if( actionNode.InnerText == "set_npc_event_interactable" )
		{
			// enabled defaults to false, so an attribute-less action passes false along with a
			// null entity id.
			bool enabled = false;
			string entityID = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "enabled")
				{
					enabled = bool.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "entityID")
				{
					entityID = currentAttribute.InnerText;
				}
			}

			action = new Action_SetNPCEventInteractable( entityID, enabled );
		}
		else if( actionNode.InnerText == "update_prisoner_mission_label" )
		{
			action = new Action_UpdateRescuePrisonersMissionLabel();
		}
		else if( actionNode.InnerText == "update_survey_environment_mission_label" )
		{
			action = new Action_UpdateSurveyEnvironmentMissionLabel();
		}
		else if (actionNode.InnerText == "say_line")
		{
			// The id attribute fills entID and the object attribute fills objID; the line id
			// defaults to an empty string.
			string entID = null;
			string objID = null;
			string lineID = string.Empty;
			bool confirm = false;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if (currentAttribute.Name == "id")
				{
					entID = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "object")
				{
					objID = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "line")
				{
					lineID = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "confirmRequired")
				{
					confirm = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SayLine(entID, objID, lineID, confirm);
		}
		else if (actionNode.InnerText == "say_line_actual")
		{
			// Takes the line text itself through the line attribute, in contrast to say_line
			// above.
			string id = string.Empty;
			string line = string.Empty;
			bool confirm = false;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if (currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "line")
				{
					line = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "confirmRequired")
				{
					confirm = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SayLineActual(id, line, confirm);
		}
		else if( actionNode.InnerText == "toggle_object_door" )
		{
			string id = null;
			// open defaults to true and is an integer flag.
			bool open = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "open")
				{
					open = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleObjectDoor( id, open );
		}
		else if( actionNode.InnerText == "set_npc_looks" )
		{
			// -1 stands for an unset sheet or ID and null for an unset color, so each part is
			// passed to Action_SetNPCLooks as given or as the marker.
			string id = string.Empty;
			int faceSheet = -1;
			int faceID = -1;
			Color? faceColor = null;
			int bodySheet = -1;
			int bodyID = -1;
			Color? bodyColor = null;
			int hairSheet = -1;
			int hairID = -1;
			Color? hairColor = null;
			EntityGender gender = EntityGender.somethingElse;
			Color defaultColor = Color.white;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "faceSheet")
				{
					faceSheet = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "faceID")
				{
					faceID = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "faceColor")
				{
					// ParseHex is an extension from the imported Extensions namespace, called on a
					// white Color.
					faceColor = defaultColor.ParseHex(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "bodySheet")
				{
					bodySheet = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "bodyID")
				{
					bodyID = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "bodyColor")
				{
					bodyColor = defaultColor.ParseHex(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "hairSheet")
				{
					hairSheet = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "hairID")
				{
					hairID = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "hairColor")
				{
					hairColor = defaultColor.ParseHex(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "gender")
				{
					// Only exactly "male" or "female" change the gender; anything else keeps
					// somethingElse.
					if(currentAttribute.InnerText == "male")
					{
						gender = EntityGender.male;
					}
					else if(currentAttribute.InnerText == "female")
					{
						gender = EntityGender.female;
					}
				}
			}

			action = new Action_SetNPCLooks( id, faceSheet, faceID, faceColor, bodySheet, bodyID, bodyColor, hairSheet, hairID, hairColor, gender );
		}
		else if( actionNode.InnerText == "equip_npc" )
		{
			string id = string.Empty;
			string weapon = null;
			string armor = null;
			string helmet = null;
			string tool = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "weapon")
				{
					weapon = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "armor")
				{
					armor = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "helmet")
				{
					helmet = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "tool")
				{
					tool = currentAttribute.InnerText;
				}
			}

			action = new Action_EquipNPC( id, weapon, armor, helmet, tool );
		}
		else if( actionNode.InnerText == "give_npc_ability" )
		{
			string id = string.Empty;
			string ability = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "ability")
				{
					ability = currentAttribute.InnerText;
				}
			}

			action = new Action_GiveNPCAbility( id, ability );
		}
		else if(actionNode.InnerText == "give_npc_item")
		{
			string id = null;
			string item = null;
			string uniqueName = null;
			// numTypes is kept when no quality attribute is given; otherwise
			// QualityTable.ParseItemQuality converts the text.
			ItemQuality quality = ItemQuality.numTypes;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "item")
				{
					item = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "uniqueName")
				{
					uniqueName = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "quality")
				{
					quality = QualityTable.ParseItemQuality( currentAttribute.InnerText );
				}
			}

			action = new Action_GiveNPCItem( id, item, uniqueName, quality );
		}
		else if( actionNode.InnerText == "allocate_npc_stats" )
		{
			string id = null;
			CharacterClass characterClass = CharacterClass.none;
			int extraTP = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "class")
				{
					// Utils.ParseEnum gets CharacterClass.none as its second argument, the same
					// value used when the attribute is absent.
					characterClass = Utils.ParseEnum(currentAttribute.InnerText, CharacterClass.none);
				}
				else if(currentAttribute.Name == "extraTP")
				{
					extraTP = int.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_AllocateNPCStats( id, characterClass, extraTP );
		}
		else if(actionNode.InnerText == "attack_target")
		{
			string id = string.Empty;
			string target = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "target")
				{
					target = currentAttribute.InnerText;
				}
			}

			action = new Action_AttackTarget( id, target );
		}
		else if( actionNode.InnerText == "make_entity_invincible" )
		{
			string id = string.Empty;
			bool invincible = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "invincible")
				{
					invincible = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_MakeEntityInvincible( id, invincible );
		}
		else if(actionNode.InnerText == "teleport_entity")
		{
			string id = string.Empty;
			bool beamIn = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "beamIn")
				{
					beamIn = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_TeleportEntity( id, beamIn );
		}
		else if( actionNode.InnerText == "teleport_object" )
		{
			string id = null;
			bool beamIn = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "beamIn")
				{
					beamIn = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_TeleportObject( id, beamIn );
		}
		else if( actionNode.InnerText == "set_ai_task" )
		{
			string id = string.Empty;
			string task = string.Empty;
			// Priority defaults to 100 and ignoreState to true.
			int priority = 100;
			bool ignoreState = true;
			List<string> arguments = new List<string>();

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "task")
				{
					task = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "priority")
				{
					priority = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "ignoreState")
				{
					ignoreState = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if (currentAttribute.Name == "arg")
				{
					// An XML element can't repeat an attribute name, so this list ends up with at
					// most one argument.
					arguments.Add(currentAttribute.InnerText);
				}
			}

			action = new Action_SetAITask( id, task, priority, ignoreState, arguments.ToArray() );
		}
		else if( actionNode.InnerText == "set_ai_profile" )
		{
			string id = string.Empty;
			string profile = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "profile")
				{
					profile = currentAttribute.InnerText;
				}
			}

			action = new Action_SetAIProfile( id, profile );
		}
		else if(actionNode.InnerText == "set_boss_stage")
		{
			string id = string.Empty;
			string stage = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "stage")
				{
					stage = currentAttribute.InnerText;
				}
			}

			action = new Action_SetBossStage( id, stage );
		}
		else if( actionNode.InnerText == "add_enemy_modifier" )
		{
			string id = string.Empty;
			string modifier = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "modifier")
				{
					modifier = currentAttribute.InnerText;
				}
			}

			action = new Action_AddEnemyModifier( id, modifier );
		}
		else if( actionNode.InnerText == "start_conversation" )
		{
			string ownerId = null;
			string convoObjectId = null;
			string conversation = string.Empty;
			// Never changed by any attribute, so every conversation started from event XML passes
			// true.
			bool fromGameCore = true;
			bool lockControls = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "owner")
				{
					ownerId = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "object")
				{
					convoObjectId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "conversation")
				{
					conversation = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "lockControls")
				{
					// Locking controls defaults to true; lockControls="0" turns it off.
					lockControls = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_StartConversation ( ownerId, convoObjectId, conversation, fromGameCore, lockControls );
		}
		else if( actionNode.InnerText == "npc_join_crew" )
		{
			string entityId = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
			}

			action = new Action_NPCJoinCrew( entityId );
		}
		else if( actionNode.InnerText == "set_camera_target" )
		{
			string target = string.Empty;
			float transition = 0.0f;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "target")
				{
					target = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "transition")
				{
					transition = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetCameraTarget( target, transition );
		}
		else if( actionNode.InnerText == "set_camera_position" )
		{
			float transition = 0.0f;
			float targetX = 0.0f;
			float targetY = 0.0f;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "transition")
				{
					transition = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "targetX")
				{
					targetX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "targetY")
				{
					targetY = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetCameraPosition( targetX, targetY, transition );
		}
		else if( actionNode.InnerText == "set_as_start_room" )
		{
			action = new Action_SetAsStartRoom();
		}
		else if(actionNode.InnerText == "set_event_waypoint")
		{
			string eventIdentifier = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "event")
				{
					eventIdentifier = currentAttribute.InnerText;
				}
			}

			action = new Action_SetEventWaypoint( eventIdentifier );
		}
		else if( actionNode.InnerText == "hide_event_waypoint" )
		{
			string eventIdentifier = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "event")
				{
					eventIdentifier = currentAttribute.InnerText;
				}
			}

			action = new Action_HideEventWaypoint( eventIdentifier );
		}
		else if( actionNode.InnerText == "show_message" )
		{
			// The message shows for 3 seconds unless a time attribute is given.
			float time = 3.0f;
			string message = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "time")
				{
					time = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "message")
				{
					message = currentAttribute.InnerText;
				}
			}

			action = new Action_ShowMessage( message, time );
		}
		else if( actionNode.InnerText == "set_quest_var" )
		{
			// value and max default to 0; save and onGenerate are integer flags.
			string variable = null;
			int value = 0;
			int maxValue = 0;
			bool save = false;
			bool onGenerate = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "var")
				{
					variable = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "value")
				{
					value = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "max")
				{
					maxValue = int.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "save")
				{
					save = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "onGenerate")
				{
					onGenerate = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetQuestVar( variable, value, maxValue, save, onGenerate );
		}
		else if( actionNode.InnerText == "inc_quest_var" )
		{
			string variable = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "var")
				{
					variable = currentAttribute.InnerText;
				}
			}

			action = new Action_IncQuestVar( variable );
		}
		else if(actionNode.InnerText == "tutorial_has_learned_about_tactical_mode") {
			action = new Action_Tutorial_HasHeardAboutPause();
		}
		else if(actionNode.InnerText == "tutorial_has_heard_about_formation_change") {
			action = new Action_Tutorial_HasHeardAboutFormationChange(); 
		}
		else if(actionNode.InnerText == "tutorial_has_heard_about_crew_pos_change") {
			action = new Action_Tutorial_HasHeardAboutCrewPosition();
		}
		else if( actionNode.InnerText == "set_room_control_usable" )
		{
			string id = null;
			bool usable = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "usable")
				{
					usable = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetRoomControlUsable( id, usable );
		}
		else if( actionNode.InnerText == "set_objective_text" )
		{
			string message = null;
			string var = null;
			string eventName = null;
			Action_SetObjectiveText.Type type = Action_SetObjectiveText.Type.trigger;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "message")
				{
					message = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "var")
				{
					var = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "event")
				{
					eventName = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "timing")
				{
					// Case-insensitive here, but an unknown timing name still makes Enum.Parse
					// throw ArgumentException.
					type = (Action_SetObjectiveText.Type)System.Enum.Parse (typeof(Action_SetObjectiveText.Type), currentAttribute.InnerText, ignoreCase:true);
				}
			}

			action = new Action_SetObjectiveText( message, var, eventName, type);
		}
		else if( actionNode.InnerText == "hide_objective_text" )
		{
			action = new Action_HideObjectiveText();
		}
		else if( actionNode.InnerText == "set_entity_reputation" )
		{
			string entityId = null;
			// Eight slots indexed by the Faction value. Positive infinity stays in every slot
			// without an attribute, so, for example, only player="10" yields 10 at Faction.player
			// and infinity elsewhere.
			float[] reputations = new float[8];
			for(int i = 0; i < reputations.Length; ++i)
			{
				reputations[i] = float.PositiveInfinity;
			}

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "player")
				{
					reputations[ (int) Faction.player ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "cyborg")
				{
					reputations[ (int) Faction.cyborg ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "native")
				{
					// The native attribute writes to the slot for Faction.none.
					reputations[ (int) Faction.none ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "imperium")
				{
					reputations[ (int) Faction.imperium ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "pacifier")
				{
					reputations[ (int) Faction.pacifier ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "trychfilian")
				{
					reputations[ (int) Faction.trychfilian ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "glorious")
				{
					reputations[ (int) Faction.glorious ] = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "primordial")
				{
					reputations[ (int) Faction.primordial ] = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetEntityReputation( entityId, reputations );
		}
		else if( actionNode.InnerText == "set_entity_faction" )
		{
			string entityId = null;
			Faction faction = Faction.none;

			foreach( XmlAttribute currentAttribute in actionNode.Attributes )
			{
				if( currentAttribute.Name == "id" )
				{
					entityId = currentAttribute.InnerText;
				}
				else if( currentAttribute.Name == "faction" )
				{
					// Utils.ParseEnum receives Faction.none, the same as the default when the
					// attribute is absent.
					faction = Utils.ParseEnum(currentAttribute.InnerText, Faction.none);
				}
			}

			action = new Action_SetEntityFaction( entityId, faction );
		}
		else if( actionNode.InnerText == "set_entity_health" )
		{
			string id = null;
			// The attribute name is HealthPrc, case-sensitive; without it the value is 1.
			float prc = 1;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "HealthPrc")
				{
					prc = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetEntityHealth( id, prc );
		}
		else if( actionNode.InnerText == "kill_entity" )
		{
			string entityId = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
			}

			action = new Action_KillEntity ( entityId );
		}
		else if(actionNode.InnerText == "spawn_trap")
		{
			string id = null;
			float floorX = 0;
			float floorY = 0;
			// Floor position defaults to 0,0 here, unlike the -1 used by other spawners, and the
			// model defaults to "trap_mine".
			string model = "trap_mine";
			string targetEntity = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "floorX")
				{
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "model")
				{
					model = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "targetEntity")
				{
					targetEntity = currentAttribute.InnerText;
				}
			}

			// The two fixed arguments, 1 and ItemQuality.legendary, can't be set from XML.
			action = new Action_SpawnTrap ( id, model, floorX, floorY, 1, ItemQuality.legendary, targetEntity );
		}
		else if( actionNode.InnerText == "set_loot_container_locked_by_event" )
		{
			string id = null;
			bool lootLocked = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "value")
				{
					// The lock state comes from an attribute named value and uses bool.Parse.
					lootLocked = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetLootContainerLockedByEvent( id, lootLocked );
		}
		else if(actionNode.InnerText == "set_room_doors")
		{
			bool open = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "open")
				{
					open = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetRoomDoors( open );
		}
		else if(actionNode.InnerText == "set_room_door_at_direction")
		{
			bool open = false;
			bool left = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "open")
				{
					open = bool.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "directionLeft")
				{
					left = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetRoomDoorAtDirection( open, left );
		}
		else if(actionNode.InnerText == "lock_door_at_direction")
		{
			bool locked = false;
			bool left = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "locked")
				{
					locked = bool.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "directionLeft")
				{
					left = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_LockDoorAtDirection( locked, left );
		}
		else if(actionNode.InnerText == "toggle_nearest_actual_doors")
		{
			bool open = false;
			bool locked = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "locked")
				{
					locked = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "open")
				{
					open = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleNearestActualDoors( open, locked );
		}
		else if(actionNode.InnerText == "mark_nearest_actual_doors_unbreakable")
		{
			action = new Action_MarkNearestActualDoorsUnbreakable();
		}
		else if(actionNode.InnerText == "start_counting_item_pickups")
		{
			string item = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "item")
				{
					item = currentAttribute.InnerText;
				}
			}

			action = new Action_StartCountingItemPickups( item );
		}
		else if(actionNode.InnerText == "set_environmental_effect_active")
		{
			bool active = false;
			string id = string.Empty;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "active")
				{
					active = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetEnvironmentalEffectActive( id, active );
		}
		else if(actionNode.InnerText == "set_room_door_locks")
		{
			bool locked = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "locked")
				{
					locked = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetRoomDoorLocks( locked );
		}
		else if( actionNode.InnerText == "set_entity_friendly_to_player" )
		{
			string entityId = null;
			bool isFriendly = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "friendly")
				{
					isFriendly = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SetEntityFriendlyToPlayer( entityId, isFriendly );
		}
		else if( actionNode.InnerText == "set_container_loot_table" )
		{
			string id = null;
			string lootTableName = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "lootTableName")
				{
					lootTableName = currentAttribute.InnerText;
				}
			}

			action = new Action_SetContainerLootTable ( id, lootTableName );
		}
		else if(actionNode.InnerText == "add_status_effect" )
		{
			string statusEffectName = null;
			string targetEntityId = null;
			string casterEntityId = null;
			// Catch-all list: every attribute other than the three named ones, including chance,
			// delay and ignoreWhenCompleted, is forwarded as a name and value pair.
			List<KeyValuePair<string, string>> constructorOptions = new List<KeyValuePair<string, string>> ();

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "statusEffectName")
				{
					statusEffectName = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "targetEntityId")
				{
					targetEntityId = currentAttribute.InnerText;
				}
				else if (currentAttribute.Name == "casterEntityId")
				{
					casterEntityId = currentAttribute.InnerText;
				}
				else
				{
					// Stored in document order using Value, which for attributes equals InnerText.
					constructorOptions.Add (new KeyValuePair<string, string> (currentAttribute.Name, currentAttribute.Value));
				}
			}

			action = new Action_AddStatusEffect ( statusEffectName, targetEntityId, casterEntityId, constructorOptions );
		}
		else if(actionNode.InnerText == "remove_status_effect")
		{
			string statusEffectName = null;
			string targetEntityId = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "statusEffectName")
				{
					statusEffectName = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "targetEntityId")
				{
					targetEntityId = currentAttribute.InnerText;
				}
			}

			action = new Action_RemoveStatusEffect ( statusEffectName, targetEntityId );
		}
		else if(actionNode.InnerText == "set_event_object_values" )
		{
			string objectId = null;
			string componentTypeName = null;
			List<KeyValuePair<string, string>> assignableFields = new List<KeyValuePair<string, string>>();

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "objectId")
				{
					objectId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "componentTypeName")
				{
					componentTypeName = currentAttribute.InnerText;
				}
				else {
					// Here too every other attribute is forwarded, the shared chance, delay and
					// ignoreWhenCompleted included.
					assignableFields.Add (new KeyValuePair<string, string> (currentAttribute.Name, currentAttribute.Value));
				}
			}

			action = new Action_SetEventObjectValues(objectId, componentTypeName, assignableFields);
		}
		else if(actionNode.InnerText == "call_event_object_method" )
		{
			string objectId = null;
			string componentTypeName = null;
			string methodName = null;

			List<KeyValuePair<string, string>> treatedAsArrayArguments = new List<KeyValuePair<string, string>>();

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "objectId")
				{
					objectId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "componentTypeName")
				{
					componentTypeName = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "methodName")
				{
					methodName = currentAttribute.InnerText;
				}
				// Don't add any of the default nodes so the rest become parameters
				else if(
						currentAttribute.Name != "chance" &&
						currentAttribute.Name != "delay" &&
						currentAttribute.Name != "ignoreWhenCompleted")
				{
					// Each remaining attribute becomes a name and value pair, in document order.
					treatedAsArrayArguments.Add(new KeyValuePair<string, string>(currentAttribute.Name, currentAttribute.Value));
				}
			}

			action = new Action_CallEventObjectMethod(objectId, componentTypeName, methodName, treatedAsArrayArguments);
		}
		else if( actionNode.InnerText == "start_wave_timer" )
		{
			float duration = 0.0f;
			// The message defaults to "%t%" and the format to "N0", the .NET numeric format with
			// no decimal places.
			string message = "%t%";
			string format = "N0";

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "duration")
				{
					duration = float.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "text")
				{
					message = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "format")
				{
					format = currentAttribute.InnerText;
				}
			}

			action = new Action_StartWaveTimer(duration, message, format);
		}
		else if(actionNode.InnerText == "give_quest_item")
		{
			string questItemTemplateName = null;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "itemTemplateName")
				{
					questItemTemplateName = currentAttribute.InnerText;
				}
			}
			action = new Action_GiveQuestItem(questItemTemplateName);
		}
		else if(actionNode.InnerText == "move_object_to_position")
		{
			string id = null;
			float time = 0;
			Vector2 targetPosition = new Vector2();
			string animationCurveName = null;
			Action_MoveObject.MoveTypes moveType = Action_MoveObject.MoveTypes.RoomNormalized;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "id") {
					id = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "timeInSeconds") {
					time = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "targetPosition") {
					// The position text is converted by QDUtilities.Vector2FromString; a missing
					// attribute leaves a zero vector.
					targetPosition = QDUtilities.Vector2FromString (currentAttribute.InnerText);
				} else if (currentAttribute.Name == "moveAnimationCurveName") {
					animationCurveName = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "moveType") {
					// Enum.Parse is case-sensitive here; without the attribute RoomNormalized is
					// used.
					moveType = (Action_MoveObject.MoveTypes) System.Enum.Parse (typeof(Action_MoveObject.MoveTypes), currentAttribute.InnerText);
				}
			}

			action = new Action_MoveObject (id, time, targetPosition, animationCurveName, moveType);
		}
		else if(actionNode.InnerText == "spawn_enemy_group")
		{
			string enemyGroupName = null;
			// Placement defaults to the middle of the floor, 0.5 on both axes.
			float posOnFloorX = 0.5f;
			float posOnFloorY = 0.5f;
			List<string> enemyGroupTags = new List<string>();
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "name")
				{
					enemyGroupName = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "FloorPositionX")
				{
					posOnFloorX = float.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "FloorPositionY")
				{
					posOnFloorY = float.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "tags")
				{
					// Splits on commas and trims each piece. For example, "boss, elite" gives
					// "boss" and "elite", while "a,,b" also keeps an empty tag between them.
					string[] tags = currentAttribute.InnerText.Split(new char[]{','});
					foreach(string tag in tags)
					{
						enemyGroupTags.Add(tag.Trim());
					}
				}
			}
			action = new Action_SpawnEnemyGroup(enemyGroupName, posOnFloorX, posOnFloorY, enemyGroupTags.ToArray());
		}
		else if(actionNode.InnerText == "spawn_random_enemy_group")
		{
			List<string> enemyGroupTags = new List<string>();
			// Centered by default; the value uses bool.Parse.
			bool centered = true;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "tags")
				{
					string[] tags = currentAttribute.InnerText.Split(new char[]{','});
					foreach(string tag in tags)
					{
						enemyGroupTags.Add(tag.Trim());
					}
				}
				if(currentAttribute.Name == "centered")
				{
					centered = bool.Parse(currentAttribute.InnerText);
				}
			}
			action = new Action_SpawnRandomEnemyGroup(centered, enemyGroupTags.ToArray());
		}
		else if(actionNode.InnerText == "remove_inventory_item") {
			string itemName = null;
			bool all = false;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if(currentAttribute.Name == "itemName") {
					itemName = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "all") {
					// all uses bool.Parse and defaults to false.
					all = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_RemoveInventoryItem(itemName, all);
		}
		else if (actionNode.InnerText == "set_tutorial_bool")
		{
			string fieldName = null;
			bool toggleValue = false;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if (currentAttribute.Name == "fieldName")
				{
					fieldName = currentAttribute.InnerText;
				}
				if (currentAttribute.Name == "value")
				{
					toggleValue = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_Set_Tutorial_Bool(fieldName, toggleValue);
		}
		else if( actionNode.InnerText == "create_collectible_items" )
		{
			action = new Action_CreateCollectibleItems();
		}
		else if( actionNode.InnerText == "set_global_trigger_active")
		{
			string trigger = string.Empty;
			// The trigger is activated by default and not immediately; both flags are integers.
			bool active = true;
			bool immediately = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "trigger")
				{
					trigger = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "active")
				{
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "immediately")
				{
					immediately = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetGlobalTriggerActive( trigger, active, immediately);
		}
		else if( actionNode.InnerText == "spawn_additional_critters" )
		{
			// The count defaults to 0 when absent.
			int count = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "count")
				{
					count = int.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SpawnAdditionalCritters( count );
		}
		else if( actionNode.InnerText == "create_collectable_samples" )
		{
			int count = 0;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "count")
				{
					count = int.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_CreateCollectableSamples();
		}
		else if( actionNode.InnerText == "create_block" )
		{
			// Defaults give a block at floor position 0 with width 0.1 that blocks both movement
			// and sight.
			float posOnFloor = 0.0f;
			float width = 0.1f;
			bool blockMovement = true;
			bool blockSight = true;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "posOnFloor")
				{
					posOnFloor = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "width")
				{
					width = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "blockMovement")
				{
					blockMovement = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "blockSight")
				{
					blockSight = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_CreateBlock( posOnFloor, width, blockMovement, blockSight );
		}
		else if(actionNode.InnerText == "restrict_camera_to_room")
		{
			bool restrict = true;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "restrict")
				{
					restrict = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_RestrictCameraToRoom(restrict);
		}
		else if(actionNode.InnerText == "restrict_camera_to_map_bounds")
		{
			action = new Action_RestrictCameraToMapBounds();
		}
		else if( actionNode.InnerText == "override_landing_party_start_position")
		{
			// The initial zero is always replaced, since the vector is rebuilt from floorX and
			// floorY, both defaulting to 0.
			Vector2 overrideStartPos = Vector3.zero;
			float floorX = 0.0f;
			float floorY = 0.0f;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "floorX")
				{
					floorX = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "floorY")
				{
					floorY = float.Parse(currentAttribute.InnerText);
				}
			}
			overrideStartPos = new Vector2(floorX, floorY);

			action = new Action_SetOverrideStartPos(overrideStartPos);
		}
		else if(actionNode.InnerText == "stranger_has_entered_the_building") {
			action = new Action_StrangerHasEnteredTheBuilding();
		}
		else if(actionNode.InnerText == "disable_stranger_temporarily") {
			action = new Action_DisableStrangerTemporarily();
		}
		else if(actionNode.InnerText == "spawn_bounty_target") {
			action = new Action_SpawnBountyTarget();
		}
		else if(actionNode.InnerText == "init_enemy_targets") {
			action = new Action_InitEnemyTargets();
		}
		else if(actionNode.InnerText == "start_survey") {
			action = new Action_StartSurvey();
		}
		else if(actionNode.InnerText == "create_scanner_hotspots") {
			action = new Action_CreateScannerHotspots();
		}
		else if(actionNode.InnerText == "start_rescue") {
			action = new Action_StartRescue();
		}
		else if( actionNode.InnerText == "mark_bounty_target_eliminated") {
			action = new Action_MarkBountyTargetEliminated();
		}
		else if(actionNode.InnerText == "toggle_abyss_force_fields")
		{
			bool enable = true;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "enable")
				{
					enable = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleAbyssForceFields(enable);
		}
		else if(actionNode.InnerText == "toggle_cutscene_controls")
		{
			bool enable = true;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "enable")
				{
					enable = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleCutsceneControls(enable);
		}
		else if(actionNode.InnerText == "play_music")
		{
			MusicPiece music = MusicPiece.none;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "piece")
				{
					// Enum.Parse throws ArgumentException for a piece name MusicPiece does not
					// define; the two sound branches below behave the same for CombatSound.
					music = (MusicPiece)System.Enum.Parse(typeof(MusicPiece), currentAttribute.InnerText);
				}
			}

			action = new Action_PlayMusic(music);
		}
		else if(actionNode.InnerText == "attach_sound_to_object")
		{
			CombatSound sound = CombatSound.none;
			string target = null;
			// -1 is kept when no duckTime attribute is given.
			float duckTime = -1;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "sound")
				{
					sound = (CombatSound)System.Enum.Parse(typeof(CombatSound), currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "target")
				{
					target = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "duckTime")
				{
					duckTime = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_AttachSoundToObject(sound, target, duckTime);
		}
		else if(actionNode.InnerText == "stop_attached_sound")
		{
			CombatSound sound = CombatSound.none;
			string target = null;
			float fadeTime = -1;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "sound")
				{
					sound = (CombatSound)System.Enum.Parse(typeof(CombatSound), currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "target")
				{
					target = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "duckTime")
				{
					fadeTime = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_StopAttachedSound (sound, target, fadeTime);
		}
		else if(actionNode.InnerText == "play_sound")
		{
			CombatSound sound = CombatSound.none;
			string target = null;
			string posTarget = null;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "sound")
				{
					sound = (CombatSound)System.Enum.Parse(typeof(CombatSound), currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "entity") {
					target = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "object") {
					posTarget = currentAttribute.InnerText;
				}
			}

			action = new Action_PlaySound(sound, target, posTarget);
		}
		else if(actionNode.InnerText == "stabilize_wormhole")
		{
			action = new Action_StabilizeWormhole();
		}
		else if(actionNode.InnerText == "blow_up_privateer")
		{
			action = new Action_BlowUpPrivateer();
		}
		else if(actionNode.InnerText == "pointy_arrow") {
			string objectId = null;
			float xOffset = 0f;
			float yOffset = 0f;
			// Every target field defaults to none or zero, rotation to Top, and prefab index to 0;
			// the independent ifs still match at most one branch per attribute.
			Action_PointyArrow.UIObjects uiTarget = Action_PointyArrow.UIObjects.None;
			Action_PointyArrow.SceneObjects sceneTarget = Action_PointyArrow.SceneObjects.None;
			int arrowPrefab = 0;
			PointyArrow.RotationModes rotationMode = PointyArrow.RotationModes.Top;
			float distance = 0f;
			bool clearExistingArrows = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "targetId") {
					objectId = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "xOffset") {
					xOffset = float.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "yOffset") {
					yOffset = float.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "uiTarget")
				{
					uiTarget = (Action_PointyArrow.UIObjects)System.Enum.Parse (typeof(Action_PointyArrow.UIObjects), currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "sceneTarget")
				{
					sceneTarget = (Action_PointyArrow.SceneObjects) System.Enum.Parse(typeof(Action_PointyArrow.SceneObjects), currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "rotationMode")
				{
					rotationMode = (PointyArrow.RotationModes) System.Enum.Parse(typeof(PointyArrow.RotationModes), currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "arrowPrefab")
				{
					arrowPrefab = int.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "distance")
				{
					distance = float.Parse(currentAttribute.InnerText);
				}
				if(currentAttribute.Name == "clearExistingArrows")
				{
					clearExistingArrows = bool.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_PointyArrow(objectId, xOffset, yOffset, uiTarget, arrowPrefab, rotationMode, distance, sceneTarget, clearExistingArrows);
		}
		else if(actionNode.InnerText == "clear_pointy_arrows") {
			action = new Action_ClearPointyArrows();
		}
		else if(actionNode.InnerText == "toggle_hatch_doors") {
			bool open = true;
			// Opens by default and covers occupied hatches only when occupied is nonzero.
			bool occupied = false;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "open")
				{
					open = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "occupied")
				{
					occupied = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleHatchDoors(open, occupied);
		}
		else if(actionNode.InnerText == "lock_hatch_doors") {
			bool locked = true;
			bool occupied = false;
			// Locks by default; the hatch type defaults to any, and Utils.ParseEnum is also given
			// any.
			RoomHatch.Type hatchType = RoomHatch.Type.any;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "locked")
				{
					locked = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "occupied")
				{
					occupied = int.Parse(currentAttribute.InnerText) != 0;
				}
				else if(currentAttribute.Name == "hatchType")
				{
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.any);
				}
			}

			action = new Action_LockHatchDoors(locked, occupied, hatchType);
		}
		else if(actionNode.InnerText == "move_entity_into_hatch") {
			string entityId = null;
			RoomHatch.Type hatchType = RoomHatch.Type.any;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "hatchType")
				{
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.any);
				}
			}

			action = new Action_MoveEntityIntoHatch(entityId, hatchType);
		}
		else if(actionNode.InnerText == "toggle_hatch_door") {
			string hatchId = null;
			bool open = true;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "hatch")
				{
					hatchId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "open")
				{
					open = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleHatchDoor (hatchId, open);
		}
		else if(actionNode.InnerText == "refresh_nav_grid") {
			action = new Action_RefreshNavGrid ();
		}
		else if (actionNode.InnerText == "set_outside_variation") {
			// -1 is passed on when no index attribute is given.
			int index = -1;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "index") {
					index = int.Parse(currentAttribute.InnerText);
				}
			}
			action = new Action_SetOutsideVariation (index);
		}
		else if (actionNode.InnerText == "spawn_loot") {
			// The attribute names here are posX, posY, offsetX and offsetY, not the floorX naming
			// used by other actions. The loot table defaults to "general_loot1" and the position
			// to 0.5 and 0.
			string lootTableName = "general_loot1";
			int count = 0;
			string entityId = null;
			string objectId = null;
			string hatchId = null;
			float floorX = 0.5f;
			float floorY = 0f;
			float xOffset = 0f;
			float yOffset = 0f;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "lootTable") {
					lootTableName = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "count") {
					count = int.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "entity") {
					entityId = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "object") {
					objectId = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "hatch") {
					hatchId = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "posX") {
					floorX = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "posY") {
					floorY = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "offsetX") {
					xOffset = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "offsetY") {
					yOffset = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_SpawnLoot(lootTableName, count, entityId, objectId, hatchId, floorX, floorY, xOffset, yOffset);
		}
		else if (actionNode.InnerText == "shake_camera") {
			// Defaults give a shake of intensity 0.05 for 0.5.
			float intensity = 0.05f;
			float duration = 0.5f;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "intensity") {
					intensity = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "duration") {
					duration = float.Parse(currentAttribute.InnerText);
				}
			}

			action = new Action_ShakeCamera(intensity, duration);
		}
		else if (actionNode.InnerText == "aggro_enemies") {
			action = new Action_AggroEnemies();
		}
		else if (actionNode.InnerText == "set_story_event_acquired") {
			StoryLineEvent storyLineEvent = StoryLineEvent.notSet;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "event") {
					// ProgressManager.ParseEvent converts the text; without the attribute notSet
					// is passed on. set_story_event_completed below does the same.
					storyLineEvent = ProgressManager.ParseEvent(currentAttribute.InnerText);
				}
			}
			action = new Action_SetStoryEventAcquired(storyLineEvent);
		}
		else if (actionNode.InnerText == "set_first_encounter_happened") {
			EnemyEncounterGroup firstEncounter = EnemyEncounterGroup.invalid;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "enemyEncounterGroup") {
					// FirstEncounterHandler.ParseEncounterGroup converts the text; without the
					// attribute invalid is passed on.
					firstEncounter = FirstEncounterHandler.ParseEncounterGroup(currentAttribute.InnerText);
				}
			}
			action = new Action_SetFirstEncounterHappened(firstEncounter);
		}
		else if (actionNode.InnerText == "set_story_event_completed") {
			StoryLineEvent storyLineEvent = StoryLineEvent.notSet;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "event") {
					storyLineEvent = ProgressManager.ParseEvent(currentAttribute.InnerText);
				}
			}
			action = new Action_SetStoryEventCompleted(storyLineEvent);
		}
		else if (actionNode.InnerText == "activate_boss") {
			BossType bossType = BossType.invalid;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "boss") {
					// BossData.ParseBossType converts the text; without the attribute invalid is
					// passed on.
					bossType = BossData.ParseBossType(currentAttribute.InnerText);
				}
			}
			action = new Action_ActivateBoss(bossType);
		}
		else if (actionNode.InnerText == "deactivate_boss") {
			action = new Action_DeactivateBoss();
		}
		else if (actionNode.InnerText == "allow_teleporting") {
			bool allow = true;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "allow") {
					allow = int.Parse(currentAttribute.InnerText) != 0;
				}
			}
			action = new Action_AllowTeleporting (allow);
		}
		else if (actionNode.InnerText == "remove_blocks") {
			action = new Action_RemoveBlocks ();
		}
		else if (actionNode.InnerText == "set_shadows_active") {
			bool active = true;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "active") {
					active = int.Parse (currentAttribute.InnerText) != 0;
				}
			}
			action = new Action_SetShadowsActive(active);
		}
		else if (actionNode.InnerText == "give_current_ship_to_player")
		{
			action = new Action_GiveCurrentShipToPlayer();
		}
		else if (actionNode.InnerText == "show_tutorial_message") {
			TutorialMessage message = TutorialMessage.noMessage;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "message") {
					// Enum.Parse is case-sensitive; without the attribute noMessage is passed on.
					message = (TutorialMessage)System.Enum.Parse(typeof(TutorialMessage), (currentAttribute.InnerText));
				}
			}
			action = new Action_ShowTutorialMessage(message);
		}
		else if (actionNode.InnerText == "set_tool_autouse") {
			bool enabled = true;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "enabled") {
					enabled = bool.Parse(currentAttribute.InnerText);
				}
			}
			action = new Action_SetToolAutoUse(enabled);
		}
		else if (actionNode.InnerText == "set_entity_can_be_attacked") {
			string targetId = null;
			bool canBeAttacked = true;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "id") {
					targetId = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "canBeAttacked") {
					canBeAttacked = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetEntityCanBeAttacked(targetId, canBeAttacked);
		}
		else if (actionNode.InnerText == "set_entity_allowed_to_drop_aggro") {
			string targetId = null;
			bool allowed = true;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "id") {
					targetId = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "allowed") {
					allowed = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetEntityAllowedToDropAggro(targetId, allowed);
		}
		else if (actionNode.InnerText == "move_entity_to_position") {
			string id = null;
			string objectId = null;
			// The target defaults to the middle of the floor with no offset and no freezing.
			float floorX = 0.5f;
			float floorY = 0.5f;
			float xOffset = 0f;
			float yOffset = 0f;
			bool freeze = false;
			float freezeZ = 0f;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "id") {
					id = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "object") {
					objectId = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "floorX") {
					floorX = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "floorY") {
					floorY = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "xOffset") {
					xOffset = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "yOffset") {
					yOffset = float.Parse(currentAttribute.InnerText);
				} else if (currentAttribute.Name == "freeze") {
					freeze = int.Parse(currentAttribute.InnerText) != 0;
				} else if(currentAttribute.Name == "freezeZ") {
					freezeZ = float.Parse(currentAttribute.InnerText);
				}
			}
			action = new Action_MoveEntityToPosition(id, objectId, floorX, floorY, xOffset, yOffset, freeze, freezeZ);
		}
		else if (actionNode.InnerText == "debug") {
			string message = string.Empty;
			Action_Debug.Type debugType = Action_Debug.Type.trigger;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "message") {
					message = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "type") {
					// Case-insensitive lookup; the default type is trigger.
					debugType = (Action_Debug.Type)System.Enum.Parse (typeof(Action_Debug.Type), currentAttribute.InnerText, ignoreCase: true);
				}
			}
			action = new Action_Debug(message, debugType);
		}
		else if (actionNode.InnerText == "block_teleport_until_rewards_are_chosen") {
			action = new Action_BlockTeleportUntilRewardsAreChosen();
		}
		else if (actionNode.InnerText == "set_rewards_chosen") {
			action = new Action_SetRewardsChosen();
		}
		else if (actionNode.InnerText == "highlight_teleport_button") {
			action = new Action_HighlightTeleportButton();
		}
		else if (actionNode.InnerText == "display_rewards") {
			string message = null;
			// purchase is an integer flag; the message stays null unless given.
			bool purchase = false;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "message") {
					message = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "purchase") {
					purchase = int.Parse(currentAttribute.InnerText) != 0;
				}
			}
			action = new Action_DisplayRewards(message, purchase);
		}
		else if (actionNode.InnerText == "give_quest_rewards") {
			action = new Action_GiveQuestRewards();
		}
		else if (actionNode.InnerText == "set_reward_active") {
			string reward = null;
			bool active = true;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "reward") {
					reward = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "active") {
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}
			action = new Action_SetRewardActive(reward, active);
		}
		else if(actionNode.InnerText == "toggle_chatterbox") {

			string unitID = null;
			bool enabled = true;
			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					unitID = currentAttribute.InnerText;
				}				
				else if(currentAttribute.Name == "enabled")
				{
					enabled = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_ToggleChatterBox(unitID, enabled);

		}
		else if (actionNode.InnerText == "set_room_background") {

			string background = null;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "background") {
					background = currentAttribute.InnerText;
				} 
			}

			action = new Action_SetRoomBackground (background);
		}
		else if (actionNode.InnerText == "set_combat_resurrect_available") {
			bool available = true;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "available") {
					available = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetCombatResurrectAvailable(available);
		} else if (actionNode.InnerText == "stop_elevator_between_floors") {
			action = new Action_StopElevatorBetweenFloors ();
		} else if (actionNode.InnerText == "release_elevator") {
			action = new Action_ReleaseElevator();
		} else if (actionNode.InnerText == "set_ship_vacuum_cleaners") {
			bool active = false;
			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "active") {
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			action = new Action_SetShipVacuumCleaners (active);
		}
		else if (actionNode.InnerText == "set_event_hint") {
			string message = string.Empty;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "message") {
					message = currentAttribute.InnerText;
				}
			}

			action = new Action_SetEventHint(message);
		}
		else if (actionNode.InnerText == "toggle_mission_consumable_glow_border") {
			bool enabled = false;

			foreach (XmlAttribute currentAttribute in actionNode.Attributes) {
				if (currentAttribute.Name == "enabled") {
					enabled = bool.Parse(currentAttribute.InnerText);
				}
			}
			action = new Action_ToggleMissionConsumableGlowBorder(enabled);
		}

		// Shared attributes are applied only to a recognised action, so an unknown keyword returns
		// null before any chance or delay attribute is parsed.
		if( action != null )
		{
			// Defaults of chance 1 and delay 0 are written to every action, even one that has
			// neither attribute.
			float chance = 1;
			float delay = 0;
			bool ignoreWhenCompleted = false;

			foreach(XmlAttribute currentAttribute in actionNode.Attributes)
			{
				if(currentAttribute.Name == "chance")
				{
					chance = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "delay")
				{
					delay = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "ignoreWhenCompleted")
				{
					ignoreWhenCompleted = int.Parse(currentAttribute.InnerText) != 0;
					// Called only when the attribute is present; otherwise this method leaves
					// unchanged whatever value the constructor set.
					action.SetIgnoreWhenCompleted(ignoreWhenCompleted);
				}
			}

			// Always called, so a value the constructor may have set for chance or delay is
			// replaced by the attribute or by the default.
			action.SetChance( chance );
			action.SetDelay( delay );
		}

		// Null for an unknown keyword; every caller checks for null before adding the action.
		return action;
	}

	/// <summary>
	/// Maps a condition element to an EventCondition by exact match on its InnerText, reads that
	/// type's attributes, and then applies the shared optional flag. An unknown keyword returns
	/// null.
	/// </summary>
	EventCondition ParseCondition( XmlNode conditionNode )
	{
		EventCondition condition = null;
		// Every recognised condition gets SetOptional, with false unless an optional attribute
		// says otherwise.
		bool optional = false;

		// The same exact, untrimmed InnerText matching as in ParseAction, so whitespace around a
		// keyword matches no branch.
		if( conditionNode.InnerText == "enemy_count_zero" )
		{
			condition = new EventCondition_EnemyCountZero();
		}
		else if( conditionNode.InnerText == "crew_member_in_room" )
		{
			condition = new EventCondition_CrewMemberInRoom();
		}
		else if( conditionNode.InnerText == "crew_in_room" )
		{
			condition = new EventCondition_CrewInRoom();
		}
		else if( conditionNode.InnerText == "entity_in_room" )
		{
			string entityId = null;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
				    entityId = currentAttribute.InnerText;
				}
			}
			condition = new EventCondition_EntityInRoom(entityId);
		}
		else if( conditionNode.InnerText == "crew_member_in_sight" )
		{
			condition = new EventCondition_CrewMemberInSight();
		} else if ( conditionNode.InnerText == "crew_member_in_sight_and_in_aggro_range") {
			condition = new EventCondition_CrewMemberInSightAndInAggroRange();
		}
		else if( conditionNode.InnerText == "landing_party_in_room" )
		{
			condition = new EventCondition_LandingPartyInRoom();
		}
		else if( conditionNode.InnerText == "landing_party_in_room_idle" )
		{
			condition = new EventCondition_LandingPartyInRoomAndIdling();
		}
        else if (conditionNode.InnerText == "cutscene_complete")
        {
            condition = new EventCondition_CutsceneComplete();
        }
		else if( conditionNode.InnerText == "forever" )
		{
			condition = new EventCondition_Forever();
		}
		else if( conditionNode.InnerText == "no_condition" )
		{
			condition = new EventCondition_NoCondition();
		}
		else if( conditionNode.InnerText == "crew_member_near_object" )
		{
			string id = null;
			// The trigger radius defaults to 0.5 for both the object and the entity version.
			float triggerRadius = 0.5f;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "triggerRadius")
				{
					triggerRadius = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_CrewMemberNearObject(id, triggerRadius);
		}
		else if (conditionNode.InnerText == "item_pickup_count_equal_or_greater_than") {
			string item = null;
			int count = 0;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "item")
				{
					item = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "count")
				{
					count = int.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_ItemPickupCountEqualOrGreaterThan( item, count );
		}
		else if( conditionNode.InnerText == "door_open_at_direction" )
		{
			bool left = false;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "left")
				{
					left = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_DoorOpen( left );
		}
		else if( conditionNode.InnerText == "crew_member_near_entity" )
		{
			string id = null;
			float triggerRadius = 0.5f;
			// Cloaked crew trigger the condition by default; triggerWithCloak="0" turns that off.
			bool triggerWithCloak = true;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "triggerRadius")
				{
					triggerRadius = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "triggerWithCloak")
				{
					triggerWithCloak = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_CrewMemberNearEntity(id, triggerRadius, triggerWithCloak);
		}
		else if( conditionNode.InnerText == "entity_dead" )
		{
			string id = null;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_EntityDead( id );
		}
		else if( conditionNode.InnerText == "landing_party_in_combat" )
		{
			condition = new EventCondition_LandingPartyInCombat();
		}
		else if( conditionNode.InnerText == "crew_member_near_position" )
		{
			// Position and radius all default to 0.5.
			float xPos = 0.5f;
			float yPos = 0.5f;
			float triggerRadius = 0.5f;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "xPos")
				{
					xPos = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "yPos")
				{
					yPos = float.Parse(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "triggerRadius")
				{
					triggerRadius = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_CrewMemberNearPosition(xPos, yPos, triggerRadius);
		}
		else if( conditionNode.InnerText == "time_since_event_start" )
		{
			float time = 0;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "time")
				{
					time = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_TimeSinceEventStart( time );
		}
		else if( conditionNode.InnerText == "time_since_stage_start" )
		{
			float time = 0;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "time")
				{
					time = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_TimeSinceStageStart( time );
		}
		else if(conditionNode.InnerText == "time_since_trigger_active") {
			string trigger = null;
			float time = 0;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "trigger")
				{
					trigger = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "time")
				{
					time = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_TimeSinceTriggerActive(trigger, time);
		}
		else if (conditionNode.InnerText == "faction_reputation_lower_than") {
			Faction faction = Faction.none;
			float value = 0;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "faction")
				{
					// Faction names are converted by Ship.GetFactionByName, unlike the enum
					// parsing used for set_entity_faction. The greater-than branch below does the
					// same.
					faction = Ship.GetFactionByName(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "value")
				{
					value = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_FactionReputationLowerThan( faction, value );
		}
		else if (conditionNode.InnerText == "faction_reputation_greater_than") {
			Faction faction = Faction.none;
			float value = 0;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "faction")
				{
					faction = Ship.GetFactionByName(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "value")
				{
					value = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_FactionReputationGreaterThan( faction, value );
		}
		else if( conditionNode.InnerText == "interact_with_npc" )
		{
			string entityId = string.Empty;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_InteractWithNPC( entityId );
		}
		else if( conditionNode.InnerText == "npc_clicked" )
		{
			string entityId = string.Empty;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_NPCClicked( entityId );
		}
		else if( conditionNode.InnerText == "crew_has_ranged_weapon" )
		{
			condition = new EventCondition_CrewHasRangedWeapon();
		}
		else if( conditionNode.InnerText == "crew_is_melee_only" )
		{
			condition = new EventCondition_CrewIsMeleeOnly();
		}
		else if( conditionNode.InnerText == "interact_with_object" )
		{
			string id = string.Empty;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_InteractWithObject( id );
		}
		else if( conditionNode.InnerText == "conversation_end" )
		{
			string outcome = null;
			// consumeOnTrigger uses bool.Parse and defaults to true; outcome stays null unless
			// given.
			bool toConsumeOnTrigger = true;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "outcome")
				{
					outcome = currentAttribute.InnerText;
				}
				if(currentAttribute.Name == "consumeOnTrigger")
				{
					toConsumeOnTrigger = bool.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_ConversationEnd( outcome, toConsumeOnTrigger );
		}
		else if( conditionNode.InnerText == "conversation_active" )
		{
			// Defaults to false, so a bare conversation_active checks that no conversation is
			// running.
			bool active = false;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "active")
				{
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_ConversationActive( active );
		}
		else if( conditionNode.InnerText == "quest_var_equals" )
		{
			string var = null;
			int value = 0;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "var")
				{
					var = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "value")
				{
					value = int.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_QuestVarEquals( var, value );
		}
		else if( conditionNode.InnerText == "use_room_control" )
		{
			string id = null;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_UseRoomControl( id );
		}
		else if( conditionNode.InnerText == "pressure_plate_pressed" )
		{
			string id = null;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_PressurePlatePressed( id );
		}
		else if(conditionNode.InnerText == "pick_up_quest_item")
		{
			string item = null;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "item")
				{
					item = currentAttribute.InnerText;
				}
			}

			condition = new EventCondition_PickupQuestItem( item );
		}
		else if( conditionNode.InnerText == "entity_health_less_than" )
		{
			string entityId = string.Empty;
			// The threshold attribute is named health and defaults to 0.
			float healthPrc = 0;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "health")
				{
					healthPrc = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_EntityHealthLessThan(entityId, healthPrc);
		}
		else if( conditionNode.InnerText == "entity_at_health" )
		{
			string entityId = string.Empty;
			float prc = 0;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					entityId = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "HealthPrc")
				{
					// The attribute name is HealthPrc, as in set_entity_health, and the value
					// defaults to 0.
					prc = float.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_EntityHealthAt(entityId, prc);
		}
		else if(conditionNode.InnerText == "all_stages_executed")
		{
			condition = new EventCondition_AllStagesExecuted();
		}
		else if(conditionNode.InnerText == "status_effect_removed" ) {
			string id = string.Empty;
			string effect = string.Empty;
			// bioscanned defaults to true and is an integer flag.
			bool bioscanned = true;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "id")
				{
					id = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "effect")
				{
					effect = currentAttribute.InnerText;
				}
				else if(currentAttribute.Name == "bioscanned")
				{
					bioscanned = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_StatusEffectRemoved( id, effect, bioscanned );
		}
		else if (conditionNode.InnerText == "wave_timer_expired") {
			condition = new EventCondition_WaveTimerExpired ();
		}
		else if (conditionNode.InnerText == "tutorial_has_paused_and_selected_character") {
			condition = new EventCondition_Tutorial_PausedAndSelected ();
		}
		else if (conditionNode.InnerText == "tutorial_has_changed_formation") {
			condition = new EventCondition_Tutorial_FormationChanged();
		}
		else if (conditionNode.InnerText == "tutorial_has_changed_character_position") {
			condition = new EventCondition_Tutorial_ChangedCrewPos();
		}
		else if (conditionNode.InnerText == "tutorial_flag_state") {
			string flag = string.Empty;
			// The state attribute uses bool.Parse and defaults to true.
			bool toggleMode = true;

			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if (currentAttribute.Name == "flag") {
					flag = currentAttribute.InnerText;
				} else if (currentAttribute.Name == "state") {
					toggleMode = bool.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_Tutorial_Flag_State( flag, toggleMode );
		}
		else if (conditionNode.InnerText == "low_on_fuel") {
			condition = new EventCondition_LowOnFuel ();
		}
		else if (conditionNode.InnerText == "low_on_matter") {
			condition = new EventCondition_LowOnMatter ();
		}
		else if (conditionNode.InnerText == "no_distress") {
			condition = new EventCondition_NoDistress ();
		}
		else if (conditionNode.InnerText == "entity_damaged") {
			string entityId = string.Empty;
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if (currentAttribute.Name == "id") {
					entityId = currentAttribute.InnerText;
				}
			}
			condition = new EventCondition_EntityDamaged (entityId);
		}
		else if(conditionNode.InnerText == "all_collectibles_collected")
		{
			condition = new EventCondition_AllCollectiblesCollected();
		}
		else if(conditionNode.InnerText == "critter_death")
		{
			condition = new EventCondition_CritterDeath();
		}
		else if(conditionNode.InnerText == "other_rooms_completed")
		{
			condition = new EventCondition_OtherRoomsCompleted();
		}
		else if(conditionNode.InnerText == "all_samples_collected")
		{
			condition = new EventCondition_AllSamplesCollected();
		}
		else if(conditionNode.InnerText == "bounty_target_eliminated")
		{
			condition = new EventCondition_BountyTargetEliminated();
		}
		else if(conditionNode.InnerText == "enemy_targets_eliminated" ) {
			condition = new EventCondition_EnemyTargetsEliminated ();
		}
		else if(conditionNode.InnerText == "survey_completed" ) {
			condition = new EventCondition_SurveyCompleted ();
		}
		else if(conditionNode.InnerText == "room_surveyed" ) {
			condition = new EventCondition_RoomSurveyed();
		}
		else if(conditionNode.InnerText == "all_hatches_open" ) {
			RoomHatch.Type hatchType = RoomHatch.Type.any;
			bool onlyOccupied = false;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "hatchType")
				{
					// Without the attribute the hatch type is any, while Utils.ParseEnum is given
					// normal as its second argument; all_hatches_empty below does the same.
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.normal);
				}
				else if(currentAttribute.Name == "onlyOccupied")
				{
					onlyOccupied = bool.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_AllHatchesOpen(hatchType, onlyOccupied);
		}
		else if(conditionNode.InnerText == "all_hatches_empty" ) {
			RoomHatch.Type hatchType = RoomHatch.Type.any;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "hatchType")
				{
					hatchType = Utils.ParseEnum(currentAttribute.InnerText, RoomHatch.Type.normal);
				}
			}

			condition = new EventCondition_AllHatchesEmpty(hatchType);
		}
		else if(conditionNode.InnerText == "prisoners_rescued") {
			condition = new EventCondition_PrisonersRescued();
		}
		else if(conditionNode.InnerText == "some_quest_event_completed") {
			condition = new EventCondition_SomeQuestEventCompleted();
		}
		else if (conditionNode.InnerText == "final_boss_active") {
			bool active = true;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "active")
				{
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}
			condition = new EventCondition_FinalBossActive(active);
		}
        else if (conditionNode.InnerText == "landing_party_member_low_hp")
        {
			condition = new EventCondition_LandingPartyMemberLowHP();
        }
		else if (conditionNode.InnerText == "tutorial_panic_button_used") {
			condition = new EventCondition_Tutorial_PanicButton_Used ();
		}
		else if (conditionNode.InnerText == "privateer_revived") {
			condition = new EventCondition_Privateer_Revived ();
		}
		else if (conditionNode.InnerText == "boss_is_active") {
			bool active = true;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "active")
				{
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}
			condition = new EventCondition_BossIsActive(active);
		}
		else if( conditionNode.InnerText == "storyline_event_active" ) {
			StoryLineEvent storyEvent = StoryLineEvent.notSet;
			bool active = true;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "event")
				{
					storyEvent = ProgressManager.ParseEvent(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "active")
				{
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_StoryEventActive( storyEvent, active );
		}
		else if( conditionNode.InnerText == "storyline_event_completed" ) {
			StoryLineEvent storyEvent = StoryLineEvent.notSet;
			bool toCheckAgainst = true;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "event")
				{
					storyEvent = ProgressManager.ParseEvent(currentAttribute.InnerText);
				}
				else if(currentAttribute.Name == "completed")
				{
					toCheckAgainst = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_StoryEventComplete( storyEvent, toCheckAgainst );
		}
		else if(conditionNode.InnerText == "game_difficulty") {
			Difficulty difficulty = Difficulty.any;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "difficulty")
				{
					// Case-sensitive Enum.Parse; without the attribute Difficulty.any is passed
					// on.
					difficulty = (Difficulty) System.Enum.Parse(typeof(Difficulty), currentAttribute.Value);
				}
			}

			condition = new EventCondition_GameDifficulty(difficulty);
		}
		else if( conditionNode.InnerText == "landing_party_size_less_than_or_equal" )
		{
			int size = 0;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "size")
				{
					size = int.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_LandingPartySizeLessThanOrEqual( size );
		}
		else if( conditionNode.InnerText == "landing_party_size_more_than_or_equal" )
		{
			int size = 0;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "size")
				{
					size = int.Parse(currentAttribute.InnerText);
				}
			}

			condition = new EventCondition_LandingPartySizeMoreThanOrEqual( size );
		}
		else if( conditionNode.InnerText == "has_door_at_direction" )
		{
			bool left = false;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "left")
				{
					left = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_HasDoorAtDirection( left );
		}
		else if( conditionNode.InnerText == "start_room_at_direction" )
		{
			bool left = false;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "left")
				{
					left = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			condition = new EventCondition_StartRoomAtDirection( left );
		}
		else if( conditionNode.InnerText == "landing_party_teleported" ) {
			condition = new EventCondition_CrewHasBeenTeleported ();
		}
		else if (conditionNode.InnerText == "room_width_equal_or_greater_than") {
			float width = 0f;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "width")
				{
					width = float.Parse(currentAttribute.InnerText);
				}
			}
			condition = new EventCondition_RoomWidthEqualOrGreaterThan (width);
		}
		else if (conditionNode.InnerText == "room_width_less_than") {
			float width = 0f;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "width")
				{
					width = float.Parse(currentAttribute.InnerText);
				}
			}
			condition = new EventCondition_RoomWidthLessThan (width);
		}
		else if (conditionNode.InnerText == "is_boss_planet") {
			bool isBossPlanet = true;
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "bossPlanet")
				{
					isBossPlanet = int.Parse (currentAttribute.InnerText) != 0;
				}
			}
			condition = new EventCondition_IsBossPlanet (isBossPlanet);
		}
		else if (conditionNode.InnerText == "is_zone_type") {
			List<OutsideZoneType> zoneTypes = new List<OutsideZoneType> ();
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes) {
				if(currentAttribute.Name == "type")
				{
					// The type attribute fills the list in place; is_bunker_type and is_room_type
					// below read their lists the same way.
					Utils.ParseEnumList (currentAttribute.InnerText, zoneTypes);
				}
			}
			condition = new EventCondition_IsZoneType (zoneTypes);
		}
		else if (conditionNode.InnerText == "is_bunker_type") {
			List<InsideRoomType> bunkerTypes = new List<InsideRoomType> ();
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes) {
				if(currentAttribute.Name == "type")
				{
					Utils.ParseEnumList (currentAttribute.InnerText, bunkerTypes);
				}
			}
			condition = new EventCondition_IsBunkerType (bunkerTypes);
		}
		else if (conditionNode.InnerText == "is_room_type") {
			List<RoomType> roomTypes = new List<RoomType> ();
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes) {
				if(currentAttribute.Name == "type")
				{
					Utils.ParseEnumList (currentAttribute.InnerText, roomTypes);
				}
			}
			condition = new EventCondition_IsRoomType (roomTypes);
		}
		else if (conditionNode.InnerText == "quest_event_completed") {
			string questEvent = null;
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes) {
				if(currentAttribute.Name == "event")
				{
					questEvent = currentAttribute.InnerText;
				}
			}
			condition = new EventCondition_QuestEventCompleted (questEvent);
		}
		else if (conditionNode.InnerText == "all_quest_events_completed") {
			condition = new EventCondition_AllQuestEventsCompleted ();
		}
		else if (conditionNode.InnerText == "completed_quest_event_count_equals") {
			int count = 0;
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes) {
				if(currentAttribute.Name == "count")
				{
					count = int.Parse(currentAttribute.InnerText);
				}
			}
			condition = new EventCondition_CompletedQuestEventCountEquals (count);
		}
		else if (conditionNode.InnerText == "elevator_stopped") {
			condition = new EventCondition_ElevatorStopped ();
		}
		else if (conditionNode.InnerText == "rewards_chosen") {
			condition = new EventCondition_RewardsChosen();
		}
		else if (conditionNode.InnerText == "ship_has_vacuum_cleaners") {
			bool active = true;
			foreach (XmlAttribute currentAttribute in conditionNode.Attributes) {
				if (currentAttribute.Name == "active") {
					active = int.Parse(currentAttribute.InnerText) != 0;
				}
			}
			condition = new EventCondition_ShipHasVacuumCleaners (active);
		}

		// The optional attribute is read only for a recognised condition; an unknown keyword
		// returns null first.
		if( condition != null )
		{
			foreach(XmlAttribute currentAttribute in conditionNode.Attributes)
			{
				if(currentAttribute.Name == "optional")
				{
					optional = int.Parse(currentAttribute.InnerText) != 0;
				}
			}

			// Always called, so any earlier setting on the condition is replaced by the attribute
			// value or by false.
			condition.SetOptional( optional );
		}

		return condition;
	}

	/// <summary>
	/// Returns null for a null or empty name, or for a name that was never registered or was pruned
	/// in LoadFiles.
	/// </summary>
	public EventData FindEvent( string name )
	{
		if( string.IsNullOrEmpty( name ) || !eventList.ContainsKey( name ) )
		{
			return null;
		}

		return eventList[ name ];
	}

	/// <summary>
	/// Looks up the identifier table, which LoadFiles prunes alongside eventList; it returns null
	/// for any unknown identifier.
	/// </summary>
	public EventData FindEvent( int identifier )
	{
		if(!eventIdentifiers.ContainsKey(identifier)) {
			return null;
		}

		return eventIdentifiers [identifier];
	}
}
