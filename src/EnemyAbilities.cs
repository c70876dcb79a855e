/*
 * Defines a training dummy and a family of enemy abilities built on ToolUsageHandler. The dummy
 * logs every hit to the damage meter. On physical weapon hits it may also grant XP, with a chance
 * based on fire rate, and it plays hit reactions, which are forwarded to clients when hosting.
 * EnemyAbilityHandler turns an ability name into an instance: Parse resolves the type,
 * IsValidAbility checks it, and Create builds it by reflection with the enemy as the single
 * constructor argument. Each subclass sets its range, cooldown, execution time, usage type and AI
 * task IDs in its constructor, filters targets in CanBeUsedOn and applies its effect in Use.
 * Several abilities defer their damage to a callback (bullet arrival, movement completion or
 * projectile explosion).
 */
using System;
using UnityEngine;

/// <summary>
/// Invincible target that records incoming damage and can reward attackers with XP instead of
/// taking real harm.
/// </summary>
public class DummyEntity : GameEntity
{
	/// <summary>
	/// When true, non-NPC attackers can earn 1 XP from physical weapon hits; see OnDamage.
	/// </summary>
	public bool rewardsXP;

	public DummyEntity()
	{
	}

	protected override void Start()
	{
		// Runs before the assignments below, so those values win over anything base.Start set for
		// the same fields.
		base.Start();
		// The condition handed to threat returns false on every call.
		threat.SetCondition(delegate
		{
			return false;
		});
		isInvincible = true;
		 // Bitwise OR keeps any type flags already present and adds the dummy flag.
		 gameEntityType |= GameEntityType.dummy;
	}

	/// <summary>
	/// Any hit with a non-null attacker is logged to the damage meter, whatever its type and even
	/// from NPCs. The XP roll and hit reaction need a weapon, physical damage and an animator. Base
	/// handling always runs last.
	/// </summary>
	public override void OnDamage(Entity attacker, Weapon wep, float damage, DamageType type, bool reflectedDamage = false, bool processAbsorbAndResist = true, Entity.Bullet bullet = null)
	{
		if (attacker != null)
		{
			DamageMeter.instance.OnDamage(damage, attacker.id, attacker.stats.entityName);
		}
		// Because the animator check guards the whole block, a dummy without an animator gives no
		// XP and plays no reaction.
		if (attacker != null && wep != null && type == DamageType.physical && this.entityAnimator != null)
		{
			bool gainedXP = false;
			// Precondition: the attacker must be a GameEntity, because a direct cast of any other
			// Entity type throws.
			GameEntity attackerEntity = (GameEntity)attacker;
			if (this.rewardsXP && !attacker.isNPC)
			{
				// Faster firing lowers the per-hit chance. A fire rate of 4 gives 1/4 = 0.25, so
				// 0.25 + 0.75 * 0.25 = 0.4375. Any rate up to 1, including 0 (float infinity
				// clamps to 1), gives a chance of 1. A negative rate clamps to 0, leaving 0.25.
				float xpChance = 0.25f + 0.75f * Mathf.Clamp01(1f / attackerEntity.actualStatics.TotalFireRate(wep.actualStats));
				// This single roll decides both the XP grant and whether OnDummyHit shows the XP
				// label.
				gainedXP = Utils.FlipCoin(xpChance);
				if (gainedXP)
				{
					attackerEntity.OnGainXP(1f);
				}
			}
			this.OnDummyHit(attackerEntity, gainedXP);
		}
		base.OnDamage(attacker, wep, damage, type, reflectedDamage, processAbsorbAndResist, bullet);
	}

	/// <summary>
	/// Plays a directional hit trigger, shows the XP label only to the owning local player, and
	/// when hosting sends the hit on to clients.
	/// </summary>
	public void OnDummyHit(GameEntity attacker, bool gainedXP)
	{
		if (base.IsToTheLeft(attacker))
		{
			this.entityAnimator.entityAnimator.SetTrigger("HitFromLeft");
		}
		else
		{
			this.entityAnimator.entityAnimator.SetTrigger("HitFromRight");
		}
		// Short-circuit order matters: the cast to Character is reached only for non-NPC attackers
		// who just gained XP.
		if (gainedXP && !attacker.isNPC && ((Character)attacker).IsOwnedByLocalPlayer())
		{
			// The second argument is true when the attacker stands left of the dummy on the x
			// axis.
			MessageDisplay.instance.AddDropletLabel(this, attacker.transform.position.x < base.transform.position.x, "1XP", new Color(1f, 0f, 1f), 1f, false);
		}
		// Only the host broadcasts, so clients play the reaction without re-sending it.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.EntitySync.DummyHit(this, attacker, gainedXP);
		}
	}
}


