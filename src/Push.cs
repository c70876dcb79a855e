/*
 * A melee-range knockback skill with range 1.2 and a 10 s cooldown. It passes false as the
 * knockback's last argument, which is where it differs from Pull.
 */
using UnityEngine;

public class Push : EnemySkillHandler
{
    public Push(GameEntity parent) : base(parent)
    {
        cooldownTime = 10f;
        executionTime = 0.25f;

        hasTarget = true;
        range = 1.2f;
        enemySkill = EnemySkill.push;
        aiTaskID = 501;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Uses the same target rule as Pull: the target must be alive, hostile and on the ground.
        return !target.dead && !user.IsFriendly(target) && !target.inAir;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);
        StopUsing(user);
        cooldownEnds = Time.time + cooldownTime;

        target.OnMeleeKnockback(user, null, 1.5f, false);
    }

}
