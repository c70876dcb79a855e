/// <summary>
/// Passes once the tutorial manager's privateerRevived flag is set. The condition keeps no fields
/// of its own, so every clone reads the same flag.
/// </summary>
public class EventCondition_Privateer_Revived : EventCondition
{
    public EventCondition_Privateer_Revived() { }

    public override bool HasBeenMet()
    {
        return TutorialManager.instance.privateerRevived;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_Privateer_Revived condition = new EventCondition_Privateer_Revived();
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
