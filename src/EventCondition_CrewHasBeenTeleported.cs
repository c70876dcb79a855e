/// <summary>
/// Passes once the game instance reports that the landing party has landed exactly. Each check also
/// logs the frame count and the map's startup flag, and the condition is marked unusable as a room
/// requirement.
/// </summary>
public class EventCondition_CrewHasBeenTeleported : EventCondition
{
    public EventCondition_CrewHasBeenTeleported()
    {
        canbeUsedAsRoomRequirement = false;
    }

    public override bool HasBeenMet()
    {
        UnityEngine.Debug.Log(UnityEngine.Time.frameCount + " räjäytänkö? " + ((GameMap)IMap.instance).finishedStartup);

        if (InitGame.instance.landingPartyExactlyLanded)
            return true;

        return false;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_CrewHasBeenTeleported condition = new EventCondition_CrewHasBeenTeleported();
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
