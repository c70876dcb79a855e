/*
 * Base class for character abilities, built on ToolUsageHandler. It holds the metadata that each
 * subclass fills in its constructor, together with default checks for whether an ability can be
 * used. Activate either queues the ability at once when the target is in range, or adds an AI task
 * that moves the character and then uses it. Execute calls the Use overload that matches hasTarget
 * and can then pin the user in place for stationaryTime. IsHelpfulFor judges from the flags
 * whether the ability suits a given target. CharacterAbilityInfo is a plain holder for the display
 * name, icon and description.
 */
using UnityEngine;

public abstract class CharacterAbilityHandler : ToolUsageHandler, IPauseableAction
{
    protected CharacterAbility characterAbility;

    protected bool hasTargetPos;

    protected int aiTaskID = -1;

    protected string abilityName;
    protected string abilityDescription;
    protected CharacterAbilityFlags abilityFlags;

    protected int statusEffectStackRequirement = 0;
    protected StatusEffectType statusEffectStackType;

    public CharacterAbilityHandler(GameEntity parent)
        : base(parent)
    {
    }

    #region Properties
    public CharacterAbility ability
    {
        get { return characterAbility; }
    }

    public int aiTask
    {
        get { return aiTaskID; }
    }

    public bool hasTargetPosition
    {
        get { return hasTargetPos; }
    }

    public virtual string name
    {
        get { return abilityName; }
    }

    public virtual string description
    {
        get { return abilityDescription; }
    }

    public CharacterAbilityFlags flags
    {
        get { return abilityFlags; }
    }

    public int stackRequirement
    {
        get { return statusEffectStackRequirement; }
    }

    public StatusEffectType stackType
    {
        get { return statusEffectStackType; }
    }

    #endregion

    public virtual bool CanBeUsed(GameEntity user)
    {
        
        return !IsInCooldown() && !user.incapacitated;
    }

    public virtual GameEntity GetTarget(GameEntity user)
    {
        return user.target as GameEntity;
    }

    public virtual float GetRange(GameEntity user)
    {
        return range;
    }

    /// <summary>
    /// The checks run in order. The user as target qualifies only with the panic flag. Assist is
    /// tested before offensive, so assist wins when both are set, and it accepts only non-NPC
    /// targets. Offensive accepts only the parent's current target, and only if it is an NPC.
    /// Distance here is centre to centre, whereas Activate subtracts hitRadius.
    /// </summary>
    public virtual bool IsHelpfulFor(GameEntity target)
    {
        if (abilityFlags == CharacterAbilityFlags.none)
        {
            return false;
        }
        else if (IsInCooldown() || parentEntity.incapacitated || parentEntity.dead || target.incapacitated || target.dead || parentEntity.GetState(Entity.State.unableToUseTools) || parentEntity.stopAllTasks)
        {
            return false;
        }
        else
        {
            if (target == parentEntity)
            {
                return (abilityFlags & CharacterAbilityFlags.panic) == CharacterAbilityFlags.panic;
            }
            else if ((abilityFlags & CharacterAbilityFlags.assist) == CharacterAbilityFlags.assist)
            {
                float distance = Vector2.Distance(parentEntity.transform.position, target.transform.position);

                return target.isNPC == false && CanBeUsedOn(parentEntity, target) && distance < GetRange(parentEntity); ;
            }
            else if ((abilityFlags & CharacterAbilityFlags.offensive) == CharacterAbilityFlags.offensive)
            {
                if (target != parentEntity.target)
                {
                    return false;
                }

                float distance = Vector2.Distance(parentEntity.transform.position, target.transform.position);

                return target.isNPC && CanBeUsedOn(parentEntity, target) && distance < GetRange(parentEntity);
            }

            return false;
        }
    }
    
    public virtual void Activate(GameEntity user)
    {
        Character actor = (Character)user;

        if (hasTarget)
        {
            //target
            actor.RemoveAllControlTasks();

            GameEntity target = GetTarget(user);

            if (target != null)
            {
                float range = GetRange(user);
                // Distance is measured to the target's edge: 3 units apart with hitRadius 0.5
                // gives 2.5, and overlapping entities clamp to 0.
                float distance = Mathf.Max(0f, Vector2.Distance(user.transform.position, target.transform.position) - target.stats.hitRadius);

                if (distance < range)
                {
                    actor.actionQueue.AddAbilityAction(this, target);
                }
                else
                {
                    // The task receives 0.9 * range + hitRadius and range + hitRadius, for example
                    // 2.3 and 2.5 for range 2 and hitRadius 0.5, so the approach ends slightly
                    // inside range.
                    CharacterAITask_UseAbilityOnTarget task = new CharacterAITask_UseAbilityOnTarget(user.ai, this, target, 0.9f * range + target.stats.hitRadius, range + target.stats.hitRadius, stationaryTime);
                    user.ai.AddTask(task, 100, true);
                }
            }
        }
        else
        {
            actor.actionQueue.AddAbilityAction(this, null);
        }
    }

    public virtual void RequestUse(GameEntity user, int abilityIndex)
    {
        // Targeted abilities send the user's current target, and the others send null.
        ClientSend.EntitySync.RequestUseAbility((Character)user, hasTarget ? GetTarget(user) : null, abilityIndex);
    }

    public virtual void Execute(GameEntity user, GameEntity target)
    {
        if (hasTarget)
        {
            // An explicitly passed target takes precedence; otherwise the user's current target is
            // used.
            Use(user, target ?? GetTarget(user));
        }
        else
        {
            Use(user);
        }

        // A nonzero stationaryTime keeps the user idle through a priority-100 task after using the
        // ability.
        if (stationaryTime != 0)
        {
            user.ai.AddTask(new EntityAITask_Idle(user.ai, stationaryTime),100, true);
        }
    }

    /// <summary>
    /// By default there is no click-based targeting: the method reports false and a zero position,
    /// and subclasses override it.
    /// </summary>
    public virtual bool SelectAbilityTarget(out Vector3 clickPos)
    {
        clickPos = Vector3.zero;
        return false;
    }
}

public class CharacterAbilityInfo
{
    public string   AbilityName;
    public string   AbilityIconName;
    public string   AbilityDescription;
    public bool     locked;

    public CharacterAbilityInfo() { }

    public CharacterAbilityInfo(string name, string iconName, string description, bool locked = false)
    {
        AbilityName        = name;
        AbilityIconName    = iconName;
        AbilityDescription = description;
        this.locked        = locked;
    }
}
