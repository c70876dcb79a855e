using UnityEngine;

/// <summary>
/// Sets a global trigger active or inactive from an event
/// </summary>
public class Action_SetGlobalTriggerActive : EventCinematicAction
{
    private string triggerName;

    private bool isActive;

    private bool activateImmediately;

    public Action_SetGlobalTriggerActive(string trigger, bool active, bool immediately )
    {
        triggerName = trigger;
        isActive = active;
        activateImmediately = immediately;
    }

    /// <summary>
    /// activateImmediately chooses when the trigger changes: at PostGenerate when it is true, or at
    /// the cinematic Trigger when it is false. Exactly one of the two paths acts.
    /// </summary>
    public override void PostGenerate()
    {
        // only happen if the event instance we hold says so
        if( !happened )
            return;

        if( activateImmediately == false )
            return;

        randomEvent.SetGlobalTriggerActive( triggerName, isActive );
    }

    public override void Trigger()
    {
        // only happen if the event instance we hold says so
        if( !happened )
            return;

        if( activateImmediately == true )
            return;

        randomEvent.SetGlobalTriggerActive( triggerName, isActive );
    }

    public override EventAction Clone( RandomEvent myEvent )
    {
        var clone = new Action_SetGlobalTriggerActive( triggerName, isActive, activateImmediately );
        clone.CloneFrom( this, myEvent );
        return clone;
    }
}
