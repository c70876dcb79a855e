/// <summary>
/// Compares the current map target's boss-spawning flag with the value given at construction, so
/// one class covers both boss-present and boss-absent requirements.
/// </summary>
public class EventCondition_BossIsActive : EventCondition
{
    bool shouldBeActive = false;

    public EventCondition_BossIsActive(bool active)
    {
        shouldBeActive = active;
    }

    public override bool HasBeenMet()
    {
        return ((GameMap)IMap.instance).mapTarget.spawnsBoss == shouldBeActive;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_BossIsActive condition = new EventCondition_BossIsActive(shouldBeActive);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