/// <summary>
/// Base for enemy abilities, adding reflection-based creation on top of ToolUsageHandler.
/// </summary>
public abstract class EnemyAbilityHandler : ToolUsageHandler
{
	/// <summary>
	/// Mirrors beingUsed; no subclass here overrides it.
	/// </summary>
	public virtual bool active
	{
		get
		{
			return beingUsed;
		}
	}

	public EnemyAbilityHandler(GameEntity enemy) : base(enemy)
	{
	}

	/// <summary>
	/// Returns null instead of throwing on an invalid type or a failed construction, so callers
	/// must null-check. The abstract EnemyAbilityHandler type itself passes IsValidAbility but
	/// cannot be instantiated, so it lands in the catch and yields null.
	/// </summary>
	public static EnemyAbilityHandler Create(Type abilityType, GameEntity enemy)
	{
		if (!IsValidAbility(abilityType))
		{
			// abilityType may be null here, so its name falls back to an empty string.
			Debug.LogWarning("Unable to create enemy ability, ability type" + ((abilityType != null) ? abilityType.Name : string.Empty) + " is not compatible");
			return null;
		}
		try
		{
			// The type needs a constructor accepting a single GameEntity. Constructor exceptions
			// come wrapped by Activator in a TargetInvocationException, so the logged message may
			// be the wrapper's.
			return Activator.CreateInstance(abilityType, new object[]{ enemy}) as EnemyAbilityHandler;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("Could not instantiate enemy ability " + abilityType.Name + ": " + ex.Message);
			return null;
		}
	}

	/// <summary>
	/// Null or empty names return null before reaching Type.GetType, which throws on null. An
	/// unqualified name such as "EnemyAbility_Heal" resolves only within this assembly or the core
	/// library, and GetType returns null when nothing matches.
	/// </summary>
	public static Type Parse(string abilityName)
	{
		if (string.IsNullOrEmpty(abilityName))
		{
			return null;
		}
		return Type.GetType(abilityName);
	}

	/// <summary>
	/// Accepts EnemyAbilityHandler itself and any subclass, including abstract ones.
	/// </summary>
	public static bool IsValidAbility(Type abilityType)
	{
		return abilityType != null && typeof(EnemyAbilityHandler).IsAssignableFrom(abilityType);
	}
}


/// <summary>
/// Heals a friendly target over time by attaching a nanobots status effect rather than healing
/// instantly.
/// </summary>
public class EnemyAbility_Heal : EnemyAbilityHandler
{
	public EnemyAbility_Heal(GameEntity parent) : base(parent)
	{
		usageType = ToolUsage.enemy_heal;
		hasTarget = true;
		range = 1.75f;
		cooldownTime = 1f;
		executionTime = 1.2f;
		isHealingTool = true;
		isInterrutable = true;
		aiTaskIDs = new int[]{304};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Targets already under nanobots are excluded, so the effect never stacks from this
		// ability.
		return !target.dead && !target.disabled && user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.nanobots);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		float healMultiplier = 1f;
		// Deadly vapors on the target cut healing to 60%.
		healMultiplier *= (target.actualStatics.HasDebuffOfType(StatusEffectType.deadlyVapors) ? 0.6f : 1f);
		// The heal is the smaller of a level- and crew-based cap and 13.5% of the target's max
		// health. For max health 1000 that is 135; a cap of 100 gives 100, and vapors then reduce
		// it to 60.
		float healAmount = Mathf.Min(Entity.MaxHealingAmount(caster.stats.level, MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount), 0.135f * target.actualStatics.TotalMaxHealth(false));
		// The full amount and 15f go to SE_Nanobots, which handles how it is applied.
		target.actualStatics.AddNewStatusEffect(new SE_Nanobots(target, caster, healMultiplier * healAmount, 15f), false);
		// Also clears debuffs through a bioscan by the caster.
		target.actualStatics.RemoveDebuffsWithBioscan(caster);
		EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.enemyHealCastPrefab);
		target.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f, false, true);
		BeamAnimator.CreateBeam(MonoSingleton<EffectContainer>.instance.cyborgHealBeam, caster, target);
	}
}


