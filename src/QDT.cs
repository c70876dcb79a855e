/*
 * Drives a two-mode room hazard that acts on every entity in the room of this object's
 * RoomCollidableElement. Update runs each frame and dispatches on State. One periodically flings
 * non-kinematic entities toward this object with an upward push. Two periodically toggles an
 * anti-gravity status effect and deals radiation damage to one random entity that uses gravity.
 * All three timers are created in Awake and advanced with the frame delta. Disable hides the cube
 * and, in mode Two, turns gravity back on for non-kinematic entities.
 */
using UnityEngine;

public class QDT : MonoBehaviour
{
    public enum States
    {
        One,
        Two,
    }

    /// <summary>
    /// Read every frame, so changing it switches the behaviour on the next Update.
    /// </summary>
    public States State;

    //Used for state 1
    Timer pullTowardTimer;
    public float VelocityMax = 1;
    public float VelocityMin;
    public float CriticalDistance = 0.5f;

    //Used for state 2
    public Animator EffectAnimator;
    public GameObject CubeObject;
    Timer gravitySwitchTimer;
    bool gravityOff;
    public GameObject RadiationBurstEffectPrefab;
    Timer radiationBurstTimer;
    public float RadiationBurstForce = 1;
    public float RadiationBurstRadius = 0.5f;

    private void Awake()
    {
        pullTowardTimer = new Timer(0.2f, 2, true);
        gravitySwitchTimer = new Timer(3, 7, true);
        radiationBurstTimer = new Timer(4, 6, true);
    }
    // Update is called once per frame
    void Update()
    {
        switch (State)
        {
            case States.One:
                One();
                break;
            case States.Two:
                Two();
                break;
        }
    }
    void One()
    {
        // Without a RoomCollidableElement on this object, both modes do nothing.
        RoomCollidableElement room = GetComponent<RoomCollidableElement>();
        if (room != null)
        {
            if (pullTowardTimer.Tick(Time.deltaTime))
            {
                foreach (GameEntity entity in room.room.entities)
                {
                    Rigidbody rb = entity.gameObject.GetComponent<Rigidbody>();
                    if (rb.isKinematic)
                        continue;

                    // The Vector3 difference converts to Vector2, dropping z. After normalizing,
                    // one unit of upward push is added without renormalizing. For an entity
                    // directly left at equal height, (1,0) becomes (1,1), so its speed is about
                    // 1.41 times the rolled velocity.
                    Vector2 directionVec = transform.position - entity.gameObject.transform.position;
                    directionVec.Normalize();
                    directionVec += new Vector2(0, 1);

                    float velocity = UnityEngine.Random.Range(VelocityMin, VelocityMax);
                    float distance = Vector2.Distance(transform.position, entity.gameObject.transform.position);
                    // Inside CriticalDistance the speed doubles and the horizontal direction
                    // flips, so nearby entities are thrown away from the object rather than toward
                    // it.
                    if (distance < CriticalDistance)
                    {
                        velocity *= 2;
                        directionVec.x *= -1;
                    }

                    rb.velocity = directionVec * velocity;
                    // The trigger is set once for each entity that gets flung.
                    EffectAnimator.SetTrigger("Burst");
                }
            }
        }
    }
    void Two()
    {
        RoomCollidableElement room = GetComponent<RoomCollidableElement>();
        if (room != null)
        {
            //Switch gravity on and off for all entities in room
            if (gravitySwitchTimer.Tick(Time.deltaTime))   //Every 3 to 7 seconds
            {
                // Each tick flips the flag. The status effect is added only when switching off,
                // only when not running as a network client, and only to entities that don't
                // already have the debuff.
                gravityOff = !gravityOff;
                foreach (GameEntity entity in room.room.entities)
                {
                    if (gravityOff && !MonoSingletonMultiScene<NetworkManager>.instance.isClient && !entity.actualStatics.HasDebuffOfType(StatusEffectType.antiGravityBubble))
                    {
                        entity.actualStatics.AddNewStatusEffect(new SE_AntiGravityBubble(entity, entity, 5, UnityEngine.Random.Range(0.05f, 0.10f), 0f));
                    }
                    EffectAnimator.SetTrigger("Burst");
                }
            }

            //Fire a radiation beam at a random robot or enemy
            if (radiationBurstTimer.Tick(Time.deltaTime))   //Every 4 to 6 seconds
            {
                // Every candidate gets weight 1, so the pick is uniform among non-kinematic
                // entities with useGravity set.
                WeightedList<GameEntity> entitiesWithGravity = new WeightedList<GameEntity>();
                foreach (GameEntity entity in room.room.entities)
                {
                    Rigidbody rb = entity.gameObject.GetComponent<Rigidbody>();
                    if (rb.isKinematic)
                        continue;

                    if (rb.useGravity)
                    {
                        entitiesWithGravity.Add(entity, 1f);
                    }
                    entitiesWithGravity.CalculateWeightSums();
                }
                entitiesWithGravity.CalculateWeightSums();

                GameEntity Target = entitiesWithGravity.GetRandom();
                // The null check covers the case where no entity qualified.
                if (Target != null)
                {
                    // Damage is 10% of the target's unmodified max health, so 200 becomes 20. The
                    // target is passed as its own attacker, with its own weapon.
                    Target.OnDamage(Target, Target.weapon, Target.stats.unmodifiedMaxHealth * 0.1f, DamageType.radiation);
                }
            }
        }
    }

    /// <summary>
    /// The teleport effect and hiding the cube happen in both modes; only mode Two restores
    /// gravity.
    /// </summary>
    public void Disable()
    {
        Instantiate(MonoSingleton<EffectContainer>.instance.itemTeleportPrefab, CubeObject.transform.position, Quaternion.identity);
        CubeObject.SetActive(false);
        if (State == States.Two)
        {
            RoomCollidableElement room = GetComponent<RoomCollidableElement>();
            if (room != null)
            {
                foreach (GameEntity entity in room.room.entities)
                {
                    Rigidbody rb = entity.gameObject.GetComponent<Rigidbody>();
                    if (rb.isKinematic)
                        continue;

                    rb.useGravity = true;
                }
            }
        }
    }
}
