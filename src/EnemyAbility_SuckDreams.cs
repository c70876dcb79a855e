/// <summary>
/// A 0.7-range enemy ability whose effect depends on whether the hostile target is asleep. A
/// sleeping target gets the agnosia effect, and the caster plays special action 1. Any other target
/// takes corrosion damage of 2.5 per caster level through the caster's weapon, and the caster plays
/// the attack animation. Both branches then end the ability. There is no client check and no
/// wind-up animation.
/// </summary>
public class EnemyAbility_SuckDreams : EnemyAbilityHandler
{
    public EnemyAbility_SuckDreams(GameEntity parent)
        : base(parent)
    {
        range = 0.7f;
        hasTarget = true;
        cooldownTime = 8f;

        executionTime = 0.75f;
        stationaryTime = 0.5f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_suck_dreams;
        aiTaskIDs = new int[] { EnemyAITask.suckDreams };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target));
    }

    /// <summary>
    /// Sucks the dreams of a sleeping target, otherwise deals corrosion damage
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);

        if (target.actualStatics.HasDebuffOfType(StatusEffectType.sleep))
        {
            target.actualStatics.AddNewStatusEffect(new SE_Agnosia(target, caster), false);
            if (caster.entityAnimator != null)
            {
                caster.entityAnimator.TriggerSpecialAction(1);
            }
        }
        else
        {
            target.OnDamage(caster, caster.weapon, 2.5f * caster.stats.level, DamageType.corrosion, false, true);
            if (caster.entityAnimator != null)
            {
                caster.entityAnimator.TriggerAttack();
            }
        }

        StopUsing(caster, true);
    }
}