/// <summary>
/// Revives a dead friendly NPC at a fraction of its max health.
/// </summary>
public class EnemyAbility_Defibrillator : EnemyAbilityHandler
{
	private float maxRevivalTime = 30f;

	public EnemyAbility_Defibrillator(GameEntity parent) : base(parent)
	{
		usageType = ToolUsage.enemy_defib;
		hasTarget = true;
		range = 0.15f;
		cooldownTime = 2f;
		executionTime = 2f;
		isHealingTool = true;
		isInterrutable = true;
		aiTaskIDs = new int[]{305};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Only dead targets that can still be revived and have no resurrecting abilities of their
		// own qualify.
		return target.dead && !target.disabled && user.IsFriendly(target) && !target.revivalFailed && target.CanBeRevived() && !target.HasResurrectingAbilities();
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		// Player targets are ignored entirely; nothing, not even base.Use, runs for them.
		if (!target.isNPC)
		{
			return;
		}
		base.Use(caster, target);
		StopUsing(caster, false);
		// Death and resurrection are rechecked at the moment of use, and the cooldown is set only
		// when a revive actually happens.
		if (target.dead && !target.HasResurrectingAbilities())
		{
			cooldownEnds = Time.time + cooldownTime;
			EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.enemyDefibPrefab);
			// Revives at 30% of max health; for max health 1000 that is 300.
			target.Revive(caster, 0.3f * target.actualStatics.TotalMaxHealth(false));
		}
	}
}


/// <summary>
/// Instantly heals a living friendly NPC.
/// </summary>
public class EnemyAbility_TissueRepair : EnemyAbilityHandler
{
	public EnemyAbility_TissueRepair(GameEntity parent) : base(parent)
	{
		range = 1.75f;
		hasTarget = true;
		cooldownTime = 1f;
		executionTime = 1f;
		isHealingTool = true;
		isInterrutable = true;
		usageType = ToolUsage.enemy_tissue_repair;
		aiTaskIDs = new int[]{306};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.disabled && user.IsFriendly(target);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		// Players and already-dead targets return before base.Use, so nothing happens for them.
		if (!target.isNPC || target.dead)
		{
			return;
		}
		base.Use(caster, target);
		StopUsing(caster, true);
		float healMultiplier = 1f;
		healMultiplier *= (target.actualStatics.HasDebuffOfType(StatusEffectType.deadlyVapors) ? 0.6f : 1f);
		// Capped at 23.1% of max health. For 800 max health that is 184.8, or 110.88 under deadly
		// vapors if the level cap is higher.
		float healAmount = Mathf.Min(Entity.MaxHealingAmount(caster.stats.level, MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount), 0.231f * target.actualStatics.TotalMaxHealth(false));
		float totalHeal = healMultiplier * healAmount;
		target.OnHeal(caster, totalHeal, false, false, false);
		EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.enemyHealCastPrefab);
		target.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f, false, true);
		BeamAnimator.CreateBeam(MonoSingleton<EffectContainer>.instance.cyborgHealBeam, caster, target);
	}
}


/// <summary>
/// Interrupts a hostile target's tool use from up to 2 units away.
/// </summary>
public class EnemyAbility_ToolInterrupter : EnemyAbilityHandler
{
	public EnemyAbility_ToolInterrupter(GameEntity parent) : base(parent)
	{
		range = 2f;
		hasTarget = true;
		cooldownTime = 6f;
		executionTime = 0f;
		usageType = ToolUsage.enemy_tool_interrupter;
		aiTaskIDs = new int[]{307};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		// If the target is not using a tool, Use finishes after StopUsing with no visible effect.
		if (target.usingTool && target.tool != null)
		{
			EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.violatorInterruptPrefab);
			EntityEffect.Create(caster, MonoSingleton<EffectContainer>.instance.violatorInterruptSelfPrefab);
			BeamAnimator.CreateBeam(MonoSingleton<EffectContainer>.instance.violatorInterruptBeamPrefab, caster, target);
			AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.violator_interruption_beam);
			target.tintEntity.ApplyTintOverTime(new Color(0.6f, 0f, 1f), 0.5f, true, 1f, false, true);
			// Effects and tint come first; the interrupt itself runs last.
			target.tool.Interrupt(target);
		}
	}
}


