/*
 * Moves the entity from its position at creation toward a target point over a fixed duration, with
 * the rigidbody made kinematic. Separate curves shape x and y progress, and a third can animate z
 * rotation. When time runs out, the entity faces its target, stops, and fires OnPlaybackComplete.
 * The task then waits the idle time from SetStayIdleAfterMovement before calling Complete.
 */
using UnityEngine;
public class GameEntityAITask_PlaybackMovement : EntityAITask
{
    private EntityMovementCurve curve;
    private Transform entityTransform;
    private Vector3 source;
    private Vector3 target;
    private GameEntity entity;
    private float duration;
    private float started;
    private bool hasCompletedMovement;
    private float idleTime;
    private float idleTimeEnds;
    public event System.Action OnPlaybackComplete;
    public GameEntityAITask_PlaybackMovement(EntityAI ai, EntityMovementCurve animCurve, float movementDuration, Vector3 targetPos)
        : base(ai)
    {
        taskType = GameEntityAITask.playbackMovement;
        ignoreIdleTimers = true;
        // Without a curve the task is only flagged for deletion, and entity and every other field
        // stay unset.
        if (animCurve == null)
        {
            flaggedForDeletion = true;
            return;
        }
        entity = (GameEntity)ai.entity;
        curve = animCurve;
        entityTransform = entity.transform;
        source = entityTransform.position;
        target = targetPos;
        duration = movementDuration;
        started = Time.time;
        // The body is made kinematic so physics does not move the entity while the transform is
        // written on each call. This task never turns it back.
        entity.rigidbody.isKinematic = true;
    }
    public override string GetDescription()
    {
        return "Active";
    }
    public override bool Process()
    {
        if (hasCompletedMovement)
        {
            if (idleTimeEnds < Time.time)
            {
                Complete();
            }
            return true;
        }
        // Normalised progress; with duration 2 and 1 second elapsed this is 0.5. A zero duration
        // gives infinity or NaN and ends at once.
        float progress = (Time.time - started) / duration;
        if (progress >= 1f || float.IsNaN(progress) || curve == null)
        {
            if (entity.target != null)
            {
                entity.TurnTowards(entity.target.transform.position);
            }
            if (!entity.rigidbody.isKinematic)
            {
                entity.rigidbody.velocity = Vector3.zero;
            }
            hasCompletedMovement = true;
            idleTimeEnds = Time.time + idleTime;
            if (this.OnPlaybackComplete != null)
            {
                this.OnPlaybackComplete();
            }
            return true;
        }
        Vector3 position = source;
        // Each curve maps progress to a fraction clamped to 0–1. For example, a horizontal value
        // of 0.25 puts x a quarter of the way from source to target.
        float verticalT = Mathf.Clamp01(curve.verticalMovement.Evaluate(progress));
        float horizontalT = Mathf.Clamp01(curve.horizontalMovement.Evaluate(progress));
        position.x = Mathf.Lerp(source.x, target.x, horizontalT);
        position.y = Mathf.Lerp(source.y, target.y, verticalT);
        Room currentRoom = entity.currentRoom;
        // Keeps y at or above the floor height plus floorOffset at the current x, so a dipping
        // curve cannot sink the entity into the floor.
        float floorHeight = currentRoom.FloorHeight(position.x, position.y);
        if (position.y < floorHeight + entity.floorOffset)
        {
            position.y = floorHeight + entity.floorOffset;
        }
        entityTransform.position = position;
        if (curve.animateRotation)
        {
            Vector3 eulerAngles = entityTransform.rotation.eulerAngles;
            // Rotation eases from 0 to rotationTarget degrees about z along the rotation curve.
            eulerAngles.z = Mathf.Lerp(0f, curve.rotationTarget, curve.rotationMovement.Evaluate(progress));
            entityTransform.rotation = Quaternion.Euler(eulerAngles);
        }
        return true;
    }
    public void SetStayIdleAfterMovement(float time)
    {
        idleTime = time;
    }
}
