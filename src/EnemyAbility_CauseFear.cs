/*
 * A targeted enemy ability that frightens a hostile within 2 units. StartUsing plays special
 * action 5. Use ends the ability on every instance, but only a non-client instance adds the fear
 * effect.
 */
using UnityEngine;

public class EnemyAbility_CauseFear : EnemyAbilityHandler
{
    public EnemyAbility_CauseFear(GameEntity parent)
        : base(parent)
    {
        range = 2f;
        hasTarget = true;
        cooldownTime = 10f;

        executionTime = 0.5f;
        stationaryTime = 1f;

        usageType = ToolUsage.enemy_cause_fear;
        aiTaskIDs = new int[] { EnemyAITask.causeFear };
    }
    
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // A target that already has a fear debuff is not eligible, and neither are dead,
        // incapacitated, untargetable or friendly ones.
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.fear));
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(5);
        }
    }

    /// <summary>
    /// Frightens the target.
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        StopUsing(caster, true);

        // Clients stop here after ending the ability locally, so the status effect is added only
        // where isClient is false.
        if (NetworkManager.instance.isClient == true)
            return;

        if (target != null)
        {
            // The fear effect is built with the target, the caster as its source and a value of
            // 10f.
            target.actualStatics.AddNewStatusEffect(new SE_Fear(target, caster, 10f), false);
        }
    }
}
