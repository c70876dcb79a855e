/*
 * Gives mimic enemies a long-cooldown strike that fires a tweened bullet at the target. Use resets
 * the weapon timers, records whether the user was cloaked, drops stealth, turns toward the target
 * and spawns the bullet. The bullet's landing callback plays impact effects on every peer. Only
 * the host applies damage, scaled by the recorded cloak state, the weapon's max damage and its
 * fire rate. The user also plays its attack animation or, when there is none, a melee swing or
 * weapon tween.
 */
using UnityEngine;

public class EnemyAbility_MimicAssassinate : EnemyAbilityHandler
{
    public EnemyAbility_MimicAssassinate(GameEntity parent) : base(parent) {
        // Range is read once here, from the weapon held at construction, so a later weapon swap
        // does not change it.
        range            = parent.actualStatics.TotalRange(parent.weapon.actualStats);
        hasTarget        = true;
        cooldownTime     = 15f;
        executionTime    = 0f;
        stationaryTime   = 1f;
        castBarVisible   = false;
        usageType        = ToolUsage.enemy_mimic_assassinate;
        aiTaskIDs        = new int[]{ EnemyAITask.mimicAssassinate };
    }


    public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
        return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
    }

    /// <summary>
    /// True only while the parent has a current target and that target is of the scout class.
    /// </summary>
    public bool IsCloakingAllowed() {
        return parentEntity.target != null && parentEntity.target.stats.characterClass == CharacterClass.scout;
    }

    public override void Use(GameEntity user, GameEntity target) {
        base.Use(user, target);

        StopUsing(user, true);

        Weapon wep                      = user.weapon;
        wep.ResetWeaponTimers();

        bool   targetCloaked            = user.cloaked; // Record if user (had) cloak(ed) here or bullet will display as invisible
        bool   weaponIsMelee            = wep.actualStats.baseStats.isMelee;

        user.ApplyStealthEffect(false, true, false); //100% visible during attack

        user.TurnTowards(user.IsToTheLeft(target));

        GameObject assassinateBullet    = Object.Instantiate(MonoSingleton<EffectContainer>.instance.assassinateBulletPrefab, user.transform.position, Quaternion.identity);
        SimpleBulletTweener bulletTweener = assassinateBullet.GetComponent<SimpleBulletTweener>();
        // The start and end offsets lift the bullet's path to half of each entity's height.
        bulletTweener.SetupBullet(user, new Vector3(0f, user.entityHeight/2f, 0f), target, new Vector3(0f, target.entityHeight/2f, 0f), 4.5f, (GameEntity c, GameEntity t) =>
                                  {
                                      AudioHandler.instance.PlaySoundFromGO(t.gameObject, CombatSound.assassinateImpact);
                                      EntityEffect.Create(t, MonoSingleton<EffectContainer>.instance.assassinateHitPrefab);
                                      LandingPartyCamera.instance.ShakeCamera(0.1f, 0.5f);

                                      // Client damage is handled by host
                                      if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                                          // A backstab needs the target's total block chance to be
                                          // exactly 1 and the target to be in front of the caster.
                                          // A target with null stats never counts as a backstab.
                                          bool backstab         = t.actualStatics != null && t.actualStatics.TotalBlockChance() == 1f && t.IsInFront(c);

                                          // Guaranteed OneShot when backstab, so skip damage calculation when that's the case
                                          if (!backstab) {
                                              // The cloak state recorded when the bullet was fired
                                              // is used, not the state when it lands. Example: max damage 10 and
                                              // fire rate 2 give 140 damage when cloaked and 100
                                              // when not.
                                              float damageMultiplier   = targetCloaked == true ? 7 : 5;
                                              // Max damage and fire rate come from the parent's
                                              // weapon when the bullet lands, not when it fires,
                                              // so stat changes during flight still count.
                                              float damage             = damageMultiplier * parent.actualStatics.TotalMaxDmg(parent.weapon.actualStats) * parent.actualStatics.TotalFireRate(parent.weapon.actualStats);
                                              t.OnDamage(c, parent.weapon, damage, DamageType.physical);

                                              // Triggers Anomaly and burns scrolls.
                                              c.ProcessWeaponElementalDamage(t, parent.weapon, 0f, damageMultiplier);
                                              // On-hit weapon modifiers run only on the host's
                                              // non-backstab path.
                                              parent.weapon.actualStats.ApplyOnWeaponHitModifiers(c, t);
                                          }
                                      }
                                  }, true);

        // Both branches prefer the attack animation when the animator supports it. Melee weapons
        // otherwise resolve the swing directly. Ranged weapons fall back to the weapon tween and
        // skip the visual when there is none.
        if (weaponIsMelee) {
            if (user.entityAnimator != null && user.entityAnimator.SupportsAnimation(EntityAnimation.attack)) {
                user.entityAnimator.TriggerAttack();
            } else {
                user.ProcessMeleeAttack(wep);
            }
        } else {
            if (user.entityAnimator != null && user.entityAnimator.SupportsAnimation(EntityAnimation.attack)) {
                user.entityAnimator.TriggerAttack();
            }else if (wep.tweenHandler != null) {
                wep.tweenHandler.FireTweener(user, wep.instance, wep);
            }
        }

        // This impact sound plays on the target at firing time, separately from the one in the
        // bullet's landing callback.
        AudioHandler.instance.PlaySoundFromGO(target.gameObject, CombatSound.assassinateImpact);
    }
}
