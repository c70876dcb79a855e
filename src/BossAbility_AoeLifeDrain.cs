/*
 * A boss ability with no target that, after a 3.5-second execution, drains every living non-NPC
 * entity in the boss's room and heals the boss. StartUsing and StopUsing drive the animator's
 * special actions. Use plays the blood burst and projectile visuals on every peer, but applies the
 * damage and the healing only where NetworkManager reports it is not a client.
 */
using UnityEngine;

public class BossAbility_AoeLifeDrain : BossAbilityHandler
{
    /// <summary>
    /// Fraction of each victim's total max health dealt as damage, so a victim with 300 max health
    /// takes 30.
    /// </summary>
    const float LifeSuckPercentage = 0.1f;
    /// <summary>
    /// Fraction of the boss's own total max health healed per use, so a boss with 20000 max health
    /// regains 1000.
    /// </summary>
    const float HealPercentage = 0.05f;

    public BossAbility_AoeLifeDrain(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.aoeLifeDrain;
        hasTarget = false;
        isStaticTool = true;
        executionTime = 3.5f;
        stationaryTime = 1.25f;
        castBarVisible = false;
        cooldownTime = 20.0f;
        isInterrutable = false;
        aiTaskIDs = new int[]{ 730 };
    }

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(4);
        }
    }

    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);

        if (user.entityAnimator != null) {
            // Action 6 plays after a completed use, which Use requests by passing true; any other
            // stop plays action 3.
            if (usedTool) {
                user.entityAnimator.TriggerSpecialAction(6);
            }
            else {
                user.entityAnimator.TriggerSpecialAction(3);
            }
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        // Use ends the ability itself with usedTool true, so the completion animation plays as the
        // drain starts.
        StopUsing(user, true);

        bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;

        user.currentRoom.ForEachEntity(entity =>
        {
            GameEntity ge = entity as GameEntity;
            // Dead, incapacitated and NPC entities are skipped, so they get neither the visuals
            // nor the damage.
            if (ge.dead || ge.incapacitated || ge.isNPC) { 
                return; 
            }

            EntityEffect.Create(ge, MonoSingleton<EffectContainer>.instance.presidentBloodBurstPrefab);

            // Send a blood projectile from each target to the boss
            var bloodProjectile = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.presidentBloodProjectilePrefab, ge.transform.position, Quaternion.identity) as GameObject;
            // The projectile flies from mid-height of the victim to mid-height of the boss. Its
            // hit callback is empty, so it is visual only, and the damage below does not wait for
            // it to arrive.
            bloodProjectile.GetComponent<SimpleBulletTweener>().SetupBullet(ge, new Vector3(0f, ge.entityHeight/2f, -1f), user, 
                    new Vector3(0f, user.entityHeight/2f, -1f), 2.5f, (GameEntity target, GameEntity source) => 
            {
            }, true);

            // Deal damage to entity
            if (!isClient) {
                float damage = LifeSuckPercentage * ge.actualStatics.TotalMaxHealth(false);
                ge.OnDamage(user, null, damage, DamageType.physical);
            }
        }, false, true);

        // Deal healing!
        if (!isClient) {
            user.OnHeal(user, HealPercentage * user.actualStatics.TotalMaxHealth(false), false);   
        }

        EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.enemyHealCastPrefab);
    }

}
