/*
 * Conditions that a random event polls through HasBeenMet. A template is copied once per event
 * with Clone, and each subclass's Clone calls CloneFrom to bind the event and its room and to copy
 * the optional flag.
 */
using UnityEngine;
using Extensions;

public abstract class EventCondition
{
    protected RandomEvent	randomEvent;
    protected Room			randomEventRoom;
    protected bool			isOptional;
    protected bool			isActivated;
    protected bool			requiresAllPlayersToBePresent;
    protected bool			canbeUsedAsRoomRequirement;

    public abstract bool HasBeenMet();
    public abstract EventCondition Clone(RandomEvent e);

    protected EventCondition()
    {

    }

    public bool optional
    {
        get { return isOptional; }
    }

    public bool activated
    {
        get { return isActivated; }
    }

    public bool requiresAllPlayers
    {
        get { return requiresAllPlayersToBePresent; }
    }

    public void SetOptional(bool optional)
    {
        isOptional = optional;
    }

    public void Activate()
    {
        isActivated = true;
    }

    public void Deactivate()
    {
        isActivated = false;
    }

    /// <summary>
    /// Conditions not marked as room requirements pass any room. Others are evaluated with the
    /// candidate room set for that one call and then cleared, so the field does not keep the tested
    /// room.
    /// </summary>
    public bool TestRoom(Room room)
    {
        if (!canbeUsedAsRoomRequirement)
            return true;
        randomEventRoom = room;
        bool result = HasBeenMet();
        randomEventRoom = null;
        return result;
    }

    protected void CloneFrom(EventCondition template, RandomEvent roomEvent)
    {
        randomEvent     = roomEvent;
        randomEventRoom = roomEvent.eventRoom;
        isOptional      = template.isOptional;
    }
}
