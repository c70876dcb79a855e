/*
 * Hover task that drifts the entity toward a new random room position every 1 to 4 seconds and
 * chatters every 5 to 10 seconds. Near side walls it lifts toward the nearest door's height.
 * Motion is applied by setting the rigidbody velocity on each call. With eventuallyCrash set,
 * after 30 seconds of processed time it picks a floor point, announces it, and drops altitude to
 * zero. On reaching that point's x it kills itself and creates an explosion scaled by level.
 */
using UnityEngine;
public class GameEntityAITask_JumpBotHover : EntityAITask_Hover
{
    /// <summary>
    /// The wall thresholds 0.325 and 0.425 in Process equal proximityDistance minus and plus
    /// proximityHysteresis, written out as literals.
    /// </summary>
    protected const float maxAllowedDistance = 0.3f;
    protected const float proximityDistance = 0.375f;
    protected const float proximityHysteresis = 0.05f;
    protected Vector3 position;
    protected float altitude;
    protected float thrusters = 1f;
    protected float wobbleOffset;
    protected float wobbleSpeed;
    protected float wobbleMultiplier;
    protected float rotationOffset;
    protected float rotationSpeed;
    protected bool proximityAlert;
    private float newTargetPositionCooldown;
    private string chatStringsKey;
    /// <summary>
    /// chatTimer starts at zero, so the first non-crashing call already says a line.
    /// </summary>
    private float chatTimer;
    private bool eventuallyCrash;
    private float crashTimer;
    private bool crashing;
    public GameEntityAITask_JumpBotHover(EntityAI ai, bool eventuallyCrash = false)
        : base(ai)
    {
        altitude = 0.6f;
        thrusters = 0.7f;
        rotationSpeed = 1f;
        rotationOffset = 0f;
        wobbleOffset = 0.3f;
        wobbleSpeed = 0.5f;
        wobbleMultiplier = 1f;
        chatStringsKey = "jumpBotMalfunction";
        this.eventuallyCrash = eventuallyCrash;
        crashTimer = 30f;
        newTargetPositionCooldown = Random.Range(1f, 4f);
        taskType = GameEntityAITask.jumpBotHover;
        if (eventuallyCrash)
        {
            taskType = GameEntityAITask.jumpBotHoverCrash;
        }
    }
    public override bool Process()
    {
        // Returns false while zombified or incapacitated, and the crash countdown pauses
        // meanwhile.
        if (hoverEntity.GetState(Entity.State.zombified) || hoverEntity.incapacitated)
        {
            return false;
        }
        if (eventuallyCrash)
        {
            crashTimer -= Time.deltaTime;
            if (crashTimer <= 0f && !crashing)
            {
                // The crash point lies in the middle half of the room floor, 0.25 to 0.75 on both
                // normalised axes. Once crashing is set it never clears, so chatting and
                // retargeting stop for good.
                Vector2 normalizedPos = new Vector2(Random.Range(0.25f, 0.75f), Random.Range(0.25f, 0.75f));
                position = hoverEntity.currentRoom.GetFloorPosition(normalizedPos);
                hoverEntity.SayLineActual("GOING DOWN!");
                altitude = 0f;
                crashing = true;
            }
        }
        if (!crashing)
        {
            if (Time.time > chatTimer)
            {
                chatTimer = Time.time + Random.Range(5f, 10f);
                hoverEntity.SayLine(chatStringsKey);
            }
            newTargetPositionCooldown -= Time.deltaTime;
            if (newTargetPositionCooldown <= 0f)
            {
                // The normalised y stays between 0.05 and 0.1, while x may be anywhere across the
                // room.
                Vector2 normalizedPos2 = new Vector2(Random.Range(0f, 1f), Random.Range(0.05f, 0.1f));
                position = hoverEntity.currentRoom.GetPosition(normalizedPos2);
                newTargetPositionCooldown = Random.Range(1f, 4f);
            }
        }
        else if (Mathf.Abs(hoverEntity.transform.position.x - position.x) < 0.1f)
        {
            // Reaching within 0.1 of the crash point in x alone ends the crash, whatever the
            // height. Health is set to 100 just before Kill, and the explosion starts at the bot's
            // own position.
            hoverEntity.actualStatics.health = 100f;
            hoverEntity.Kill((Entity)hoverEntity);
            // The explosion value for level L is 150·L²/(log10 L + 1)/30 + 90·L. L = 1 gives 5 +
            // 90 = 95, and L = 10 gives 150·100/2/30 + 900 = 1150.
            float value = 150f * ((float)hoverEntity.stats.level * (float)hoverEntity.stats.level / (Mathf.Log10((float)hoverEntity.stats.level) + 1f)) / 30f + 90f * (float)hoverEntity.stats.level;
            MonoSingleton<ExplosionHandler>.instance.CreateExplosion(hoverEntity, hoverEntity.transform.position, ExplosionDamageSpot.feet, ExplosionType.explosion1, value);
            return true;
        }
        Vector3 currentPosition = hoverEntity.transform.position;
        Vector3 target = this.position;
        if (ai.entity.target != null)
        {
            hoverEntity.TurnTowards(ai.entity.target.transform.position);
        }
        // The bob is 0.1·sin, faster (factor 2) with any crew present than with none (0.8), plus
        // altitude. After a crash starts, altitude 0 pulls the target down to the crash point's
        // height. The x sway adds up to 0.05.
        target.y += 0.1f * Mathf.Sin(wobbleSpeed * ((MonoSingleton<LandingPartyHandler>.instance.crew.Count != 0) ? 2f : 0.8f) * Time.time + wobbleOffset) + altitude;
        target.x += 0.05f * Mathf.Cos(wobbleSpeed * 5.5f * Time.time + wobbleOffset) * wobbleMultiplier;
        // wobble is the same bob without altitude. It is zero with no crew and is subtracted from
        // the ceiling cap and the door height below.
        float wobble = ((MonoSingleton<LandingPartyHandler>.instance.crew.Count != 0) ? (0.1f * Mathf.Sin(wobbleSpeed * 2f * Time.time + wobbleOffset)) : 0f);
        Room currentRoom = hoverEntity.currentRoom;
        if (currentRoom != null)
        {
            // Caps the target below the ceiling: the room top, minus two wall thicknesses, minus
            // the current bob.
            target.y = Mathf.Min(target.y, currentRoom.boundaries.y + currentRoom.boundaries.height - 2f * currentRoom.thicknessOfWalls - wobble);
            // The door lift switches on under 0.325 from either side wall and switches off only
            // past 0.425. Between those distances it holds its state instead of toggling. The
            // distance to the right wall subtracts one wall thickness.
            if (!proximityAlert && Mathf.Min(Mathf.Abs(currentPosition.x - currentRoom.boundaries.x), Mathf.Abs(currentRoom.boundaries.x + currentRoom.boundaries.width - currentRoom.thicknessOfWalls - currentPosition.x)) < 0.325f)
            {
                Door closestDoor = currentRoom.GetClosestDoor(target);
                if (closestDoor != null && !closestDoor.isVirtual)
                {
                    // Aims 0.5 above the nearest door, less the bob. A virtual door never starts
                    // the alert.
                    target.y = closestDoor.position.y + 0.5f - wobble;
                    proximityAlert = true;
                }
            }
            else if (proximityAlert)
            {
                if (Mathf.Min(Mathf.Abs(currentPosition.x - currentRoom.boundaries.x), Mathf.Abs(currentRoom.boundaries.x + currentRoom.boundaries.width - currentRoom.thicknessOfWalls - currentPosition.x)) > 0.425f)
                {
                    proximityAlert = false;
                }
                else
                {
                    // While the alert holds, the nearest door is used even if it is virtual, and
                    // no bob is subtracted.
                    Door closestDoor2 = currentRoom.GetClosestDoor(target);
                    if (closestDoor2 != null)
                    {
                        target.y = closestDoor2.position.y + 0.5f;
                    }
                }
            }
        }
        Vector3 direction = target - hoverEntity.transform.position;
        direction.z = 0f;
        // Speed is distance/0.3 capped at thrusters. For example, 0.15 away gives 0.5, and from
        // 0.21 away on it caps at the 0.7 set here.
        float speed = Mathf.Clamp(direction.magnitude / 0.3f, 0f, thrusters);
        direction.Normalize();
        // While touching a collider, the horizontal part of the unit direction is dropped and only
        // vertical motion remains.
        if (hoverEntity.collisionEntity.contactingCollider)
        {
            direction.x = 0f;
        }
        if (!hoverEntity.rigidbody.isKinematic)
        {
            hoverEntity.rigidbody.velocity = speed * direction;
        }
        Vector3 eulerAngles = hoverEntity.transform.rotation.eulerAngles;
        // The tilt sways ±10 degrees about z, with a period of 2π seconds at rotationSpeed 1.
        eulerAngles.z = 10f * Mathf.Cos(rotationSpeed * (Time.time + rotationOffset));
        hoverEntity.transform.rotation = Quaternion.Euler(eulerAngles);
        return true;
    }
}
