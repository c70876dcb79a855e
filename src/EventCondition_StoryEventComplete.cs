/// <summary>
/// Passes when the progress manager's completion state for the stored story event matches the
/// expected flag, so false demands an unfinished story event. It reads IsEventCompleted rather than
/// the active state.
/// </summary>
public class EventCondition_StoryEventComplete : EventCondition
{
    StoryLineEvent storyEvent;
    bool shouldBeComplete;

    public EventCondition_StoryEventComplete(StoryLineEvent e, bool completed)
    {
        storyEvent = e;
        shouldBeComplete = completed;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return shouldBeComplete == ProgressManager.instance.IsEventCompleted(storyEvent);
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_StoryEventComplete condition = new EventCondition_StoryEventComplete(storyEvent, shouldBeComplete);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
