/*
 * Tracks story progress as one flag byte per StoryLineEvent, in separate arrays for network
 * clients and for everyone else, chosen through states by NetworkManager.isClient.
 * GetAvailableEvent walks storyEvents in order: completed events are skipped, an acquired but
 * unfinished event blocks the rest, and the first unacquired event is returned only if the crew
 * level meets its threshold. The acquire and complete setters flip single bits, while the flag
 * setters overwrite whole bytes.
 */
using System;
using UnityEngine;

public class ProgressManager : MonoSingleton<ProgressManager>
{
	[Serializable]
	public class Event
	{
		public StoryLineEvent eventType = StoryLineEvent.notSet;

		public byte minLevel = 1;

		public TutorialMessage tutorialMessage = TutorialMessage.noMessage;

		public string shipEvent = string.Empty;
	}

	[Flags]
	private enum EventState
	{
		acquired = 0x01,
		completed = 0x02
	}

    public Event[] storyEvents;

    /// <summary>
    /// Indexed by the integer value of StoryLineEvent; with eight bytes that value must be 0 to 7.
    /// </summary>
    private byte[] eventStates;

	private byte[] multiplayerEventStates;

	private byte[] states
	{
		get
		{
			return MonoSingletonMultiScene<NetworkManager>.instance.isClient
				? multiplayerEventStates : eventStates;
		}
	}

    protected override void Awake()
    {
        // Call the base awake function.
        base.Awake();

        eventStates = new byte[8];
		multiplayerEventStates = new byte[8];
    }

    public Event GetAvailableEvent()
    {
        // Returns null as soon as it meets the first unacquired event the crew is too low for, so
        // later events are never offered ahead of it.
        for (int i = 0; i < storyEvents.Length; i++)
        {
            Event storyEvent = storyEvents[i];

            if (!IsEventAcquired(storyEvent.eventType))
            {
                int playerLvl = Singleton<CrewManager>.instance.GetCrewLevel();
				// Example: start level 5 and minLevel 3 give 7; the result is clamped to 1..100.
				int eventLevel = Mathf.Clamp(MonoSingletonMultiScene<GameManager>.instance.playthroughStartLevel + storyEvent.minLevel - 1, 1, 100);

                if (playerLvl >= eventLevel)
                    return storyEvent;
                else
                    return null;
            }
            else if (IsEventAcquired(storyEvent.eventType) &&
                     !IsEventCompleted(storyEvent.eventType))
            {
                return null;
            }
        }
        return null;
    }

    public bool IsShipEventAvailable()
    {
        Event storyEvent = GetAvailableEvent();

        return storyEvent != null && !string.IsNullOrEmpty(storyEvent.shipEvent);
    }

    public bool IsTutorialMessageAvailable()
    {
        Event storyEvent = GetAvailableEvent();

        return storyEvent != null && storyEvent.tutorialMessage != TutorialMessage.noMessage;
    }

    public bool IsEventAcquired(StoryLineEvent eventType)
    {
        return ((this.states[(int)eventType] & (byte)(EventState.acquired)) != 0);
    }

    public bool IsEventCompleted(StoryLineEvent eventType)
    {
        return ((this.states[(int)eventType] & (byte)(EventState.completed)) != 0);
    }

    public bool IsEventActive(StoryLineEvent eventType)
    {
        // Active means acquired with no other flag set, so a completed event is not active.
        return this.states[(int)eventType] == (byte)(EventState.acquired);
    }

    public void SetEventAcquired(StoryLineEvent eventType, bool acquired)
    {
        byte flag = (byte)EventState.acquired;

        if ( acquired )
            this.states[(int)eventType] |= flag;
        else
            this.states[(int)eventType] &= (byte)~flag;
    }

    public void SetEventCompleted(StoryLineEvent eventType, bool completed)
    {
        byte flag = (byte)EventState.completed;

        if ( completed )
            this.states[(int)eventType] |= flag;
        else
            this.states[(int)eventType] &= (byte)~flag;
    }

    /// <summary>
    /// These read and write eventStates whatever the network role, unlike the methods above.
    /// </summary>
    public byte GetEventFlags(StoryLineEvent eventType)
    {
        return eventStates[(int)eventType];
    }

    public void SetEventFlags(StoryLineEvent eventType, byte flags)
    {
        eventStates[(int)eventType] = flags;
    }

	public void SetMultiplayerEventFlags(StoryLineEvent eventType, byte flags)
	{
		multiplayerEventStates[(int)eventType] = flags;
	}

    public void ResetProgress()
    {
		// Only the array for the current role is replaced.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			multiplayerEventStates = new byte[8];
		else
        	eventStates = new byte[8];
    }

    public static StoryLineEvent ParseEvent(string text)
    {
        try
        {
            // Enum.Parse here is case-sensitive and accepts names or numeric strings; any failure,
            // including null or empty text, returns notSet.
            StoryLineEvent value = (StoryLineEvent)(int)Enum.Parse(typeof(StoryLineEvent), text);

            return value;
        }
        catch
        {
        }

        return StoryLineEvent.notSet;
    }
}
