/*
 * Handles the weapon, tool and incoming-damage side of a game entity. AddWeapon builds a weapon's
 * logic and, when a model exists, a hidden visual copy; SetCurrentWeapon and
 * SetCurrentSecondaryWeapon then show the chosen weapon and attach it to a grip point. The tool
 * methods record an override target, notify every registered tool usage handler and send the
 * change to the network when running as a client. ProcessDamage first passes a hit through
 * ProcessAbsorbShields, then scales what remains by armor and damage-type modifiers. weaponID uses
 * int.MaxValue to mean no selection: DestroyCurrentWeapon checks for it, and both destroy methods
 * set it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public partial class GameEntity : Entity, IHackable
{
	/// <summary>
	/// Always returns the logic Weapon, even when there is no model or no grip point, so in those
	/// cases the caller gets a weapon with no visual instance. A null item is swapped for
	/// InventoryWeaponItem.empty before anything else runs.
	/// </summary>
	public Weapon AddWeapon(InventoryWeaponItem weaponItem)
	{
		if (weaponItem == null)
		{
			Debug.LogWarning("Attempting to use a null weapon item for " + this + ", using an empty InventoryWeaponItem instead");
			weaponItem = InventoryWeaponItem.empty;
		}
		Weapon weapon = AddWeaponLogic(weaponItem);
		GameObject weaponModel = null;
		if (weaponItem != null && weaponItem.model != null)
		{
			weaponModel = WeaponModelManager.instance.GetModel(weaponItem.model);
		}
		if (weaponModel == null)
		{
			return weapon;
		}
		if (weaponGripPoint == null)
		{
			Debug.LogError("GameEntity.InstantiateWeapon: Missing game object references");
			return weapon;
		}
		// The model is spawned at the origin with a -90 degree z rotation; its parent and local
		// position are set later, when the weapon becomes current.
		GameObject weaponInstance = Instantiate(weaponModel, Vector3.zero, Quaternion.Euler(0, 0, -90));
		weapon.instance = weaponInstance;
		weapon.weaponRenderers = weaponInstance.GetComponentsInChildren<SpriteRenderer>(true);
		weapon.fireSpawnPoint = weaponInstance.FindChildInChildren("Fire Point");
		weapon.tweenHandler = weaponInstance.GetComponent<WeaponFireTweenHandler>();
		weapon.UpdateSettings(weaponInstance);
		// Renderers start disabled, so a new weapon stays invisible until one of the SetCurrent
		// methods enables them.
		if (weapon.weaponRenderers != null)
		{
			foreach (Renderer renderer in weapon.weaponRenderers)
			{
				renderer.enabled = false;
			}
		}
		if (gameEntityStarted)
		{
			weapon.SetEntity(this);
		}
		TweenRotation[] componentsInChildren = weaponInstance.GetComponentsInChildren<TweenRotation>();
		foreach (TweenRotation tweenRotation in componentsInChildren)
		{
			tweenRotation.neverSyncFactor = true;
		}
		return weapon;
	}

	/// <summary>
	/// Calls ProcessDestroy on every TimedDestroy in the weapon instance, inactive children
	/// included, before the instance itself is destroyed. Returns at once when the weapon has no
	/// instance.
	/// </summary>
	private void ProcessTimedDestroyScripts(Weapon weaponToBeDestroyed)
	{
		if (weaponToBeDestroyed.instance == null)
		{
			return;
		}
		List<TimedDestroy> componentsInChidrenEvenInactiveOnes = weaponToBeDestroyed.instance.GetComponentsInChidrenEvenInactiveOnes<TimedDestroy>();
		if (componentsInChidrenEvenInactiveOnes != null)
		{
			foreach (TimedDestroy timedDestroy in componentsInChidrenEvenInactiveOnes)
			{
				timedDestroy.ProcessDestroy();
			}
		}
	}

	/// <summary>
	/// Destroys every weapon instance but keeps the Weapon objects in weaponList, then clears both
	/// the primary and secondary selection.
	/// </summary>
	private void DestroyWeapons()
	{
		foreach (Weapon weapon in weaponList)
		{
			ProcessTimedDestroyScripts(weapon);
			Destroy(weapon.instance);
			weapon.instance = null;
		}
		weaponID = int.MaxValue;
		secondaryWeaponID = int.MaxValue;
	}

	/// <summary>
	/// The outgoing weapon is hidden unless it sets dontHideOnSwitch, and the incoming one is
	/// shown. The entity's rotation is set to identity while the instance is reparented, so the
	/// local placement is not skewed by the entity's current rotation; the original rotation is
	/// restored afterwards. The threat condition is set again on every switch.
	/// </summary>
	public override void SetCurrentWeapon(Weapon wep)
	{
		if (weapon != null && weapon.instance != null && !weapon.dontHideOnSwitch && weapon.weaponRenderers != null)
		{
			foreach (Renderer renderer in weapon.weaponRenderers)
			{
				renderer.enabled = false;
			}
		}
		base.SetCurrentWeapon(wep);
		if (weapon != null && weapon.weaponRenderers != null)
		{
			foreach (Renderer renderer in weapon.weaponRenderers)
			{
				renderer.enabled = true;
			}
		}
		Quaternion rotation = base.transform.rotation;
		base.transform.rotation = Quaternion.identity;
		if (weapon != null && weapon.instance != null)
		{
			// Counts as a two-hander only when no secondary weapon is held.
			isWieldingTwoHander = (secondaryWeapon == null && weapon.actualStats.baseStats.isTwoHanded);
			bool usesShieldTool = toolActualStats != null && toolActualStats.usageContainer != null && (toolActualStats.usageContainer.type == ToolUsage.personal_shield || toolActualStats.usageContainer.type == ToolUsage.assault_frame);
			// With a personal_shield or assault_frame tool, a one-handed weapon goes to
			// weaponGripPoint2 and a two-hander to weaponGripPoint. Without either tool,
			// weaponGripPoint is always used.
			GameObject gripPoint = usesShieldTool ? (isWieldingTwoHander ? weaponGripPoint : weaponGripPoint2) : weaponGripPoint;
			weapon.instance.transform.parent = gripPoint.transform;
			weapon.instance.transform.localPosition = Vector3.zero;
			EntityComponentController[] componentsInChildren = weapon.instance.GetComponentsInChildren<EntityComponentController>();
			foreach (EntityComponentController entityComponentController in componentsInChildren)
			{
				entityComponentController.SetParentTransform(transform);
			}
			if (rightArm != null)
			{
				// The right arm is hidden only when a shield-type tool is combined with a
				// one-handed weapon.
				rightArm.SetActive(!(usesShieldTool && !isWieldingTwoHander));
			}
		}
		base.transform.rotation = rotation;
		// Dead, incapacitated, disabled and untargetable entities never qualify. An entity that
		// has aggroed us and is still aggroing needs only a clear line of sight. Any other entity
		// must be visible, not friendly and within aggro range.
		threat.SetCondition((Entity ent) => {
			if (ent.dead || ent.incapacitated || ent.disabled || !ent.targetable)
			{
				return false;
			}
			if (threat.HasAggroedUs(ent) && threat.IsStillAggroing(ent))
			{
				return IsLineOfSightClear(ent, true);
			}
			return CanOurEntitySee(ent) && !IsFriendly(ent) && IsWithinAggroRange(ent);
		});
		threat.UpdateThreatEntity();
	}

	/// <summary>
	/// weaponID indexes weaponList. The weapon is removed from the list, the selection is cleared
	/// and hasWeaponListChanged is flagged so the change can be picked up.
	/// </summary>
	public void DestroyCurrentWeapon()
	{
		if (weaponID != int.MaxValue)
		{
			Weapon weapon = weaponList[weaponID];
			if (weapon.instance)
			{
				ProcessTimedDestroyScripts(weapon);
				Destroy(weapon.instance);
			}
			weaponList.Remove(weapon);
			weaponID = int.MaxValue;
			hasWeaponListChanged = true;
		}
	}

	/// <summary>
	/// Renderers are enabled on the wep argument, not on the field read after the base call. A
	/// missing left arm logs an error and returns early, after restoring the rotation that was
	/// zeroed. Holding a secondary weapon always clears isWieldingTwoHander.
	/// </summary>
	public override void SetCurrentSecondaryWeapon(Weapon wep)
	{
		if (secondaryWeapon != null && secondaryWeapon.instance != null && !secondaryWeapon.dontHideOnSwitch && secondaryWeapon.weaponRenderers != null)
		{
			foreach (Renderer renderer in secondaryWeapon.weaponRenderers)
			{
				renderer.enabled = false;
			}
		}
		base.SetCurrentSecondaryWeapon(wep);
		if (wep != null && wep.weaponRenderers != null)
		{
			foreach (Renderer renderer in wep.weaponRenderers)
			{
				renderer.enabled = true;
			}
		}
		Quaternion rotation = base.transform.rotation;
		base.transform.rotation = Quaternion.identity;
		if (secondaryWeapon != null && secondaryWeapon.instance != null)
		{
			if (leftArm == null)
			{
				Debug.LogError("Left arm is null!");
				base.transform.rotation = rotation;
				return;
			}
			isWieldingTwoHander = false;
			secondaryWeapon.instance.transform.parent = null;
			// The instance goes under weaponGripPoint2 when it exists, otherwise directly under
			// the entity.
			secondaryWeapon.instance.transform.parent = ((weaponGripPoint2 != null) ? weaponGripPoint2.transform : transform);
			secondaryWeapon.instance.transform.localPosition = Vector3.zero;
			EntityComponentController[] componentsInChildren = secondaryWeapon.instance.GetComponentsInChildren<EntityComponentController>();
			foreach (EntityComponentController entityComponentController in componentsInChildren)
			{
				entityComponentController.SetParentTransform(transform);
			}
		}
		base.transform.rotation = rotation;
	}

	public override void SetTool(InventoryToolItem toolInvItem)
	{
		// When the tool has a usage container, it is added to toolUsageList and parented to this
		// entity so it receives the target notifications below.
		base.SetTool(toolInvItem);
		if (toolInvItem.usageContainer != null)
		{
			toolUsageList.Add(toolInvItem.usageContainer);
			toolInvItem.usageContainer.SetParent(this);
		}
	}

	public void SetToolTarget(GameEntity target)
	{
		// Handlers are notified before toolOverrideTarget is assigned, so during the callback they
		// still see the previous target.
		toolUsageList.ForEach(delegate(ToolUsageHandler t)
		{
			t.OnToolOverrideTargetChanged(this);
		});
		toolOverrideTarget = target;
		hasToolOverrideTarget = true;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.EntitySync.SetToolTarget(this, target);
		}
	}

	public void SetToolTarget(Vector3 target)
	{
		// Unlike the entity overload, the position is stored first and handlers are notified
		// afterwards.
		toolOverridePosition = target;
		hasToolOverrideTarget = true;
		toolUsageList.ForEach(delegate(ToolUsageHandler t)
		{
			t.OnToolOverrideTargetChanged(this);
		});
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.EntitySync.SetToolTargetPosition(this, target);
		}
	}

	/// <summary>
	/// Handlers are notified only if an override was active, and only after it is cleared.
	/// toolOverridePosition is left as is, and nothing is sent to the network.
	/// </summary>
	public void ResetToolTarget()
	{
		bool hadOverrideTarget = hasToolOverrideTarget;
		toolOverrideTarget = null;
		hasToolOverrideTarget = false;
		if (hadOverrideTarget)
		{
			toolUsageList.ForEach(delegate(ToolUsageHandler t)
			{
				t.OnToolOverrideTargetChanged(this);
			});
		}
		isMovingToToolTarget = false;
	}

	/// <summary>
	/// A hit breaks cloak only when a weapon is held and it is not reloading.
	/// </summary>
	public override void ProcessAttack(Entity target)
	{
		if (weapon == null)
		{
			return;
		}
		if (!weapon.reloading)
		{
			cloakBreakingEventOccured = true;
		}
	}

	/// <summary>
	/// Shield-like effects are applied in a fixed order, each receiving the damage left by the
	/// previous one. For the wound protection field and the high-energy shield, only the first
	/// effect of that type with absorb capacity left takes part. bypassesShields is true for a
	/// player attacker with energWeapFreqModul and an energy weapon. It skips the wound field, the
	/// high-energy shield, the cast shield and the aura shield, but not the goo, sleep cover, bot
	/// armor or boss shield effects.
	/// </summary>
	protected float ProcessAbsorbShields(Entity attacker, Weapon wep, float damage, DamageType type)
	{
		float remainingDamage = damage;
		GameEntity attackerEntity = (GameEntity)attacker;
		bool bypassesShields = attacker != null && !attacker.isNPC && attackerEntity.techTree.energWeapFreqModul.achieved && wep != null && wep.actualStats != null && wep.actualStats.baseStats != null && wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy;
		foreach (StatusEffect statusEffect in actualStats.typeSortedStatusEffects[(int)StatusEffectType.woundProtectionField])
		{
			if (((SE_WoundProtectionField)statusEffect).canStillAbsorb > 0f)
			{
				remainingDamage = ((!bypassesShields) ? ((SE_WoundProtectionField)statusEffect).AbsorbDamage(damage) : remainingDamage);
				break;
			}
		}
		foreach (StatusEffect statusEffect in actualStats.typeSortedStatusEffects[(int)StatusEffectType.highEnergyShield])
		{
			if (((SE_HighEnergyShield)statusEffect).canStillAbsorb > 0f)
			{
				remainingDamage = ((!bypassesShields) ? ((SE_HighEnergyShield)statusEffect).AbsorbDamage(remainingDamage) : remainingDamage);
				break;
			}
		}
		if (actualStats.HasDebuffOfType(StatusEffectType.castShield))
		{
			SE_CastShieldEffect castShield = (SE_CastShieldEffect)actualStats.typeSortedStatusEffects[(int)StatusEffectType.castShield][0];
			remainingDamage = ((!bypassesShields) ? castShield.AbsorbDamage(remainingDamage) : remainingDamage);
		}
		if (actualStats.HasDebuffOfType(StatusEffectType.gooStatue))
		{
			SE_GooStatue gooStatue = (SE_GooStatue)actualStats.typeSortedStatusEffects[(int)StatusEffectType.gooStatue][0];
			// The goo statue takes the whole hit, so nothing passes through.
			gooStatue.AbsorbDamage(remainingDamage);
			remainingDamage = 0f;
		}
		if (actualStats.HasDebuffOfType(StatusEffectType.solidifyingGoo))
		{
			SE_SolidifyingGoo solidifyingGoo = (SE_SolidifyingGoo)actualStats.typeSortedStatusEffects[(int)StatusEffectType.solidifyingGoo][0];
			if (solidifyingGoo.shootable)
			{
				solidifyingGoo.AbsorbDamage(remainingDamage);
				remainingDamage = 0f;
			}
		}
		if (actualStats.HasDebuffOfType(StatusEffectType.auraShield))
		{
			SE_AuraShieldEffect auraShield = (SE_AuraShieldEffect)actualStats.typeSortedStatusEffects[(int)StatusEffectType.auraShield][0];
			remainingDamage = ((!bypassesShields) ? auraShield.AbsorbDamage(attacker, remainingDamage) : remainingDamage);
		}
		if (actualStats.HasDebuffOfType(StatusEffectType.sleepCover))
		{
			remainingDamage = 0f;
		}
		if (actualStats.HasDebuffOfType(StatusEffectType.botArmor))
		{
			remainingDamage = 0f;
		}
		if (attacker != null && isNPC && IsType(GameEntityType.boss) && actualStats.HasDebuffOfType(StatusEffectType.bossShield) && IsFacingLeft() == IsToTheLeft(attacker))
		{
			// Applies to boss NPCs when IsFacingLeft matches the attacker's side. At ASS level 4,
			// the reduction is 0.79 + 0.2019 * 0.5 = 0.89095, so 100 damage becomes about 10.9. At
			// level 0 it becomes 21.
			remainingDamage *= 1f - (0.79f + 0.2019f * ((float)Singleton<SettingsManager>.instance.actualASSLevel / 8f));
		}
		return remainingDamage;
	}

	/// <summary>
	/// Returns 0 when there are no stats. Example: 100 left after shields, with 0.2 armor
	/// mitigation, gives 80; a fire hit with 0.25 resistance gives 60; kindled raises it to 66.
	/// </summary>
	public override float ProcessDamage(Entity attacker, Weapon wep, float damage, int enemyLvl, DamageType type)
	{
		if (actualStats == null)
		{
			return 0f;
		}
		float processedDamage = ProcessAbsorbShields(attacker, wep, damage, type) * (1f - actualStats.ArmorDamageMitigation(enemyLvl));
		if (type == DamageType.fire)
		{
			processedDamage *= 1f - actualStats.FireResistanceDamageMitigation(enemyLvl);
			// The halving uses this entity's own techTree and applies only to drones owned by a
			// player.
			if (techTree.general_XIII.achieved && IsType(GameEntityType.drone) && ownerEntity != null && !ownerEntity.isNPC)
			{
				processedDamage *= 0.5f;
			}
			if (actualStats.HasDebuffOfType(StatusEffectType.kindled))
			{
				processedDamage *= 1.1f;
			}
		}
		if (type == DamageType.corrosion)
		{
			if (!isNPC && techTree.rapidAdaptOx.achieved)
			{
				// A new Oxidelayers effect is created and handed to AddNewStatusEffect on every
				// corrosion hit to a player.
				SE_Oxidelayers effect = new SE_Oxidelayers(this, this);
				actualStats.AddNewStatusEffect(effect, false);
			}
			if (techTree.imprEnamelCoatingforDrones.achieved && IsType(GameEntityType.drone) && ownerEntity != null && !ownerEntity.isNPC)
			{
				processedDamage *= 0.5f;
			}
			if (actualStats.HasDebuffOfType(StatusEffectType.catalyzingPowder))
			{
				processedDamage *= 1.1f;
			}
			// Resistance comes after the bonuses here, but since all steps are multiplications the
			// order does not change the result.
			processedDamage *= 1f - actualStats.CorrosionResistanceDamageMitigation(enemyLvl);
		}
		if (type == DamageType.radiation)
		{
			processedDamage *= 1f - actualStats.RadiationResistanceDamageMitigation(enemyLvl);
			if (actualStats.HasDebuffOfType(StatusEffectType.absorbantPowder))
			{
				processedDamage *= 1.1f;
			}
		}
		// For a player hit by a non-melee weapon, 5% of the final damage is stored in a single
		// Bremsstrahlung effect, which is created on the first such hit. Example: 66 damage stores
		// 3.3.
		if (!isNPC && techTree.bremmssAmplif.achieved && wep != null && !wep.actualStats.baseStats.isMelee)
		{
			if (actualStats.typeSortedStatusEffects[(int)StatusEffectType.bremsstrahlung].Count == 0)
			{
				SE_Bremsstrahlung bremsstrahlung = new SE_Bremsstrahlung(this, this);
				bremsstrahlung.StoreDmg(processedDamage * 0.05f);
				actualStats.AddNewStatusEffect(bremsstrahlung, false);
			}
			else
			{
				((SE_Bremsstrahlung)actualStats.typeSortedStatusEffects[(int)StatusEffectType.bremsstrahlung][0]).StoreDmg(processedDamage * 0.05f);
			}
		}
		return processedDamage;
	}
}
