/// <summary>
/// Passes once the tutorial manager records that the panic bar has been used. The condition has no
/// fields, so every clone reads that same flag.
/// </summary>
public class EventCondition_Tutorial_PanicButton_Used : EventCondition
{
    public EventCondition_Tutorial_PanicButton_Used() { }

    public override bool HasBeenMet()
    {
        return TutorialManager.instance.hasUsedPanicBar;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_Tutorial_PanicButton_Used condition = new EventCondition_Tutorial_PanicButton_Used();
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
