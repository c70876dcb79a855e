/*
 * Met when a living, aggro-allowed crew member in the event room is strictly closer than the
 * radius to a point set by the stored x and y.
 */
using UnityEngine;

public class EventCondition_CrewMemberNearPosition : EventCondition
{
	float xPos;
	float yPos;
	float radius;

	public EventCondition_CrewMemberNearPosition(float xPos, float yPos, float triggerRadius) : base()
	{
		this.xPos = xPos;
		this.yPos = yPos;
		radius = triggerRadius;
	}

	public override bool HasBeenMet()
	{
		// The stored coordinates go through the room's GetFloorPosition before the check; only the
		// x and y of the result enter the distance.
		Vector3 location = randomEvent.eventRoom.GetFloorPosition(new Vector2(xPos, yPos));
		
		foreach (Character player in LandingPartyHandler.instance.crew)
		{
			if(player.dead || player.currentRoom != randomEvent.eventRoom)
				continue;
			
			if (!player.IsAllowedToAggro())
				continue;
			
			float dist = Vector2.Distance(location, player.transform.position);
			if(dist < radius)
				return true;
		}
		return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_CrewMemberNearPosition cloneAction = new EventCondition_CrewMemberNearPosition(xPos, yPos, radius);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
