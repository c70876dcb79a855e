/*
 * During post-generation, if the action happened, enables or disables the Chatterbox component on
 * an event object that the event room finds by ID.
 */
using UnityEngine;

public class Action_ToggleChatterBox : EventAction
{
	string objectId;
	bool enabled;

	public Action_ToggleChatterBox(string objectId, bool enableChatterBox) : base()
	{
		this.objectId = objectId;
		enabled = enableChatterBox;
	}

    public override void PostGenerate()
	{
		if(!happened)
		{
			return;
		}

		GameObject target = randomEvent.eventRoom.FindEventObjectByID(objectId);
		// A missing object, or an object without a Chatterbox, is ignored without a warning.
		if(target != null)
		{
			Chatterbox chatterBox = target.GetComponent<Chatterbox>();
			if(chatterBox != null)
				chatterBox.enabled = enabled;
		}
	}

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_ToggleChatterBox cloneAction = new Action_ToggleChatterBox(objectId, enabled);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
