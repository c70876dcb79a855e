/*
 * Hits the caster's current target with one of four control effects, chosen at random. StartUsing
 * triggers the special attack. Use rolls once, adds pacify, mind control, brain freeze or agnosia
 * to the target, and then ends the ability. The ability waits 5 seconds between uses.
 */
using UnityEngine;

public class EnemyAbility_GuruSpell : EnemyAbilityHandler
{
    public EnemyAbility_GuruSpell(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        cooldownTime = 5f;

        executionTime = 1.0f;
        stationaryTime = 1.0f;

        usageType = ToolUsage.enemy_guru_spell;
        aiTaskIDs = new int[] { EnemyAITask.guruSpell };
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
            caster.entityAnimator.TriggerSpecialAttack();
        }
    }

    /// <summary>
    /// Pacify, mind control, brain freeze or agnosia on the target, chosen at random.
    /// </summary>
    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        // With no current target, the ability ends without applying anything.
        if (caster.target == null)
        {
            StopUsing(caster, true);
            return;
        }

        GameEntity target = caster.target as GameEntity;
        StatusEffect effect = null;
        // Each effect takes a quarter of the range from 0 to 1. For example, a roll of 0.6 is past
        // 0.5 but under 0.75, so it picks brain freeze.
        float rand = UnityEngine.Random.Range(0.0f, 1.0f);

        if (rand < 0.25f)
        {
            effect = new SE_Pacified(target, caster);
        }
        else if (rand < 0.5f)
        {
            effect = new SE_MindControl(target, caster, 30f);
        }
        else if (rand < 0.75f)
        {
            // Brain freeze gets 10f and a second value of 5 plus 0.3 per caster level, which is 8
            // at level 10.
            effect = new SE_BrainFreeze(target, caster, 10f, 5f + (0.3f * caster.stats.level));
        }
        else
        {
            effect = new SE_Agnosia(target, caster);
        }

        target.actualStatics.AddNewStatusEffect(effect, false);

        StopUsing(caster, true);
    }
}
