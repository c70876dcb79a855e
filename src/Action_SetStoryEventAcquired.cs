/// <summary>
/// When triggered, records a storyline event as acquired in the progress manager.
/// </summary>
public class Action_SetStoryEventAcquired : EventCinematicAction
{
    private StoryLineEvent storyLineEvent;

    public Action_SetStoryEventAcquired(StoryLineEvent e)
    {
        storyLineEvent = e;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        // notSet and numEvents are not real events. They are filtered out and nothing is recorded
        // for them.
        if (storyLineEvent != StoryLineEvent.notSet && storyLineEvent != StoryLineEvent.numEvents)
        {
            MonoSingleton<ProgressManager>.instance.SetEventAcquired(storyLineEvent, true);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SetStoryEventAcquired(storyLineEvent);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
