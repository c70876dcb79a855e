/*
 * Follow task with no initial target that hovers at altitude 0.6, with minDistance 0.3 and
 * maxDistance 0.9. It takes the first landing-party crew member as its target when it has none. It
 * flips to face that target and sways about z each call. On the non-client side, the constructor
 * first moves the entity to depth -5.
 */
using UnityEngine;
public class GameEntityAITask_JetpackHover : DroneAITask_Follow
{
    private float rotationOffset;
    private float rotationSpeed = 1f;
    private bool targetPositionSet;
    public GameEntityAITask_JetpackHover(EntityAI ai)
        : base(ai, null, 0.6f)
    {
        taskType = GameEntityAITask.jetpackHover;
        minDistance = 0.3f;
        maxDistance = 0.9f;
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            Vector3 position = hoverEntity.transform.position;
            position.z = -5f;
            // floorOffset is saved before SetPosition and written back after it, so the depth move
            // leaves floorOffset as it was.
            float floorOffset = hoverEntity.floorOffset;
            hoverEntity.SetPosition(position, true);
            hoverEntity.floorOffset = floorOffset;
        }
    }
    protected override void SetThrusterParameters()
    {
        thruster.SetAltitude(0.6f);
        thruster.SetPower(0.7f);
        thruster.TurnTowardsPosition(false);
    }
    public override bool Process()
    {
        if (targetEntity == null && MonoSingleton<LandingPartyHandler>.instance.crew.Count > 0)
        {
            targetEntity = MonoSingleton<LandingPartyHandler>.instance.crew[0];
        }
        // While zombified or incapacitated the pose is left untouched, and only the base follow
        // runs.
        if (hoverEntity.GetState(Entity.State.zombified) || hoverEntity.incapacitated)
        {
            return base.Process();
        }
        Vector3 eulerAngles = hoverEntity.transform.rotation.eulerAngles;
        // A yaw of 180 flips the entity when the target is to its left. The z tilt swings between
        // -10 and 10 degrees, one full sway every 2π ≈ 6.3 seconds at rotationSpeed 1.
        eulerAngles.y = ((targetEntity != null && hoverEntity.IsToTheLeft(targetEntity)) ? 180f : 0f);
        eulerAngles.z = 10f * Mathf.Cos(rotationSpeed * (Time.time + rotationOffset));
        hoverEntity.transform.rotation = Quaternion.Euler(eulerAngles);
        return base.Process();
    }
}
