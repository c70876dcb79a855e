/*
 * During post-generation, if the action happened, sets IsEventInteractable on each target found
 * for the entity ID. It derives from EventCinematicAction but does its work in PostGenerate.
 */
using UnityEngine;

public class Action_SetNPCEventInteractable : EventCinematicAction
{
	bool enabled;
	string entityID;

	/// <summary>
	/// The flag defaults to false, so leaving it out makes the targets non-interactable.
	/// </summary>
	public Action_SetNPCEventInteractable(string entityID, bool enabled = false) : base()
	{
		this.enabled = enabled;
		this.entityID = entityID;
	}

	public override void PostGenerate()
	{
		if(!happened)
		{
			return;
		}

        ForEachTarget(entityID, (Entity e) =>
        {
            GameEntity charEnt = (GameEntity)e;
            if (charEnt != null)
                charEnt.IsEventInteractable = enabled;
        });
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetNPCEventInteractable cloneAction = new Action_SetNPCEventInteractable(entityID, enabled);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
