/*
 * Met when a living crew member in the event room comes closer than the radius to a named event
 * entity. Cloaked members count only if triggerActivatesWithCloak is set.
 */
using UnityEngine;

public class EventCondition_CrewMemberNearEntity : EventCondition
{
    string entity;
    float radius;
    bool triggerActivatesWithCloak;

	public EventCondition_CrewMemberNearEntity(string entityID, float triggerRadius, bool triggerWithCloak) : base()
	{
        entity = entityID;
        radius = triggerRadius;
        triggerActivatesWithCloak = triggerWithCloak;
	}

	public override bool HasBeenMet()
	{
		// An empty crew, an empty or unknown ID, or a null entity entry each make the condition
		// unmet.
		if (LandingPartyHandler.instance.crew.Count == 0)
            return false;

        if (string.IsNullOrEmpty(entity))
            return false;

        if (!randomEvent.namedEntities.ContainsKey(entity))
            return false;

        Entity gameEntity = randomEvent.namedEntities[entity];
        if (gameEntity == null)
            return false;

        Vector3 location = gameEntity.transform.position;

        foreach (Character player in LandingPartyHandler.instance.crew)
        {
            if (player.dead)
                continue;

            if (player.currentRoom != randomEvent.eventRoom)
                continue;

            if (!triggerActivatesWithCloak && player.cloaked)
                continue;

            // The Vector3 positions convert to Vector2, so z is ignored. The test is strict: an
            // entity at (0,0) and a player at (3,4) are 5 apart, so a radius of 5 is not met and a
            // radius of 6 is.
            float dist = Vector2.Distance(location, player.transform.position);
            if(dist < radius)
                return true;
        }
        return false;
	}

    public override EventCondition Clone( RandomEvent myEvent )
	{
        EventCondition_CrewMemberNearEntity cloneAction = new EventCondition_CrewMemberNearEntity(entity, radius, triggerActivatesWithCloak);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
