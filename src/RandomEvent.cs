/*
 * Runs one room's scripted event from creation to completion. The constructor clones the event
 * data's templates (main actions, stages, endings, global triggers, rewards, quest) so this
 * instance owns its own copies. Generate, PostGenerate and Prepare build the event's content,
 * Trigger starts it, and Process is called repeatedly to advance it through its trigger
 * conditions, its stages in order, its endings, global triggers and cutscenes, and finally
 * Complete. On a host each state change is also sent through HostSend.WorldSync, while clients
 * skip condition tests and wait for the host instead. Hints link events in nearby rooms through
 * each room's upcoming-events list, so completing one event can hint at or spawn another.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomEvent
{
	/// <summary>
	/// Static and shared by every instance; Process invokes it once, on the frame a running
	/// eventWaveTimer reaches zero.
	/// </summary>
	public static System.Action OnWaveTimerExpired;

    /// <summary>
    /// Null until Generate creates it; Trigger, EndCutscene and ExecuteStage cast every entry to
    /// GameEntity.
    /// </summary>
    public List<Entity> entities;
	/// <summary>
	/// Keyed by event id and read by GetEntityByEventID; created in Generate, so lookups before
	/// that fail.
	/// </summary>
	public Dictionary<string, Entity> namedEntities;
    public Dictionary<string, EnvironmentalEffect> namedEnvironmentals;
	/// <summary>
	/// Passed on to events spawned from this one's hints.
	/// </summary>
	public int eventLevel;

    /// <summary>
    /// The room this event runs in; eventID uses its roomID unless this is a map quest.
    /// </summary>
    private Room room;
    /// <summary>
    /// When set, Complete hands the room back to this event and completes it as well.
    /// </summary>
    private RandomEvent parent;
    private EventData data;
    /// <summary>
    /// This instance's own copy of the main list; its conditions decide when Process calls Trigger.
    /// </summary>
    private EventActionList actionList;
    /// <summary>
    /// Only used when the event is already completed at generation time, to rebuild the finished
    /// state.
    /// </summary>
    private EventActionList completedActionList;
    private List<EventActionList> stageList;
    private List<EventActionList> endingList;
    private List<EventGlobalTrigger> globalTriggerList;
    /// <summary>
    /// Index of the next stage whose conditions Process tests; -1 once every stage has run, or from
    /// the start when there are none.
    /// </summary>
    private int currentStage;
    private List<EventReward> rewardList;

    private bool isGenerated;
    private bool isTriggered;
    private bool isPrepared;
    private bool isEnding;
    private bool isCompleted;
    /// <summary>
    /// Latches once the main conditions pass, so Process does not retest them on later calls.
    /// </summary>
    private bool triggerConditions;
    /// <summary>
    /// Set by WaitAnotherFrame; makes the next Process call return before stage and ending checks.
    /// </summary>
    private bool waitAnotherFrame;
    private bool isCutsceneCompleted;
    private bool isEndSceneCompleted;
    /// <summary>
    /// Set to Time.time when the conditions pass, so the check that follows in Process does not
    /// hold the trigger back.
    /// </summary>
    private float triggerTimer;

    /// <summary>
    /// Events from nearby rooms that registered their hints here; Complete picks one at random.
    /// </summary>
    private List<RandomEvent> upcomingEvents;

	private EventHint hint;
	/// <summary>
	/// Hint queued by TriggerUpcomingEventHints, fired by Process once hintTriggerTime has passed.
	/// </summary>
	private EventHint upcomingHint;
	/// <summary>
	/// Sub-event spawned by a subEvent hint; after completion this event's Process keeps driving it
	/// until it completes too.
	/// </summary>
	private RandomEvent upcomingHintEvent;
	/// <summary>
	/// Zero means no hint is pending.
	/// </summary>
	private float hintTriggerTime;
	private List<EventHint> eventEntityHints;
	private bool hasBeenHintedAbout;

    private EventCutscene cutscene;
    private EventCutscene endscene;
    /// <summary>
    /// Processed ahead of stages and endings; while it is running Process goes no further.
    /// </summary>
    private EventCutscene conversationCutscene;
    /// <summary>
    /// Whichever cutscene is playing, so conversations can lock and unlock it.
    /// </summary>
    private EventCutscene currentCutscene;
    private bool isPlayingCutscene;
    private bool isPlayingEndCutscene;

	/// <summary>
	/// Time.time when Trigger ran; eventStageStarted is reset to it and then to each stage's start.
	/// </summary>
	private float eventStarted;
	private float eventStageStarted;

	private InventoryItem eventRewardItem;

	private EventQuest questData;
	private QuestItemHandler questItemHandler;
	private Dictionary<Room, EventData> questEventRoomList;
	private bool isMapQuest;

	private string eventHintText;
	/// <summary>
	/// Seconds left; Process counts it down while positive and shows it on the wave timer label.
	/// </summary>
	public float eventWaveTimer;

    /// <summary>
    /// Private; CreateFromEventData is the checked entry point.
    /// </summary>
    private RandomEvent(EventData eventData, Room eventRoom, int level, RandomEvent parentEvent = null)
    {
        data = eventData;
        room = eventRoom;
        parent = parentEvent;
        eventLevel = level;

        upcomingEvents = new List<RandomEvent>();
		eventEntityHints = new List<EventHint>();

        // Cloning with this binds each copy to this instance, so several events from the same data
        // do not share action state.
        actionList = data.actionListTemplate.Clone(this);
		completedActionList = (data.completedActionList != null) ? data.completedActionList.Clone(this) : null;

		// When the cutscene needs the whole party, the main list does too, so TestConditionList
		// holds the trigger until every living player is in the room.
		if (data.cutsceneActionList != null && data.cutsceneActionList.requiresAllPlayers)
		{
			actionList.SetRequiresAllPlayers(true);
			// completedActionList refers to what happens after the event is complete, the cutscene is probably over by then, so there is no reason to set that
		}

        stageList = new List<EventActionList>();
        endingList = new List<EventActionList>();
        globalTriggerList = new List<EventGlobalTrigger>();
        rewardList = new List<EventReward>();

        foreach (var stageTemplate in data.stageListTemplate)
        {
            stageList.Add(stageTemplate.Clone(this));
        }
        foreach (var endingData in data.endingList)
        {
            endingList.Add(endingData.Clone(this));
        }
        foreach (var triggerData in data.globalTriggers)
        {
            globalTriggerList.Add(triggerData.Clone(this));
        }
        foreach (var rewardData in data.rewards)
        {
            rewardList.Add(rewardData.Clone(this));
        }

        // Only the first stage's conditions are activated now; Process activates each later stage
        // once the one before it has executed.
        if (data.stageListTemplate.Count > 0)
        {
            currentStage = 0;
            ActivateConditions(stageList[0]);
        }
        else
        {
            currentStage = -1;
        }

        if (data.quest != null)
        {
			questData = data.quest.Clone(this);

			// A quest item handler is only created when there is something to collect or a bounty
			// target to find.
			if (questData.collectibles.Count > 0 || (questData.mapQuest && Singleton<MapManager>.instance.map.quest.Collectibles.Count > 0) || (questData.mapQuest && Singleton<MapManager>.instance.map.quest.bountyTargetName != null))
			{
				questItemHandler = new QuestItemHandler(this);
			}
        }

        ActivateConditions(actionList);

        // Subscribes to the static OnComplete so a spawned hint event can be released; Destroy
        // removes it, since the static event otherwise keeps a reference to this instance.
        RandomEvent.OnComplete += OnHintEventCompleted;
    }

    public delegate void OnCutscenePlayCB(RandomEvent e, bool playing);
    public delegate void OnEventCB(RandomEvent e);

    public static event OnEventCB OnTrigger;
    public static event OnEventCB OnTriggerStage;
    public static event OnEventCB OnComplete;
    public static event OnCutscenePlayCB OnCutscenePlay;

    /// <summary>
    /// The placeholder "%t%" is replaced by the remaining time formatted with
    /// eventWaveTimerFormatString; with "N0" a timer of 12.7 shows as "13".
    /// </summary>
    public string eventWaveTimerString = "%t%";
    public string eventWaveTimerFormatString = "N0";
    public EventData eventData { get { return data; } }
    public bool generated { get { return isGenerated; } }
    public bool triggered { get {  return isTriggered; } }
    public bool prepared { get { return isPrepared; } }
    public bool completed { get { return isCompleted; } }
    public bool cutsceneCompleted { get { return isCutsceneCompleted; } }
    public Room eventRoom { get { return room; } }
    public List<EventHint> entityHints { get { return eventEntityHints; } }
    /// <summary>
    /// The setter unregisters from nearby rooms before clearing hint, because
    /// UnregisterWithNearbyRooms does nothing once hint is null.
    /// </summary>
    public bool hinted { get { return hasBeenHintedAbout; } set { UnregisterWithNearbyRooms(); hasBeenHintedAbout = value; hint = null; } }
    public EventCutscene eventCutscene { get { return cutscene; } }
    public EventCutscene currentlyPlayedCutscene { get { return currentCutscene; } }
    public bool hasCutscene { get { return data.cutsceneActionList != null; } }
    public float started { get { return eventStarted; } }
	public float stageStarted { get { return eventStageStarted; } }
	/// <summary>
	/// True once currentStage is -1 and no cutscene is playing, which holds from the start for an
	/// event without stages.
	/// </summary>
	public bool stagesExecuted { get { return currentStage < 0 && !isPlayingCutscene; } }
	public InventoryItem rewardItem { get { return eventRewardItem; } }
	public EventQuest quest { get { return questData; } }
	public QuestItemHandler itemHandler { get { return questItemHandler; } }
	public Dictionary<Room, EventData> questEventRooms { get { return questEventRoomList; } }
	public bool mapQuest { get { return isMapQuest; } }

	public void MarkAsMapQuest()
	{
		isMapQuest = true;
	}

	/// <summary>
	/// Map quests use ushort.MaxValue, which GetByEventID maps back to the map's quest event; other
	/// events use their room's ID, e.g. room 12 gives 12.
	/// </summary>
	public ushort eventID
	{
		get
		{
			return isMapQuest ? ushort.MaxValue : room.roomID;
		}
	}

	public string hintText { get { return eventHintText; } }
	public bool hasHintText { get { return eventHintText != null; } }

	/// <summary>
	/// Inverse of eventID: ushort.MaxValue returns the map's quest event, any other value the event
	/// of the room with that ID, or null if no such room exists.
	/// </summary>
	public static RandomEvent GetByEventID(ushort eventID)
	{
		if (eventID == ushort.MaxValue)
		{
			return ((GameMap)MonoSingleton<IMap>.instance).questEvent;
		}
		var targetRoom = MonoSingleton<IMap>.instance.GetRoom(eventID);
		if (targetRoom != null)
		{
			return targetRoom.randomEvent;
		}
		return null;
	}

	public void SetRewardItem(InventoryItem item)
	{
		eventRewardItem = item;
	}

    /// <summary>
    /// Logs an error and returns null for null data or room instead of building a half-set event.
    /// </summary>
    public static RandomEvent CreateFromEventData(EventData data, Room room, int level)
    {
        if (data == null)
        {
            Debug.LogError("RandomEvent.CreateFromEventData: event data is null");
            return null;
        }
        if (room == null)
        {
            Debug.LogError("RandomEvent.CreateFromEventData: room is null");
            return null;
        }

        return new RandomEvent(data, room, level, null);
    }

    /// <summary>
    /// Must be called when dropping an event, to undo the constructor's OnComplete subscription.
    /// </summary>
    public void Destroy()
    {
        RandomEvent.OnComplete -= OnHintEventCompleted;
    }

    /// <summary>
    /// Runs once; a second call returns at once because of isGenerated. Each action is generated in
    /// list order, then forks, then the hint is chosen, and an already completed event also
    /// rebuilds its completed actions.
    /// </summary>
    public void Generate()
    {
        if (isGenerated) return;

        entities = new List<Entity>();
        namedEntities = new Dictionary<string, Entity>();
        namedEnvironmentals = new Dictionary<string, EnvironmentalEffect>();

        isGenerated = true;

        foreach (var action in actionList.actions)
        {
            Utils.AddRandomVariance();
            // Actions marked ignore run inside ExecuteDeterministically and are skipped once the
            // event is completed; all others always generate.
            if(action.ignore)
            {
                Utils.ExecuteDeterministically(() =>
                {
                    if(!isCompleted)
                        action.Generate();
                });
            }
            else
            {
                action.Generate();
            }
        }

        if (actionList.hasForks)
        {
            GenerateForks(actionList);
        }

		// The data hint is the default, and the list check below can replace it.
		if (data.hint != null)
		{
			hint = data.hint;
		}
		
        // eventEntityHints is exposed through entityHints, so if the actions above added entries
        // one random entry replaces the data hint; with three entries Random.Range(0, 3) picks
        // index 0, 1 or 2.
        if (eventEntityHints.Count > 0)
        {
            hint = eventEntityHints[Random.Range(0, eventEntityHints.Count)];
        }

        // For an event marked completed before generation, the completed actions are generated
        // between BeginRandom and EndRandom.
        if (isCompleted && completedActionList != null)
        {
            Utils.BeginRandom();
            foreach (var action in completedActionList.actions)
            {
                if (!action.ignore)
                {
                    action.Generate();
                }
            }
            Utils.EndRandom();
        }
    }

    /// <summary>
    /// Only actions that happened are cleaned up, including those in fork options that executed;
    /// options never chosen are left alone.
    /// </summary>
    public void Cleanup()
    {
        actionList.actions.ForEach(delegate (EventAction action)
        {
            if (action.happened)
            {
                action.Cleanup();
            }
        });
        if (actionList.hasForks)
        {
            foreach (EventFork f in actionList.forks)
            {
                foreach (EventActionList l in f.options)
                {
                    if (l.executed)
                    {
                        l.actions.ForEach(delegate (EventAction action)
                        {
                            if (action.happened)
                            {
                                action.Cleanup();
                            }
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the same walk as Generate but only for actions that happened, including those in
    /// executed fork options.
    /// </summary>
    public void PostGenerate()
    {
        foreach (var action in actionList.actions)
        {
            Utils.AddRandomVariance();
            if(action.ignore)
            {
                Utils.ExecuteDeterministically(() =>
                {
                    if (!isCompleted && action.happened)
                        action.PostGenerate();
                });
            }
            else if (action.happened)
            {
                action.PostGenerate();
            }
        }

        if (actionList.hasForks)
        {
            foreach (var fork in actionList.forks)
            {
                foreach (var option in fork.options)
                {
                    if (option.executed)
                    {
                        foreach (var action in option.actions)
                        {
                            Utils.AddRandomVariance();
                            if(action.ignore)
                            {
                                Utils.ExecuteDeterministically(() =>
                                {
                                    if (!isCompleted && action.happened)
                                        action.PostGenerate();
                                });
                            }
                            else if (action.happened)
                            {
                                action.PostGenerate();
                            }
                        }
                    }
                }
            }
        }

        // A completed event runs every phase of its completed actions here at once, since it will
        // never be triggered again.
        if (isCompleted && completedActionList != null)
        {
            Utils.BeginRandom();
            foreach (var action in completedActionList.actions)
            {
                if (!action.ignore)
                {
                    action.PostGenerate();
                    action.Prepare();
                    action.Trigger();
                }
            }
            Utils.EndRandom();
        }
    }

    /// <summary>
    /// A random fork executes exactly one option picked by GetRandomOption; a conditional fork
    /// executes the first option whose conditions pass and none if none pass. The executed flag
    /// marks the option for the later PostGenerate, Prepare, Trigger and Cleanup walks.
    /// </summary>
    private void GenerateForks(EventActionList actions)
    {
        foreach (var fork in actions.forks)
        {
            if (fork.randomFork)
            {
                var option = fork.GetRandomOption();
                option.SetBeenExecuted(true);
                foreach (var action in option.actions)
                {
                    Utils.AddRandomVariance();
                    if(action.ignore)
                    {
                        Utils.ExecuteDeterministically(() =>
                        {
                            if(!isCompleted)
                                action.Generate();
                        });
                    }
                    else
                    {
                        action.Generate();
                    }
                }
            }
            else
            {
                foreach (var option in fork.options)
                {
                    // An option without conditions passes TestConditionList, so it matches
                    // whenever it is reached; the option order decides priority.
                    if (this.TestConditionList(option))
                    {
                        option.SetBeenExecuted(true);
                        foreach (var action in option.actions)
                        {
                            Utils.AddRandomVariance();
                            if(action.ignore)
                            {
                                Utils.ExecuteDeterministically(() =>
                                {
                                    if(!isCompleted)
                                        action.Generate();
                                });
                            }
                            else
                            {
                                action.Generate();
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the event: the host announces it, happened and triggerable actions fire in the main
    /// list and executed fork options, listeners are told, then either a cutscene starts or the
    /// room's threats become active. Ending conditions are activated only at the end, so endings
    /// cannot be met before the event has started.
    /// </summary>
    public void Trigger()
    {
        // Placeholder events built from EventData.empty are never sent to clients.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && eventData != EventData.empty)
        {
            HostSend.WorldSync.TriggerEvent(this);
        }

        isTriggered = true;

        eventStarted = Time.time;
        eventStageStarted = eventStarted;

        foreach (var action in actionList.actions)
        {
            if(action.ignore)
            {
                Utils.ExecuteDeterministically(() =>
                {
                    if (!isCompleted && action.happened && action.canBeTriggered)
                        action.Trigger();
                });
            }
            else if (action.happened && action.canBeTriggered)
            {
                action.Trigger();
            }
        }
        if (actionList.hasForks)
        {
            foreach (var f in actionList.forks)
            {
                foreach (var o in f.options)
                {
                    if (o.executed)
                    {
                        foreach (var a in o.actions)
                        {
                            if(a.ignore)
                            {
                                Utils.ExecuteDeterministically(() =>
                                {
                                    if (!isCompleted && a.happened && a.canBeTriggered)
                                        a.Trigger();
                                });
                            }
                            else if (a.happened && a.canBeTriggered)
                            {
                                a.Trigger();
                            }
                        }
                    }
                }
            }
        }

        if (RandomEvent.OnTrigger != null)
        {
            RandomEvent.OnTrigger(this);
        }

        // Without a cutscene the room's threats are registered now; with one, EndCutscene does
        // this when it finishes.
        if (!hasCutscene)
        {
            room.RegisterThreatEntities(false, false);
            entities.ForEach(delegate (Entity e)
            {
                ((GameEntity)e).SetTargetableBeforeEventTrigger(true);
            });
        }

        if (data.cutsceneActionList != null)
        {
            // A client only marks the cutscene as playing and returns, skipping enemy activation
            // and ending conditions, and does not start the cutscene itself.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                isPlayingCutscene = true;
                return;
            }
            else
            {
                StartCutscene(data.cutsceneActionList);
            }
        }

        ActivateDisabledEnemies();

        foreach (var endingActionList in endingList)
        {
            ActivateConditions(endingActionList);
        }
    }

    /// <summary>
    /// Conditions of random forks are not activated because their option is picked at random, not
    /// by conditions.
    /// </summary>
    private void ActivateConditions(EventActionList actions)
    {
        foreach (var condition in actions.conditions)
        {
            condition.Activate();
        }
        if (actions.hasForks)
        {
            foreach (var fork in actions.forks)
            {
                if (!fork.randomFork)
                {
                    foreach (var option in fork.options)
                    {
                        foreach (var condition in option.conditions)
                        {
                            condition.Activate();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Re-enables every NPC in the room that is disabled, alive and not merged into an EnemyMerger.
    /// </summary>
    private void ActivateDisabledEnemies()
    {
        foreach (var e in room.entities)
        {
            EnemyMerger merger = e as EnemyMerger;
            if (e.isNPC && e.disabled && !e.dead && (merger == null || !merger.merged))
            {
                e.disabled = false;
            }
        }
    }

    /// <summary>
    /// Unlike PostGenerate and Trigger, Prepare runs on every action whether or not it happened.
    /// </summary>
    public void Prepare()
    {
        isPrepared = true;

        foreach (var action in actionList.actions)
        {
            if(action.ignore)
            {
                Utils.ExecuteDeterministically(() =>
                {
                    if (!isCompleted)
                        action.Prepare();
                });
            }
            else
            {
                action.Prepare();
            }
        }
        if (actionList.hasForks)
        {
            foreach (var f in actionList.forks)
            {
                foreach (var o in f.options)
                {
                    if (o.executed)
                    {
                        foreach (var a in o.actions)
                        {
                            if(a.ignore)
                            {
                                Utils.ExecuteDeterministically(() =>
                                {
                                    if (!isCompleted)
                                        a.Prepare();
                                });
                            }
                            else
                            {
                                a.Prepare();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the event done: the host announces it, the wave timer is hidden, unique events are
    /// recorded against the map target, listeners are told, and a random registered neighbour event
    /// is hinted. If there is a parent, the room returns to it and it completes too, which can
    /// cascade further up.
    /// </summary>
    public void Complete()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && data != EventData.empty)
        {
            HostSend.WorldSync.CompleteEvent(this);
        }

        isCompleted = true;

        if(!MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
            Singleton<MapManager>.instance.map.SetCurrentRoom(eventRoom.roomID);

		NGUITools.SetActive(MessageDisplay.instance.waveTimerLabel.gameObject, false);

        if(data.unique)
            MonoSingletonMultiScene<GameManager>.instance.AddCompletedUniqueEvent(data, (ushort)(eventRoom.parentMap as GameMap).mapTarget.ID);

        // Listeners include every live RandomEvent, which clears upcomingHintEvent if this was its
        // spawned sub-event.
        if (RandomEvent.OnComplete != null)
        {
            RandomEvent.OnComplete(this);
        }

        TriggerUpcomingEventHints();
        // Uses the hint's broadcast distance, so it has to run before hint is cleared on the next
        // line.
        UnregisterWithNearbyRooms();
        hint = null;
		eventHintText = null;

        if (parent != null)
        {
            room.SetEvent(parent);
            parent.Complete();
        }
    }

    /// <summary>
    /// Called repeatedly; each call advances as far as it can and returns at the first thing still
    /// waiting. The order is trigger conditions, wave timer, conversation cutscene, stage cutscene,
    /// one stage step, endings and global triggers, endscene, and finally Complete.
    /// </summary>
    public void Process()
    {
        // Empty events count as host-side here so that each client can complete them locally.
        bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient && data != EventData.empty;

        // A placeholder event completes on its first call, even before generation.
        if (!isCompleted && eventData == EventData.empty)
        {
            Complete();
            return;
        }

        // An untriggered event only advances while its room is visible, except map quests.
        if (!isTriggered && !room.isVisible && !isMapQuest)
            return;

        if (!isGenerated)
            return;
        
        // After completion only hint follow-up remains: a spawned sub-event is driven until it
        // completes, then a queued hint fires once its time passes; completing at time 100 with a
        // queued hint fires it on the first call after 105.
        if(isCompleted)
        {
            if(upcomingHintEvent != null)
            {
                upcomingHintEvent.Process();
            }
            else if (hintTriggerTime != 0f && hintTriggerTime < Time.time)
            {
                TriggerHint(upcomingHint);
                hintTriggerTime = 0f;
                upcomingHint = null;
            }
            return;
        }

        // Clients never trigger on their own; the host tests the main conditions until they pass
        // once.
        if (!isTriggered)
        {
            if (isClient)
            {
                return;
            }

            if (!triggerConditions)
            {
                if (!TestConditionList(actionList))
                {
                    return;
                }

                triggerConditions = true;
                triggerTimer = Time.time;
            }

            if (Time.time < triggerTimer)
            {
                return;
            }

            Trigger();
        }

		// Counting down 0.2 with a deltaTime of 0.5 gives -0.3, clamped to 0, so
		// OnWaveTimerExpired fires and the label shows "0"; on the next call the timer is no
		// longer positive and the label is hidden.
		if (eventWaveTimer > 0f)
		{
			eventWaveTimer -= Time.deltaTime;
			if (eventWaveTimer < 0f)
			{
				eventWaveTimer = 0f;
			}

			if (eventWaveTimer <= 0f && OnWaveTimerExpired != null)
			{
				OnWaveTimerExpired();
			}
			
			NGUITools.SetActive(MessageDisplay.instance.waveTimerLabel.gameObject, true);
			MessageDisplay.instance.waveTimerLabel.text = eventWaveTimerString.Replace("%t%", eventWaveTimer.ToString(eventWaveTimerFormatString));
		}
		else
		{
			NGUITools.SetActive(MessageDisplay.instance.waveTimerLabel.gameObject, false);
		}
		
        if (conversationCutscene != null)
        {
            bool end = conversationCutscene.Process();
            if (end)
            {
                conversationCutscene = null;
            }
            else
            {
                return;
            }
        }

        if (isPlayingCutscene)
        {
            // On a client isPlayingCutscene can be set while cutscene is still null, so end stays
            // false; clients never end a cutscene themselves.
            bool end = cutscene != null && cutscene.Process();
            if (end && !isClient)
            {
                EndCutscene();
            }
            return;
        }

        if (waitAnotherFrame)
        {
            waitAnotherFrame = false;
            return;
        }

        // At most one stage runs per call. With two stages, stage 0 runs and currentStage becomes
        // 1 with its conditions activated; after stage 1 runs it becomes 2, which is at least the
        // count, so it drops to -1.
        if (!isEnding)
        {
            if (currentStage >= 0 && !isClient)
            {
                var stage = stageList[currentStage];
                if (TestConditionList(stage))
                {
                    // Each stage runs between BeginRandom and EndRandom.
                    Utils.BeginRandom();
                    ExecuteStage(currentStage);
                    Utils.EndRandom();

                    if (++currentStage >= stageList.Count)
                    {
                        currentStage = -1;
                    }
                    else
                    {
                        ActivateConditions(stageList[currentStage]);
                    }
                }
            }

            // With no endings isEnding is true at once, so the event completes on the first call
            // that gets here, whatever stages remain.
            isEnding = (endingList.Count == 0);
            if (!isClient)
            {
                // The first ending whose conditions pass wins, so list order gives priority.
                for (int i = 0; i < endingList.Count; i++)
                {
                    EventActionList actions = endingList[i];
                    if (TestConditionList(actions))
                    {
                        TriggerEnding(i);
                        break;
                    }
                }

                // Global triggers wait while a conversation is running; every active trigger whose
                // conditions pass fires, not only the first.
                if (!MonoSingleton<ConversationManager>.instance.HasConversation)
                {
                    for (int i = 0; i < globalTriggerList.Count; i++)
                    {
                        EventGlobalTrigger trigger = globalTriggerList[i];
                        if (trigger.active && TestConditionList(trigger.actions))
                        {
                            TriggerGlobalTrigger(i);
                        }
                    }
                }
            }

            // No ending yet: stop here and test again on the next call.
            if (!isEnding)
            {
                return;
            }
        }

        // The host starts the endscene on its first pass, processes it on each call and ends it
        // once it reports done; clients return here and never reach Complete themselves.
        if (endscene != null && !isEndSceneCompleted)
        {
            if (!isClient)
            {
                if (!isPlayingEndCutscene)
                {
                    StartEndscene();
                }
                bool end = endscene.Process();
                if (!end)
                {
                    return;
                }
                EndEndscene();
            }
            else
            {
                return;
            }
        }

        if (!isClient)
        {
            Complete();
        }
    }

    /// <summary>
    /// Only clears the completed and triggered flags; stages, cutscene flags and generated content
    /// keep their values.
    /// </summary>
    public void Reset()
    {
        isCompleted = false;
        isTriggered = false;
    }

    /// <summary>
    /// A null argument falls back to the event data's own cutscene list.
    /// </summary>
    public void StartCutscene(EventActionList cutsceneActionList)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.StartCutscene(this);
        }

        if (cutsceneActionList == null)
        {
            cutsceneActionList = data.cutsceneActionList;
        }

        cutscene = new EventCutscene(this, cutsceneActionList);
        cutscene.Start();
        isPlayingCutscene = true;
        currentCutscene = cutscene;
        if (RandomEvent.OnCutscenePlay != null)
        {
            RandomEvent.OnCutscenePlay(this, true);
        }
    }

    /// <summary>
    /// Finishes what Trigger left out for cutscene events: threats are registered and every entity
    /// becomes targetable.
    /// </summary>
    public void EndCutscene()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.StopCutscene(this);
        }

        isPlayingCutscene = false;
        isCutsceneCompleted = true;
        currentCutscene = null;
        if (RandomEvent.OnCutscenePlay != null)
        {
            RandomEvent.OnCutscenePlay(this, false);
        }

        room.RegisterThreatEntities(false, false);
        entities.ForEach(delegate (Entity e)
        {
            ((GameEntity)e).SetTargetableBeforeEventTrigger(true);
        });
    }

    /// <summary>
    /// Needs endscene to be set, which only TriggerEnding does.
    /// </summary>
    public void StartEndscene()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.StartEndscene(this);
        }

        endscene.Start();
        isPlayingEndCutscene = true;
        currentCutscene = endscene;
        if (RandomEvent.OnCutscenePlay != null)
        {
            RandomEvent.OnCutscenePlay(this, true);
        }
    }

    public void EndEndscene()
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.StopEndscene(this);
        }

        isPlayingEndCutscene = false;
        isEndSceneCompleted = true;
        currentCutscene = null;
        if (RandomEvent.OnCutscenePlay != null)
        {
            RandomEvent.OnCutscenePlay(this, false);
        }
    }

    /// <summary>
    /// An ending with no actions and no forks gets no endscene, so Process goes straight to
    /// Complete; otherwise its actions play as the endscene first.
    /// </summary>
    public void TriggerEnding(int endingIndex)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && data != EventData.empty)
        {
            HostSend.WorldSync.TriggerEventEnding(this, endingIndex);
        }

        var ending = endingList[endingIndex];
        if (ending.actions.Count > 0 || ending.hasForks)
        {
            endscene = new EventCutscene(this, ending);
        }
        isEnding = true;
    }

    /// <summary>
    /// Clients ignore this; only the first trigger with a matching name fires.
    /// </summary>
    public void TriggerGlobalTrigger(string name)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        for (int i = 0; i < globalTriggerList.Count; i++)
        {
            if (globalTriggerList[i].name == name)
            {
                TriggerGlobalTrigger(i);
                break;
            }
        }
    }

    /// <summary>
    /// The host sends the index and current Random.seed to clients. All actions generate first,
    /// then each runs PostGenerate, Prepare and, if it happened and can be triggered, Trigger; a
    /// stage cutscene then blocks Process until it ends.
    /// </summary>
    public void TriggerGlobalTrigger(int triggerIndex)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.TriggerGlobalTrigger(this, triggerIndex, Random.seed);
            Random.seed = Random.seed;
        }

        var trigger = globalTriggerList[triggerIndex];

        foreach (var action in trigger.actions.actions)
        {
            Utils.AddRandomVariance();
            action.Generate();
        }

        foreach (var action in trigger.actions.actions)
        {
            Utils.AddRandomVariance();
            action.PostGenerate();
            action.Prepare();
            if (action.happened && action.canBeTriggered)
            {
                action.Trigger();
            }
        }

        if (trigger.actions.stageCutscene != null)
        {
            cutscene = new EventCutscene(this, trigger.actions.stageCutscene);
            cutscene.Start();
            isPlayingCutscene = true;
            currentCutscene = cutscene;
            if (RandomEvent.OnCutscenePlay != null)
            {
                RandomEvent.OnCutscenePlay(this, true);
            }
        }
    }

    /// <summary>
    /// The host sends the stage index and Random.seed. Every action and fork generates before any
    /// is triggered, so triggered actions see the whole stage's content; executed fork options run
    /// after the plain actions.
    /// </summary>
    public void ExecuteStage(int stageID)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.TriggerStage(this, stageID, Random.seed);
        }

        var actions = stageList[stageID];

        eventStageStarted = Time.time;

        foreach (var action in actions.actions)
        {
            Utils.AddRandomVariance();
            action.Generate();
        }
        GenerateForks(actions);
        foreach (var action in actions.actions)
        {
            Utils.AddRandomVariance();
            action.PostGenerate();
            action.Prepare();
            if (action.happened && action.canBeTriggered)
            {
                action.Trigger();
            }
        }
        if(actions.hasForks)
        {
            foreach (var f in actions.forks)
            {
                foreach (var o in f.options)
                {
                    if (o.executed)
                    {
                        foreach (var a in o.actions)
                        {
                            a.PostGenerate();
                            a.Prepare();
                            if (a.happened && a.canBeTriggered)
                            {
                                a.Trigger();
                            }
                        }
                    }
                }
            }
        }

        if (RandomEvent.OnTriggerStage != null)
        {
            RandomEvent.OnTriggerStage(this);
        }
        
        ActivateDisabledEnemies();

        if (actions.stageCutscene != null)
        {
            cutscene = new EventCutscene(this, actions.stageCutscene);
            cutscene.Start();
            isPlayingCutscene = true;
            currentCutscene = cutscene;
            if (RandomEvent.OnCutscenePlay != null)
            {
                RandomEvent.OnCutscenePlay(this, true);
            }
        }
        else
        {
            // Passes true as the second argument where Trigger and EndCutscene pass false.
            room.RegisterThreatEntities(false, true);
            entities.ForEach(delegate (Entity e)
            {
                ((GameEntity)e).SetTargetableBeforeEventTrigger(true);
            });
        }
    }

    /// <summary>
    /// Non-hosts always report true; on the host any living member of any landing party outside
    /// this room flags the event as blocked and returns false.
    /// </summary>
    private bool AllPlayersPresent()
    {
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            return true;
        }
        foreach (var landingParty in MonoSingleton<LandingPartyHandler>.instance.parties)
        {
            foreach (var character in landingParty.Value.members)
            {
                if (!character.dead && character.currentRoom != room)
                {
                    isBlockedFromContinuing = true;
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Remembers that AllPlayersPresent failed, so later calls know to add or remove this event as
    /// a blocking event in GameManager.
    /// </summary>
    bool isBlockedFromContinuing;
    /// <summary>
    /// Empty lists pass. Any unmet non-optional condition fails the list at once; otherwise it
    /// passes only if at least one condition is met and, when required, every living player is
    /// present. [required met, optional unmet] passes; [optional unmet] alone fails.
    /// </summary>
    public bool TestConditionList(EventActionList actionList)
    {
        var conditions = actionList.conditions;
        if (conditions.Count == 0)
        {
            return true;
        }
        bool realOK = false;
        foreach (var condition in conditions)
        {
            bool ok = condition.HasBeenMet();
            realOK = realOK || ok;
            if (!ok && !condition.optional)
            {
                // Even while failing, a list that needs all players refreshes its blocking state:
                // unblocked if the room has no PCs or everyone is present, otherwise re-added only
                // if already flagged.
                if (actionList.requiresAllPlayers)
                {
                    if (room.pcCount == 0 || AllPlayersPresent())
                    {
                        MonoSingletonMultiScene<GameManager>.instance.RemoveBlockingEvent(this);
                        isBlockedFromContinuing = false;
                    }
                    else
                    {
                        if (isBlockedFromContinuing)
                        {
                            MonoSingletonMultiScene<GameManager>.instance.AddBlockingEvent(this);
                        }
                    }
                }
                return false;
            }
        }
        // All conditions are fine but the party is not gathered, so the event blocks and waits.
        if (actionList.requiresAllPlayers && !AllPlayersPresent())
        {
            MonoSingletonMultiScene<GameManager>.instance.AddBlockingEvent(this);
            return false;
        }
        // Conditions passed with everyone present, so any earlier block is lifted.
        if (isBlockedFromContinuing)
        {
            MonoSingletonMultiScene<GameManager>.instance.RemoveBlockingEvent(this);
            isBlockedFromContinuing = false;
        }
        return realOK;
    }

    /// <summary>
    /// Only valid after Generate, which creates the list.
    /// </summary>
    public void AddEntity(Entity entity)
    {
        entities.Add(entity);
    }

    public void WaitAnotherFrame()
    {
        waitAnotherFrame = true;
    }

    /// <summary>
    /// Only sets the flag, with no network message or OnComplete; calling it before Generate makes
    /// generation take the completed-actions path.
    /// </summary>
    public void SetCompleted()
    {
        isCompleted = true;
    }

	/// <summary>
	/// Picks one registered neighbour event at random; its hint is queued to fire 5 seconds later
	/// and it is marked as hinted.
	/// </summary>
	private void TriggerUpcomingEventHints()
	{
		if (upcomingEvents.Count == 0)
		{
			return;
		}
		var rnd = UnityEngine.Random.Range(0, upcomingEvents.Count);
		var retrigger = upcomingEvents[rnd];
		
		if(retrigger.hint != null)
		{
			hintTriggerTime = Time.time + 5f;
			upcomingHint = retrigger.hint;
		}

		// Read the hint before this line, because the hinted setter clears it.
		retrigger.hinted = true;
	}

	/// <summary>
	/// Generate-type hints are left out; GenerateHint handles them instead of registration.
	/// </summary>
	public void RegisterWithNearbyRooms()
	{
		if (hint != null && hint.type != EventHint.Type.generate)
		{
			var list = new List<Room>();
			BroadcastToAllNearbyRooms(this, null, list, 0, hint.broadcastDistance, true);
		}
	}

	private void UnregisterWithNearbyRooms()
	{
		if (hint == null)
		{
			return;
		}

		var list = new List<Room>();
		BroadcastToAllNearbyRooms(this, null, list, 0, hint.broadcastDistance, false);
	}

	/// <summary>
	/// Walks the door graph depth-first from the event's own room, adding or removing e in each
	/// neighbour's upcoming list; the start room is visited but not changed. With maxLevel 1, level
	/// goes to 1 at the start room and to 2 at each direct neighbour, so only neighbours are
	/// reached.
	/// </summary>
	private void BroadcastToAllNearbyRooms(RandomEvent e, Room room, List<Room> visited, int level, int maxLevel, bool register)
	{
		if (register)
		{
			if (room != null)
			{
				// Completed events and rooms that already list e are skipped.
				if (!room.randomEvent.completed && !room.randomEvent.upcomingEvents.Contains(e))
				{
					room.randomEvent.upcomingEvents.Add(e);
				}
			}
			else
			{
				room = e.room;
			}
		}
		else
		{
			if (room != null)
			{
				if (room.randomEvent.upcomingEvents.Contains(e))
				{
					room.randomEvent.upcomingEvents.Remove(e);
				}
			}
			else
			{
				room = e.room;
			}
		}

		visited.Add(room);
		
		if (++level > maxLevel)
		{
			return;
		}

		foreach (Door door in room.doors)
		{
			foreach (Room r in door.getRooms)
			{
				if (!visited.Contains(r))
				{
					BroadcastToAllNearbyRooms(e, r, visited, level, maxLevel, register);
				}
			}
		}
	}

	/// <summary>
	/// subEvent creates and generates the named event in this room and keeps it so Process can
	/// drive it; dialogue has a random landing party member say the line; other types do nothing.
	/// </summary>
	private void TriggerHint(EventHint h)
	{
		if (h == null)
		{
			return;
		}
		if (h.type == EventHint.Type.subEvent)
		{
			var eventData = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(h.name);
			if (eventData != null)
			{
				var subEventInstance = CreateFromEventData(eventData, eventRoom, eventLevel);
				upcomingHintEvent = subEventInstance;
				subEventInstance.Generate();
			}
		}
		else if (h.type == EventHint.Type.dialogue)
		{
			var ent = MonoSingleton<LandingPartyHandler>.instance.GetRandomMember(null);
			if (ent != null)
			{
				ent.SayLine(h.name, false, false, false, null);
			}
		}
	}

	/// <summary>
	/// For a generate-type hint, picks a random room within broadcastDistance, excluding this one,
	/// and creates and generates the named event there, all between BeginRandom and EndRandom.
	/// </summary>
	public void GenerateHint()
	{
		Utils.BeginRandom();

		if (hint != null && hint.type == EventHint.Type.generate)
		{
			var list = new List<Room>();
			GetListOfNearbyRooms(list, room, 0, hint.broadcastDistance);

			if (list.Count > 0)
			{
				var r = list[Random.Range(0, list.Count)];
				var e = MonoSingletonMultiScene<EventHandler>.instance.FindEvent(hint.name);
				if (e != null)
				{
					var inst = CreateFromEventData(e, r, eventLevel);
					inst.Generate();
				}
			}
		}

		Utils.EndRandom();
	}

	/// <summary>
	/// Collects rooms reachable through doors within maxLevel steps, leaving out this event's own
	/// room; with maxLevel 0 the list stays empty and GenerateHint does nothing.
	/// </summary>
	private void GetListOfNearbyRooms(List<Room> rooms, Room r, int level, int maxLevel)
	{
		if (r != room)
		{
			rooms.Add(r);
		}

		if(++level > maxLevel)
		{
			return;
		}

		foreach (Door door in r.doors)
		{
			foreach (Room aRoom in door.getRooms)
			{
				if (!rooms.Contains(aRoom))
				{
					GetListOfNearbyRooms(rooms, aRoom, level, maxLevel);
				}
			}
		}
	}

	/// <summary>
	/// Runs for every completion; once the spawned sub-event finishes, Process moves on to the
	/// delayed hint branch.
	/// </summary>
	private void OnHintEventCompleted(RandomEvent e)
	{
		if (upcomingHintEvent == e)
		{
			upcomingHintEvent = null;
		}
	}

    /// <summary>
    /// Locks the current cutscene while a conversation runs, and OnConversationEnd unlocks it.
    /// </summary>
    public void OnConversationStart()
    {
        if (currentCutscene != null)
        {
            currentCutscene.LockCutscene(true);
        }
    }

    public void OnConversationEnd(string trigger)
    {
        if (currentCutscene != null)
        {
            currentCutscene.LockCutscene(false);
        }

        if (trigger == null)
            return;
    }

	public void SetParentQuest(EventQuest quest)
	{
		questData = quest;
	}

	public void SetQuestEventRooms(Dictionary<Room, EventData> roomList)
	{
		questEventRoomList = roomList;
	}

    /// <summary>
    /// Only the first trigger with that name changes; Process skips triggers that are not active.
    /// </summary>
    public void SetGlobalTriggerActive(string triggerName, bool active)
    {
        foreach (var it in globalTriggerList)
        {
            if (it.name == triggerName)
            {
                it.SetActive(active);
                break;
            }
        }
    }

    public EventGlobalTrigger GetGlobalTrigger(string triggerName)
    {
        foreach (var it in globalTriggerList)
        {
            if (it.name == triggerName)
            {
                return it;
            }
        }
        return null;
    }

	/// <summary>
	/// Null or empty ids return null; otherwise looks up namedEntities, which exists only after
	/// Generate.
	/// </summary>
	public Entity GetEntityByEventID(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		
		if (namedEntities.ContainsKey(id))
		{
			return namedEntities[id];
		}
		return null;
	}

	/// <summary>
	/// Only active rewards are shown, and the window opens only if there is at least one.
	/// </summary>
	public void DisplayRewards(string message, bool purchase)
	{
		var rewardsToDisplay = rewardList.FindAll(x => x.active);
		if (rewardsToDisplay.Count > 0)
		{
			MonoSingleton<EventRewardWindow>.instance.Display(message, purchase);
			foreach (var reward in rewardsToDisplay)
			{
				MonoSingleton<EventRewardWindow>.instance.AddReward(reward);
			}
		}
	}

	/// <summary>
	/// Rewards belonging to another event are ignored; each action runs all four phases before the
	/// next starts, unlike the two passes in ExecuteStage.
	/// </summary>
	public void ApplyRewards(EventReward reward)
	{
		if (reward.randomEvent != this)
		{
			return;
		}
		if (reward.actions.actions.Count > 0)
		{
			foreach (var action in reward.actions.actions)
			{
				Utils.AddRandomVariance();
				action.Generate();
				action.PostGenerate();
				action.Prepare();
				if (action.happened && action.canBeTriggered)
				{
					action.Trigger();
				}
			}
		}
	}

	/// <summary>
	/// Changes the first reward with that name and ignores unknown names.
	/// </summary>
	public void SetRewardActive(string name, bool active)
	{
		var rew = rewardList.Find(x => x.name == name);
		if (rew != null)
		{
			rew.SetActive(active);
		}
	}

	/// <summary>
	/// Empty text is stored as null, so hasHintText is false for it.
	/// </summary>
	public void SetHintText(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			eventHintText = null;
		}
		else
		{
			eventHintText = text;
		}
	}
}