/// <summary>
/// Fires a tracking bullet that applies a debuff at once and explodes on arrival.
/// </summary>
public class EnemyAbility_ScintillatorFragments : EnemyAbilityHandler
{
	/// <summary>
	/// Found by searching all children, inactive ones included, for the name "BESP". If several
	/// match, the last one found wins. If none exists it stays null and Use fails on .position, so
	/// the prefab must contain that child.
	/// </summary>
	private Transform bulletEffectSpawnPoint;

	public EnemyAbility_ScintillatorFragments(GameEntity parent) : base(parent)
	{
		range = 3f;
		hasTarget = true;
		cooldownTime = 8f;
		executionTime = 0.6f;
		usageType = ToolUsage.enemy_scintillator_fragments;
		aiTaskIDs = new int[]{313};
		Transform[] componentsInChildren = parent.transform.GetComponentsInChildren<Transform>(true);
		foreach (Transform transform in componentsInChildren)
		{
			if (transform.gameObject.name == "BESP")
			{
				bulletEffectSpawnPoint = transform;
			}
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Targets already carrying the scintillator debuff are skipped, so the ability never
		// stacks.
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.scintillatorFragments);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		if (target.dead)
		{
			return;
		}
		base.Use(caster, target);
		// The debuff lands immediately, while the explosion waits for the bullet to reach the
		// target.
		target.actualStatics.AddNewStatusEffect(new SE_ScintillatorFragments(target, caster), false);
		SimpleBulletTweener bullet = UnityEngine.Object.Instantiate<GameObject>(MonoSingleton<EffectContainer>.instance.scintillatorBulletPrefab, bulletEffectSpawnPoint.position, Quaternion.identity).GetComponent<SimpleBulletTweener>();
		// The bullet aims at the target's mid-height. The callback receives the caster and target
		// when it arrives.
		bullet.SetupBullet(caster, bulletEffectSpawnPoint, target, new Vector3(0f, target.entityHeight / 2f, 0f), 8f, delegate(GameEntity c, GameEntity t)
		{
			// Network clients skip the explosion, so its damage is created only on the host or in
			// single play.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// Damage scales with the caster's base level: level 5 gives 5 * 200 = 1000 fire
				// damage.
				MonoSingleton<ExplosionHandler>.instance.CreateExplosion(c, t.transform.position + new Vector3(0f, t.entityHeight / 2f, 0f), ExplosionDamageSpot.feet, ExplosionType.scintillatorExplotion, (float)c.actualStatics.baseStats.level * 200f, 0.65f, DamageType.fire, 1.5f, 0.075f, false, false, false);
			}
		}, true);
		StopUsing(caster, false);
		// This ability sets its own cooldown end after StopUsing(caster, false).
		cooldownEnds = Time.time + cooldownTime;
	}

	/// <summary>
	/// The cast starts by playing the special attack and turning toward the caster's current
	/// target, if there is one.
	/// </summary>
	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAttack();
		}
		if (caster.target != null)
		{
			caster.TurnTowards(caster.target.transform.position);
		}
	}
}


/// <summary>
/// Same flow as the scintillator ability, but it uses the disruptor debuff, bullet and explosion
/// type.
/// </summary>
public class EnemyAbility_DisruptorShards : EnemyAbilityHandler
{
	/// <summary>
	/// Looked up by the "BESP" child name; it must exist, or Use fails.
	/// </summary>
	private Transform bulletEffectSpawnPoint;

