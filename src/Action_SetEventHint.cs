/*
 * On trigger, stores the hint text on the event and then asks the event room to display the event
 * hint, so the text is set before the display call.
 */
using UnityEngine;

public class Action_SetEventHint : EventCinematicAction
{
	string message;	

	public Action_SetEventHint(string text) : base()
	{
		message = text;
	}

    public override void Trigger()
    {
        randomEvent.SetHintText(message);
        randomEvent.eventRoom.DisplayEventHintText();
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_SetEventHint cloneAction = new Action_SetEventHint(message);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
