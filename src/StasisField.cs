/*
 * A targeted skill that puts a stasis field effect, with argument 4, on a hostile grounded target
 * within range 2.5, then starts a 15 s cooldown.
 */
using UnityEngine;

public class StasisField : EnemySkillHandler
{
    public StasisField(GameEntity parent) : base(parent)
    {
        cooldownTime = 15f;
        executionTime = 1f;

        hasTarget = true;
        range = 2.5f;

        enemySkill = EnemySkill.stasisField;
        aiTaskID = 504;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // A target that already has a stasis field is refused, so this skill never stacks the
        // effect.
        return !target.dead && !user.IsFriendly(target) && !target.inAir && 
            !target.actualStatics.HasDebuffOfType(StatusEffectType.stasisField);
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);
        StopUsing(user);
        cooldownEnds = Time.time + cooldownTime;

        // The target is passed first and the user second to the effect's constructor.
        target.actualStatics.AddNewStatusEffect(new SE_StasisFieldEffect(target, user, 4f));
    }
}
