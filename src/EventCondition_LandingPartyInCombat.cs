/*
 * Met when the landing party handler reports someone in combat. An empty crew is treated as unmet
 * before the handler is asked.
 */
using UnityEngine;

public class EventCondition_LandingPartyInCombat : EventCondition
{
	public EventCondition_LandingPartyInCombat() : base()
	{

	}

	public override bool HasBeenMet()
	{
		if (LandingPartyHandler.instance.crew.Count == 0)
            return false;

        return LandingPartyHandler.instance.IsSomeoneInCombat();
    }

    public override EventCondition Clone( RandomEvent myEvent )
	{
		EventCondition_LandingPartyInCombat cloneAction = new EventCondition_LandingPartyInCombat();
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