	public EnemyAbility_DisruptorShards(GameEntity parent) : base(parent)
	{
		range = 3f;
		hasTarget = true;
		cooldownTime = 8f;
		executionTime = 0.6f;
		usageType = ToolUsage.enemy_disruptor_shards;
		aiTaskIDs = new int[]{314};
		Transform[] componentsInChildren = parent.transform.GetComponentsInChildren<Transform>(true);
		foreach (Transform transform in componentsInChildren)
		{
			if (transform.gameObject.name == "BESP")
			{
				bulletEffectSpawnPoint = transform;
			}
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.disruptorShards);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		if (target.dead)
		{
			return;
		}
		base.Use(caster, target);
		target.actualStatics.AddNewStatusEffect(new SE_DisruptorShards(target, caster), false);
		SimpleBulletTweener bullet = UnityEngine.Object.Instantiate<GameObject>(MonoSingleton<EffectContainer>.instance.disruptorBulletPrefab, bulletEffectSpawnPoint.position, Quaternion.identity).GetComponent<SimpleBulletTweener>();
		bullet.SetupBullet(caster, bulletEffectSpawnPoint, target, new Vector3(0f, target.entityHeight / 2f, 0f), 8f, delegate(GameEntity c, GameEntity t)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// Only non-clients create the explosion; damage is base level * 200 fire damage.
				MonoSingleton<ExplosionHandler>.instance.CreateExplosion(c, t.transform.position + new Vector3(0f, t.entityHeight / 2f, 0f), ExplosionDamageSpot.feet, ExplosionType.disruptorExplosion, (float)c.actualStatics.baseStats.level * 200f, 0.65f, DamageType.fire, 1.5f, 0.075f, false, false, false);
			}
		}, true);
		StopUsing(caster, false);
		cooldownEnds = Time.time + cooldownTime;
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAttack();
		}
		if (caster.target != null)
		{
			caster.TurnTowards(caster.target.transform.position);
		}
	}
}


/// <summary>
/// Applies a drone-target-override debuff to a hostile target that does not already carry it.
/// </summary>
public class EnemyAbility_DroneOverride : EnemyAbilityHandler
{
	public EnemyAbility_DroneOverride(GameEntity parent) : base(parent)
	{
		range = 3f;
		hasTarget = true;
		cooldownTime = 13f;
		executionTime = 1f;
		usageType = ToolUsage.enemy_drone_override;
		aiTaskIDs = new int[]{315};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.droneTargetOverride);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		if (target.dead)
		{
			return;
		}
		base.Use(caster, target);
		// The status effect receives 2f along with the target and caster; the ability then sets
		// its own cooldown end.
		target.actualStatics.AddNewStatusEffect(new SE_DroneTargetOverrideEffect(target, caster, 2f), false);
		StopUsing(caster, false);
		cooldownEnds = Time.time + cooldownTime;
	}

	public override void StartUsing(GameEntity caster)
	{
		base.StartUsing(caster);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(EntityAnimator.SpecialAction.action2);
		}
		if (caster.target != null)
		{
			caster.TurnTowards(caster.target.transform.position);
		}
	}
}


/// <summary>
/// Leaps onto the target's position and deals area damage on landing, using a stat weapon made at
/// construction.
/// </summary>
public class EnemyAbility_Stomp : EnemyAbilityHandler
{
	private Weapon stompWeapon;

	private float jumpTime;

