/*
 * Enemy ability that, when used, ends its cast, plays the special attack animation and, unless
 * running as a network client, fires a projectile at a hostile target 0.2 seconds later. When that
 * projectile explodes, the target gets one of three status effects, each with equal odds.
 */
using UnityEngine;

public class EnemyAbility_BehemothSpit : EnemyAbilityHandler
{
    public EnemyAbility_BehemothSpit(GameEntity parent) : base(parent)
    {
        this.range = 1.2f;
        this.hasTarget = true;
        this.cooldownTime = 10f;
        this.executionTime = 0.5f;
        this.castBarVisible = false;
        this.stationaryTime = 1.5f;
        this.usageType = ToolUsage.enemy_behemoth_spit;

        this.aiTaskIDs = new int[]{ EnemyAITask.behemothSpit };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);
        this.StopUsing(caster, true);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAttack();
        }

        // Clients stop here after the animation, so only a non-client spawns the projectile and
        // applies the effect.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        // The closure captures caster and target, so their state is read when the 0.2 second delay
        // ends and again when the projectile explodes.
        Utils.ExecuteAfter(delegate {
            Projectile projectile = Projectile.Spawn(caster, ProjectileModel.behemothProjectile, caster.weaponGripPoint.transform.position, false);
            if (projectile != null)
            {
                projectile.OnExplode += delegate (Projectile p) {
                    // r in [0, 1] is split into thirds. For example, r = 0.5 is past 0.33333334
                    // but below 0.6666667, so the target gets thick ooze.
                    float r = Random.Range(0f, 1f);
                    if (r < 0.33333334f)
                    {
                        target.actualStatics.AddNewStatusEffect(new SE_SlipperySlime(target, caster));
                    } else if (r < 0.6666667f)
                    {
                        target.actualStatics.AddNewStatusEffect(new SE_ThickOoze(target, caster));
                    }
                    else
                    {
                        // The first number scales with caster level, e.g. a level 4 caster gives
                        // 9.5 * 4 = 38.
                        target.actualStatics.AddNewStatusEffect(new SE_NoxiousSludge(target, caster, 9.5f * caster.stats.level, 10f));
                    }
                };

                projectile.FireProjectile(caster, target, null);
            }
        }, 0.2f);
    }
}
