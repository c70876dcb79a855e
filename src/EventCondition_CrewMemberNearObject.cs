/*
 * Met when a living, aggro-allowed crew member in the event room is closer than the radius to an
 * event object found by ID. A missing object makes the condition unmet.
 */
using UnityEngine;

public class EventCondition_CrewMemberNearObject : EventCondition
{
    string objectID;
    float radius;

	public EventCondition_CrewMemberNearObject(string objectIdentifier, float triggerRadius) : base()
	{
        objectID = objectIdentifier;
        radius = triggerRadius;
	}

	public override bool HasBeenMet()
	{
        GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(objectID);
        if (eventObject == null)
            return false;

        Vector3 location = eventObject.transform.position;

        foreach (Character player in LandingPartyHandler.instance.crew)
        {
            if (player.dead || player.currentRoom != randomEvent.eventRoom)
                continue;

            if (!player.IsAllowedToAggro())
                continue;

            // Only x and y count, since the positions convert to Vector2, and the comparison is
            // strict, so a distance equal to the radius fails.
            float dist = Vector2.Distance(location, player.transform.position);
            if(dist < radius)
                return true;
        }
        return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CrewMemberNearObject cloneAction = new EventCondition_CrewMemberNearObject(objectID, radius);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
