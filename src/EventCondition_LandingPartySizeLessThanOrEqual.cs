/// <summary>
/// Passes while the landing party has at most the given number of crew. With a limit of 2, parties
/// of 0 to 2 pass and a party of 3 fails.
/// </summary>
public class EventCondition_LandingPartySizeLessThanOrEqual : EventCondition
{
    int partySize = 0;

    public EventCondition_LandingPartySizeLessThanOrEqual(int size)
    {
        partySize = size;
    }

    public override bool HasBeenMet()
    {
        return LandingPartyHandler.instance.crew.Count <= partySize;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_LandingPartySizeLessThanOrEqual condition = new EventCondition_LandingPartySizeLessThanOrEqual(partySize);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
