/// <summary>
/// Passes when the landing party has at least the given number of crew. A limit of 0 always passes,
/// and with a limit of 2 a party of 1 fails.
/// </summary>
public class EventCondition_LandingPartySizeMoreThanOrEqual : EventCondition
{
    int partySize = 0;

    public EventCondition_LandingPartySizeMoreThanOrEqual(int size)
    {
        partySize = size;
    }

    public override bool HasBeenMet()
    {
        return LandingPartyHandler.instance.crew.Count >= partySize;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_LandingPartySizeMoreThanOrEqual condition = new EventCondition_LandingPartySizeMoreThanOrEqual(partySize);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
