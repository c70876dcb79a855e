/*
 * Turns a static elevator-stopped broadcast into a flag for each event. Each clone subscribes to
 * the shared static event, and TriggerCondition passes a stopped shaft to every subscriber. The
 * clone whose event is activated and sits in that shaft sets its flag to true and unsubscribes.
 */
using System;
public class EventCondition_ElevatorStopped : EventCondition
{
    bool registered = false;
    bool elevatorWasStopped = false;

    public EventCondition_ElevatorStopped() { }

    static event Action<ElevatorShaft> OnTrigger;

    public static void TriggerCondition(ElevatorShaft elevator)
    {
        if (OnTrigger != null)
            OnTrigger(elevator);
    }

    /// <summary>
    /// Unsubscribes once the elevator has stopped; until then the static event keeps subscribed clones reachable.
    /// </summary>
    ~EventCondition_ElevatorStopped()
    {
        if (registered)
            OnTrigger -= OnElevatorStopped;
    }

    public override bool HasBeenMet()
    {
        return elevatorWasStopped;
    }

    private void OnElevatorStopped(ElevatorShaft elevator)
    {
        // Broadcasts for other shafts, or those arriving before activation, are ignored, so the
        // subscription stays in place for a later stop.
        if (!isActivated || elevator != randomEvent.eventRoom)
            return;
            
        elevatorWasStopped = true;
        OnTrigger -= OnElevatorStopped;
        registered = false;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_ElevatorStopped condition = new EventCondition_ElevatorStopped();
        condition.CloneFrom(this, myEvent);
        condition.registered = true;
        OnTrigger += condition.OnElevatorStopped;
        return condition;
    }
}
