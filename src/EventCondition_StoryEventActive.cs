/// <summary>
/// Passes when the progress manager's active state for the stored story event equals the expected
/// flag. Passing false therefore requires that the event is not active; the condition is usable as
/// a room requirement.
/// </summary>
public class EventCondition_StoryEventActive : EventCondition
{
    StoryLineEvent storyEvent;
    bool shouldBeActive;

    public EventCondition_StoryEventActive(StoryLineEvent e, bool active)
    {
        storyEvent = e;
        shouldBeActive = active;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return shouldBeActive == ProgressManager.instance.IsEventActive(storyEvent);
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_StoryEventActive condition = new EventCondition_StoryEventActive(storyEvent, shouldBeActive);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
