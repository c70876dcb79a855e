using UnityEngine;

/// <summary>
/// An untargeted enemy ability that disarms a hostile. StartUsing plays special action 4. Use ends
/// the ability and then applies the disarm to the caster's current target. If that target is
/// already disarmed, the disarm goes instead to the most threatening live, undisarmed entity on the
/// caster's threat list.
/// </summary>
public class EnemyAbility_FlowerTheGuns : EnemyAbilityHandler
{
    public EnemyAbility_FlowerTheGuns(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        cooldownTime = 9f;

        executionTime = 1.0f;
        stationaryTime = 0f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_flower_the_guns;
        aiTaskIDs = new int[] { EnemyAITask.flowerTheGuns };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Targets that are already disarmed, dead, incapacitated, untargetable or friendly are
        // skipped.
        return (!target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.disarm));
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(4);
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        StopUsing(user, true);

        GameEntity target = user.target as GameEntity;
        if (target != null && target.actualStatics.HasDebuffOfType(StatusEffectType.disarm))
        {
            float unused;
            // If no entity on the threat list matches, the lookup yields null and nothing is
            // applied. The threat value it returns is ignored.
            target = user.threat.GetMostThreateningEntityMatching((Entity e) => !e.dead && !((GameEntity)e).actualStatics.HasDebuffOfType(StatusEffectType.disarm), out unused) as GameEntity;
        }

        if (target != null)
        {
            // The disarm effect is built with the value 7f.
            target.actualStatics.AddNewStatusEffect(new SE_Disarmed(target, user, 7f), false);
        }
    }
}
