/// <summary>
/// Compares the current game map's boss flag with the expected value, so true demands a boss planet
/// and false demands a planet without one. The condition is usable as a room requirement.
/// </summary>
public class EventCondition_IsBossPlanet : EventCondition
{
    private bool isBossPlanet = false;

    public EventCondition_IsBossPlanet(bool bossPlanet)
    {
        isBossPlanet = bossPlanet;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return ((GameMap)IMap.instance).hasBoss == isBossPlanet;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_IsBossPlanet condition = new EventCondition_IsBossPlanet(isBossPlanet);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
