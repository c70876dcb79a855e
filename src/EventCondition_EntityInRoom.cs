/*
 * Met when the named event entity's position passes the event room's IsSafelyInsideRoom test. An
 * ID that is not in namedEntities is unmet.
 */
using UnityEngine;

public class EventCondition_EntityInRoom : EventCondition
{
    string entityID;

	public EventCondition_EntityInRoom(string entityID) : base()
	{
        this.entityID = entityID;
	}

	public override bool HasBeenMet()
	{
		if (randomEvent.namedEntities.ContainsKey(entityID))
		{
			if (randomEvent.eventRoom.IsSafelyInsideRoom(randomEvent.namedEntities[entityID].transform.position))
			{
				return true;
			}
		}
        return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_EntityInRoom cloneAction = new EventCondition_EntityInRoom(entityID);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
