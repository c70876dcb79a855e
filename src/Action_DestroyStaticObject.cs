/*
 * When triggered, and only if the action happened, this looks up an event object in the event room
 * by identifier and removes it. A missing object is silently ignored. The object is unregistered
 * from the room first and then destroyed. The destruction is either immediate or "smooth": sprites
 * are hidden and particle emission stops at once, and the GameObject itself is destroyed one
 * second later.
 */
using System;
using Extensions;
using UnityEngine;

public class Action_DestroyStaticObject : EventCinematicAction
{
	private string identifier;

	private bool smoothDestroy;

	public Action_DestroyStaticObject(string objectIdentifier, bool smoothly)
	{
		identifier = objectIdentifier;
		smoothDestroy = smoothly;
	}

	public override void Trigger()
	{
		if (!happened)
		{
			return;
        }
        Room eventRoom = randomEvent.eventRoom;
        GameObject staticObject = eventRoom.FindEventObjectByID(identifier);
		if (staticObject == null)
		{
			return;
		}
		eventRoom.RemoveEventObject(identifier);
		if (smoothDestroy)
		{
			SpriteRenderer[] sprites = staticObject.GetComponentsInChildren<SpriteRenderer>();
			sprites.ForEach(delegate(SpriteRenderer r)
			{
				r.enabled = false;
			});
			ParticleSystem[] particleSystems = staticObject.GetComponentsInChildren<ParticleSystem>();
			particleSystems.ForEach(delegate(ParticleSystem p)
			{
				// Setting the emission rate to zero only stops new particles; ones already alive
				// keep playing until the delayed Destroy removes them.
				p.emissionRate = 0f;
			});
			UnityEngine.Object.Destroy(staticObject, 1f);
		}
		else
		{
			UnityEngine.Object.Destroy(staticObject);
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_DestroyStaticObject action_DestroyStaticObject = new Action_DestroyStaticObject(identifier, smoothDestroy);
		action_DestroyStaticObject.CloneFrom(this, myEvent);
		return action_DestroyStaticObject;
	}
}
