/*
 * Times and triggers a thrown grenade's ground explosion. Throw sets the rigidbody velocity, gives
 * the grenade a random floor offset and registers it with the collider handler in the thrower's
 * room, then arms the timer and rolls damage from the thrower's weapon. Update stays idle until
 * then, and explodes the grenade once the timer runs out or it drops below the room's floor band;
 * Explode disarms it, hides it and creates the explosion.
 */
using UnityEngine;

public class Throwable : MonoBehaviour
{
    public CollisionEntity collisionEntity;
    /// <summary>
    /// Seconds from Throw to explosion.
    /// </summary>
    public float timer;

    private float explodeTimer;
    private float explosionRadius = 1f;

    private GameEntity grenadeThrower;
    private Room grenadeRoom;

    private bool isActive;
    private float explosionBaseDamage;
    
	void Start ()
    {
	    
	}

	void Update ()
    {
	    if (!isActive) return;

        // GRENADES MUST STAY ON THE GROUND FLOOR
        if (grenadeRoom != null)
        {
            if (transform.position.y < grenadeRoom.floorBoundaries.y + 0.1f)
            {
                Explode();
                return;
            }
        }

        // DEFAULT EXPLODE
        if (explodeTimer > Time.time) return;

        Explode();
	}

    // velocity assumes GRAVITY and that it arrives at the target a 0 vertical velocity
    public void Throw(GameEntity thrower, Vector3 velocity)
    {
        if (thrower == null) return;

        // set floor offset based on current room floor height
        Room r = thrower.currentRoom;
        // Random depth within the floor band, e.g. band height 0.3 gives 0.1 to 0.25; the thrower
        // must have a current room.
        collisionEntity.floorOffset = Random.Range(0.1f, r.floorBoundaries.height - 0.05f);
        MonoSingleton<ColliderHandler>.instance.OnEntityRoomChange(collisionEntity, null, r);

        rigidbody.velocity = velocity;
        explodeTimer = Time.time + timer;
        grenadeThrower = thrower;
        grenadeRoom = r;
        isActive = true;

        explosionBaseDamage = Random.Range(grenadeThrower.actualStatics.TotalMinDmg(grenadeThrower.weapon.actualStats), grenadeThrower.actualStatics.TotalMaxDmg(grenadeThrower.weapon.actualStats));
        explosionRadius = 1f;
    }

    private void Explode()
    {
        // Disarming first stops Update from exploding the grenade again.
        explodeTimer = 0f;
        isActive = false;

        GetComponent<SpriteRenderer>().enabled = false; 
        collisionEntity.DestroyObjects();
        MonoSingleton<ExplosionHandler>.instance.CreateExplosion(grenadeThrower, transform.position, ExplosionDamageSpot.feet, ExplosionType.explosionGround4, explosionBaseDamage, explosionRadius, DamageType.physical, 2f, 0.075f, false, false, false);
    }
}
