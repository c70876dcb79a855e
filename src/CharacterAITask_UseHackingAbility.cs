/*
 * Two-stage task that walks an entity to a hackable object and then channels a hacking ability on
 * it. On the first completion, with executingTask set, ProcessComplete starts the ability, marks
 * the task not ready and sets usingAbility. From then on, Process faces the object until the
 * ability is ready, then uses it and completes again. executingTask is cleared before that second
 * completion, so it starts nothing. If the object stops being hackable in either stage, the task
 * is flagged for deletion. Halting or destroying the task mid-channel stops the ability and tells
 * the object the hack was cancelled.
 */
using UnityEngine;

public class CharacterAITask_UseHackingAbility : EntityAITask_Move
{
    protected GameEntity entity;
    protected CharacterAbilityHandler ability;
    protected IHackable hackable;
    /// <summary>
    /// True during the channel stage; active reports it.
    /// </summary>
    protected bool usingAbility;
    /// <summary>
    /// Set once the approach runs. ProcessComplete starts a channel only while this is true.
    /// </summary>
    protected bool executingTask;

    public CharacterAITask_UseHackingAbility(EntityAI ai, CharacterAbilityHandler abil, IHackable targetObject, float minRange, float maxRange) : base(ai, minRange, maxRange)
    {
        taskType = CharacterAITask.useHackingAbility;
        entity = ai.entity as GameEntity;
        ability = abil;
        hackable = targetObject;
        ignoreIdleTimers = true;

        float minY, maxY;
        Room hackableRoom = hackable.hackableRoom;
        hackableRoom.FloorBoundaries(hackable.hackablePosition.x, hackable.hackablePosition.y, false, out minY, out maxY);
        // Offset is the object's height above the floor span, kept 0.05 inside it. For example,
        // minY 1, maxY 3 and object y 2.5 give 1.5 within [0.05, 1.95].
        entity.targetFloorOffset    = Mathf.Clamp(targetObject.hackablePosition.y - minY, 0.05f, maxY - minY - 0.05f);
        this.SetTargetPosition(targetObject.hackablePosition, true);
        // Loss of direction queues a move to the mirrored position; this task is not flagged.
        if (entity.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection)) 
        {
            entity.RemoveAllControlTasks();
            entity.ai.AddTask(new CharacterAITask_MoveToPosition(ai, Utils.GetMirroredPositionFromEntity(entity, targetObject.hackablePosition)), 0, false);
        }

        // Starting the task cancels the healing medic's active action.
        if (entity.beingHealed) entity.healingMedic.ai.CancelActiveAction();
    }

    public override bool active
    {
        get { return usingAbility; }
    }
    
    public override string GetDescription()
    {
        return "Hacking";
    }

    public override bool Process()
    {
        // While disabled or holding position, neither stage advances.
        if (entity.GetState(Entity.State.zombified | Entity.State.incapacitated | Entity.State.snare) || entity.HoldingPosition() || entity.incapacitated)
        {
            return false;
        }

        // A cooling or unusable ability pauses both stages, including the walk to the object.
        if (ability.IsInCooldown() || !ability.CanBeUsed(entity))
        {
            return false;
        }

        if (!usingAbility)
        {
            executingTask = true;

            // The object is no longer hackable before arrival, so walking stops and the task is
            // dropped.
            if (!hackable.IsHackable())
            {
                if (entity.walking)
                {
                    StopMovement();
                }
                flaggedForDeletion = true;
                return true;
            }

            return base.Process();
        }
        else
        {
            entity.TurnTowards(hackable.hackablePosition);
            // Losing hackability mid-channel drops the task without using the ability.
            if (!hackable.IsHackable()) 
            {
                flaggedForDeletion = true;
                return true;
            }
            if (ability.IsReadyToUse()) 
            {
                ability.Use(entity);
                // Flags are cleared before Complete so the resulting completion does not start
                // another channel.
                usingAbility = false;
                executingTask = false;
                Complete();
            }
        }

        return true;
    }

    override protected EntityAITask ProcessComplete()
    {
        if (executingTask)
        {
            isNotReadyToComplete = true;
            // Ends the approach stage: the ability starts, the task is held open and Process
            // switches to channelling.
            ability.StartUsing(entity);
            usingAbility = true;
            executingTask = true;
            entity.OnStartUsingTool(ability);
        }

        return null;
    }

    override public void DoHaltCleanup()
    {
        base.DoHaltCleanup();

        // An interrupted channel is stopped and the object is notified. The flags are then reset
        // so a resumed task begins again with the approach.
        if (ability.beingUsed)
        {
            ability.StopUsing(entity, false);
            hackable.OnHackCancelled(entity);
        }

        usingAbility = false;
        executingTask = false;
    }

    override public void Destroy()
    {
        base.Destroy();
        // Destruction stops a channel in progress and notifies the object, but leaves the flags
        // unchanged.
        if (ability.beingUsed)
        {
            ability.StopUsing(entity, false);
            hackable.OnHackCancelled(entity);
        }
    }
}