	public EnemyAbility_Stomp(GameEntity parent) : base(parent)
	{
		range = 1.75f;
		hasTarget = true;
		cooldownTime = 3f;
		executionTime = 0.2f;
		castBarVisible = false;
		jumpTime = 0.7f;
		usageType = ToolUsage.enemy_stomp;
		aiTaskIDs = new int[]{316};
		// Builds an uncommon "Pacifier Stomp" item at the parent's level and keeps it only if it
		// is a weapon. Otherwise stompWeapon stays null, and OnStompComplete would fail reading
		// its stats.
		InventoryItem inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel("Pacifier Stomp", parent.stats.level, new QualityTable(ItemQuality.uncommon), true, false, true, true);
		if (inventoryItem != null && inventoryItem.type == InventoryItem.Type.weapon)
		{
			stompWeapon = parent.AddWeapon((InventoryWeaponItem)inventoryItem);
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAttack();
		}
		caster.TurnTowards(target.transform.position);
		// Animation and turning happen on every peer, but only non-clients queue the movement, and
		// with it the landing explosion.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// Follows the "stomp" movement curve over jumpTime (0.7) toward where the target stood
			// at the moment of use.
			GameEntityAITask_PlaybackMovement stompMovement = new GameEntityAITask_PlaybackMovement(caster.ai, caster.entityAnimator.GetMovementCurve("stomp"), jumpTime, target.transform.position);
			stompMovement.OnComplete += OnStompComplete;
			caster.ai.AddTask(stompMovement, 100, false);
		}
	}

	/// <summary>
	/// Explodes at the caster's landing spot for a random amount between the weapon's min and max
	/// damage; for 40 to 60 it falls in that range. The caster then idles for 0.75.
	/// </summary>
	private void OnStompComplete(EntityAITask jumpTask, EntityAITask nextTask)
	{
		Entity entity = jumpTask.ai.entity;
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(entity, entity.transform.position, ExplosionDamageSpot.feet, ExplosionType.none, UnityEngine.Random.Range(stompWeapon.actualStats.actualMinDmg, stompWeapon.actualStats.actualMaxDmg), 0.55f, DamageType.physical, 3f, 0.075f, false, false, false);
		EntityAITask task = new EntityAITask_Idle(entity.ai, 0.75f);
		entity.ai.AddTask(task, 100, false);
	}
}


/// <summary>
/// Leaps to a point above the target's floor position, with no damage.
/// </summary>
public class EnemyAbility_Jump : EnemyAbilityHandler
{
	private float jumpTime;

	public EnemyAbility_Jump(GameEntity parent) : base(parent)
	{
		range = 3.5f;
		hasTarget = true;
		cooldownTime = 3f;
		executionTime = 0.2f;
		castBarVisible = false;
		jumpTime = 1.15f;
		usageType = ToolUsage.enemy_jump;
		aiTaskIDs = new int[]{317};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(EntityAnimator.SpecialAction.action2);
		}
		// Turns toward caster.target rather than the target argument, so caster.target must be
		// non-null.
		caster.TurnTowards(caster.target.transform.position);
		Room currentRoom = caster.currentRoom;
		Vector3 position = target.transform.position;
		// The landing height is the floor height at the target's x plus 15% of the room height. A
		// floor at 2 in a room 10 high gives 2 + 1.5 = 3.5.
		position.y = currentRoom.FloorHeight(position.x, position.y, caster.onPlatform) + 0.15f * currentRoom.boundaries.height;
		// Unlike Stomp, the jump is queued on every peer, with no client check.
		GameEntityAITask_PlaybackMovement jumpMovement = new GameEntityAITask_PlaybackMovement(caster.ai, caster.entityAnimator.GetMovementCurve("jump"), jumpTime, position);
		jumpMovement.OnComplete += OnJumpComplete;
		caster.ai.AddTask(jumpMovement, 100, false);
	}

	/// <summary>
	/// After landing the caster idles for 0.5 before taking other tasks.
	/// </summary>
	private void OnJumpComplete(EntityAITask jumpTask, EntityAITask nextTask)
	{
		EntityAI entityAI = jumpTask.ai;
		EntityAITask task = new EntityAITask_Idle(entityAI, 0.5f);
		entityAI.AddTask(task, 100, false);
	}
}


/// <summary>
/// Combines Jump's landing point with Stomp's damage. It uses the "stomp" curve over 1.15 and sets
/// its own cooldown.
/// </summary>
public class EnemyAbility_JumpStomp : EnemyAbilityHandler
{
	private Weapon stompWeapon;

	private float jumpTime;

