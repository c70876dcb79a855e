/*
 * Logs a configured message at one of the four event phases, chosen by messageType. Generate asks
 * WillHappen() first, while the later phases print only if happened is set. Clone rebuilds the
 * action with the same text and phase.
 */
using System;
using UnityEngine;

public class Action_Debug : EventAction
{
	/// <summary>
	/// The phase in which the message is printed.
	/// </summary>
	public enum Type
	{
		generate,
		postGenerate,
		prepare,
		trigger,
	}

	string message;
	Type messageType;

	public Action_Debug(string text, Type type) : base()
	{
		message = text;
		messageType = type;
	}

	public override void Generate()
	{
		if(!WillHappen())
		{
			return;
		}

		if(messageType == Type.generate)
		{
			PrintMessage();
		}
	}

	public override void PostGenerate()
	{
		if(!happened)
		{
			return;
		}

		if(messageType == Type.postGenerate)
		{
			PrintMessage();
		}
	}

	public override void Prepare()
	{
		if(!happened)
		{
			return;
		}

		if(messageType == Type.prepare)
		{
			PrintMessage();
		}
	}

	public override void Trigger()
	{
		if(!happened)
		{
			return;
		}

		if(messageType == Type.trigger)
		{
			PrintMessage();
		}
	}

	void PrintMessage()
    {
        // Puts the event room and the event data name in brackets before the message.
        Debug.Log(string.Format("[{0} {1}] {2}", randomEvent.eventRoom, randomEvent.eventData.name, message));
    }

    public override EventAction Clone( RandomEvent myEvent )
	{
		Action_Debug cloneAction = new Action_Debug(message, messageType);
		cloneAction.CloneFrom(this, myEvent);

		return cloneAction;
	}
}
