/*
 * Defines a close-range cyborg slap. The constructor sets its timings and AI task, and the
 * "cyborg_elite_cannon" model gets a faster execution. StartUsing plays the special attack and
 * faces the target. Use ends the ability and, off client, deals level-scaled damage with
 * knockback.
 */
using UnityEngine;

public class EnemyAbility_CyborgMeleeSlap : EnemyAbilityHandler
{
    public EnemyAbility_CyborgMeleeSlap(GameEntity parent) : base(parent) {
        range                    = 0.4f;
        hasTarget                = true;
        targetRequiredBeforeUsing= true;
        cooldownTime             = 0.9f;
        executionTime            = 0.4f;
        stationaryTime           = 1f;
        castBarVisible           = false;

        // This model executes in 0.2 seconds instead of 0.4. The check must come after that
        // assignment, or the assignment would overwrite it.
        if (parentEntity.model.modelName == "cyborg_elite_cannon")
        {
            executionTime = 0.2f;
        }
        usageType                = ToolUsage.enemy_cyborg_melee_slap;
        aiTaskIDs                = new int[]{ EnemyAITask.cyborgMeleeSlap };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        // The target must be alive, not incapacitated, targetable, on the ground and not friendly
        // to the user.
        return !target.dead && !target.incapacitated && target.targetable && !target.inAir && !user.IsFriendly(target);
    }

    public override void StartUsing(GameEntity user, GameEntity target) {
        base.StartUsing(user, target);
        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAttack();
        }
        user.TurnTowards(user.IsToTheLeft(target));
    }

    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);

        StopUsing(user, true);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            // Damage grows linearly with the attacker's level: level 4 gives 300 physical damage.
            // Clients skip this block, so the host alone applies damage and knockback.
            float damage = 75f * user.stats.level;
            target.OnDamage(user, null, damage, DamageType.physical);
            target.OnMeleeKnockback(user, null, 1.4F);
        }
    }
}
