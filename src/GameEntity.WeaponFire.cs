/*
 * Resolves one weapon shot fired by a game entity and the knockback it can cause. OnWeaponFire
 * first picks the victim: a targeted destroyable wins over an entity target, and NPC ranged shots
 * on a non-client go through a line-of-sight test. It then records attack state, runs the per-type
 * Process* routine, and plays sound and heal effects. Only then does it roll hit, block and crit
 * for melee and for ranged bullet or energy fire. Clients stop after the visual and audio
 * feedback, so damage, leech, status effects and ricochets happen only where the game is not a
 * client. Destroyables go through ProcessDestroyableAttack, and the knockback methods below turn a
 * multiplier into a velocity push.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameEntity : Entity, IHackable {
    protected override void OnWeaponFire (Weapon wep) {
        bool isClient = NetworkManager.instance.isClient;

        // A shot with neither an entity target nor a destroyable does nothing at all: no sync,
        // sound, state change or damage.
        if (target == null && targetedDestroyable == null) return;

        // The host tells clients about the shot at once, unless this weapon's firing is synced as
        // state instead.
        if (NetworkManager.instance.isHost) {
            if (!ShouldWeaponSyncBeHandledAsState(wep)) {
                HostSend.EntitySync.FireWeaponImmediately(this, wep);
            }
        }

        bool isMelee = wep.actualStats.baseStats.isMelee;

        GameEntity targ = null;
        // When a destroyable is targeted, targ stays null. That skips all the entity hit logic
        // below and lands in the final else-if, which damages the destroyable.
        if (targetedDestroyable != null) {
            targetTransform = targetedDestroyable.transform;
        }
        else if (target != null) {

            // Ranged shots on a non-client, where either side is an NPC, take their victim from
            // target.TestLineOfSight(this), cast to GameEntity. In every other case the aimed-at
            // target is hit directly.
            if (!isMelee && !isClient && (isNPC || target.isNPC)) {
                targ = (GameEntity)target.TestLineOfSight(this);
            }
            else {
                targ = (GameEntity)target;
            }
            if (targ.dead) return;
            
            // These fields are set only for entity targets, before the per-type processing.
            // Destroyable shots leave mostRecentlyFiredWeapon and the attack-start bookkeeping
            // untouched.
            mostRecentlyFiredWeapon = wep;
            ApplyOnWeaponFireModifiers(targ);

            targetTransform = target.transform;
                                    
            // Only the first shot while hasAttackedCurrentTarget is false stamps
            // startedAttackingCurrentTarget and clears the reload flag. Later shots keep the
            // original start time.
            if (!hasAttackedCurrentTarget) {
                hasAttackedCurrentTarget = true;
                hasReloadedSinceAttackingCurrentTarget = false;
                startedAttackingCurrentTarget = Time.time;
            }
        }

        if (OnFireWeapon != null) {
            OnFireWeapon(wep);
        }

        // Every shot that gets this far flags a cloak-breaking event and refreshes previousAttack,
        // whether or not it later hits.
        cloakBreakingEventOccured = true;
        previousAttack = Time.time;
        
        if (rotateTowardsTarget) {
            // The entity faces along x only. It gets yaw -180 when the target lies at a smaller x,
            // else 0, and targetTransform was set in one of the branches above.
            bool targetOnTheLeft = transform.position.x > targetTransform.position.x;
            this.transform.rotation = Quaternion.Euler(0f, targetOnTheLeft ? -180 : 0, 0);
        }

        // Melee and throwable shots leave bullet null, and that null is what later reaches
        // OnDamage and OnWeaponMiss for them.
        Bullet bullet = null;

        switch (wep.actualStats.baseStats.weaponType) {
            case WeaponItem.Type.bullet:
                bullet = new Bullet(wep);
                bullet.SetName("bullet");
                ProcessBulletWeaponFire(wep, bullet);
                break;
            case WeaponItem.Type.projectile:
                bullet = new Bullet(wep);
                bullet.SetName("projectile");
                ProcessProjectileWeaponFire(wep, bullet, targ);
                break;
            case WeaponItem.Type.energy:
                bullet = new Bullet(wep);
                bullet.SetName("energy");
                ProcessEnergyWeaponFire(wep, bullet);
                break;
            case WeaponItem.Type.melee:
                ProcessMeleeAttack(wep);
                break;
            case WeaponItem.Type.special:
                bullet = new Bullet(wep);
                bullet.SetName("special");
                ProcessSpecialWeaponFire(wep, bullet);
                break;
            case WeaponItem.Type.throwable:
                ProcessThrowableAttack(wep);
                break;
        }

        // Only play the sound on setup, if the special weapon should stop sounds afterwards on its own merit
        if (!wep.GetSettings().stopFireSoundOnAreaEffectFinished) {
            AudioHandler.instance.PlayWeaponFireSound(wep, this);
        }

        // The combat intensity grows by the weapon's actual fire rate on each shot.
        CombatIntensityAnalyzator.instance.AddIntensityViaWeaponFire(wep.actualStats.actualFireRate);
        
        if (targ != null && !isNPC && stats.characterClass == CharacterClass.medic && 
            !weapon.actualStats.baseStats.isMelee && 
            techs.medic_I.achieved && !isChampion
        ) {
            // The roll threshold is the reciprocal of TotalFireRate, so slower weapons proc more
            // often. A rate of 2 gives 0.5, a 50% chance per shot. A rate of 0.5 gives 2, which
            // always passes and also doubles the heal below.
            float fireRate = 1f/actualStatics.TotalFireRate(weapon.actualStats);
            if (UnityEngine.Random.Range(0f, 1f) < fireRate) {
                // Example: intelligence 10, level 5 and no healing bonus give (3*10*5 + 0)/60 =
                // 2.5 health per proc.
                float healAmount = (3 * actualStats.ActualIntelligence() * actualStats.baseStats.level + actualStats.TotalHealingBonus()) / 60f;
                if (fireRate > 1f) {
                    healAmount *= fireRate;
                }

                // The heal goes to each other non-NPC friendly entity in the room that is alive,
                // not incapacitated and within 1 unit horizontally. The medic itself is excluded.
                currentRoom.ForEachEntity(delegate (Entity e) {
                    if (e != this && !e.isNPC && e.IsFriendly(this) && !e.dead && !e.incapacitated) {
                        if (Mathf.Abs(e.transform.position.x - transform.position.x) < 1f) {
                            e.OnHeal(this, healAmount);
                        }
                    }
                });
            }
        }

        if (targ != null) {
            // jammerEngaged needs a player shooter with polyoxide jackets and a bullet or
            // projectile weapon. It boosts non-crit ranged damage by the target's stacked
            // applications and adds one more application after a hit, at the end of this method.
            bool jammerEngaged = !isNPC && techTree.polyoxideJackets.achieved && 
                wep != null && 
                (
                    wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet || 
                    wep.actualStats.baseStats.weaponType == WeaponItem.Type.projectile
                );

            if (isMelee) {
                
                // The vanguard taunt is applied before the miss and block rolls and before the
                // client return. It lands on every melee swing at an entity, hit or not, on
                // clients too.
                if (!isNPC && stats.characterClass == CharacterClass.vanguard) {
                    targ.actualStatics.AddNewStatusEffect(new SE_TauntEffect(targ, this, 3f));
                }

                // Melee miss uses the target's dodge chance. Block needs both its own roll against
                // the target's block chance and the attacker being in front of the target.
                bool miss = targ.actualStats != null && UnityEngine.Random.Range(0f, 1f) < targ.actualStats.DodgeChance();
                bool blocked = targ.actualStats != null && UnityEngine.Random.Range(0f, 1f) < targ.actualStats.TotalBlockChance() && targ.IsInFront(this);
                float remainingBlock = 0f;

                // Weapon misses if shooting something beyond its fire range or behind it
                if (!wep.autoFire) {
                    // Vector2.Distance drops z, so only the x/y separation counts against the
                    // weapon's total range.
                    float distance = Vector2.Distance(this.transform.position, targ.transform.position);
                    if (distance > actualStatics.TotalRange(wep.actualStats) || !IsInFront(targ)) {
                        miss = true;
                    }
                }

                // Block and miss are rolled separately, so one swing can show both a Blocked and a
                // Miss label.
                if (blocked) {
                    if (!hideDropletMessages) {
                        MessageDisplay.instance.AddDropletLabel(targ, transform.position.x < targ.transform.position.x, Language.GetTranslationByOriginal("Blocked"), new Color(0.1f, 0.1f, 0.9f));
                    }
                    
                    // The impact sound variant depends on whether this attacking entity carries a
                    // bossShield debuff.
                    if (actualStatics.HasDebuffOfType(StatusEffectType.bossShield)) {
                        AudioHandler.instance.PlayImpactSound(targ, wep.actualStats, this, false, true);
                    }
                    else {
                        AudioHandler.instance.PlayImpactSound(targ, wep.actualStats, this, true);
                    }
                }
                if (miss) {
                    if (!hideDropletMessages) {
                        MessageDisplay.instance.AddDropletLabel(targ, transform.position.x < targ.transform.position.x, Language.GetTranslationByOriginal("Miss"), new Color(1f, 1f, 1f), 0.75f);
                    }
                }
                // From here on everything changes game state, so clients return after showing the
                // labels and sounds.
                if (isClient) return;
                if (targ.actualStats != null && !miss) {
                    
                    if (!isNPC && stats.characterClass == CharacterClass.marine) {
                        // The value passed to FlipCoin ranges from 0.5 to 1 as the clamped
                        // reciprocal of TotalFireRate rises from 0 to 1, and marine_II scales it
                        // by 1.25. A reciprocal of 0.4 gives 0.7, or 0.875 with marine_II.
                        if (Utils.FlipCoin((techs.marine_II.achieved ? 1.25f : 1f) * (0.5f + 0.5f * Mathf.Clamp01(1f/actualStatics.TotalFireRate(weapon.actualStats))))) {
                            targ.actualStatics.AddNewStatusEffect(new SE_StrikeCombination(targ, this));
                        }
                    }

                    // Each exposeWeakness effect on the target adds
                    // SE_ExposeWeakness.critChanceBonus to the crit chance.
                    float critChance = actualStats.TotalCritChance(wep.actualStats) + SE_ExposeWeakness.critChanceBonus * targ.actualStats.typeSortedStatusEffects[(int)StatusEffectType.exposeWeakness].Count;
                    if (UnityEngine.Random.Range(0f, 1f) < critChance) {
                        AudioHandler.instance.PlaySoundFromGO(targ.gameObject, CombatSound.pickupMoney);
                        float dmg = UnityEngine.Random.Range(actualStatics.MeleeMinDmg(wep.actualStats), actualStatics.MeleeMaxDmg(wep.actualStats));
                        // Only the crit bonus part is cut by the target's crit damage reduction,
                        // floored at 0.0001 so a reduction of 1 or more can't turn it negative.
                        // Example: base 10, crit mult 1.5 and reduction 0.2 give 10*1.2 + 10 = 22,
                        // plus the strength addition.
                        dmg = dmg * (actualStats.TotalCritDmgMult(wep.actualStats) * Mathf.Max(0.0001f, 1f-targ.actualStatics.TotalDmgReductionToDmgSource(DamageSource.crit))) + dmg + actualStats.MeleeStrDmgAddition();
                        // Block is subtracted after the crit math. If it exceeds the damage, the
                        // surplus goes to remainingBlock and the hit deals 0. Example: 8 damage
                        // against 10 block leaves remainingBlock 2, which is then passed to the
                        // elemental damage step.
                        if (blocked) {
                            dmg -= targ.actualStatics.TotalBlockAmount();
                            if (dmg < 0f) {
                                remainingBlock = -dmg;
                                dmg = 0f;
                            }
                        }
                        if (techTree.ttxCoating.achieved && !isNPC) {
                            targ.actualStatics.AddNewStatusEffect(new SE_Tetrodotoxin(targ, this));
                        }
                        
                        targ.OnDamage(this, wep, dmg, DamageType.physical);
                        // A player target with impulseReftSMA sends 5% of the dealt damage back to
                        // the attacker through the attacker's own OnDamage. 40 damage reflects 2.
                        if (targ.techTree.impulseReftSMA.achieved && !targ.isNPC) {
                            OnDamage(targ, wep, 0.05f * dmg, DamageType.physical, true);
                        }
                        ProcessWeaponElementalDamage(targ, wep, remainingBlock);
                        if (wep.actualStats != null) {
                            // actualDrain is read after the main hit, so it is capped by the
                            // target's remaining health. The target still takes the full leech
                            // amount. Example: leech 5 against 3 health deals 5 and heals the
                            // attacker 3.
                            float healthLeech = actualStatics.TotalHealthLeech();
                            if (healthLeech > 0f) {
                                float actualDrain = Mathf.Min(targ.actualStatics.health, healthLeech);
                                targ.OnDamage(this, null, healthLeech, DamageType.physical);
                                OnHeal(this, actualDrain);
                            }
                            ApplyOnWeaponHitModifiers(targ);
                            // Crit modifiers run only on crits, and always after the normal hit
                            // modifiers.
                            ApplyOnWeaponCritModifiers(targ);
                        }
                    }
                    else {
                        // A non-crit melee hit gets neither the strength damage addition nor a
                        // crit multiplier. It takes the raw roll between melee min and max.
                        float dmg = UnityEngine.Random.Range(actualStatics.MeleeMinDmg(wep.actualStats), actualStatics.MeleeMaxDmg(wep.actualStats));
                        if (!isNPC && techTree.ttxCoating.achieved) {
                            targ.actualStatics.AddNewStatusEffect(new SE_Tetrodotoxin(targ, this));
                        }
                        if (blocked) {
                            dmg -= targ.actualStatics.TotalBlockAmount();
                            if (dmg < 0f) {
                                remainingBlock = -dmg;
                                dmg = 0f;
                            }
                        }

                        targ.OnDamage(this, wep, dmg, DamageType.physical);
                        if (targ.techTree.impulseReftSMA.achieved && !targ.isNPC) {
                            OnDamage(targ, wep, 0.05f * dmg, DamageType.physical, true);
                        }
                        ProcessWeaponElementalDamage(targ, wep, remainingBlock);
                        if (wep.actualStats != null) {
                            float healthLeech = actualStatics.TotalHealthLeech();
                            if (healthLeech > 0f) {
                                float actualDrain = Mathf.Min(targ.actualStatics.health, healthLeech);
                                targ.OnDamage(this, null, healthLeech, DamageType.physical);
                                OnHeal(this, actualDrain);
                            }
                            ApplyOnWeaponHitModifiers(targ);
                        }
                    }
                    // The defib's electric damage is extra and has no weapon source. It also
                    // delays any tool use or reload in progress on the target, by
                    // 0.2 seconds.
                    if (!isNPC && tool != null && tool.type == ToolUsage.defib) {
                        targ.OnDamage(this, null, ((Defibrillator)tool).electricDamage, DamageType.physical);

                        // Push back any clicking from here											
                        if (targ.tool != null && targ.tool.beingUsed) {
                            targ.tool.PushBack(0.2f);
                        }
                        if (targ.weapon != null && targ.weapon.reloading) {
                            targ.weapon.PushBackReload(0.2f);
                        }
                        if (targ.secondaryWeapon != null && targ.secondaryWeapon.reloading) {
                            targ.secondaryWeapon.PushBackReload(0.2f);
                        }
                    }
                    
                    // The first bremsstrahlung effect on the target, if not already marked for
                    // removal, releases its damage onto the attacker as radiation. Marking it
                    // toBeRemoved makes it fire only once.
                    if (targ.actualStats.typeSortedStatusEffects[(int)StatusEffectType.bremsstrahlung].Count != 0 && !((SE_Bremsstrahlung)targ.actualStats.typeSortedStatusEffects[(int)StatusEffectType.bremsstrahlung][0]).toBeRemoved) {
                        float rad = ((SE_Bremsstrahlung)targ.actualStats.typeSortedStatusEffects[(int)StatusEffectType.bremsstrahlung][0]).ReleaseDmg();
                        OnDamage(targ, wep, rad, DamageType.radiation);
                        targ.actualStats.typeSortedStatusEffects[(int)StatusEffectType.bremsstrahlung][0].toBeRemoved = true;
                        // Only a non-client triggers the target's bremsstrahlung action, and only
                        // if the target has one.
                        if (!NetworkManager.instance.isClient) {
                            EntityAction_BremmstrahlungProc brem = targ.GetToolUsage<EntityAction_BremmstrahlungProc>();
                            if (brem != null) {
                                brem.Use(targ);
                            }
                        }
                    }
                }
                else {
                    if (!hideDropletMessages) {
                        MessageDisplay.instance.AddDropletLabel(targ, transform.position.x < targ.transform.position.x, Language.GetTranslationByOriginal("Miss"), new Color(1f, 1f, 1f), 0.75f);
                    }
                    // Returning here skips the polyoxide jackets application at the end, so a miss
                    // never adds a stack.
                    OnWeaponMiss(wep, bullet, blocked && !miss);
                    return;
                }
            }
            else if (wep.actualStats.baseStats.weaponType != WeaponItem.Type.throwable && 
                    wep.actualStats.baseStats.weaponType != WeaponItem.Type.projectile && 
                    wep.actualStats.baseStats.weaponType != WeaponItem.Type.special
            ) {

                // Advanced robotic defense
                if (techTree.advRobodefSys.achieved && targ.IsType(GameEntityType.drone) && targ.IsPlayerOrOwnedByPlayer()) {
                    if (Utils.FlipCoin(0.1f)) {
                        actualStats.AddNewStatusEffect(new SE_Crippled(this, targ));
                    }
                    if (Utils.FlipCoin(0.1f)) {
                        actualStats.AddNewStatusEffect(new SE_Blinded(this, targ));
                    }
                }

                // If weapon hack is active on the gun, the next one to shoot it takes dmg instead
                if (wep.jammed && isNPC && actualStats.HasDebuffOfType(StatusEffectType.weaponJam)) {
                    StatusEffect jam = actualStats.typeSortedStatusEffects[(int)StatusEffectType.weaponJam][0];
                    if (jam.caster.techTree.weapRepro.achieved) targ = this;
                }
                
                // The hit chance comes from the shooter's stats against the target's level. The
                // block roll is the same as for melee.
                bool hit = targ.actualStats != null && UnityEngine.Random.Range(0f, 1f) < actualStats.ChanceToHit(targ.stats.level, wep.actualStats);
                bool blocked = targ.actualStats != null && (UnityEngine.Random.Range(0f, 1f) < targ.actualStats.TotalBlockChance() && targ.IsInFront(this));
                float remainingBlock = 0f;

                // Raddered armor has a chance to dodge
                if (hit && !targ.isNPC && targ.armorActualStats != null && 
                    targ.armorActualStats.baseStats.armorType == ArmorType.light && 
                    targ.techTree != null && targ.techTree.radArmPlate.achieved
                ) {
                    hit = UnityEngine.Random.Range(0f, 1f) > targ.actualStats.DodgeChance();
                }

                if (blocked) {
                    if (!hideDropletMessages) {
                        MessageDisplay.instance.AddDropletLabel(targ, transform.position.x < targ.transform.position.x, Language.GetTranslationByOriginal("Blocked"), new Color(0.1f, 0.1f, 0.9f));
                    }
                    
                    if (actualStatics.HasDebuffOfType(StatusEffectType.bossShield)) {
                        AudioHandler.instance.PlayImpactSound(targ, wep.actualStats, this, false, true);
                    }
                    else {
                        AudioHandler.instance.PlayImpactSound(targ, wep.actualStats, this, true);
                    }
                }
                // Clients return here after the block feedback. Hit and miss handling and all
                // damage happen only on a non-client.
                if (isClient) return;
                if (hit) {

                    if (!isNPC && stats.characterClass == CharacterClass.marine) {										
                        if (Utils.FlipCoin((techs.marine_II.achieved ? 1.25f : 1f) * (0.5f + 0.5f * Mathf.Clamp01(1f/actualStatics.TotalFireRate(weapon.actualStats))))) {
                            targ.actualStatics.AddNewStatusEffect(new SE_StrikeCombination(targ, this));
                        }
                    }

                    if (!isNPC && stats.characterClass == CharacterClass.vanguard) {
                        targ.actualStatics.AddNewStatusEffect(new SE_TauntEffect(targ, this, 3f));
                    }

                    if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy && 
                        techTree.phoEneAmp.achieved && !isNPC && 
                        UnityEngine.Random.Range(0f, 1f) < 0.05f
                    ) {
                        // Burn damage scales with the equipped weapon's max damage times
                        // 0.2, and the burn lasts 10 seconds.
                        targ.actualStats.AddNewStatusEffect(new SE_Burning(targ, this, weapon.actualStats.actualMaxDmg * 0.2f, 10f));
                    }

                    // Laser scope may disarm
                    if (toolItemActualStats != null && toolItemActualStats.usageContainer != null && 
                        techTree.weaponHighlighter.achieved && 
                        toolItemActualStats.usageContainer.type == ToolUsage.laser_scope) {

                        LaserScope scope = (LaserScope)toolItemActualStats.usageContainer;
                        scope.ProcessChanceToDisarm(this, targ);
                    }

                    // Ranged crits add a flat 0.05 per exposeWeakness effect on the target, where
                    // melee uses SE_ExposeWeakness.critChanceBonus.
                    float critChance = actualStats.TotalCritChance(wep.actualStats) + .05f * targ.actualStats.typeSortedStatusEffects[(int)StatusEffectType.exposeWeakness].Count;
                    if (UnityEngine.Random.Range(0f, 1f) < critChance) {
                        float dmg = UnityEngine.Random.Range(actualStatics.TotalMinDmg(wep.actualStats), actualStatics.TotalMaxDmg(wep.actualStats));										
                        // Scintillator fragments raise energy damage by half before the crit math.
                        // Base 10 becomes 15, and with crit mult 1 and no reduction the hit deals
                        // 15*1 + 15 = 30.
                        if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy && targ.actualStatics.HasDebuffOfType(StatusEffectType.scintillatorFragments)) {
                            dmg *= 1.5f;
                        }
                        dmg = dmg * (actualStats.TotalCritDmgMult(wep.actualStats) * Mathf.Max(0.0001f, 1f-targ.actualStatics.TotalDmgReductionToDmgSource(DamageSource.crit))) + dmg;
                        if (blocked) {
                            dmg -= targ.actualStatics.TotalBlockAmount();
                            if (dmg < 0f) {
                                remainingBlock = -dmg;
                                dmg = 0f;
                            }
                        }
                        targ.OnDamage(this, wep, dmg, DamageType.physical, false, true, bullet);
                        if (targ.actualStats != null) {
                            // The log shows the damage after block and the target's health and max
                            // health read right after the hit.
                            CombatLogHandler.instance.AddNewMessage(
                                string.Format(Language.GetTranslationByOriginal("{0} did {1} CRITICAL damage to {2}"),
                                    stats.entityName, dmg, targ.stats.entityName)
                                 + " (" + targ.actualStats.health + "/" + targ.actualStats.TotalMaxHealth(false) + ")"
                            );
                        }                        
                        ProcessWeaponElementalDamage(targ, wep, remainingBlock);
                        // The cripple needs both the advAnaTra tech and the scout class, and it
                        // applies only on crits.
                        if (techTree.advAnaTra.achieved && actualStatics.baseStats.characterClass == CharacterClass.scout) {
                            targ.actualStats.AddNewStatusEffect(new SE_Crippled(targ, this));
                        }
                        if (wep.actualStats != null) {
                            float healthLeech = actualStatics.TotalHealthLeech();
                            if (healthLeech > 0f) {
                                float actualDrain = Mathf.Min(targ.actualStatics.health, healthLeech);
                                targ.OnDamage(this, null, healthLeech, DamageType.physical);
                                OnHeal(this, actualDrain);
                            }
                            ApplyOnWeaponHitModifiers(targ);
                            ApplyOnWeaponCritModifiers(targ);
                        }
                    }
                    else {
                        float dmg = UnityEngine.Random.Range(actualStatics.TotalMinDmg(wep.actualStats), actualStatics.TotalMaxDmg(wep.actualStats));
                        if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy && targ.actualStatics.HasDebuffOfType(StatusEffectType.scintillatorFragments)) {
                            dmg *= 1.5f;
                        }

                        // Polyoxide jackets boost damage
                        if (jammerEngaged) {
                            // 3% more damage per jacket application on the target. One gives
                            // 1.03x and three give 1.09x. With none the damage is left unchanged.
                            int applications = targ.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.polyoxidizing_jackets].Count;
                            if (applications != 0) {
                                dmg *= (1f + 0.03f * applications);
                            }
                        }

                        // Same overflow rule as the melee block: any block beyond the damage
                        // becomes remainingBlock for the elemental step.
                        if (blocked) {
                            float block = targ.actualStatics.TotalBlockAmount();
                            dmg -= block;
                            if (dmg < 0f) {
                                remainingBlock = -dmg;
                                dmg = 0f;
                            }
                        }
                        targ.OnDamage(this, wep, dmg, DamageType.physical, false, true, bullet);
                        if (targ.actualStats != null) {
                            CombatLogHandler.instance.AddNewMessage(
                                string.Format(Language.GetTranslationByOriginal("{0} did {1} damage to {2}"),
                                stats.entityName, dmg, targ.stats.entityName)
                            + " (" + targ.actualStats.health + "/" + targ.actualStats.TotalMaxHealth(false) + ")");
                        }
                        ProcessWeaponElementalDamage(targ, wep, remainingBlock);
                        if (wep.actualStats != null) {
                            float healthLeech = actualStatics.TotalHealthLeech();
                            if (healthLeech > 0f) {
                                float actualDrain = Mathf.Min(targ.actualStatics.health, healthLeech);
                                targ.OnDamage(this, null, healthLeech, DamageType.physical);
                                OnHeal(this, actualDrain);
                            }
                            ApplyOnWeaponHitModifiers(targ);
                        }
                    }

                    // Revolutionary projectile properties
                    if (!isNPC && techTree.revoluProjProp.achieved && wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet && !NetworkManager.instance.isClient && UnityEngine.Random.Range(0f, 1f) < 0.2f) {
                        ProcessBulletRicochet(wep, targ);
                    }
                    else if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet && 
                        !NetworkManager.instance.isClient && actualStatics.BulletRicochetChance(wep.actualStats) > 0f && 
                        UnityEngine.Random.Range(0f, 1f) < wep.actualStats.actualBulletRicochetChance
                    ) {
                        ProcessBulletRicochet(wep, targ);
                    }

                    // Energy ricochet from target's perspective
                    if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy && 
                        targ.actualStatics.EnergyRicochetChance() > 0f && 
                        !NetworkManager.instance.isClient && 
                        UnityEngine.Random.Range(0f, 1f) < targ.actualStatics.EnergyRicochetChance()
                    ) {
                        ProcessBulletRicochet(wep, targ, this);
                    }
                }
                else {
                    if (!hideDropletMessages) {
                        MessageDisplay.instance.AddDropletLabel(targ, transform.position.x < targ.transform.position.x, Language.GetTranslationByOriginal("Miss"), new Color(1f, 1f, 1f), 0.75f);
                    }
                    OnWeaponMiss(wep, bullet, blocked && hit);
                    return;
                }
            }

            // Reached only after a hit or a non-rolling weapon type, since misses returned
            // earlier. This adds the next stack that the non-crit boost above counts.
            if (jammerEngaged && targ != null) {
                targ.actualStats.AddNewStatusEffect(new SE_PolyoxidizingJackets(targ, this));
            }
        }
        else if (targetedDestroyable != null && !isClient) {
            ProcessDestroyableAttack(wep);
        }
    }

    /// <summary>
    /// Without an explicit ricochetTarget, picks one at random from living, non-friendly entities
    /// within 2 units of the original target, excluding that target. Only beam weapons spawn the
    /// tweened shot whose callback deals half of originalDamage, half elemental damage and the hit
    /// modifiers. When hosting, the ricochet is always forwarded to clients.
    /// </summary>
    public void ProcessBulletRicochet(Weapon wep, GameEntity originalTarget, GameEntity ricochetTarget = null, float originalDamage = 0f) {
        Vector3 origPos = originalTarget.transform.position;
        if (ricochetTarget == null) {
            List<Entity> targets = originalTarget.room.GetEntities(delegate (Entity e) {
                return e != originalTarget && !e.dead && !IsFriendly(e) && Vector2.Distance(origPos, e.transform.position) < 2f;
            });
            // With no entity in reach the method returns before the host sync, so clients never
            // hear about a ricochet that found no target.
            if (targets.Count == 0) return;
            ricochetTarget = (GameEntity)targets[Random.Range(0, targets.Count)];
        }

        if (ricochetTarget == null) return;

        if (wep.GetSettings().usesBeam) {
            GameObject bullet = Instantiate(wep.GetSettings().bulletPrefab, origPos, Quaternion.identity);
            SimpleBulletTweener tweener = bullet.AddComponent<SimpleBulletTweener>();
            // Both ends aim at half the entity height, so the beam travels from the middle of one
            // body to the middle of the other.
            tweener.SetupBullet(originalTarget, new Vector3(0f, originalTarget.entityHeight/2f, 0), ricochetTarget, new Vector3(0f, ricochetTarget.entityHeight/2f, 0), 5f, delegate (GameEntity caster, GameEntity targ) { 
                // The damage callback checks the network role when it runs, so clients play only
                // the visual.
                if (!NetworkManager.instance.isClient && ricochetTarget != null) {
                    ricochetTarget.OnDamage(this, wep, 0.5f * originalDamage, DamageType.physical);
                    ProcessWeaponElementalDamage(ricochetTarget, wep, 0f, 0.5f);
                    ApplyOnWeaponHitModifiers(ricochetTarget);
                }
            });
        }
        if (NetworkManager.instance.isHost) {
            HostSend.EntitySync.ProcessBulletRicochet(this, wep, originalTarget, ricochetTarget);
        }
    }

    /// <summary>
    /// A simpler hit model for destroyables. There is no block, leech, status effect or crit
    /// reduction, and a failed roll does nothing and shows no feedback. Melee skips the hit roll,
    /// ranged rolls against the destroyable's level, and throwable, projectile and special weapons
    /// deal nothing here.
    /// </summary>
    void ProcessDestroyableAttack (Weapon wep) {
        if (wep.actualStats.baseStats.isMelee) {
            float critChance = actualStats.TotalCritChance(wep.actualStats);
            if (UnityEngine.Random.Range(0f, 1f) < critChance) {
                float dmg = UnityEngine.Random.Range(actualStatics.MeleeMinDmg(wep.actualStats), actualStatics.MeleeMaxDmg(wep.actualStats));
                // Example: base 10 with crit mult 1.5 gives 10*1.5 + 10 = 25, plus the strength
                // addition.
                dmg = dmg * actualStats.TotalCritDmgMult(wep.actualStats) + dmg + actualStats.MeleeStrDmgAddition();
                targetedDestroyable.OnDamage(this, wep, dmg, DamageType.physical);
            }
            else {
                float dmg = UnityEngine.Random.Range(actualStatics.MeleeMinDmg(wep.actualStats), actualStatics.MeleeMaxDmg(wep.actualStats));
                targetedDestroyable.OnDamage(this, wep, dmg, DamageType.physical);
            }
        }
        else if (wep.actualStats.baseStats.weaponType != WeaponItem.Type.throwable && 
                wep.actualStats.baseStats.weaponType != WeaponItem.Type.projectile && 
                wep.actualStats.baseStats.weaponType != WeaponItem.Type.special
        ) {

            if (UnityEngine.Random.Range(0f, 1f) < actualStats.ChanceToHit(targetedDestroyable.level, wep.actualStats)) {
                float critChance = actualStats.TotalCritChance(wep.actualStats);
                if (UnityEngine.Random.Range(0f, 1f) < critChance) {
                    float dmg = UnityEngine.Random.Range(actualStatics.TotalMinDmg(wep.actualStats), actualStatics.TotalMaxDmg(wep.actualStats));
                    dmg = dmg * actualStats.TotalCritDmgMult(wep.actualStats) + dmg;

                    // Ampfield rechargers add 50% to the damage for projectile weapons
                    if (!isNPC && toolActualStats != InventoryToolItem.empty && toolActualStats.usageContainer != null && toolActualStats.usageContainer.type == ToolUsage.ampfield && wep != null) {
                        if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet || wep.actualStats.baseStats.weaponType == WeaponItem.Type.projectile) {
                            dmg *= 1.5f;
                        }
                    }

                    targetedDestroyable.OnDamage(this, wep, dmg, DamageType.physical);									
                }
                else {
                    float dmg = UnityEngine.Random.Range(actualStatics.TotalMinDmg(wep.actualStats), actualStatics.TotalMaxDmg(wep.actualStats));
                    // Ampfield rechargers add 50% to the damage for projectile weapons
                    if (!isNPC && toolActualStats != InventoryToolItem.empty && toolActualStats.usageContainer != null && toolActualStats.usageContainer.type == ToolUsage.ampfield && wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet) {
                        dmg *= 1.5f;
                    }

                    targetedDestroyable.OnDamage(this, wep, dmg, DamageType.physical);
                }
            }
        }
    }

    /// <summary>
    /// This is an empty virtual hook. Subclasses can override it to react when a special weapon
    /// finishes firing.
    /// </summary>
    public virtual void OnSpecialWeaponFireEnd (Weapon wep) {

    }

    void OnDamageKnockback (GameEntity attacker, Weapon wep, float damage) {
        // The push grows with the base-10 logarithm of the damage as a percentage of max health,
        // halved and floored at 0. At 1% or less there is no push, 10% gives 0.5 and 100% gives 1.
        float pushbackCalculation = Mathf.Max(Mathf.Log(100f * damage / actualStatics.TotalMaxHealth(false), 10f) / 2f, 0f);
        OnMeleeKnockback(attacker, wep, pushbackCalculation);
    }

    public void OnChargeKnockback (GameEntity attacker, Weapon wep, bool directionIsLeft, float multiplier = 1f) {
        // There is no push for entities without a rigidbody, static ones, ones set to ignore
        // knockbacks, mounted ones, bosses, or any already moving faster than 0.3.
        if (rigidbody == null || isStatic || ignoreKnockbacks) return;

        // On my shoulders!
        if (entityMount != null || IsType(GameEntityType.boss)) {
            return;
        }

        // Can't knock him down if he's already moving
        if (rigidbody.velocity.magnitude > .3f) return;

        // The launch angle is random between 40 and 60 degrees and mirrored for leftward hits. At
        // 45 degrees and multiplier 1, the push is about (2.12, 2.12) scaled, then y is raised by
        // 0.3 to give (2.12, 2.42).
        float ang = UnityEngine.Random.Range(40f, 60f);
        Vector3 kickForce = new Vector3(Mathf.Cos(Mathf.Deg2Rad * ang), Mathf.Sin(Mathf.Deg2Rad * ang), 0f);
        if (directionIsLeft) kickForce.x = -kickForce.x;
        kickForce *= 3f * multiplier;
        kickForce.y += 0.3f * multiplier;
        // The kick is added to the current velocity, not set in its place, and kinematic bodies
        // are left alone.
        if (!rigidbody.isKinematic) {
            SetVelocity(rigidbody.velocity + kickForce);
        }
    }

    public void OnMeleeKnockback (GameEntity attacker, Weapon wep, float multiplier = .5f, bool reverse = false) {
        // The same exits as the charge knockback apply, plus one for entities on a special
        // platform.
        if (rigidbody == null || isStatic || ignoreKnockbacks) return;

        // On my shoulders!
        if (entityMount != null) {
            return;
        }
        if (specialPlatform != null) {
            return;
        }
        if (IsType(GameEntityType.boss)) {
            return;
        }

        // Can't knock him down if he's already moving
        if (rigidbody.velocity.magnitude > .3f) return;

        float ang = UnityEngine.Random.Range(40f, 60f);
        Vector3 kickForce = new Vector3(Mathf.Cos(Mathf.Deg2Rad * ang), Mathf.Sin(Mathf.Deg2Rad * ang), 0f);
        // Swaps range, based on which side the attack came from
        if ((attacker.transform.position.x > transform.position.x && !reverse) || (attacker.transform.position.x < transform.position.x && reverse)) {
            kickForce.x = -kickForce.x;
        }
        
        // Psychology class modifier
        float actualMultiplier = multiplier;
        if (techTree.psychForMan.achieved && !isNPC) {
            // With psychForMan, players resist by strength: strength 40 keeps 0.6 of the push, and
            // strength 100 or more cancels it.
            actualMultiplier *= Mathf.Clamp01((100f-actualStatics.ActualStrength()) / 100f);
        }
        // Melee knockback is always damped to 80%, so the default multiplier of 0.5 becomes 0.4
        // before reduction.
        actualMultiplier *= 0.8f;

        // Knockback reduction is clamped to 0 through 1. A reduction of 0.25 keeps 75% of the
        // push, and 1 removes it.
        float reduction = Mathf.Clamp(actualStatics.TotalKnockbackReduction(), 0f, 1f);
        if (reduction > 0f) {
            actualMultiplier *= 1f-reduction;
        }

        kickForce *= 3f * actualMultiplier;
        kickForce.y += 0.15f * actualMultiplier;
        if (!rigidbody.isKinematic) {
            // Pushes weaker than smallKnockBackMagnitudeLimit land at most once every half second,
            // so rapid light hits can't chain shoves. Stronger pushes always apply.
            if (kickForce.magnitude < smallKnockBackMagnitudeLimit) {
                if (Time.time - lastSmallKnockback > .5f) {
                    SetVelocity(rigidbody.velocity + kickForce);
                    lastSmallKnockback = Time.time;
                }
            }
            else {
                SetVelocity(rigidbody.velocity + kickForce);										
            }
        }

        // The ?? falls back to the empty item so a missing tool can't break the member access. A
        // channeled tool is interrupted even when the body is kinematic and no push was applied.
        InventoryToolItem itemToUse = toolActualStats ?? InventoryToolItem.empty;
        if (itemToUse.usageContainer != null && itemToUse.usageContainer.channeling) {
            itemToUse.usageContainer.Interrupt(this);
        }
    }
}
