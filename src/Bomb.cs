/*
 * A thrown projectile that explodes on its first collider contact, dealing its damage in a fixed
 * 0.5 radius through the explosion handler. Throw must run first to set the thrower, the damage
 * and the room.
 */
using System;
using UnityEngine;

public class Bomb : MonoBehaviour {

	public CollisionEntity collisionEntity;
	private GameEntity bombThrower;

	private Room bombRoom;
	private float explosionRadius;
	private float explosionBaseDamage;

	public void Throw(GameEntity thrower, Vector3 velocity, float damage) {
		if(collisionEntity == null){
			return;
		}
		var room = thrower.currentRoom;
		// Picks a random depth within the room's floor and registers the bomb with the collider
		// handler for that room.
		collisionEntity.floorOffset = UnityEngine.Random.Range(0.1f, room.floorBoundaries.height-0.05f);
		MonoSingleton<ColliderHandler>.instance.OnEntityRoomChange(collisionEntity, null, room);
		rigidbody.velocity = velocity;
		bombThrower = thrower;
		explosionBaseDamage = damage;
		explosionRadius = 0.5f;
	}

	private bool hasBeenActivated;

	void Start()
	{
	}

	void Update()
	{
		// hasBeenActivated makes the explosion happen only once.
		if(hasBeenActivated) {
			return;
		}
		if(collisionEntity.contactingCollider) {
			Explode();
			return;
		}
	}

	private void Explode()
	{
		// Hides the sprite and trail and removes the collision objects before spawning the
		// explosion at the bomb's position.
		hasBeenActivated = true;

		GetComponent<SpriteRenderer>().enabled = false;
		GetComponent<TrailRenderer>().enabled = false;
		collisionEntity.DestroyObjects();

		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(bombThrower, transform.position,
			ExplosionDamageSpot.feet, ExplosionType.explosion3, explosionBaseDamage, explosionRadius,
			DamageType.physical, 2f, 0.075f, 
			false,
			false,
			false
		);


	}
}
