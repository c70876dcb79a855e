/*
 * Fires an overload shot at a target, and the shot explodes where it hits. Use completes at once,
 * plays the special attack animation and sends the projectile at speed 8 from the user's
 * mid-height to the target's mid-height. On non-client instances, the hit callback spawns a fire
 * explosion whose damage scales with the caster's level.
 */
using UnityEngine;

public class EnemyAbility_EntropyBarrage : EnemyAbilityHandler
{
    public EnemyAbility_EntropyBarrage(GameEntity parent) : base(parent)
    {
        this.hasTarget = true;
        this.executionTime = 0;
        this.stationaryTime = 0.5f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.range = 10;
        this.usageType = ToolUsage.enemy_entropy_barrage;
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);
        StopUsing(user, true);
        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack2);
        }

        GameObject beamGO = Object.Instantiate(MonoSingleton<EffectContainer>.instance.overloadShotPrefab, user.transform.position, Quaternion.identity);
        SimpleBulletTweener beamTweener = beamGO.GetComponent<SimpleBulletTweener>();

        beamTweener.SetupBullet(user, new Vector3(0.0f, user.entityHeight * 0.5f, 0.0f), target, new Vector3(0.0f, target.entityHeight * 0.5f, 0.0f), 8.0f, delegate (GameEntity c, GameEntity t)
        {
            if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                // The explosion is centred at the hit entity's mid-height, not at its feet
                // position.
                Vector3 position = t.transform.position + new Vector3(0.0f, t.entityHeight * 0.5f, 0.0f);
                // The damage is the caster's level times 175, so a level 4 caster deals 700.
                MonoSingleton<ExplosionHandler>.instance.CreateExplosion(c, position, ExplosionDamageSpot.feet, ExplosionType.overloadExplosion3, c.actualStatics.baseStats.level * 175, 0.65f, DamageType.fire, 1.5f, 0.075f, false, false, false);
            }
        });
    }
}