	public EnemyAbility_JumpStomp(GameEntity parent) : base(parent)
	{
		range = 3.5f;
		hasTarget = true;
		cooldownTime = 3f;
		executionTime = 0.2f;
		jumpTime = 1.15f;
		usageType = ToolUsage.enemy_jumpstomp;
		aiTaskIDs = new int[]{320};
		// Same weapon setup as Stomp; a non-weapon result leaves stompWeapon null, which breaks
		// the landing explosion.
		InventoryItem inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel("Pacifier Stomp", parent.stats.level, new QualityTable(ItemQuality.uncommon), true, false, true, true);
		if (inventoryItem != null && inventoryItem.type == InventoryItem.Type.weapon)
		{
			stompWeapon = parent.AddWeapon((InventoryWeaponItem)inventoryItem);
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(EntityAnimator.SpecialAction.action2);
		}
		caster.TurnTowards(caster.target.transform.position);
		Room currentRoom = caster.currentRoom;
		Vector3 position = target.transform.position;
		position.y = currentRoom.FloorHeight(position.x, position.y, caster.onPlatform) + 0.15f * currentRoom.boundaries.height;
		// Only non-clients queue the leap; StopUsing and the cooldown below run on every peer.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			GameEntityAITask_PlaybackMovement jumpMovement = new GameEntityAITask_PlaybackMovement(caster.ai, caster.entityAnimator.GetMovementCurve("stomp"), jumpTime, position);
			jumpMovement.OnComplete += OnJumpComplete;
			caster.ai.AddTask(jumpMovement, 100, false);
		}
		StopUsing(caster, false);
		cooldownEnds = Time.time + cooldownTime;
	}

	/// <summary>
	/// On landing, deals random stomp-weapon damage at the caster's feet, then idles for 0.5.
	/// </summary>
	private void OnJumpComplete(EntityAITask jumpTask, EntityAITask nextTask)
	{
		EntityAI entityAI = jumpTask.ai;
		Entity entity = jumpTask.ai.entity;
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(entity, entity.transform.position, ExplosionDamageSpot.feet, ExplosionType.none, UnityEngine.Random.Range(stompWeapon.actualStats.actualMinDmg, stompWeapon.actualStats.actualMaxDmg), 0.55f, DamageType.physical, 3f, 0.075f, false, false, false);
		EntityAITask task = new EntityAITask_Idle(entityAI, 0.5f);
		entityAI.AddTask(task, 100, false);
	}
}


/// <summary>
/// Passive ability that grants a shield status effect when equipped.
/// </summary>
public class EnemyAbility_Shield : EnemyAbilityHandler
{
	public EnemyAbility_Shield(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		isPassive = true;
		usageType = ToolUsage.enemy_shield;
	}

	public override void Equip(GameEntity user)
	{
		// The presence check keeps repeated Equip calls from adding a second shield.
		if (!user.actualStatics.HasDebuffOfType(StatusEffectType.shield))
		{
			user.actualStatics.AddNewStatusEffect(new SE_Shield(user, user, 0f), false);
		}
	}
}


/// <summary>
/// Active self-shield with a 3-unit cooldown; it needs no target argument.
/// </summary>
public class EnemyAbility_ShieldSmall : EnemyAbilityHandler
{
	public EnemyAbility_ShieldSmall(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		cooldownTime = 3f;
		executionTime = 0f;
		usageType = ToolUsage.enemy_shield_small;
		aiTaskIDs = new int[]{318};
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		// Faces caster.target, which must be non-null when this runs.
		caster.TurnTowards(caster.target.transform.position);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(EntityAnimator.SpecialAction.action2);
		}
		// Adds a shield with 2f and queues a 2-unit idle task so the caster pauses while shielded.
		caster.actualStatics.AddNewStatusEffect(new SE_Shield(caster, caster, 2f), false);
		EntityAITask task = new EntityAITask_Idle(caster.ai, 2f);
		caster.ai.AddTask(task, 100, false);
		StopUsing(caster, false);
		cooldownEnds = Time.time + cooldownTime;
	}
}


/// <summary>
/// Copies the appearance of a player crew member through the caster's Simulacrum component and
/// restores it on death.
/// </summary>
public class EnemyAbility_Simulacrum : EnemyAbilityHandler
{
	/// <summary>
	/// Fetched once at construction; when the component is absent, Use only plays the animation and
	/// sound.
	/// </summary>
	private Simulacrum simulacrum;

	public GameEntity overrideTarget;

	public Simulacrum simulacrumComp
	{
		get
		{
			return simulacrum;
		}
	}

