/*
 * Runs a shield tool that adds armor and a charge attack, aimed either at a breakable door or at
 * an enemy. The mode switches to charge ready whenever the user gains a tool target and drops back
 * to disabled after the charge is used. Hover checks and activation read the door or entity under
 * the cursor from the combat UI. A client forwards each activation to the host, while the host
 * sets the target door or the override enemy directly. During a charge,
 * ProcessKnockbacksDuringCharge damages, taunts and knocks back nearby enemies, and
 * knockedbackEntities makes sure each one is hit at most once per charge.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AssaultFrame : PersonalShield
{
	public const int ToolModeChargeDisabled = 0;
	public const int ToolModeChargeReady = 1;

	public const float ChargeSpeed = 8.0f;
	public const float RampupDistance = 0.5f;
	private const float KnockbackMultiplier = 1;
	private const float KnockbackRadius = 0.175f;
	private const float KnockbackRadiusAoE = 0.275f;
	
	
	
	private float frameArmorBonus;
	private float frameDamageBonus;
	
	private Door targetDoor;

	private GameObject buildUpEffect;
	/// <summary>
	/// Stores the enemies already hit in the current charge; Use clears it so that the next charge
	/// can hit them again.
	/// </summary>
	private List<GameEntity> knockedbackEntities;
	
	public AssaultFrame (InventoryToolItem tool, GameEntity parent)
		: base (tool, parent)
	{
		hasTarget = false;
		hasSpecialTarget = true;
		
		cooldownTime = 6.0f;
		executionTime = 0.0f;
		stationaryTime = 0.5f;

		useInCombatOnly = false;
		useAutomagically = false;
		isPassive = false;
		
		isStaticTool = true;

		shieldCoverWidth = 0.075f;

		usageType = ToolUsage.assault_frame;
		
		GetFrameArmorBonus();
		
		knockedbackEntities = new List<GameEntity>();
	}
	
	public float armorBonus
	{
		get
		{
			return frameArmorBonus;
		}
	}

	public Door doorToOpen
	{
		get
		{
			return targetDoor;
		}
	}

	public override bool staticTool
	{
		get
		{
			// The tool counts as static only while the owner is in combat.
			return parentEntity != null && parentEntity.inCombat;
		}
	}

	public override bool specialTargetSet
	{
		get
		{
			return targetDoor != null;
		}
	}

	public override Vector3 specialTargetPosition
	{
		get
		{
			return targetDoor.position;
		}
	}
	
	public override bool CanChangeMode()
	{
		return false;
	}

	public override string GetModeDescription (int mode)
	{
		switch (mode)
		{
			case ToolModeChargeDisabled:
				return "Charge disabled.";
			case ToolModeChargeReady:
				return "Charge ready.";
			default:
				return skillBarIconSprite;
		}
	}
	
	public override string GetModeSkillBarIcon(int mode)
	{
		switch (mode)
		{
			case ToolModeChargeDisabled:
				return "Assault frame";
			case ToolModeChargeReady:
				return "Assault frame_ON";
			default:
				return skillBarIconSprite;
		}
	}

	public override void OnToolOverrideTargetChanged (GameEntity user)
	{
		if (user.hasToolTarget)
		{
			SetMode (ToolModeChargeReady);
		}
		else
		{
			SetMode (ToolModeChargeDisabled);
		}
	}
	
	/// <summary>
	/// Sets the parent field directly instead of calling the base version, then resets the tool to
	/// charge disabled with both modes listed.
	/// </summary>
	public override void SetParent (GameEntity parent)
	{
		parentEntity = parent;

		toolMode = ToolModeChargeDisabled;
		toolModeList = new List<byte> ();
		toolModeList.Add (ToolModeChargeDisabled);
		toolModeList.Add (ToolModeChargeReady);
	}
	
	public override bool CanBeUsedOn (GameEntity user, GameEntity target)
	{
		return 	!target.dead && !target.disabled &&
				!target.incapacitated && target.targetable &&
				!user.IsFriendly(target) &&
				!target.inAir;
	}
	
	public override bool CanBeUsed ()
	{
		// Out of combat the charge is always allowed; in combat it needs a current target.
		return (parentEntity.inCombat && parentEntity.target != null) || !parentEntity.inCombat;
	}
	
	private void GetFrameArmorBonus ()
	{
		// The level logarithm is zero at level 1, so a level 1 frame gives exactly 60 bonus armor
		// whatever its quality.
		frameArmorBonus = 1.3125f * ((int) parentTool.quality + 1) * 
			Mathf.Log (parentTool.itemLevel, 20.0f) * ((parentTool.itemLevel) * 
			Mathf.Log ((int) parentTool.quality + 2.0f, 9.0f * 1.0f) * 9.0f * 1.0f) + 
			60;
	}

	protected override void GetShieldStats ()
	{
		base.GetShieldStats ();

		// Scales mainly with level: at item level 199 and quality 0, the logarithm base 200 of 200
		// is 1, giving 28 × 200 / 4 + 25 = 1425.
		frameDamageBonus = (28.0f * Mathf.Log (parentTool.itemLevel + 1.0f, 200.0f) * 
			(parentTool.itemLevel + 1.0f + (parentTool.itemLevel + 1.0f) * (int)parentTool.quality) / 4.0f + 25.0f );
	}
	
	public override string GetStatString ()
	{
		return Language.GetTranslationByOriginal("BONUS ARMOR:\n\nBLOCK AMOUNT:\n\nDAMAGE BONUS:");
	}
	
	public override string GetStatValueString ()
	{
		if (parentTool.unidentified)
		{
			return "???\n\n???\n\n???";
		}
		
		return frameArmorBonus.ToString ("N0") + "\n\n" + blockAmount.ToString ("N0") + "\n\n+" + frameDamageBonus.ToString ("N0");
	}

	public override void StartUsing (GameEntity caster)
	{
		base.StartUsing (caster);

		// The build-up effect stays alive until StopUsing removes it with a one second delay.
		buildUpEffect = EntityEffect.Create (caster, MonoSingleton<EffectContainer>.instance.assaultPrepPrefab);

		return;
	}

	public override void StopUsing (GameEntity caster, bool usedTool = false)
	{
		base.StopUsing (caster, usedTool);
		
		if (buildUpEffect != null)
		{
			EntityEffect.DestroyEffect (buildUpEffect, 1.0f);
			
			buildUpEffect = null;
		}
	}

	public override void Use (GameEntity caster)
	{
		base.Use (caster);

		StopUsing (caster, true);

		AudioHandler.instance.AttachSoundToGameObject (CombatSound.assaultFrameAttack, caster.gameObject);

		// Clearing the hit list here means the next charge starts fresh.
		knockedbackEntities.Clear ();
		
		SetMode (ToolModeChargeDisabled);
	}
	
	public override bool OnHoverObject (GameObject obj)
	{
		if (MonoSingleton<CombatUI>.instance.hoveredDoor != null || MonoSingleton<CombatUI>.instance.hoveredEntity != null)
		{
			if (IsHoveredSpecialTargetValid ())
			{
				return true;
			}
		}

		return false;
	}

	public override bool IsHoveredSpecialTargetValid ()
	{
		// A door qualifies only while it is closed, intact, not tied to an elevator and breakable,
		// and even then only if the owner has the vanguard_I tech. Otherwise the hovered entity is
		// checked against CanBeUsedOn.
		if (MonoSingleton<CombatUI>.instance.hoveredDoor != null &&
			!MonoSingleton<CombatUI>.instance.hoveredDoor.open &&
			!MonoSingleton<CombatUI>.instance.hoveredDoor.blownUp &&
			!MonoSingleton<CombatUI>.instance.hoveredDoor.doorData.IsConnectedToAnElevator () &&
			MonoSingleton<CombatUI>.instance.hoveredDoor.doorData.isBreakable)
		{
			return parentEntity.techs.vanguard_I.achieved;
		}
		else if (MonoSingleton<CombatUI>.instance.hoveredEntity != null &&
			CanBeUsedOn (parentEntity, MonoSingleton<CombatUI>.instance.hoveredEntity))
		{
			return true;
		}

		return false;
	}
	
	public override void ActivateForUseOnSpecialTarget (GameEntity user, out Vector3 clickPos)
	{
		// Starts as zero so callers get a value even when nothing valid is hovered.
		clickPos = Vector3.zero;
		
		if (MonoSingleton<CombatUI>.instance.hoveredDoor != null)
		{
			var hoveredDoor = MonoSingleton<CombatUI>.instance.hoveredDoor;
			
			if (hoveredDoor.open || hoveredDoor.blownUp || hoveredDoor.doorData.IsConnectedToAnElevator ())
			{
				return;
			}

			clickPos = hoveredDoor.transform.position;
			// The click point is raised to the middle of the door's opening height, or to the
			// middle of the entity's height in the branch below.
			clickPos.y += hoveredDoor.openHeight / 2.0f;
			ActivateAssaultFrameDoorOpen (user, hoveredDoor.doorData);
		}
		else if (MonoSingleton<CombatUI>.instance.hoveredEntity != null &&
			CanBeUsedOn (parentEntity, MonoSingleton<CombatUI>.instance.hoveredEntity))
		{
			var targetEntity = MonoSingleton<CombatUI>.instance.hoveredEntity;
			clickPos = targetEntity.transform.position;
			clickPos.y += targetEntity.entityHeight / 2.0f;
			ActivateAssaultFrameChargeOnEnemyOffCombat (user, targetEntity);
		}
	}

	public void ActivateAssaultFrameDoorOpen (GameEntity user, Door door)
	{
		targetDoor = door;
		
		// The host keeps the door as the special target; a client forwards the request and clears
		// its local copy, so specialTargetSet stays false on the client.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
		}
		else
		{
			ClientSend.EntitySync.ActivateAssaultFrameDoorOpen (user, targetDoor);
			
			targetDoor = null;
		}
	}
	
	public void ActivateAssaultFrameChargeOnEnemyOffCombat (GameEntity user, GameEntity enemy)
	{
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// On the host, the enemy becomes the override target and is added to and aggroed in
			// the threat table before the charge is allowed.
			user.SetOverrideTargetEntity (enemy);
			user.threat.AddEntity (enemy);
			user.threat.AggroUs (enemy);
			user.threat.UpdateThreatEntity ();
			user.StartCoroutine (AllowChargePrettySooninTheFuture ());
		}
		else
		{
			ClientSend.EntitySync.ActivateAssaultFrameEnemyCharge (user, enemy);
		}
	}

	private IEnumerator AllowChargePrettySooninTheFuture ()
	{
		// Waits two frames before setting a tool target at the user's own position.
		yield return null;
		yield return null;

		parentEntity.SetToolTarget (parentEntity.transform.position);
	}
	
	public override void UseOnSpecialTarget (GameEntity user)
	{
		// Does nothing unless a door was stored by ActivateAssaultFrameDoorOpen, and it clears the
		// door after the charge sound plays.
		if (targetDoor == null)
		{
			return;
		}
		
		StopUsing (user, true);
		
		AudioHandler.instance.AttachSoundToGameObject (CombatSound.assaultFrameAttack, user.gameObject);
		
		targetDoor = null;
	}

	public void ProcessKnockbacksDuringCharge (GameEntity user, bool isChargingLeft)
	{
		var pos = user.transform.position;
		// Adds a share of the bonus based on strength plus double stamina, divided by 330. For
		// example, strength 30 and stamina 50 add 130 / 330, about 39 percent of frameDamageBonus.
		var knockbackDamage = frameDamageBonus + frameDamageBonus * (user.actualStatics.ActualStrength () + user.actualStatics.ActualStamina () * 2.0f) / (400.0f - 70.0f);
		var knockbackRadius = user.techs.impulContWave.achieved ? KnockbackRadiusAoE : KnockbackRadius;

		user.currentRoom.ForEachEntity ((e) => {
			var entity = (GameEntity) e;

			if (entity.inAir || user.IsFriendly (entity))
			{
				return;
			}

			if (knockedbackEntities.Contains (entity))
			{
				return;
			}
			
			// The distance is measured in 2D from the user's position when the call starts, within
			// 0.175 or 0.275 with the impulContWave tech.
			if (Vector2.Distance (entity.transform.position, pos) > knockbackRadius)
			{
				return;
			}

			entity.OnDamage (user, null, knockbackDamage, DamageType.physical, false, true);

			entity.actualStatics.AddNewStatusEffect (new SE_TauntEffect (entity, user, 5.0f));

			if (user.techs.vanguard_X.achieved)
			{
				// With vanguard_X, each enemy hit also triggers an explosion at the user's
				// position for 20 damage per user level.
				var dmg = 20.0f * user.stats.level;
				MonoSingleton<ExplosionHandler>.instance.CreateExplosion (user, pos, ExplosionDamageSpot.feet, ExplosionType.explosion2, dmg, 0.0f, shakeEffect : 0.075f);
			}

			entity.OnChargeKnockback (user, null, isChargingLeft, KnockbackMultiplier);
			
			// Recording the entity here stops later calls during the same charge from hitting it
			// again.
			knockedbackEntities.Add (entity);
		}, false, true);
	}
}
