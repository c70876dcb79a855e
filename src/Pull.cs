/*
 * A hostile knockback skill with a 10 s cooldown. It matches Push except for its range of 3 and
 * passing true as the knockback's last argument.
 */
using UnityEngine;

public class Pull : EnemySkillHandler
{
    public Pull(GameEntity parent) : base(parent)
    {
        cooldownTime = 10f;
        executionTime = 0.25f;

        hasTarget = true;
        range = 3f;
        enemySkill = EnemySkill.pull;
        aiTaskID = 502;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Dead, friendly or airborne targets are refused.
        return !target.dead && !user.IsFriendly(target) && !target.inAir;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);
        StopUsing(user);
        cooldownEnds = Time.time + cooldownTime;

        target.OnMeleeKnockback(user, null, 1.5f, true);
    }

}
