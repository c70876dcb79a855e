/*
 * Hover task that sweeps the entity side to side around its starting point by 20% of the room's
 * width each way, at altitude 0.45. Each call it caps the target below the ceiling and lifts
 * toward door height near side walls. It then steers by rigidbody velocity and sets a z tilt.
 */
using UnityEngine;
public class GameEntityAITask_ResearchBotPatrol : EntityAITask_Hover
{
    /// <summary>
    /// The wall thresholds 0.325 and 0.425 used below equal proximityDistance minus and plus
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
    private Vector3 initialPos;
    private float time;
    public GameEntityAITask_ResearchBotPatrol(EntityAI ai)
        : base(ai)
    {
        taskType = GameEntityAITask.researchBotPatrol;
        altitude = 0.45f;
        initialPos = ai.entity.transform.position;
    }
    public override bool Process()
    {
        // time runs at a third of real time, so one full sweep takes 2π·3 ≈ 18.8 seconds. For
        // example, a room 10 wide swings x ±2 around the start.
        time += Time.deltaTime / 3f;
        float x = initialPos.x + ai.entity.currentRoom.boundaries.width * 0.2f * Mathf.Sin(time);
        position = new Vector3(x, initialPos.y, initialPos.z);
        Vector3 target = position;
        Vector3 currentPosition = hoverEntity.transform.position;
        if (target.x < ai.entity.transform.position.x)
        {
            // The look point is the target's x mirrored through the entity's own x, so the entity
            // faces away from the side the target is on.
            hoverEntity.TurnTowards(ai.entity.transform.position + new Vector3(ai.entity.transform.position.x - target.x, 0f, 0f));
        }
        else
        {
            hoverEntity.TurnTowards(ai.entity.transform.position - new Vector3(target.x - ai.entity.transform.position.x, 0f, 0f));
        }
        // wobbleSpeed, wobbleOffset and wobbleMultiplier are never assigned here and stay 0. The
        // bob, the sway and wobble therefore all come out 0, and only the altitude of 0.45 is
        // added.
        target.y += 0.1f * Mathf.Sin(wobbleSpeed * ((MonoSingleton<LandingPartyHandler>.instance.crew.Count != 0) ? 2f : 0.8f) * Time.time + wobbleOffset) + altitude;
        target.x += 0.05f * Mathf.Cos(wobbleSpeed * 5.5f * Time.time + wobbleOffset) * wobbleMultiplier;
        float wobble = ((MonoSingleton<LandingPartyHandler>.instance.crew.Count != 0) ? (0.1f * Mathf.Sin(wobbleSpeed * 2f * Time.time + wobbleOffset)) : 0f);
        Room currentRoom = hoverEntity.currentRoom;
        if (currentRoom != null)
        {
            target.y = Mathf.Min(target.y, currentRoom.boundaries.y + currentRoom.boundaries.height - 2f * currentRoom.thicknessOfWalls - wobble);
            float wallDistance = Mathf.Min(Mathf.Abs(currentPosition.x - currentRoom.boundaries.x), Mathf.Abs(currentRoom.boundaries.x + currentRoom.boundaries.width - currentRoom.thicknessOfWalls - currentPosition.x));
            // The door lift starts under 0.325 from a side wall and stops only past 0.425. A
            // virtual door never starts it.
            if (!proximityAlert && wallDistance < 0.325f)
            {
                Door closestDoor = currentRoom.GetClosestDoor(target);
                if (closestDoor != null && !closestDoor.isVirtual)
                {
                    target.y = closestDoor.position.y + 0.5f - wobble;
                    proximityAlert = true;
                }
            }
            else if (proximityAlert)
            {
                if (wallDistance > 0.425f)
                {
                    proximityAlert = false;
                }
                else
                {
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
        // Speed is distance/0.3, capped at thrusters = 1, so full speed applies from 0.3 away and
        // 0.15 away gives 0.5.
        float speed = Mathf.Clamp(direction.magnitude / 0.3f, 0f, thrusters);
        direction.Normalize();
        if (hoverEntity.collisionEntity.contactingCollider)
        {
            direction.x = 0f;
        }
        if (!hoverEntity.rigidbody.isKinematic)
        {
            hoverEntity.rigidbody.velocity = speed * direction;
        }
        Vector3 eulerAngles = hoverEntity.transform.rotation.eulerAngles;
        // rotationSpeed and rotationOffset stay 0, so cos(0) = 1 and the tilt holds at a steady 10
        // degrees.
        eulerAngles.z = 10f * Mathf.Cos(rotationSpeed * (Time.time + rotationOffset));
        hoverEntity.transform.rotation = Quaternion.Euler(eulerAngles);
        return true;
    }
}
