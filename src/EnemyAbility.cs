/*
 * Defines the enemy abilities, each a subclass of EnemyAbilityHandler whose constructor sets its
 * timing, range, targeting flags, usage type and the AI task IDs that can trigger it. The common
 * flow is StartUsing, which starts cast animations or effects, then Use, which applies the effect
 * and calls StopUsing to end the cast. Damage, knockback, AI idle tasks and armour activation are
 * mostly guarded by the NetworkManager isClient check, so only the host or server applies them,
 * while animations, beams and sounds run on every peer. Longer effects run as coroutines on the
 * caster, so they outlive the Use call that starts them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using FMOD.Studio;
using UnityEngine;

/// <summary>
/// Puts the caster to sleep under cover: it plays special action 1 when the cast starts and action
/// 2 when it lands, applies the sleep status to itself and then idles.
/// </summary>
public class EnemyAbility_SleepCover : EnemyAbilityHandler
{
	public EnemyAbility_SleepCover(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		cooldownTime = 18f;
		executionTime = 0f;
		stationaryTime = 1f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_sleep_cover;
		aiTaskIDs = new int[1] { EnemyAITask.sleepCover };
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(1);
		}
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		// The caster is both the owner and the source of the sleep effect.
		caster.actualStatics.AddNewStatusEffect(new SE_SleepCover(caster, caster), false);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(2);
		}
		// Idles the AI for 10 seconds at priority 100, so the sleeping enemy stops taking other
		// tasks while the effect runs.
		caster.ai.AddTask(new EntityAITask_Idle(caster.ai, 10f), 100, true);
		StopUsing(caster, true);
	}
}
public class EnemyAbility_Stalk : EnemyAbilityHandler
{
	public EnemyAbility_Stalk(GameEntity parent)
		: base(parent)
	{
		range = 1.2f;
		hasTarget = true;
		cooldownTime = 7f;
		executionTime = 1f;
		stationaryTime = 1f;
		usageType = ToolUsage.enemy_stalk;
		aiTaskIDs = new int[1] { EnemyAITask.stalk };
	}

	/// <summary>
	/// Also rejects targets that are already paranoid, so the stalk cannot be used on the same
	/// target again until the paranoid debuff ends.
	/// </summary>
	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.paranoid);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		if (target != null)
		{
			// Takes away 5% of the target's total max morale; for example, a max of 200 gives a
			// change of -10.
			target.actualStatics.ModifyMorale((0f - 0.05f) * target.actualStatics.TotalMaxMorale());
			// Paranoid is applied on half the uses, at random.
			if (Utils.FlipCoin(0.5f))
			{
				target.actualStatics.AddNewStatusEffect(new SE_Paranoid(target, caster), false);
			}
		}
		StopUsing(caster, true);
	}
}
/// <summary>
/// Passive stealth that is applied once, as a status effect, when the ability is equipped.
/// </summary>
public class EnemyAbility_Stealth : EnemyAbilityHandler
{
	/// <summary>
	/// Set only when Equip adds a new effect; ActivateCooldown forwards the cooldown to it.
	/// </summary>
	private SE_StealthEffect stealth;

	public EnemyAbility_Stealth(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		isPassive = true;
		usageType = ToolUsage.enemy_stealth;
		cooldownTime = 5f;
	}

	public override void ActivateCooldown()
	{
		base.ActivateCooldown();
		stealth.ActivateCooldown();
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		StopUsing(caster, true);
	}

	public override void Equip(GameEntity user)
	{
		// Skips adding a second stealth effect if the user already has one.
		if (!user.actualStatics.HasDebuffOfType(StatusEffectType.stealth))
		{
			stealth = new SE_StealthEffect(user, user);
			user.actualStatics.AddNewStatusEffect(stealth, false);
		}
	}
}
/// <summary>
/// The same stealth with usage type enemy_fast_stealth and a 1.5 second cooldown in place of 5.
/// </summary>
public class EnemyAbility_FastStealth : EnemyAbility_Stealth
{
	private SE_StealthEffect stealth;

	public EnemyAbility_FastStealth(GameEntity parent)
		: base(parent)
	{
		usageType = ToolUsage.enemy_fast_stealth;
		cooldownTime = 1.5f;
	}
}
public class EnemyAbility_DroneShield : EnemyAbilityHandler
{
	public EnemyAbility_DroneShield(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		cooldownTime = 13f;
		executionTime = 1f;
		stationaryTime = 0.5f;
		// isStaticTool is set here and not on the other abilities in this file.
		isStaticTool = true;
		usageType = ToolUsage.enemy_drone_shield;
		aiTaskIDs = new int[1] { EnemyAITask.droneShield };
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(1);
		}
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		StopUsing(caster, true);
		// The shield grows with level. At level 1: log base 12 of 1/6 is about -0.721; times
		// -0.00072 gives about 0.00052; plus 0.0053, times 9, plus 0.01 gives about 0.0624, so the
		// shield is about 1247. At level 10 the same steps give about 3289.
		float shieldStrength = 20000f * (0.01f + (caster.stats.level * 0.06f * -0.012f * Mathf.Log(1f / (caster.stats.level * 0.06f * 100f), 12f) + 0.0053f) * 9f);
		// The shield effect is passed 8f and the computed strength.
		caster.actualStatics.AddNewStatusEffect(new SE_CastShieldEffect(caster, caster, 8f, shieldStrength), false);
	}
}
public class EnemyAbility_TremorDevice : EnemyAbilityHandler
{
	public EnemyAbility_TremorDevice(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		cooldownTime = 3f;
		executionTime = 0.8f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_tremor_device;
		aiTaskIDs = new int[1] { EnemyAITask.causeTremors };
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAttack();
		}
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		// For example, a level 4 caster makes an explosion of 200 damage.
		float damage = (float)caster.stats.level * 50f;
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(caster, caster.transform.position, ExplosionDamageSpot.feet, ExplosionType.none, damage, 1.8f, DamageType.physical, 3f, 0.09f, false, false, false);
		// After the explosion, each entity in the room is checked for the lingering tremor effect.
		caster.currentRoom.ForEachEntity(ProcessPersistentTremors, true, true);
		StopUsing(caster, true);
	}

	/// <summary>
	/// Callback for ForEachEntity. Adds persistent tremors to living, hostile entities within 1
	/// unit of this ability's parent. The cast assumes each entity passed in is a GameEntity.
	/// </summary>
	private void ProcessPersistentTremors(Entity ent)
	{
		GameEntity gameEntity = (GameEntity)ent;
		if (!gameEntity.dead && !parentEntity.IsFriendly(gameEntity) && Vector2.Distance(gameEntity.transform.position, parentEntity.transform.position) < 1f)
		{
			gameEntity.actualStatics.AddNewStatusEffect(new SE_PersistentTremors(gameEntity, parentEntity), false);
		}
	}
}
public class EnemyAbility_ShieldBash : EnemyAbilityHandler
{
	public EnemyAbility_ShieldBash(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		cooldownTime = 1f;
		executionTime = 0.2f;
		stationaryTime = 1f;
		castBarVisible = false;
		range = 0.4f;
		usageType = ToolUsage.enemy_shield_bash;
		aiTaskIDs = new int[1] { EnemyAITask.shieldBash };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Needs the target to be closer than range (0.4 units), on top of the usual liveness,
		// targetability and hostility checks.
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && Vector2.Distance(target.transform.position, user.transform.position) < range;
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAttack();
		}
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster);
		StopUsing(caster, true);
		// Turning happens on every peer; the damage below is host-only.
		caster.TurnTowards(target.transform.position);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// Damage is 80 per caster level, so a level 3 caster deals 240 physical damage, then
			// knocks the target back with strength 1.5.
			float damage = 80f * (float)caster.stats.level;
			target.OnDamage(caster, null, damage, DamageType.physical, false, true, null);
			target.OnMeleeKnockback(caster, null, 1.5f, false);
		}
	}
}
/// <summary>
/// Reactive armour: taking damage while off cooldown switches the tool to armour-on mode, which
/// makes the entity idle under a timed armour status. A coroutine then switches back to off once
/// that status is gone.
/// </summary>
public class EnemyAbility_BotArmor : EnemyAbilityHandler
{
	private const byte ToolModeArmorOff = 0;

	private const byte ToolModeArmorOn = 1;

	public EnemyAbility_BotArmor(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		isPassive = true;
		cooldownTime = 10f;
		executionTime = 4f;
		usageType = ToolUsage.enemy_bot_armor;
	}

	/// <summary>
	/// Both modes update the animator on every peer; only the host adds the status, resets the
	/// cooldown and queues AI work.
	/// </summary>
	public override void SetMode(byte mode, bool isSynced = false)
	{
		base.SetMode(mode, isSynced);
		switch (mode)
		{
		case ToolModeArmorOff:
			if (parentEntity.entityAnimator != null)
			{
				// Armour-off sets animator special state 1 to true and armour-on clears it,
				// matching the state set in SetParent.
				parentEntity.entityAnimator.SetSpecialState(1, true);
			}
			break;
		case ToolModeArmorOn:
			if (parentEntity.entityAnimator != null)
			{
				parentEntity.entityAnimator.SetSpecialState(1, false);
			}
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// The armour status lasts executionTime (4 seconds).
				parentEntity.actualStatics.AddNewStatusEffect(new SE_BotArmor(parentEntity, parentEntity, executionTime), false);
				// Sets the cooldown directly, so the next damage-triggered activation can come no
				// sooner than 10 seconds later.
				cooldownEnds = Time.time + cooldownTime;
				// Idles for the armour time plus 0.75 seconds at priority 101.
				parentEntity.ai.AddTask(new EntityAITask_Idle(parentEntity.ai, executionTime + 0.75f), 101, true);
				parentEntity.StartCoroutine(DisableArmourSometimeInTheFuture());
				MakeSomeoneSaySomething();
			}
			break;
		}
	}

	public override void SetParent(GameEntity parent)
	{
		base.SetParent(parent);
		// Subscribes to the parent's damage event; this is the only trigger for armour-on in this
		// class.
		parent.OnEntityDamage += OnEntityDamage;
		if (parent.entityAnimator != null)
		{
			parent.entityAnimator.SetSpecialState(1, true);
		}
	}

	private void OnEntityDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
	{
		// Ignores damage while on cooldown, on clients, or while the armour is already on, so
		// repeated hits do not restart it.
		if (!IsInCooldown() && !MonoSingletonMultiScene<NetworkManager>.instance.isClient && toolMode != ToolModeArmorOn)
		{
			SetMode(ToolModeArmorOn);
			entity.TurnTowards(attacker.transform.position);
		}
	}

	/// <summary>
	/// Skips one frame, then polls each frame until the botArmor status is gone, and then switches
	/// the mode back to off.
	/// </summary>
	private IEnumerator DisableArmourSometimeInTheFuture()
	{
		yield return null;
		while (parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.botArmor))
		{
			yield return null;
		}
		SetMode(ToolModeArmorOff);
	}

	/// <summary>
	/// Picks one random non-NPC entity from the parent's threat list whose target is this parent
	/// and has it say the armour line; nothing is said if no one matches.
	/// </summary>
	private void MakeSomeoneSaySomething()
	{
		List<Entity> entities = parentEntity.threat.GetEntities((Entity e) => !e.isNPC && e.target == parentEntity);
		GameEntity gameEntity = entities.GetRandom(false) as GameEntity;
		if (gameEntity != null)
		{
			gameEntity.SayLine("target_activates_armour", false, false, false, null);
		}
	}
}
public class EnemyAbility_Irradiate : EnemyAbilityHandler
{
	/// <summary>
	/// The visual beam from caster to target, alive from StartUsing until StopUsing.
	/// </summary>
	private BeamAnimator radiationBeam;

	public EnemyAbility_Irradiate(GameEntity parent)
		: base(parent)
	{
		hasTarget = true;
		targetRequiredBeforeUsing = true;
		cooldownTime = 2f;
		executionTime = 1.5f;
		castBarVisible = false;
		range = 1.5f;
		usageType = ToolUsage.enemy_irradiate;
		aiTaskIDs = new int[1] { EnemyAITask.irradiate };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Targets that already have radiation poisoning are skipped, so the effect is not stacked.
		return !target.dead && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.radiationPoisoning);
	}

	public override void StartUsing(GameEntity caster, GameEntity target)
	{
		base.StartUsing(caster, target);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(1);
		}
		// Created when the cast starts, so the beam is visible during the 1.5 second execution
		// time.
		radiationBeam = BeamAnimator.CreateBeam(MonoSingleton<EffectContainer>.instance.radiationBotBeam, caster, target);
	}

	public override void StopUsing(GameEntity caster, bool usedTool = false)
	{
		// Fades the beam over 0.25 seconds, destroys its object after 1 second and clears the
		// field, so a later StopUsing does nothing to it.
		base.StopUsing(caster, usedTool);
		if (radiationBeam != null)
		{
			radiationBeam.FadeOut(0.25f);
			UnityEngine.Object.Destroy(radiationBeam.gameObject, 1f);
			radiationBeam = null;
		}
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster);
		// The beam is removed before the poisoning is applied.
		StopUsing(caster, true);
		Irradiate(target);
	}

	private void Irradiate(Entity target)
	{
		GameEntity gameEntity = (GameEntity)target;
		float duration = 60f;
		// Poisoning strength is 4/3 per caster level, so a level 3 caster gives 4, and it lasts 60
		// seconds.
		float amountOfDamage = 1.3333334f * (float)parentEntity.stats.level;
		if (gameEntity.actualStatics != null)
		{
			gameEntity.actualStatics.AddNewStatusEffect(new SE_RadiationPoisoning(gameEntity, parentEntity, amountOfDamage, duration), false);
		}
	}
}
/// <summary>
/// A cosmetic ability: Use only plays special action 1 and ends.
/// </summary>
public class EnemyAbility_CritterAction : EnemyAbilityHandler
{
	public EnemyAbility_CritterAction(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		castBarVisible = false;
		usageType = ToolUsage.enemy_critter_action;
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(1);
		}
		StopUsing(caster, true);
	}
}
public class EnemyAbility_TeleportAway : EnemyAbilityHandler
{
	/// <summary>
	/// Counted in Interrupt and exposed through failedAttempts.
	/// </summary>
	private int numberOfFailedAttempts;

	private GameObject castEffectObject;

	private EventInstance castSound;

	public int failedAttempts
	{
		get
		{
			return numberOfFailedAttempts;
		}
	}

	public EnemyAbility_TeleportAway(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		castBarVisible = true;
		isInterrutable = true;
		cooldownTime = 10f;
		// The 9.36 second cast time matches the 9360 factor used below to move the cast sound's
		// timeline.
		executionTime = 9.36f;
		usageType = ToolUsage.enemy_teleport_away;
		aiTaskIDs = new int[2] { EnemyAITask.useTeleportAbility, EnemyAITask.startRunningAway };
	}

	public override void StartUsing(GameEntity user)
	{
		base.StartUsing(user);
		// The cast effect and the looping cast sound are kept so StopUsing can remove them.
		castEffectObject = EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.donkeyTeleportCastPrefab);
		castSound = AudioHandler.instance.AttachSoundToGameObject(CombatSound.loot_donkey_teleport_casting, user.gameObject, -1f);
	}

	public override void StopUsing(GameEntity user, bool usedTool = false)
	{
		base.StopUsing(user, usedTool);
		EntityEffect.DestroyEffect(castEffectObject, 1f);
		castEffectObject = null;
		if (castSound != null)
		{
			AudioHandler.instance.StopAttachedSound(castSound);
			castSound = null;
		}
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, true);
		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.loot_donkey_teleport);
		// The teleport happens after StopUsing, once the cast effects are cleared.
		user.Teleport(false, false, false, true, true);
	}

	/// <summary>
	/// Stops any earlier push-back coroutine by name and starts a new one that rewinds the cast
	/// sound to the current progress.
	/// </summary>
	public override void PushBack(GameEntity user)
	{
		user.StopCoroutine("ProcessTeleportSoundPushBack");
		user.StartCoroutine(ProcessTeleportSoundPushBack(base.progress));
	}

	/// <summary>
	/// Over 0.5 seconds, moves the FMOD timeline, which is in milliseconds, from its current
	/// position to progress × 9360. For example, progress 0.5 rewinds toward 4680 ms. It stops once
	/// the position is no longer past that target.
	/// </summary>
	private IEnumerator ProcessTeleportSoundPushBack(float newProgressTarget)
	{
		int timelinePosition;
		castSound.getTimelinePosition(out timelinePosition);
		float startTimelinePosition = timelinePosition;
		float elapsed = 0f;
		do
		{
			elapsed += Time.deltaTime;
			timelinePosition = (int)Mathf.Lerp(startTimelinePosition, newProgressTarget * 9360f, elapsed / 0.5f);
			// While the game is paused, the timeline is set to 1 instead.
			if (MonoSingletonMultiScene<GameManager>.instance.paused)
			{
				timelinePosition = 1;
			}
			castSound.setTimelinePosition(timelinePosition);
			yield return null;
		}
		while (castSound != null && timelinePosition > newProgressTarget * 9360f);
	}

	public override void Interrupt(GameEntity user)
	{
		base.Interrupt(user);
		// Each interrupt counts as a failed teleport attempt and stops the sound rewind.
		numberOfFailedAttempts++;
		user.StopCoroutine("ProcessTeleportSoundPushBack");
	}
}
public class EnemyAbility_TeslaCoilZap : EnemyAbilityHandler
{
	public EnemyAbility_TeslaCoilZap(GameEntity parent)
		: base(parent)
	{
		range = 0.75f;
		hasTarget = false;
		cooldownTime = 2f;
		executionTime = 0f;
		stationaryTime = 0f;
		usageType = ToolUsage.enemy_tesla_coil_zap;
		aiTaskIDs = new int[1] { EnemyAITask.teslaCoilZap };
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, true);
		// Scales the chain with crew size: 3 or fewer crew gives 1 target, 4 or 5 gives 2, and
		// more gives 3.
		int count = MonoSingleton<LandingPartyHandler>.instance.crew.Count;
		int targetCount = 3;
		if (count <= 3)
		{
			targetCount = 1;
		}
		else if (count <= 5)
		{
			targetCount = 2;
		}
		List<GameEntity> closestTargets = GetClosestTargets(user, targetCount);
		// With no hostile entity in reach, nothing fires: no zap, animation or sound.
		if (closestTargets.Count == 0)
		{
			return;
		}
		Zap(user, closestTargets);
		if (parentEntity.entityAnimator != null)
		{
			parentEntity.entityAnimator.TriggerAttack();
		}
		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.drone_hive_tesla_shoot);
	}

	/// <summary>
	/// Builds a chain of up to count targets. Each hop picks the closest hostile, living,
	/// non-incapacitated entity not yet in the chain, within range (0.75 units) of the previous
	/// link, starting from the user. A hop that finds nothing still uses up one of the counts, so
	/// the list can be shorter than count.
	/// </summary>
	private List<GameEntity> GetClosestTargets(GameEntity user, int count)
	{
		List<Entity> aliveEnemies = user.currentRoom.entities.FindAll((Entity e) => !e.dead && !e.incapacitated && !user.IsFriendly(e));
		List<GameEntity> chain = new List<GameEntity>();
		Vector3 position = user.transform.position;
		do
		{
			GameEntity closest = null;
			float closestDistance = float.MaxValue;
			foreach (GameEntity candidate in aliveEnemies)
			{
				if (chain.Contains(candidate))
				{
					continue;
				}
				float distance = Vector2.Distance(position, candidate.transform.position);
				if (distance < closestDistance && distance < range)
				{
					closest = candidate;
					closestDistance = distance;
				}
			}
			if (closest != null)
			{
				chain.Add(closest);
				// The next search is measured from this target, so the zap jumps from enemy to
				// enemy and not from the coil each time.
				position = closest.transform.position;
			}
			count--;
		}
		while (count > 0);
		return chain;
	}

	private void Zap(GameEntity user, List<GameEntity> targets)
	{
		GameObject effect = EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.droneHiveTeslaCoilZapPrefab);
		Utils.ExecuteAfter(delegate
		{
			EntityEffect.DestroyEffect(effect, 1f);
		}, 1f);
		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_emp, user.gameObject, -1f);
		// Each beam starts at the previous link, first the user and then each target in turn.
		GameEntity beamSource = user;
		foreach (GameEntity target in targets)
		{
			// Beams start 0.35 units above the source and are destroyed after 2 seconds.
			GameObject beam = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.droneHiveTeslaCoilZapBeamPrefab, beamSource.transform.position + new Vector3(0f, 0.35f), Quaternion.identity);
			BeamAnimator beamAnimator = beam.GetComponent<BeamAnimator>();
			beamAnimator.SetupBeam(beamSource, target);
			beamAnimator.ForceInFront();
			UnityEngine.Object.Destroy(beam, 2f);
			// The hit effect is placed at half the target's height and parented to it, so it
			// follows the target.
			GameObject deathEffect = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.droneDeathPrefab, target.transform.position + new Vector3(0f, target.entityHeight / 2f), Quaternion.identity);
			deathEffect.transform.parent = target.transform;
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// Each target takes 15 per level as physical and again as radiation damage, so a
				// level 2 coil deals 30 + 30.
				float damage = 15f * (float)parentEntity.stats.level;
				target.OnDamage(parentEntity, null, damage, DamageType.physical, false, true, null);
				target.OnDamage(parentEntity, null, damage, DamageType.radiation, false, true, null);
			}
			beamSource = target;
		}
	}
}
/// <summary>
/// Throws the hose's hook at a target and drags the target back to the hose, moving transforms
/// directly inside a coroutine.
/// </summary>
public class EnemyAbility_Hook : EnemyAbilityHandler
{
	protected Hose hose;

	protected GameObject hook;

	public EnemyAbility_Hook(GameEntity parent)
		: base(parent)
	{
		range = 2.5f;
		hasTarget = true;
		cooldownTime = 10f;
		executionTime = 0.5f;
		stationaryTime = 2f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_hook;
		aiTaskIDs = new int[1] { EnemyAITask.useHook };
		// The hook is the hose's last child; if there is no hose, hose and hook stay null.
		hose = parentEntity.gameObject.GetComponentInChildren<Hose>();
		if (hose != null)
		{
			hose.startPositionTargetTransform = hose.transform.parent;
			hook = hose.transform.GetChild(hose.transform.childCount - 1).gameObject;
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Targets must be in the same room and more than 0.6 units away, so the pull has distance
		// to cover.
		return !target.dead && !target.incapacitated && target.targetable && target.currentRoom == user.currentRoom && !user.IsFriendly(target) && Vector2.Distance(user.transform.position, target.transform.position) > 0.6f;
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);
		StopUsing(user, true);
		user.StartCoroutine(SwingTarget(target));
	}

	/// <summary>
	/// Time in seconds to cover the distance at the given speed; for example, 2 units at 2.5 units
	/// per second takes 0.8 seconds.
	/// </summary>
	protected float GetTravelTime(Vector2 start, Vector2 end, float unitsPerSecond)
	{
		return Vector2.Distance(start, end) / unitsPerSecond;
	}

	/// <summary>
	/// Runs three phases: pull the hook back to the hose at 1 unit/s, throw it at the target at 2.5
	/// units/s while rotating toward it, then drag the target to the hose at 3.5 units/s. During
	/// the swing the hook's rigidbody is kinematic and the hose nodes are unlocked; afterwards both
	/// are restored and the rotator is given back its original parent.
	/// </summary>
	protected virtual IEnumerator SwingTarget(GameEntity target)
	{
		HosePartRotator rotator = hook.GetComponent<HosePartRotator>();
		Transform origRotatTransform = rotator.parent;
		rotator.parent = hose.transform;
		hose.LockNodes(false);
		hook.rigidbody2D.isKinematic = true;
		Vector3 startPosition = hook.transform.position;
		float time = 0f;
		float processTime = GetTravelTime(startPosition, hose.transform.position, 1f);
		do
		{
			float t = Mathf.Clamp01(time / processTime);
			Vector3 pos = Vector3.Lerp(startPosition, hose.transform.position, t);
			hook.transform.position = pos;
			ValidateHookPosition();
			time += Time.deltaTime;
			yield return null;
		}
		while (time < processTime);
		rotator.enabled = false;
		AudioHandler.instance.PlaySoundFromGO(hook.gameObject, CombatSound.cyborg_gancher_chain_throw);
		time = 0f;
		startPosition = hook.transform.position;
		// The hook aims at the target position read each frame, so a moving target is still
		// reached when time runs out.
		processTime = GetTravelTime(startPosition, target.transform.position, 2.5f);
		do
		{
			rotator.RotateTowards(target.transform.position);
			float t = Mathf.Clamp01(time / processTime);
			Vector3 pos = Vector3.Lerp(startPosition, target.transform.position, t);
			hook.transform.position = pos;
			ValidateHookPosition();
			time += Time.deltaTime;
			yield return null;
		}
		while (time < processTime);
		// While the target is dragged, the hose end follows the target's transform.
		hose.endPositionTargetTransform = target.transform;
		time = 0f;
		startPosition = target.transform.position;
		processTime = GetTravelTime(startPosition, hose.transform.position, 3.5f);
		AudioHandler.instance.PlaySoundFromGO(hook.gameObject, CombatSound.cyborg_gancher_chain_retrieve);
		do
		{
			float t = Mathf.Clamp01(time / processTime);
			Vector3 pos = Vector3.Lerp(startPosition, hose.transform.position, t);
			target.transform.position = pos;
			ValidateHookPosition();
			time += Time.deltaTime;
			yield return null;
		}
		while (time < processTime);
		hose.endPositionTargetTransform = null;
		hose.LockNodes(true);
		hook.rigidbody2D.isKinematic = false;
		rotator.parent = origRotatTransform;
		rotator.enabled = true;
	}

	/// <summary>
	/// Does nothing if there is no room or the hook is already inside it; otherwise it clamps the
	/// hook to the room's boundaries, with the wall thickness taken off the right and top edges.
	/// </summary>
	private void ValidateHookPosition()
	{
		Vector3 position = hook.transform.position;
		if (parentEntity.currentRoom == null || parentEntity.currentRoom.IsInRoom(position))
		{
			return;
		}
		Room room = parentEntity.currentRoom;
		Rect boundaries = room.boundaries;
		if (position.x < boundaries.x)
		{
			position.x = boundaries.x;
		}
		if (position.x > boundaries.x + boundaries.width - room.thicknessOfWalls)
		{
			position.x = boundaries.x + boundaries.width - room.thicknessOfWalls;
		}
		if (position.y < boundaries.y)
		{
			position.y = boundaries.y;
		}
		if (position.y > boundaries.y + boundaries.height - room.thicknessOfWalls)
		{
			position.y = boundaries.y + boundaries.height - room.thicknessOfWalls;
		}
		hook.transform.position = position;
	}
}
public class EnemyAbility_SpitLaser : EnemyAbilityHandler
{
	public EnemyAbility_SpitLaser(GameEntity parent)
		: base(parent)
	{
		hasTarget = false;
		cooldownTime = 10f;
		executionTime = 0f;
		stationaryTime = 4f;
		castBarVisible = false;
		usageType = ToolUsage.enemy_mouth_laser;
		aiTaskIDs = new int[1] { EnemyAITask.spitLaser };
	}

	public override void Use(GameEntity user)
	{
		base.Use(user);
		StopUsing(user, true);
		if (user.target != null)
		{
			user.TurnTowards(user.target.transform.position);
		}
		user.StartCoroutine(FireBeam());
	}

	/// <summary>
	/// Locks the entity in an idle task, fires a laser at a floor point just ahead of the entity,
	/// sweeps it to the room's bottom edge 4 units ahead, holds for 0.5 seconds and retracts. The
	/// idle task is removed only at the end, on the host.
	/// </summary>
	private IEnumerator FireBeam()
	{
		if (parent.entityAnimator != null)
		{
			parent.entityAnimator.SetSpecialState(1, true);
		}
		// A zero-duration idle task at priority 100; it is removed explicitly once the sweep ends.
		EntityAITask idleTask = new EntityAITask_Idle(parent.ai, 0f);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			parent.ai.AddTask(idleTask, 100, true);
		}
		Vector3 position = parent.transform.position;
		float minY;
		float maxY;
		parent.currentRoom.FloorBoundaries(position.x, position.y, false, out minY, out maxY);
		// Aims 10% of the floor's height above its lowest point at this x; for example, with a
		// floor from 0 to 2 the beam hits y = 0.2.
		position.y = minY + 0.1f * (maxY - minY);
		position.x += (parent.IsFacingLeft() ? (-0.4f) : 0.4f);
		// Beam damage is 35 per level, with 5f passed as the next argument.
		LaserBeam beam = LaserBeam.Create(parent, parent.weaponGripPoint.transform, 35f * (float)parent.stats.level, 5f, DamageType.physical);
		beam.soundLoop = CombatSound.cyborg_gancher_beam_loop;
		beam.Fire(position, 10f);
		// Each beam move is waited on until the beam reports it is stationary.
		while (beam.state != LaserBeam.State.stationary)
		{
			yield return null;
		}
		position = parent.transform.position;
		position.y = parent.currentRoom.boundaries.y;
		position.x += (parent.IsFacingLeft() ? (-4f) : 4f);
		// The sweep ends 4 units ahead of the entity on the room's bottom boundary, with 0.75f
		// passed to MoveToPosition.
		beam.MoveToPosition(position, 0.75f);
		while (beam.state != LaserBeam.State.stationary)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		beam.Retract(10f);
		if (parent.entityAnimator != null)
		{
			parent.entityAnimator.SetSpecialState(1, false);
		}
		yield return new WaitForSeconds(0.5f);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			parent.ai.RemoveTask(idleTask);
		}
	}
}
