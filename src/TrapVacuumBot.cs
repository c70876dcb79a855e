using UnityEngine;

public class TrapVacuumBot : Trap
{
	public AnimationCurve sucktionCurve;
	public float groundSuckAmount = 200f;

	protected override void Start ()
	{
		base.Start();

		AudioHandler.instance.AttachSoundToGameObject(CombatSound.vacuumBotLoop, gameObject, -1f);
	}

	void FixedUpdate()
	{
		// Runs only while the trap is active, and only on the host or in single-player.
		if(!isActive)
			return;

		if(NetworkManager.instance.isClient)
			return;

		room.ForEachEntity(Suck, true, true);
	}

	void Suck(Entity e)
	{
		GameEntity p = (GameEntity)e;

		// Without an owner nothing is pulled; the owner's friends are never pulled.
		if(ownerEntity == null || ownerEntity.IsFriendly(p)){
			return;
		}

		if(p.dead || p.incapacitated || p.isStatic || p.ignoreKnockbacks || p.rigidbody == null || p.rigidbody.isKinematic || p.mount != null)
			return;
		
		Enemy enemy = p as Enemy;
		
		// Bosses are never pulled.
		if(enemy != null && enemy.enemyQuality == EnemyQuality.boss)
			return;
		
		Vector2 entityPos = p.transform.position;
		Vector2 trapPos = myTransform.position;

		//don't suck entities from the ground when they are below the vacuum controller
		if(!p.inAir)
			trapPos.y = entityPos.y;

		Vector2 entityToTrap = trapPos - entityPos;

		// In the air the vertical gap is weighted by 2 under the root, so height counts more than
		// width.
		float distance = p.inAir ? Mathf.Sqrt(entityToTrap.x*entityToTrap.x + entityToTrap.y*entityToTrap.y*2f) : entityToTrap.magnitude;

		// Despite the name this is a plain distance: triggerRange, or 2.5 times that for airborne
		// entities.
		float suckConeMaxDistSquared = triggerRange * (p.inAir ? 2.5f : 1f); //cone gets bigger if the player is in the air
		
		if(distance >= suckConeMaxDistSquared)
			return;
		
		entityToTrap.Normalize();

		// Entities in the air more than a second get a velocity pull, with the curve sampled over
		// twice the trigger range.
		if(p.inAir && p.timeInAir > 1f)
		{
			p.rigidbody.velocity += (Vector3)(entityToTrap * sucktionCurve.Evaluate(distance / (triggerRange * 2f)) * 4.85f * p.actualStatics.ActualMovementSpeed());
		}
		else
		{
			//tone the suck when the entities are outside of the bulkheads of the vacuum bot
			//allow entities who're still in the same room to be sucked
			//or if it can suck through doors

			if(p.actualStatics != null)
				if(room == p.currentRoom || room.DoorsOpenToRoom(p.currentRoom) != null)
				{
					float speed = p.actualStatics.ActualMovementSpeed();

					// On the ground the position moves directly, scaled by fixed delta time,
					// movement speed and the curve over the trigger range.
					Vector3 suckAmount = entityToTrap * sucktionCurve.Evaluate(distance / triggerRange) * groundSuckAmount * 0.65f * speed * Time.fixedDeltaTime;

					p.transform.position += suckAmount;
				}
		}
	}
}
