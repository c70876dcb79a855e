/*
 * Met when the event entity with the stored ID is dead.
 */
using UnityEngine;

public class EventCondition_EntityDead : EventCondition
{
    string entity;

	public EventCondition_EntityDead(string entityID) : base()
	{
        entity = entityID;
	}

	public override bool HasBeenMet()
	{
		// An empty crew makes the condition unmet even if the entity is dead.
		if (LandingPartyHandler.instance.crew.Count == 0)
            return false;

        Entity gameEntity = randomEvent.GetEntityByEventID(entity);
        // An ID that resolves to no entity also leaves the condition unmet.
        if (gameEntity == null)
            return false;

        if(gameEntity.dead)
			return true;

		return false;
	}

	public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_EntityDead cloneAction = new EventCondition_EntityDead(entity);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
