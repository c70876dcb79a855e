/*
 * Enemy ability that ends its cast at once, fires a sludge projectile at a hostile target and
 * plays the special attack animation. On impact, the target gets slippery slime or thick ooze with
 * equal odds, plus a hit effect. There is no client check and no delay, so the projectile is
 * spawned as soon as Use runs.
 */
using UnityEngine;

public class EnemyAbility_SlimyVomit : EnemyAbilityHandler
{
    public EnemyAbility_SlimyVomit(GameEntity parent) : base(parent)
    {
        this.range = 2f;
        this.hasTarget = true;
        this.cooldownTime = 8f;
        this.executionTime = 0.2f;
        this.castBarVisible = false;
        this.stationaryTime = 1.5f;
        this.usageType = ToolUsage.enemy_slimy_vomit;

        this.aiTaskIDs = new int[]{ EnemyAITask.vomitShit };
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
    }

    public override void Use(GameEntity caster,  GameEntity target)
    {
        base.Use(caster, target);
        StopUsing(caster, true);

        Projectile projectile = Projectile.Spawn(caster, ProjectileModel.noxiousSludgeSpit, caster.weaponGripPoint.transform.position, false);
        if (projectile != null)
        {
            projectile.OnExplode += delegate (Projectile p) {

                // A 0.5 coin flip: heads gives slippery slime, tails gives thick ooze.
                if (Utils.FlipCoin(0.5f))
                {
                    target.actualStatics.AddNewStatusEffect(new SE_SlipperySlime(target, caster));
                }
                else
                {
                    target.actualStatics.AddNewStatusEffect(new SE_ThickOoze(target, caster));
                }
                // The hit effect is shown whichever debuff was chosen.
                EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.slipperySlimeHitPrefab);
            };

            projectile.FireProjectile(caster, target, null);
        }

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAttack();
        }
    }
}
