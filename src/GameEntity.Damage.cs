/*
 * Handles hits, heals and morale changes for a GameEntity. OnDamage runs a hit in stages: it first
 * plays the hit feedback. It then multiplies the raw damage by the attacker's bonuses and divides
 * it by this entity's resistances, and runs it through ProcessDamage. Status effects then scale
 * it, and the result is taken from health unless the entity is synced. Finally the hit drives
 * threat, aggro, blood and sparks, and pushes back tools and reloads through
 * PushBackToolsAndReloads. OnHeal scales a heal by the healer's techs and this entity's debuffs,
 * adds it to health and gives the healer global threat. Both OnDamage and OnHeal end by calling
 * ApplyOnHealthChangeModifiers with the health value from before the change.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class GameEntity : Entity, IHackable
{
    /// <summary>
    /// The explicit cast below requires attacker to be a GameEntity or null. Arguments that are
    /// flagged reflectedDamage never trigger the two reflection mechanics, so reflected damage
    /// cannot bounce back again.
    /// </summary>
    public override void OnDamage(Entity attacker, Weapon wep, float damage, DamageType type, bool reflectedDamage = false, bool processAbsorbAndResist = true, Bullet bullet = null)
	{
        // A mount that absorbs damage receives the whole hit with the same arguments. This entity
        // then gets no effects, no health loss and no threat from it.
        if (mount != null && mount.absorbsDamage)
        {
            mount.entity.OnDamage(attacker, wep, damage, type, reflectedDamage, processAbsorbAndResist, bullet);
            return;
        }

		base.OnDamage(attacker, wep, damage, type, reflectedDamage, processAbsorbAndResist, bullet);

		var originalAttacker = (GameEntity)attacker;

		// Flashes the tint white for 0.2 seconds on every hit that is not forwarded to a mount.
		if (tintEntity != null)
			tintEntity.ApplyTintOverTime(Color.white, 0.2f, true);

        // Regular process for dealing damage to a GameEntity
        EntityEffect.Create(this, EffectContainer.instance.generic_impact_circle);

        // The weapon-specific impact sound needs both a weapon and a GameEntity attacker. Other
        // physical hits get the generic fleshy sound, and non-physical types get no sound.
        if (type == DamageType.physical && wep != null && originalAttacker != null)
        {
            AudioHandler.instance.PlayImpactSound(this, wep.actualStats, originalAttacker);
        }
        else if (type == DamageType.physical)
        {
            AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.impact_fleshy);
        }

		// prevAttacker is the entity that threat is credited to. It can be replaced later by a
		// redirect target, or by the attacker when it has died.
		var prevAttacker = originalAttacker;

		// Self-inflicted hits leave lastHostileEntity unchanged.
		if (attacker != null && attacker != this)
			lastHostileEntity = originalAttacker;

		if (!isNPC)
		{
			// For player entities, a hit that lacks a weapon or a bullet counts as a
			// cloak-breaking event unless liquidPhaTurb is achieved. A cloaked scout also calls
			// Use on its StealthAbility.
			if (wep == null || bullet == null)
            {
                if (!techTree.liquidPhaTurb.achieved)
				{
					cloakBreakingEventOccured = true;
					if (entityStats.characterClass == CharacterClass.scout)
					{
						if (isCloaked)
						{
							var stealth = GetToolUsage<StealthAbility>();
							stealth.Use(this);
						}
					}
				}
			}
		}

		// Restarts the weapon's hit particle tweener from its first frame so that repeated hits
		// replay it.
		if (wep != null && wep.GetSettings() != null && wep.GetSettings().hitParticleTweener != null)
		{
			wep.GetSettings().hitParticleTweener.ResetToBeginning();
			wep.GetSettings().hitParticleTweener.PlayForward();
		}

		// The caster of the first painSuppression effect must have medic_VII. Each weapon hit then
		// heals 1% of max health, for example 5 health at 500 max. This runs before the dead check
		// below.
		if (wep != null && attacker != null && !isDead && !isNPC && actualStatics.HasDebuffOfType(StatusEffectType.painSuppression) && actualStatics.typeSortedStatusEffects[(int)StatusEffectType.painSuppression][0].caster.techs.medic_VII.achieved)
		{
			OnHeal(actualStatics.typeSortedStatusEffects[(int)StatusEffectType.painSuppression][0].caster, actualStatics.TotalMaxHealth() * 0.01f);
		}

		// Dead or incapacitated targets still show the hit feedback above but take nothing
		// further.
		if (isDead || isIncapacitated) return;

		// Electric deflection: a player in heavy armor hit by an NPC returns half of the raw,
		// unprocessed damage as radiation. The returned hit is flagged as reflected.
		if (!isNPC && attacker != null && attacker.isNPC && attacker != this && !reflectedDamage)
		{
			if (techTree.electrDeflLay.achieved && armorItemActualStats.baseStats.armorType == ArmorType.heavy)
			{
				attacker.OnDamage(this, null, 0.5f * damage, DamageType.radiation, true);
			}
		}

		if (actualStats == null)
		    Debug.Log(stats.entityName + " " + GetType() + ": ACTUAL STATS NULL");
	    if (attacker == null)
			Debug.Log(stats.entityName + ": ATTACKER NULL");

	    if (actualStats == null) return;

		// From here on, every modifier multiplies processedDamage, so the order of the steps does
		// not change the product until the clamp at the end.
		var processedDamage = damage;

		if (wep != null && attacker != null)
		{
			if (!wep.actualStats.baseStats.isMelee)
			{
				processedDamage *= (attacker as GameEntity).actualStats.TotalRangedDmgBonus(wep.actualStats);
			}
			// The anti-air bonus applies only once the target has been airborne for more than 0.5
			// seconds.
			if (isInAir && timeInAir > 0.5f) // if unit is in air for 0.5s or more, then apply bonus
			{
				processedDamage *= (attacker as GameEntity).actualStats.TotalAntiAirBonus(wep.actualStats);
			}
		}
		// A turret owned by a player adds the owner's turret multiplier on top of 1. For example,
		// a multiplier of 0.25 scales damage by 1.25.
		if ((attacker as GameEntity).IsType(GameEntityType.turret)) // apply turret damage bonus
		{
			if ((attacker as GameEntity).owner != null && !(attacker as GameEntity).owner.isNPC)
			{
				processedDamage *= 1f + (attacker as GameEntity).owner.actualStatics.TotalTurretDmgMult();
			}
		}
		// The two-handed bonus checks the attacker's equipped weapon, not wep.
		if (!attacker.isNPC)
		{
			if (attacker.weapon.actualStats.baseStats.isTwoHanded)
				processedDamage *= (attacker as GameEntity).actualStats.TotalTwoHandedWpnDmgMult();
		}

		float threatBonus;

		// The anti-bio bonus applies only when it is above 1. Glorious, trychfilian and crew
		// targets take it in full, and cyborgs take half the excess, so 1.4 becomes 1.2. Other
		// factions take it in full unless they are one of the six non-biological types listed.
		threatBonus = (attacker as GameEntity).actualStats.TotalAntiBioMult();
		if (threatBonus > 1f)
		{
			if (faction == Faction.glorious || faction == Faction.trychfilian || IsType(GameEntityType.crewMember))
			{
				processedDamage *= threatBonus;
			}
			else if (faction == Faction.cyborg)
			{
				processedDamage *= (threatBonus - 1f) * 0.5f + 1f;
			}
			else if (!IsType(GameEntityType.mechanical)
				&& !IsType(GameEntityType.robot)
				&& !IsType(GameEntityType.turret)
				&& !IsType(GameEntityType.decoy)
				&& !IsType(GameEntityType.drone)
				&& !IsType(GameEntityType.dummy))
			{
				processedDamage *= threatBonus;
			}
		}
		
		// The anti-metal bonus follows the same pattern. Pacifiers take it in full and cyborgs
		// take half the excess. Mechanical, robot, turret and drone targets take it in full, while
		// decoys and dummies are not in this list.
		threatBonus = (attacker as GameEntity).actualStats.TotalAntiMetalMult();
		if (threatBonus > 1f)
		{
			if (faction == Faction.pacifier)
			{
				processedDamage *= threatBonus;
			}
			else if (faction == Faction.cyborg)
			{
				processedDamage *= (threatBonus - 1f) * 0.5f + 1f;
			}
			else if (IsType(GameEntityType.mechanical) || IsType(GameEntityType.robot) || IsType(GameEntityType.turret) || IsType(GameEntityType.drone))
			{
				processedDamage *= threatBonus;
			}
		}

		// Each reduction r scales damage by max(0.0001, 1 - r), so a reduction of 1 or more cannot
		// zero the damage or flip its sign. Reductions stack multiplicatively: an energy reduction
		// of 0.2 with a ranged reduction of 0.1 gives 0.8 × 0.9 = 0.72.
		if (wep != null && actualStatics != null)
		{
			if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy)
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.energyWeapon));
			else if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet)
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.bullet));
            
			// Melee hits take the general melee reduction and then, on top of it, the reduction
			// for their subtype.
			if (wep.actualStats.baseStats.isMelee)
            {
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.meleeWeapon));
				if (wep.actualStats.baseStats.meleeWeaponType == WeaponItem.MeleeWeaponType.hammer)
					processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.hammer)); 
				if (wep.actualStats.baseStats.meleeWeaponType == WeaponItem.MeleeWeaponType.axe)
					processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.axe)); 
				if (wep.actualStats.baseStats.meleeWeaponType == WeaponItem.MeleeWeaponType.sword)
					processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.sword));
			}
			else
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.rangedWeapon));

			// A player firing a bullet or energy weapon whose ammo count is exactly 1 gets the
			// last-bullet multiplier added on top of 1.
			if (wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet || wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy)
			{
				if (wep.ammo == 1 && !originalAttacker.isNPC)
					processedDamage *= 1f + originalAttacker.actualStatics.TotalLastBulletMultiplier();
			}
			
			// At most one damage-type reduction applies. Types other than the four listed get
			// none.
			if (type == DamageType.corrosion)
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.corrosiveDamage));
			else if (type == DamageType.radiation)
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.radiationDamage));
			else if (type == DamageType.fire)
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.fireDamage));
			else if (type == DamageType.physical)
				processedDamage *= Mathf.Max(0.0001f, 1f - actualStatics.TotalDmgReductionToDmgSource(DamageSource.physicalDamage));
		}

		// ProcessDamage runs only when processAbsorbAndResist is set, and it is passed the
		// attacker's level. When the flag is clear, the value is left as it is.
		processedDamage = processAbsorbAndResist ? ProcessDamage(attacker, wep, processedDamage, attacker.stats.level, type) : processedDamage;
		// A negative result is reported to both the log and the on-screen debug display, but
		// processing carries on with it.
		if (processedDamage < 0f)
		{
			Debug.LogError("Damage < 0: attacker weapon: " + originalAttacker.weapon.actualStats.name + "; receiver weapon: " + weapon.actualStats.name);
			MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Damage < 0: attacker weapon: " + originalAttacker.weapon.actualStats.name + "; receiver weapon: " + weapon.actualStats.name, Color.red);
		}

		// Oxidative Bonds Relocation
		if (!reflectedDamage)
		{
			// Oxidative redirection returns half of the damage processed so far to an NPC
			// attacker. It works only for corrosion or physical hits, at most once every 1.5
			// seconds. The returned share is taken before the multipliers that follow, and the
			// returned hit is flagged as reflected.
			if (!isNPC
				&& attacker.isNPC
				&& techTree.oxidStreRel.achieved
				&& armorActualStats.baseStats.armorType == ArmorType.heavy)
			{
				if (type == DamageType.corrosion || type == DamageType.physical)
				{
					if (this != attacker && Time.time > oxidativeStressRedirectionTriggerTime + 1.5f)
					{
						oxidativeStressRedirectionTriggerTime = Time.time;
						attacker.OnDamage(this, wep, 0.5f * processedDamage, type, true);
					}
				}
			}
		}

		// Scout_IV doubles damage against targets below 20% of max health, measured before this
		// hit. For example, a target at 150 of 1000 health qualifies.
		if (!originalAttacker.isNPC && originalAttacker.actualStatics.baseStats.characterClass == CharacterClass.scout)
		{
			if (originalAttacker.techs.scout_IV.achieved)
			{
				if (actualStatics.health < actualStatics.TotalMaxHealth() * 0.2f)
				{
					processedDamage *= 2f;
				}
			}
		}

		// Suppressive fire halves damage only while the target walks or reloads, and only on hits
		// that go through absorb and resist.
		if (isWalking || (weapon != null && weapon.reloading))
		{
			if (actualStats.HasDebuffOfType(StatusEffectType.suppressiveFireChild) && processAbsorbAndResist)
			{
				processedDamage *= 0.5f;
			}
		}

		// Pain suppression and the combat recovery field stack, giving 0.1 × 0.05 = 0.005 when
		// both are active.
		if (actualStats.HasDebuffOfType(StatusEffectType.painSuppression))
		{
			processedDamage *= 0.1f;
		}

		if (actualStats.HasDebuffOfType(StatusEffectType.combatRecoveryField))
		{
			processedDamage *= 0.05f;
		}

		// The attacker's combat total is recorded before the crew-level reduction and the 1-point
		// floor.
		originalAttacker.damageCausedInCombat += processedDamage;

		// Crew members take 60% of the damage at level 1 and 80% at level 2.
		if (IsType(GameEntityType.crewMember) && stats.level == 1)
		{
			processedDamage *= 0.6f;
		}
		else if (IsType(GameEntityType.crewMember) && stats.level == 2)
		{
			processedDamage *= 0.8f;
		}

		processedDamage *= actualStatics.HasDebuffOfType(StatusEffectType.masochistic) ? 1.2f : 1f;
		processedDamage *= actualStatics.HasDebuffOfType(StatusEffectType.crushingBlow) ? 1.05f : 1f;

		// biocidic bullet adds effects:
		if (!IsType(GameEntityType.crewMember) && bullet != null && bullet.specialOverrideType == BulletSpecialOverrideType.biocidalBullet)
		{
			// The attacker's tool is cast to BiocidicSuppressor to read its tick, so this expects
			// that tool to be equipped. Crew members are excluded.
			actualStats.AddNewStatusEffect(new SE_BiocidalToxicant(this, originalAttacker, ((BiocidicSuppressor)originalAttacker.tool).biocideTick), false);
			if (originalAttacker.techs.scout_X.achieved)
			{
				actualStats.AddNewStatusEffect(new SE_BiocidalVirus(this, originalAttacker, 0, null), false);
			}
		}

		if (attacker != null && !attacker.isNPC && bullet != null && bullet.specialOverrideType == BulletSpecialOverrideType.amplifiedBulle)
		{
			// With a deployed amp field, the damage bonus applies when the attacker and this
			// entity sit on opposite sides of the field's position.
			var field = (attacker as GameEntity).tool as AmpField;
			if (field != null && field.isDeployed)
			{
				var position = field.field.transform.position;
				if (IsToTheLeft(position) != attacker.IsToTheLeft(position))
				{
					processedDamage *= field.dmgBonus;
				}
				if (!originalAttacker.isNPC && originalAttacker.techTree.cataluzFM.achieved && actualStats.HasCorrosiveDebuff())
				{
					// Spreading corrosive effects runs only on non-client instances. It also
					// requires cataluzFM and a corrosive debuff on this entity.
					if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
					{
						SpreadCorrosiveEffects(originalAttacker);
					}
				}
			}
		}

		// Every hit that reaches this point deals at least 1 damage, however small the multipliers
		// made it.
		if (processedDamage < 1f) // set minimum damage
			processedDamage = 1f;
		
		// healthModifier stays 0 for invincible targets or when the attacker has no stats or
		// weapon. It then adds nothing to combat intensity and selects the normal label.
		float healthModifier = 0f;

		// Recent damage is recorded even when the hit is blocked below.
		actualStats.AddRecentDamage(processedDamage);

		// Read before health changes, so that a hit which makes the entity incapacitated still
		// triggers the pills heal further down.
		bool happyPillsBuff = actualStats.HasDebuffOfType(StatusEffectType.happyPills);
		if (!invincible && !isInsideGooStatue)
		{
			// Synced entities skip the local health change, the damage meter and the health-change
			// modifiers.
			if (!isSynced)
			{
				var prevHealth = actualStatics.health;
				actualStats.health -= processedDamage;
				// Damage dealt is credited to a player attacker, or to the player owner of an NPC
				// attacker. Damage taken is tracked only for player targets.
				if (DamageMeter.instance != null)
				{
					if (!originalAttacker.isNPC)
						DamageMeter.instance.OnDamage(processedDamage, originalAttacker.id, originalAttacker.stats.entityName);
					else if (originalAttacker.owner != null && !originalAttacker.owner.isNPC)
						DamageMeter.instance.OnDamage(processedDamage, originalAttacker.owner.id, originalAttacker.owner.stats.entityName);

					if (!isNPC)
						DamageMeter.instance.OnDamageTaken(processedDamage, id, stats.entityName);
				}
				ApplyOnHealthChangeModifiers(prevHealth);
				ApplyOnEquipperBeingHitModifiers(originalAttacker);
			}

			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
			{
				// The host sends the raw incoming damage, not the processed value.
				HostSend.EntitySync.Damage(this, originalAttacker, damage, wep, type);
			}

			// combat intensity analyzer adjust
			if (originalAttacker.actualStatics != null && attacker.weapon != null)
				healthModifier = processedDamage / (originalAttacker.actualStatics.TotalMaxDmg(originalAttacker.weapon.actualStats) + (originalAttacker.weapon.actualStats.baseStats.isMelee ? originalAttacker.actualStatics.MeleeStrDmgAddition() : 0f));
			CombatIntensityAnalyzator.instance.AddIntensityViaRelativeDmg(healthModifier);

			Color goodColor = new Color(1f, 1f, 1f);
			Color specialColor = new Color(1f, 1f, 0f);
			float threshold = 1f;
			Color textColor = healthModifier > threshold ? (Singleton<SettingsManager>.instance.showSpecialDamageTexts ? specialColor : goodColor) : goodColor;
			if (!isNPC)
				textColor = Color.red;

			if (!hideDropletMessages)
			{
				// An orange special label takes priority. Otherwise a ratio of at least 1 passes
				// true to AddOrUpdateDamageLabel and a lower ratio passes false. Damage-text
				// settings gate both.
				if (Singleton<SettingsManager>.instance.showSpecialDamageTexts && !attacker.isNPC && ((Character)attacker).HasGoneOverSpecialDamageTreshold(processedDamage))
				{
					MessageDisplay.instance.AddDropletLabel(this, attacker.transform.position.x < base.transform.position.x, processedDamage.ToString("N0"), new Color(0.976f, 0.369f, 0f), 1.85f, true);
				}
				else if (healthModifier < threshold && Singleton<SettingsManager>.instance.showDamageTexts)
				{
					MessageDisplay.instance.AddOrUpdateDamageLabel(this, processedDamage, 2f, false);
				}
				else if (healthModifier >= threshold && Singleton<SettingsManager>.instance.showDamageTexts)
				{
					MessageDisplay.instance.AddOrUpdateDamageLabel(this, processedDamage, 2f, true);
				}
			}
			// Knockback needs a weapon, so weaponless hits cause none.
			if (wep != null)
				OnDamageKnockback(originalAttacker, wep, processedDamage);
		}
		else if (invincible && !hideDropletMessages)
		{
			MessageDisplay.instance.AddDropletLabel(this, attacker.transform.position.x < base.transform.position.x, Language.GetTranslationByOriginal("Blocked"), new Color(0.1f, 0.1f, 0.9f), 1f);
		}

		// Happy pills heal the parent after the damage, unless the hit was blocked.
		if (happyPillsBuff && !invincible && !isInsideGooStatue)
		{
			var happyPills = (SE_HappyPills)actualStats.typeSortedStatusEffects[(int)StatusEffectType.happyPills][0];
			happyPills.HealParent();
		}

		// Any hit that gets this far removes every knocked-out effect.
		if (actualStats.HasDebuffOfType(StatusEffectType.knockedOut))
		{
			actualStats.RemoveStatusEffectsOfType(StatusEffectType.knockedOut);
		}

		// Only an exact health of 0 triggers incapacitation. Synced entities skip the local call
		// but still return here.
		if (!isDead && !isIncapacitated && actualStats.health == 0f)
		{
			if (!isSynced)
			{
				OnIncapacitated(attacker);
			}
			
			return;
		}

		if (isDead || isIncapacitated) return;

		// threat mod

		float threatMod = (originalAttacker.tool != null && originalAttacker.tool.type == ToolUsage.biocidic_suppressor ? 0.5f : 1f);
		threatMod *= originalAttacker.techs.medic_IV.achieved ? 0.85f : 1f; // 15% less threat       
		threatMod *= originalAttacker.techs.medic_XI.achieved ? 0.85f : 1f; // 15% less threat        
		threatMod += originalAttacker.actualStatics.TotalThreatMultiplier();
		if (threatMod < 0f) threatMod = 0f;
		if (originalAttacker.actualStatics.HasDebuffOfType(StatusEffectType.holographicDecoy))
		{
			threatMod *= ((SE_HolographicDecoy)originalAttacker.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.holographicDecoy][0]).threatMultiplier;
		}

		// threat adjust
		if (!originalAttacker.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirect) && !originalAttacker.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirectChild))
		{
			if (prevAttacker.dead) prevAttacker = originalAttacker;

			threatMod *= originalAttacker.entityStats.characterClass == CharacterClass.vanguard ? 1.3f : 1f; // Vanguard passive

			threat.IncreaseThreat(prevAttacker, threatMod * damage);
			HandleThreatEvent(prevAttacker);
		}
		else if (originalAttacker.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirect))
		{
			var redirect = (SE_ThreatRedirect)originalAttacker.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.threatRedirect][0];
			var lockedOn = redirect.target;

			var threatAddition = damage * (1f - redirect.threatTransfered) * threatMod;
			if (threatAddition > 0f)
			{
				threat.IncreaseThreat(prevAttacker.dead ? originalAttacker : prevAttacker, threatAddition);
				HandleThreatEvent(prevAttacker.dead ? originalAttacker : prevAttacker);
			}

			prevAttacker = lockedOn;

			threat.IncreaseThreat(prevAttacker.dead ? originalAttacker : prevAttacker, damage * redirect.threatTransfered);
			HandleThreatEvent(prevAttacker.dead ? originalAttacker : prevAttacker);
		}
		else if (originalAttacker.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirectChild))
		{
			var redirect = (SE_ThreatRedirectChild)originalAttacker.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.threatRedirectChild][0];
			var lockedOn = redirect.target;

			var threatAddition = damage * (1f - redirect.threatTransfered) * threatMod;
			if (threatAddition > 0f)
			{
				threat.IncreaseThreat(prevAttacker.dead ? originalAttacker : prevAttacker, threatAddition);
				HandleThreatEvent(prevAttacker.dead ? originalAttacker : prevAttacker);
			}

			prevAttacker = lockedOn;

			threat.IncreaseThreat(prevAttacker.dead ? originalAttacker : prevAttacker, damage * redirect.threatTransfered);
			HandleThreatEvent(prevAttacker.dead ? originalAttacker : prevAttacker);
		}

		if (!isDead && !isSynced)
		{
			// An attacker that is not yet threatening and is allowed to attack goes through the
			// neutral-target response. Otherwise the attacker is made to aggro this entity again
			// if it has stopped aggroing or never did.
			if (!threat.IsThreatening(attacker) && IsAllowedToAttack(attacker))
			{
				OnNeutralTargetAttacking(attacker);
			}
			else if (!threat.IsStillAggroing(attacker) || !threat.HasAggroedUs(attacker))
			{
				threat.AggroUs(attacker);
				threat.UpdateThreatEntity();
			}
		}

		// The override is used for this hit only and is cleared after the sparks.
		var hitEffectTarget = overrideHitEffectTarget ?? this;
		if (bloodPrefab != null && Singleton<SettingsManager>.instance.UseBloodAndGoreEffects)
		{
			// The blood count is a random 1 to 2.5 plus the hit's percent of max health, truncated
			// to an integer. For example, 50 damage on 1000 max health adds 5, giving 6 or 7
			// drops.
			hitEffectTarget.InstantiateBlood((int)(UnityEngine.Random.Range(1f, 2.5f) + processedDamage / actualStatics.TotalMaxHealth() * 100f),
				originalAttacker.gameObject.transform.position.x < base.transform.position.x ? new Vector3(0.2f, 0f, 0f) : new Vector3(-0.2f, 0f, 0f),
				originalAttacker.gameObject.transform.position.x > base.transform.position.x);
			// Blood floor decals are placed at most once per second.
			if (Time.time > bloodFloorDecalCooldown + 1f)
			{
				bloodFloorDecalCooldown = Time.time;
				if (Singleton<SettingsManager>.instance.UseBloodAndGoreEffects)
				{
					FloorDecal.CreateDecal(DecalSprite.bloodDecal, base.transform.position + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)), room, UnityEngine.Random.Range(0.4f, 0.7f));
				}
			}
		}

		// sparks shower
		if (Time.time - lastBulletSparkTime > bulletSparkMinInterval && wep != null && wep.actualStats.baseStats.weaponType == WeaponItem.Type.bullet)
		{
			lastBulletSparkTime = Time.time;
			Instantiate(EffectManager.instance.effectPrefabs[0], hitEffectTarget.transform.position + hitEffectTarget.transform.rotation * new Vector3(0f, UnityEngine.Random.Range(0f, hitEffectTarget.entityHeight), 0f), Quaternion.identity);
		}

		overrideHitEffectTarget = null;

		// A missing tool falls back to the empty item, so a channeling check is always possible.
		// Bosses are never interrupted.
		var toolItem = toolActualStats ?? InventoryToolItem.empty;
		if (!IsType(GameEntityType.boss) && toolItem.usageContainer != null && toolItem.usageContainer.channeling)
		{
			toolItem.usageContainer.Interrupt(this);
		}

		// The pushback is 2 for an NPC or 1 for a player, divided by the crew count and by the
		// attacker's fire rate, then clamped to 0.02–0.33. For example, a player with 4 crew and a
		// fire rate of 2 gets 0.125. A crew count of 0 gives Infinity, which clamps to 0.33.
		float pushBackAmount = (isNPC ? 2f : 1f) / MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
		if (originalAttacker != null && wep != null)
		{
			pushBackAmount /= originalAttacker.actualStatics.TotalFireRate(wep.actualStats);
		}
		pushBackAmount = Mathf.Clamp(pushBackAmount, 0.02f, 0.33f);
		PushBackToolsAndReloads(pushBackAmount);
	}

	/// <summary>
	/// Pushes back an interruptable tool that is in use, bosses included. Primary and secondary
	/// reloads are pushed back only on non-bosses.
	/// </summary>
	public void PushBackToolsAndReloads(float amount)
	{
		if (usedTool != null && usedTool.beingUsed && usedTool.interruptable)
			usedTool.PushBack(amount);
		if (!IsType(GameEntityType.boss))
		{
			if (weapon != null && weapon.reloading)
				weapon.PushBackReload(amount);
			if (secondaryWeapon != null && secondaryWeapon.reloading)
				secondaryWeapon.PushBackReload(amount);
		}
	}

	private void SpreadCorrosiveEffects(GameEntity attacker)
	{
		// Selects living entities in the current room that are within 0.6 units of this entity and
		// not friendly to the attacker.
		var ownPosition = (Vector2)transform.position;
		// filter entities to chosen criteria only
		var entities = currentRoom.GetEntities((Entity e) => e != this && !e.dead && !attacker.IsFriendly(e) && Vector2.Distance(ownPosition, e.transform.position) < 0.6f, true);
		foreach (GameEntity entity in entities)
		{
			// add corrosive and the DOTS
			for (int i = 0, j = actualStats.typeSortedStatusEffects[(int)StatusEffectType.extended_dissociation].Count; i < j; i++)
			{
				var de = actualStats.typeSortedStatusEffects[(int)StatusEffectType.extended_dissociation][i] as SE_ExtendedDissociation;
				entity.actualStats.AddNewStatusEffect(new SE_ExtendedDissociation(entity, attacker, de.tickRate, de.GetDuration()), false);
			}
			for (int i = 0, j = actualStats.typeSortedStatusEffects[(int)StatusEffectType.polyoxidizing_jackets].Count; i < j; i++)
			{
				var de = actualStats.typeSortedStatusEffects[(int)StatusEffectType.polyoxidizing_jackets][i] as SE_PolyoxidizingJackets;
				entity.actualStats.AddNewStatusEffect(new SE_PolyoxidizingJackets(entity, attacker), false);
			}
			for (int i = 0, j = actualStats.typeSortedStatusEffects[(int)StatusEffectType.toxic_residue].Count; i < j; i++)
			{
				var de = actualStats.typeSortedStatusEffects[(int)StatusEffectType.toxic_residue][i] as SE_ToxicResidue;
				entity.actualStats.AddNewStatusEffect(new SE_ToxicResidue(entity, attacker, de.tickRate, de.GetDuration()), false);
			}
		}
	}

    /// <summary>
    /// Dead entities and heals of 0 or less are ignored. The base heal runs with the unmodified
    /// amount, and healFromPills is not passed to it.
    /// </summary>
    public override void OnHeal(Entity healer, float healAmount, bool healFromPills = false, bool healFromConsumable = false, bool healFromLeech = false)
	{
		if (isDead)
			return;

		if (healAmount <= 0f)
			return;

		var prevHealth = actualStatics.health;

		base.OnHeal(healer, healAmount, healFromConsumable: healFromConsumable);

		// Medic_X and medic_XII each add 10%, so both together scale a heal of 100 to 121.
		if (healer != null && !healer.isNPC && (healer as GameEntity).actualStatics.baseStats.characterClass == CharacterClass.medic)
		{
			// COPY OF HEALING INCREASED TECH: 2 TIMES
			if ((healer as GameEntity).techs.medic_XII.achieved)
			{
				healAmount *= 1.1f;
			}
			if ((healer as GameEntity).techs.medic_X.achieved)
			{
				healAmount *= 1.1f;
			}
		}

		// Second wind fires before the heal is added, and only on entities that are not synced.
		if (isIncapacitated && !isSynced)
		{
			OnSecondWind(healer);
		}

		// MODIFIERS TO PROCESSED HEAL AMOUNT
		float healModifier = 1f;
        if (actualStatics.HasDebuffOfType(StatusEffectType.mutagenicGrowth))
		{
			healModifier *= 0.2f;
		}
		if (actualStatics.HasDebuffOfType(StatusEffectType.mutagenicStream))
		{
			healModifier *= 0.2f;
		}
		if (actualStatics.HasDebuffOfType(StatusEffectType.parasite))
		{
			healModifier *= 0.5f;
		}
		if (actualStatics.HasDebuffOfType(StatusEffectType.biocidalToxicant))
		{
			healModifier *= 0.5f;
		}
		if (actualStatics.HasDebuffOfType(StatusEffectType.biocidalVirus))
		{
			healModifier *= 0.5f;
		}
		if (actualStatics.HasDebuffOfType(StatusEffectType.symphonicRelief))
        {
            healModifier *= 1.2f;
        }
		// Cataluzium + Therapeutic Tissues
		if (!isNPC)
		{
			if (techTree.therTissuCata.achieved && armorActualStats != InventoryArmorItem.empty)
			{
				if (armorActualStats.baseStats.armorType == ArmorType.light)
				{
					healModifier *= 1.2f;
				}
			}
		}
		// Heal inhibition removes the given fraction of the heal, so an amount of 1 cancels it
		// completely.
		if (actualStatics.HasDebuffOfType(StatusEffectType.healInhibitionChild))
        {
			var inhibition = (SE_HealInhibitionChild)actualStatics.typeSortedStatusEffects[(int)StatusEffectType.healInhibitionChild][0];
			healModifier *= 1f - inhibition.amount;
		}

		healAmount *= healModifier;

		// DAMAGE METER
		if (DamageMeter.instance != null && !isSynced && healer != null && !healFromConsumable)
		{
			if (!healer.isNPC)
				DamageMeter.instance.OnHealing(healAmount, healer.id, healer.stats.entityName);
			else if ((healer as GameEntity).owner != null && !(healer as GameEntity).owner.isNPC)
				DamageMeter.instance.OnHealing(healAmount, (healer as GameEntity).owner.id, (healer as GameEntity).owner.stats.entityName);
		}

		actualStats.health += healAmount;

		if (healer != null)
		{
			// Pills labels ignore hideDropletMessages and the heal-text setting. Other heals
			// respect both.
			if (healFromPills)
			{
				MessageDisplay.instance.AddDropletLabel(this, healer.transform.position.x < base.transform.position.x, "+" + healAmount.ToString("N0") + " (pills)", new Color(0f, 0.8f, 0f), 1f);
			}
            else if (!hideDropletMessages && Singleton<SettingsManager>.instance.showHealTexts)
			{
				MessageDisplay.instance.AddDropletLabel(this, healer.transform.position.x < base.transform.position.x, "+" + healAmount.ToString("N0"), new Color(0f, 0.8f, 0f), 1.2f);
			}

			#region Threat Generation

			// EXTRAS
			var threatExtraModifier = 1f;
			// The threat reductions apply only when a player target is healed by a medic. With
			// medic_IV, medic_XI and medWithBor all achieved, the factor is (0.85 - 0.15) × 0.75 =
			// 0.525.
			if (!isNPC && healer.stats.characterClass == CharacterClass.medic)
			{
				threatExtraModifier = (healer as GameEntity).techs.medic_IV.achieved ? 0.85f : 1f; // 15% less threat
				threatExtraModifier -= (healer as GameEntity).techs.medic_XI.achieved ? 0.15f : 0f; // 15% less threat
				threatExtraModifier *= ((Character)healer).techs.medWithBor.achieved && healer.stats.characterClass == CharacterClass.medic ? 0.75f : 1f;
			}

			// NORMAL
			threatExtraModifier += (healer as GameEntity).actualStatics.TotalThreatMultiplier();
			if (threatExtraModifier < 0f) threatExtraModifier = 0f;

			// The healer gains global threat of 80% of the heal times the modifier. For example, a
			// heal of 100 with a modifier of 0.525 gives 42.
			healer.threat.GenerateGlobalThreat(healAmount * 0.8f * threatExtraModifier);
			
			#endregion

			CombatLogHandler.instance.AddNewMessage(string.Format(Language.GetTranslationByOriginal("{0} healed {1} for {2} health."), healer.stats.entityName, stats.entityName, healAmount));

			if (!isNPC)
			{
				// Artificial Cap Memory Optimization
				if ((healer as GameEntity).techs.artCapMemOpt.achieved)
				{
					// A medic healing a marine with artCapMemOpt grants the marine the
					// optimization effect, cast by the marine itself.
					if (healer.stats.characterClass == CharacterClass.medic && entityStats.characterClass == CharacterClass.marine)
					{
						actualStats.AddNewStatusEffect(new SE_ACMOptimization(this, this), false);
					}
				}
			}
		}

		// The host syncs the health change for every heal that passes the early checks, even
		// without a healer.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.EntitySync.HealthChange(this);
		}

		// prevHealth was read before the base heal, so the modifiers see the full change.
		ApplyOnHealthChangeModifiers(prevHealth);
	}

    public override void OnMoraleChange(float amount)
	{
		// The base handler runs even for dead entities, but only living ones change their own
		// morale.
		base.OnMoraleChange(amount);

		if (isDead)
			return;

		actualStats.ModifyMorale(amount);
	}
}
