/*
 * At generation this spawns a named visual effect in the event room. The effect is placed first
 * from the configured position, offsets and optional z override, and then optionally snapped onto
 * a target. The object ID is checked first, and the entity ID is used only when the object ID is
 * null or empty. A target that cannot be found is logged as an error and the effect stays where it
 * was spawned.
 */
using UnityEngine;

public class Action_SpawnEffect : EventAction
{
	private string effectType;

	private float positionX;

	private float positionY;

	private string targetObjectID;

	private string targetEntityID;

	private float offsetX;

	private float offsetY;

	private float overrideZ;

	public Action_SpawnEffect(string type, string targetObjectID, string targetEntityID, float posX, float posY, float offsetX = 0f, float offsetY = 0f, float overrideZ = 0f, bool ignoreWhenCompleted = true)
	{
		effectType = type;
		this.targetObjectID = targetObjectID;
		positionX = posX;
		positionY = posY;
		this.offsetX = offsetX;
		this.offsetY = offsetY;
		this.overrideZ = overrideZ;
		this.ignoreWhenCompleted = ignoreWhenCompleted;
		this.targetEntityID = targetEntityID;
	}

	public override void Generate()
	{
		if (!WillHappen())
		{
			return;
		}
		// These locals shadow the fields of the same name and hold the same values.
		float positionX = this.positionX;
		float positionY = this.positionY;
		GameObject effect = MonoSingleton<EffectContainer>.instance.SpawnEffect(effectType, randomEvent.eventRoom, positionX, positionY, offsetX, offsetY, overrideZ);
		if (targetObjectID != string.Empty && targetObjectID != null)
		{
			GameObject targetObject = randomEvent.eventRoom.FindEventObjectByID(targetObjectID);
			if (targetObject != null)
			{
				// The whole position, z included, is replaced, so the configured coordinates,
				// offsets and z override no longer apply.
				effect.transform.position = targetObject.transform.position;
			}
			else
			{
				// The effect keeps the position SpawnEffect gave it.
				Debug.LogError("ID " + targetObjectID + " doesn't match any object. Using random location.");
			}
		}
		else if (targetEntityID != string.Empty && targetEntityID != null)
		{
			Entity entityByEventID = randomEvent.GetEntityByEventID(targetEntityID);
			if (entityByEventID != null)
			{
				// As with objects, the entity's full position, depth included, replaces the spawn
				// position.
				effect.transform.position = entityByEventID.transform.position;
			}
			else
			{
				Debug.LogError("ID " + targetEntityID + " doesn't match any entity. Using random location.");
			}
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnEffect action_SpawnEffect = new Action_SpawnEffect(effectType, targetObjectID, targetEntityID, positionX, positionY, offsetX, offsetY, overrideZ, ignoreWhenCompleted);
		action_SpawnEffect.CloneFrom(this, myEvent);
		return action_SpawnEffect;
	}
}
