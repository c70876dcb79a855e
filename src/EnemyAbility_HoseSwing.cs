/*
 * A hook variant in which the enemy shoots its hose at a target, flings the hooked target toward a
 * random spot on the far side of the room, and then reels the hook back. Use starts SwingTarget on
 * the user. That coroutine moves the hook to the target, binds the hose end to the target and
 * launches it. It then waits a second, unbinds the hose and pulls the hook back to the hose before
 * hiding it. The hose, the hook and GetTravelTime come from the base hook ability.
 */
using UnityEngine;
using System.Collections;

public class EnemyAbility_HoseSwing : EnemyAbility_Hook
{
    public EnemyAbility_HoseSwing(GameEntity parent) : base(parent)
    {
        this.range = 0.6f;
        this.hasTarget = true;
        this.cooldownTime = 8.0f;
        this.executionTime = 0.5f;
        this.stationaryTime = 2.5f;
        this.usageType = ToolUsage.enemy_hose_swing;
        aiTaskIDs = new int[] { EnemyAITask.hoseSwing };

        // The hose stays hidden until a swing activates it.
        if (hose != null)
        {
            hose.gameObject.SetActive(false);
        }
    }
    
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Targets in another room or in the air are rejected, because the fling is worked out from
        // the enemy's current room and its floor.
        if (target.dead || target.incapacitated || !target.targetable || target.currentRoom != user.currentRoom || user.IsFriendly(target) || target.inAir)
        {
            return false;
        }

        return true;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);
        StopUsing(user, true);

        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.devourer_tentacle);
        user.StartCoroutine(SwingTarget(target));
    }

    protected override IEnumerator SwingTarget(GameEntity target)
    {
        hose.ResetNodes();
        hose.gameObject.SetActive(true);

        var rotator = hook.GetComponent<HosePartRotator>();
        var origRotatTransform = rotator.parent;
        // The rotator is parented to the hose for the outward trip and restored before the
        // reel-in.
        rotator.parent = hose.transform;
        hose.LockNodes(false);

        var startPosition = hook.transform.position;
        float time = 0f;
        float processTime = 0f;

        hook.transform.position = startPosition;

        rotator.enabled = false;
        time = 0f;
        startPosition = hook.transform.position;
        processTime = GetTravelTime(startPosition, target.transform.position, 3.5f);
        // Each frame the hook is interpolated toward the target's current position, so it follows
        // a moving target. The do-while runs at least one frame even if processTime is zero.
        do
        {
            rotator.RotateTowards(target.transform.position);
            var t = Mathf.Clamp01(time / processTime);
            var pos = Vector3.Lerp(startPosition, target.transform.position, t);
            hook.transform.position = pos;

            time += Time.deltaTime;
            yield return null;
        }
        while (time < processTime);

        hose.endPositionTargetTransform = target.transform;

        var room = parentEntity.currentRoom;
        var swingPosition = Vector3.zero;
        // A target left of the enemy is flung to 75–95% across the room minus the wall thickness,
        // and one on the right to 5–25%. Example: a room at x=0 with width 10, walls 0.5 and a
        // roll of 0.8 gives x=7.5.
        if (target.transform.position.x < parentEntity.transform.position.x)
        {
            swingPosition.x = room.boundaries.x + Random.Range(0.75f, 0.95f) * room.boundaries.width - room.thicknessOfWalls;
        }
        else
        {
            swingPosition.x = room.boundaries.x + Random.Range(0.05f, 0.25f) * room.boundaries.width;
        }

        // The landing point's y is used only for the distance below, which compares x values
        // alone.
        swingPosition.y = room.FloorHeight(swingPosition.x, target.transform.position.y);
        float distanceToTarget = Mathf.Abs(swingPosition.x - target.transform.position.x);

        Vector3 velocity = new Vector3(0, 4.0f, 0);
        // The horizontal speed is 2.5 times the distance to the landing point, pointed away from
        // the enemy. Example: 4 units gives a speed of 10, with an upward speed of 4.
        velocity.x = 2.5f * (parentEntity.transform.position.x < target.transform.position.x ? -1 : 1) * distanceToTarget;

        hook.rigidbody2D.isKinematic = false;

        // Turning off kinematic mode lets physics carry the target along the launch velocity.
        target.rigidbody.isKinematic = false;
        target.SetVelocity(velocity);

        if (parentEntity.entityAnimator != null)
        {
            parentEntity.entityAnimator.TriggerSpecialAttack();
        }

        yield return new WaitForSeconds(1);

        hose.endPositionTargetTransform = null;
        hose.LockNodes(true);

        hook.rigidbody2D.isKinematic = false;

        rotator.parent = origRotatTransform;
        rotator.enabled = true;

        startPosition = hook.transform.position;
        time = 0f;
        // The reel-in runs at speed 2.5 toward the hose's current position, which is slower than
        // the 3.5 outward speed.
        processTime = GetTravelTime(startPosition, hose.transform.position, 2.5f);
        do
        {
            var t = Mathf.Clamp01(time / processTime);
            var pos = Vector3.Lerp(startPosition, hose.transform.position, t);
            hook.transform.position = pos;

            time += Time.deltaTime;
            yield return null;
        }
        while (time < processTime);

        hose.gameObject.SetActive(false);
    }
}
