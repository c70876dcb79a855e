/// <summary>
/// Custom actions can be defined, however most will end up a sequence of EventAction's
/// </summary>
public abstract class EventCinematicAction : EventAction
{
	public EventCinematicAction() : base()
	{
		isCinematic = true;
	}

    /// <summary>
    /// Runs the action against another event, then restores the bound one so the action can be
    /// reused.
    /// </summary>
    public void Execute(RandomEvent e)
    {
        RandomEvent previousRandomEvent = randomEvent;
        randomEvent = e;

        if(canBeTriggered)
            Trigger();

        randomEvent = previousRandomEvent;
    }
}
