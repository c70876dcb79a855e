/// <summary>
/// Compares whether the current ship has vacuum cleaners with the expected flag, so false passes
/// only on ships without them. The condition may serve as a room requirement.
/// </summary>
public class EventCondition_ShipHasVacuumCleaners : EventCondition
{
    private bool vacuumCleanersActive = false;

    public EventCondition_ShipHasVacuumCleaners(bool active)
    {
        canbeUsedAsRoomRequirement = true;
        vacuumCleanersActive = active;
    }

    public override bool HasBeenMet()
    {
        return GameManager.instance.currentShip.vacuumCleaners == vacuumCleanersActive;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_ShipHasVacuumCleaners condition = new EventCondition_ShipHasVacuumCleaners(vacuumCleanersActive);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
