/*
 * Turns an event's action template into a flat list of cloned actions and plays them one at a
 * time. The constructor walks indices 0, 1, 2 and so on, expanding a fork at an index or else
 * taking the action there. Start records the start time and random seed. Process is then polled
 * and, off clients, fires the next action once its delay has passed. TriggerAction runs each
 * action under a seed that chains from one action to the next, and the host broadcasts the action
 * ID and seed.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventCutscene
{
    private EventActionList         template;
    private RandomEvent             randomEvent;
    private List<EventAction>       actions;
    private float                   previousAction;
    private int                     currentActionID;
    private bool                    locked;
    private int                     cutsceneSeed;

    // Can use this variable to override whether the cutscene should lock player controls
    private bool                    cutsceneLocksControls = true;

    public EventCutscene(RandomEvent e, EventActionList cutsceneTemplate)
    {
        int     currentIndex    = 0;
        actions                 = new List<EventAction>();
        template                = cutsceneTemplate;
        randomEvent             = e;

        // Indices must be contiguous: with template entries at 0, 1 and 3, nothing exists at 2,
        // the loop breaks and the entry at 3 is never reached. A fork at an index shadows any
        // action with the same index.
        while (true)
        {
            // Forks are checked first, if one is found it selects an EventActionList and adds those actions
            EventAction     action          = null;
            EventFork       nextFork        = GetNextForkTemplate(currentIndex);
            if (nextFork != null)
            {
                if (nextFork.randomFork)
                {
                    EventActionList randomActionList = nextFork.GetRandomOption();
                    foreach (EventAction a in randomActionList.actions)
                        AddToCutscene(a);
                }
                else
                {
                    // Unlike a random fork, every option whose conditions pass is appended in
                    // order, so this can add several lists or none.
                    foreach (EventActionList option in nextFork.options)
                        if (randomEvent.TestConditionList(option))
                        {
                            foreach (EventAction a in option.actions)
                                AddToCutscene(a);
                        }
                }
                currentIndex++;
                continue;
            }

            // Actions are then checked, if they exist at the current index, they are added and the index incremented
            action = GetNextActionTemplate(currentIndex);
            if (action != null)
            {
                AddToCutscene(action);
                currentIndex++;
                continue;
            }

            // Nothing exists at this index, must be the end of this cutscene
            break;
        }

        if (actions.Count == 0)
            Debug.LogError("Cutscene has an empty action list! " + randomEvent.eventData.name);
    }

    public bool lockControls
    {
        get { return cutsceneLocksControls; }
        set
        {
            cutsceneLocksControls = value;
            // The controls UI is only toggled while this cutscene is the one being played; it is
            // shown when controls are not locked.
            if (randomEvent.currentlyPlayedCutscene == this)
                LandingPartyControlUI.instance.ToggleActive(!value);
        }
    }

    private EventFork GetNextForkTemplate(int index)
    {
        foreach (EventFork fork in template.forks)
            if (fork.index == index)
                return fork;
        return null;
    }

    private EventAction GetNextActionTemplate(int index)
    {
        foreach (EventAction action in template.actions)
            if (action.index == index)
                return action;
        return null;
    }

    private void AddToCutscene(EventAction action)
    {
        if (action != null)
            actions.Add(action.Clone(randomEvent));
    }

    public void Start()
    {
        previousAction      = Time.time;
        currentActionID     = 0;
        cutsceneSeed        = Random.seed;
    }

    public bool Process()
    {
        if (NetworkManager.instance.isClient)
            return false;

        if (locked)
            return false;

        if (currentActionID >= actions.Count)
            return true;

        // Delay is measured from the previous trigger or from Start, and at most one action fires
        // per call. With delays 0 and 2, the first action fires on the first poll after Start and
        // the second more than 2 seconds later. Time keeps running while locked, so an already
        // elapsed delay fires on the first poll after unlocking.
        if (Time.time > previousAction + actions[currentActionID].delay && !locked)
        {
            TriggerAction(currentActionID++);
            previousAction = Time.time;
        }

        return false;
    }

    public void TriggerAction(int actionID, int seed = 0)
    {
        // A seed of 0 means use the cutscene's chained seed; a nonzero seed comes from the caller.
        Utils.BeginRandom(seed != 0 ? seed : cutsceneSeed);

        if (NetworkManager.instance.isHost)
            HostSend.WorldSync.CutsceneAction(randomEvent, actionID, Random.seed);
        // An out-of-range ID runs no action but still updates the chained seed below.
        EventAction action = actionID < actions.Count ? actions[actionID] : null;
        if (action != null)
        {
            action.Generate();
            action.PostGenerate();
            action.Prepare();
            // Generate, PostGenerate and Prepare run on every machine that reaches here; only
            // Trigger is gated by canBeTriggered.
            if (action.canBeTriggered)
                action.Trigger();
        }
        // Keeping the seed left after this action makes the next action continue the same random
        // sequence rather than restart it.
        cutsceneSeed = UnityEngine.Random.seed;

        Utils.EndRandom();
    }

    public void LockCutscene(bool lockIt)
    {
        locked = lockIt;
    }
}
