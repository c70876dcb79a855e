/*
 * Registers a static object definition in the event room at generation; nothing is instantiated
 * here. Cleanup withdraws the definition before the room is instantiated and clears the reference,
 * so a second Cleanup does nothing.
 */
using System;
using UnityEngine;

public class Action_SpawnStaticObject : EventAction
{
	private string model;

	private string identifier;

	private float floorX;

	private float floorY;

	private float xOffset;

	private float yOffset;

	private float overrideZ;

	private Room.RoomObjectDefinition objDefinition;

	public Action_SpawnStaticObject(string modelName, string objectIdentifier, float floorX = -1f, float floorY = -1f, float xOffset = 0f, float yOffset = 0f, float overrideZ = 0f)
	{
		model = modelName;
		identifier = objectIdentifier;
		this.floorX = floorX;
		this.floorY = floorY;
		this.xOffset = xOffset;
		this.yOffset = yOffset;
		this.overrideZ = overrideZ;
	}

	public override void Generate()
	{
		if (WillHappen())
		{
			// A negative floor coordinate means "pick one": the default -1 becomes a random value
			// from 0.2 to 0.8, while 0.5 is used as given.
			objDefinition = randomEvent.eventRoom.AddEventObject(model, identifier, (floorX < 0f) ? UnityEngine.Random.Range(0.2f, 0.8f) : floorX, (floorY < 0f) ? UnityEngine.Random.Range(0.2f, 0.8f) : floorY, xOffset, yOffset, overrideZ);
		}
	}

	public override void Cleanup()
	{
		if (objDefinition != null)
		{
			randomEvent.eventRoom.RemoveEventObjectBeforeInstantiation(objDefinition);
			objDefinition = null;
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnStaticObject action_SpawnStaticObject = new Action_SpawnStaticObject(model, identifier, floorX, floorY, xOffset, yOffset, overrideZ);
		action_SpawnStaticObject.CloneFrom(this, myEvent);
		return action_SpawnStaticObject;
	}
}
