/*
 * A close-range enemy attack, reaching 0.2, that deals physical damage and leaves the target
 * bleeding. StartUsing plays the attack animation. Use applies both effects only on non-client
 * instances, then ends the ability everywhere.
 */
using UnityEngine;

public class EnemyAbility_Sting : EnemyAbilityHandler
{
    public EnemyAbility_Sting(GameEntity parent)
        : base(parent)
    {
        hasTarget = true;
        range = 0.2f;

        cooldownTime = 2f;

        executionTime = 0.2f;
        stationaryTime = 1.0f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_sting;
        aiTaskIDs = new int[] { EnemyAITask.sting };
    }
    
    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target));
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerAttack();
        }
    }

    /// <summary>
    /// Applies damage and bleeding status efffect.
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        if (NetworkManager.instance.isClient == false)
        {
            // Damage scales with caster level. For example, level 4 gives 60 physical damage.
            float damage = caster.stats.level * 15f;
            target.OnDamage(caster, null, damage, DamageType.physical, false, true);
            // The bleed is built from a tenth of the hit, which is 6 for the level 4 example,
            // together with the value 10f.
            target.actualStatics.AddNewStatusEffect(new SE_Bleeding(target, caster, 0.1f * damage, 10f), false);
        }

        StopUsing(caster, true);
    }
}
