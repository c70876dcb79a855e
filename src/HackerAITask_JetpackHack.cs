/*
 * Flies a hacker by jetpack toward a hackable object and uses a hacking ability on it once. The
 * constructor aims the thruster at the target. With the lossOfDirection debuff, it instead queues
 * a flight to a mirrored position and deletes itself. Process first holds position whenever the
 * hacker waits for a formation, holds position or is incapacitated. Otherwise the hacker flies
 * until it is horizontally within range, starts the ability and holds there, then uses the ability
 * once when it is ready and completes. Halting or destroying the task stops an ability still in
 * use and reports the hack as cancelled to the target.
 */
using UnityEngine;

public class HackerAITask_JetpackHack : EntityAITask_Hover
{
    private GameEntity hacker;
    private CharacterAbilityHandler ability;
    private IHackable hackable;
    /// <summary>
    /// True from the ability start until its single use; the active property reports it.
    /// </summary>
    private bool usingAbility;
    private bool executingTask;

    // These values are used to define when the Hacker is close enough. These distances are measured horizontally only, as floor offset is being calculated separately.
    private float minDistance;
    private float maxDistance;

    public HackerAITask_JetpackHack(EntityAI ai, CharacterAbilityHandler abil, IHackable targetObject, float minRange, float maxRange) : base(ai)
    {
        taskType = HackerAITask.jetpackHack;
        this.hacker = (GameEntity)ai.entity;
        this.ability = abil;
        this.hackable = targetObject;

        minDistance = minRange;
        maxDistance = maxRange;

        this.ignoreIdleTimers = true;

        float roomFloorHeight;
        float roomCeilingHeight;
        Room cachedTargetRoom = hackable.hackableRoom;
        cachedTargetRoom.FloorBoundaries(hackable.hackablePosition.x, hackable.hackablePosition.y, false, out roomFloorHeight, out roomCeilingHeight);

        // LOSS OF DIRECTION: Completely throwing off Hackers behavior.
        if (hacker.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
        {
            hacker.RemoveAllControlTasks();
            // Control tasks are removed before the mirrored flight is queued, so this task is
            // replaced rather than followed.
            hacker.ai.AddTask(new HackerAITask_FlyToPosition(ai, Utils.GetMirroredPositionFromEntity(hacker, hackable.hackablePosition), false), 0, false);
            flaggedForDeletion = true;
        }
        else
        {
            thruster.SetTargetPosition(hackable.hackablePosition);
            hacker.TurnTowards(thruster.targetPosition);
        }
    }

    public override bool active
    {
        get
        {
            return usingAbility;
        }
    }

    public override string GetDescription()
    {
        return "Hacking";
    }

    protected override void SetThrusterParameters()
    {
        thruster.SetPower(2f * hacker.actualStatics.ActualMovementSpeed());
        thruster.SetAltitude(0.25f);
        thruster.SetWobbleMultiplier(1.0f);
        thruster.TurnTowardsPosition(false);
    }

    public override bool Process()
    {
        // Holding takes priority over every other step, even during a hack. The base hover still
        // runs so the thruster keeps the held spot.
        if (hacker.GetState(Entity.State.waitForFormation) || hacker.HoldingPosition() || hacker.incapacitated)
        {
            HoldPositionRightHere();
            return base.Process();
        }

        if (!usingAbility)
        {
            // The target is re-sent each call, so a moving hackable is followed.
            thruster.SetTargetPosition(hackable.hackablePosition);
            executingTask = true;

            // Once in range the ability starts and the thruster is pinned to the current spot, so
            // the next call takes the ability branch.
            if (IsInTargetRange())
            {
                usingAbility = true;
                ability.StartUsing(hacker);
                hacker.OnStartUsingTool(ability);
                HoldPositionRightHere();
            }

            // Fly towards the elevator. 
            return base.Process();
        }
        else
        {
            // start using ability (hack)
            if (!hackable.IsHackable())
            {
                // If the target can no longer be hacked, the task deletes itself without using the
                // ability.
                flaggedForDeletion = true;
                return true;
            }
            if (ability.IsReadyToUse())
            {
                //use ability ONCE to hack the elevator, if the hack is completed then leave the elevator.
                ability.Use(hacker);

                //Allow the Hacker to start flying again.
                usingAbility = false;
                executingTask = false;

                //Hacker has hacked the elevator, everything is done.
                Complete();
            }
        }
        return true;
    }

    public override void DoHaltCleanup()
    {
        // Both flags are reset after any running ability is stopped, so a resumed task starts
        // again from the flying phase.
        base.DoHaltCleanup();
        if (ability.beingUsed)
        {
            ability.StopUsing(hacker, false);
            hackable.OnHackCancelled(hacker);
        }
        usingAbility = false;
        executingTask = false;
    }

    public override void Destroy()
    {
        base.Destroy();
        if (ability.beingUsed)
        {
            ability.StopUsing(hacker, false);
            hackable.OnHackCancelled(hacker);
        }
    }

    protected bool IsInTargetRange()
    {
        // Only x is compared against maxDistance. For example, a target at x 10, a hacker at x 8.5
        // and maxDistance 2 give 1.5 < 2, which is in range.
        float horizontalDistance = Mathf.Abs(thruster.targetPosition.x - hacker.transform.position.x);

        return horizontalDistance < maxDistance;
    }
}