	public EnemyAbility_Simulacrum(GameEntity parent) : base(parent)
	{
		range = 4.5f;
		hasTarget = true;
		cooldownTime = 0f;
		executionTime = 0.1f;
		usageType = ToolUsage.enemy_simulacrum;
		aiTaskIDs = new int[]{319};
		simulacrum = parent.GetComponent<Simulacrum>();
		// Subscribing here ties Restore to the caster's death for the lifetime of the entity.
		parent.OnEntityDeath += OnDeath;
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Only hostile, non-NPC crew members can be copied.
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target) && target.IsType(GameEntityType.crewMember) && !target.isNPC;
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		if (caster.entityAnimator != null)
		{
			caster.entityAnimator.TriggerSpecialAction(EntityAnimator.SpecialAction.action2);
		}
		AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.pacifier_simulacrum_transform);
		if (simulacrum != null)
		{
			simulacrum.Clone(target as Character);
			// Outline renderers are refreshed after Clone, so the outline matches the cloned look.
			caster.outline.RefreshRenderers();
		}
	}

	private void OnDeath(Entity entity, Entity killer)
	{
		if (simulacrum != null)
		{
			simulacrum.Restore();
		}
	}
}


/// <summary>
/// Drops a bomb at the caster's weapon grip.
/// </summary>
public class EnemyAbility_Bomb : EnemyAbilityHandler
{
	private Weapon bombWeapon;

	public EnemyAbility_Bomb(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		cooldownTime = 5f;
		executionTime = 0f;
		range = 0.25f;
		usageType = ToolUsage.enemy_bomber;
		// Creates a "Bomb" weapon at the parent's level and makes it the current weapon; a
		// non-weapon result leaves bombWeapon null.
		InventoryItem inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel("Bomb", parent.stats.level, new QualityTable(ItemQuality.uncommon), true, false, true, true);
		if (inventoryItem != null && inventoryItem.type == InventoryItem.Type.weapon)
		{
			bombWeapon = parent.AddWeapon((InventoryWeaponItem)inventoryItem);
			parent.SetCurrentWeapon(bombWeapon);
		}
	}

	public override void Use(GameEntity caster)
	{
		base.Use(caster);
		caster.TurnTowards(caster.target.transform.position);
		// If no projectile spawns, no bomb drops, but the sound still plays and the cooldown still
		// starts.
		Projectile projectile = Projectile.SpawnWeaponProjectile(caster, bombWeapon, caster.weaponGripPoint.transform.position, false);
		if (projectile != null)
		{
			// Bomb damage is a random value between the caster's total min and max damage for the
			// bomb weapon's stats.
			projectile.DropBomb(caster, UnityEngine.Random.Range(caster.actualStatics.TotalMinDmg(bombWeapon.actualStats), caster.actualStatics.TotalMaxDmg(bombWeapon.actualStats)));
		}
		AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.cyborg_bomber_drop_bomb);
		StopUsing(caster, false);
		cooldownEnds = Time.time + cooldownTime;
	}
}


/// <summary>
/// Lobs a projectile that poisons the target when it explodes.
/// </summary>
public class EnemyAbility_NoxiousSludge : EnemyAbilityHandler
{
	public EnemyAbility_NoxiousSludge(GameEntity parent) : base(parent)
	{
		range = 2f;
		hasTarget = true;
		cooldownTime = 8f;
		executionTime = 0.1f;
		castBarVisible = false;
		stationaryTime = 1f;
		// Elite enemies wind up longer: 0.4 instead of 0.1.
		if (parent is Enemy && ((Enemy)parent).enemyQuality == EnemyQuality.elite)
		{
			executionTime = 0.4f;
		}
		usageType = ToolUsage.enemy_noxious_sludge;
		aiTaskIDs = new int[]{325};
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		return !target.dead && !target.incapacitated && target.targetable && !user.IsFriendly(target);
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
		base.Use(caster, target);
		StopUsing(caster, true);
		Projectile projectile = Projectile.Spawn(caster, ProjectileModel.tumor, caster.weaponGripPoint.transform.position, false);
		if (projectile != null)
		{
			// The splash effect and debuff apply only on explosion, to the target captured at fire
			// time. Strength is 1.5 * the caster's level, so level 8 gives 12, passed along with
			// 10f.
			projectile.OnExplode += delegate(Projectile explodedProjectile)
			{
				EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.tumorProjectileSplashPrefab);
				target.actualStatics.AddNewStatusEffect(new SE_NoxiousSludge(target, caster, 1.5f * caster.stats.level, 10f), false);
			};
			projectile.FireProjectile(caster, target, null, 0f);
		}
	}
}
