/*
 * Multi-headed boss whose body cannot be hit. Heads are spawned as child entities in Awake and are
 * hittable only during a smash. Each head death costs the body 0.15 relative health and schedules
 * a regeneration attempt 30 seconds later. When every head is dead at once, the body is killed.
 * Smash and spit are coroutines that play a per-head animation and apply damage and status effects
 * only when not a client. Animation names come from arrays indexed by the HydraHead value, so
 * their order must follow that enum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossHydra : Boss
{
	public BossHydraHead GetHead(HydraHead head)
	{
		return this.heads[(int)head];
	}

	protected override void Awake()
	{
		base.Awake();
		this.heads = new BossHydraHead[(int)HydraHead.numHeads];
		for (HydraHead i = HydraHead.left; i < HydraHead.numHeads; i++)
		{
			BossHydraHead head = BossHydraHead.Spawn(this, i);
			head.OnEntityDamage += new Entity.OnEntityDamageCB(this.OnHeadDamage);
			head.OnEntityDeath += new Entity.OnEntityDeathCB(this.OnHeadDeath);
			head.SetInvincible(true);
			// Heads keep their aggro and start sealed until a smash exposes them.
			head.threat.SetAllowedToDropAggro(false);
			head.canbeAttacked = false;
			this.heads[(int)i] = head;
		}
		this.isInvincible = true;
		this.canbeAttacked = false;
	}

	protected override void Start()
	{
		base.Start();
		Vector3 position = base.transform.position;
		float minFloor;
		float maxFloor;
		this.currentRoom.FloorBoundaries(position.x, position.y, this.onPlatform, out minFloor, out maxFloor);
		// The offset is the floor span at the body's position minus 0.025. For example, a floor
		// between 1.0 and 1.4 gives 0.375, and the body sits at floor height plus that.
		this.floorOffset = maxFloor - minFloor - 0.025f;
		position.y = this.currentRoom.FloorHeight(position.x, position.y, this.onPlatform) + this.floorOffset;
		base.transform.position = position;
	}

	public override void OnAIStateChange(EntityAI.State state)
	{
		base.OnAIStateChange(state);
		bool aggro = state == EntityAI.State.aggro;
		for (HydraHead i = HydraHead.left; i < HydraHead.numHeads; i++)
		{
			BossHydraHead head = this.heads[(int)i];
			if (aggro)
			{
				// Heads are registered as room threats only on aggro; every head's AI follows the
				// body's state.
				head.dontRegisterAsThreat = false;
				this.currentRoom.RegisterThreatEntity(head, true);
			}
			head.ai.SetState(state);
			if (aggro && !head.dead)
			{
				// The large threat lets each living head take aggro immediately.
				head.threat.GenerateGlobalThreat(1000f);
			}
		}
		// Reasserted after the base handler on every state change.
		this.isInvincible = true;
		this.canbeAttacked = false;
	}

	public override void OnGenerateThreat(Entity target, float amount)
	{
		// Threat aimed at the body is given in full to each living head rather than split, and the
		// body keeps none.
		for (HydraHead i = HydraHead.left; i < HydraHead.numHeads; i++)
		{
			BossHydraHead head = this.heads[(int)i];
			if (!head.dead)
			{
				target.threat.IncreaseThreatWithoutAggroing(head, amount);
			}
		}
	}

	public override void OnDeath(Entity killer)
	{
		// The body's death steps run at most once, even if OnDeath is called again.
		if (this.hasActuallyDied)
		{
			return;
		}
		this.hasActuallyDied = true;
		base.OnDeath(killer);
		for (HydraHead i = HydraHead.left; i < HydraHead.numHeads; i++)
		{
			if (!this.heads[(int)i].dead)
			{
				this.heads[(int)i].Kill(killer);
			}
		}
		AudioHandler.instance.PlaySoundFromGO(base.gameObject, CombatSound.blistering_hydroid_death);
	}

	private void OnHeadDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
	{
	}

	private void OnHeadDeath(Entity entity, Entity killer)
	{
		BossHydraHead head = (BossHydraHead)entity;
		// The death animation plays on every peer; health loss, regeneration and body death happen
		// only on the host.
		this.entityAnimator.entityAnimator.SetTrigger(this.deathAnimations[(int)head.head]);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		if (this.isDead)
		{
			return;
		}
		// Removes 0.15 of relative health, clamped to 0–1; e.g. 0.6 relative drops to 0.45
		// relative, times maximum health.
		this.SetHealthSynced(Mathf.Clamp01(this.actualStats.relativeHealth - 0.15f) * this.actualStats.TotalMaxHealth(), killer);
		base.StartCoroutine(this.RegenerateHeadSometimeInTheFuture(head));
		// The body dies only when no head is alive; a single living head ends the check.
		for (HydraHead i = HydraHead.left; i < HydraHead.numHeads; i++)
		{
			if (!this.heads[(int)i].dead)
			{
				return;
			}
		}
		if (!this.isDead)
		{
			this.Kill(killer);
		}
	}

	private IEnumerator RegenerateHeadSometimeInTheFuture(BossHydraHead head)
	{
		yield return new WaitForSeconds(30f);
		// Nothing happens if the head was revived in the meantime or the body died. The revive
		// goes through the regenerateHead ability when the boss has one.
		if (head.dead)
		{
			if (!this.isDead)
			{
				BossAbilityHandler regenerate = base.GetAbility(BossAbility.regenerateHead);
				if (regenerate != null)
				{
					regenerate.Use(this, head);
				}
			}
		}
		yield break;
	}

	public void RegenerateHead(BossHydraHead head)
	{
		if (!head.dead)
		{
			return;
		}
		head.Revive(this, 0f);
		// The head's health is set to full max right after reviving.
		head.actualStatics.health = head.actualStatics.TotalMaxHealth(false);
		this.entityAnimator.entityAnimator.SetTrigger(this.regenAnimations[(int)head.head]);
	}

	public void SmashHead(BossHydraHead head, float duration)
	{
		base.StartCoroutine(this.SmashCoroutine(head, duration));
	}

	private IEnumerator SmashCoroutine(BossHydraHead head, float duration)
	{
		this.entityAnimator.entityAnimator.SetTrigger(this.smashAnimations[(int)head.head]);
		// Damage lands 0.85 s after the smash trigger.
		yield return new WaitForSeconds(0.85f);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			Vector3 hitPosition = head.transform.position;
			List<Entity> smashedEntities = this.threatHandler.GetEntities(delegate(Entity e)
			{
				// Targets are living, non-incapacitated, non-friendly entities known to the threat
				// handler, excluding heads, within 0.5 units of the head's position at impact.
				return !e.dead && !e.incapacitated && !this.IsFriendly(e) && !(e is BossHydraHead) && Vector2.Distance(hitPosition, e.transform.position) < 0.5f;
			});
			foreach (Entity smashed in smashedEntities)
			{
				GameEntity gameEntity = (GameEntity)smashed;
				// For example, level 10 deals 800 physical damage, then cripples and stuns.
				gameEntity.OnDamage(this, null, 80f * this.entityStats.level, DamageType.physical, false, true, null);
				gameEntity.actualStatics.AddNewStatusEffect(new SE_Crippled(gameEntity, this), false);
				gameEntity.actualStatics.AddNewStatusEffect(new SE_Stunned(gameEntity, this), false);
			}
		}
		// The head is exposed on every peer for duration seconds, then sealed again. It rises
		// afterwards only if both it and the body are alive.
		head.SetInvincible(false);
		head.canbeAttacked = true;
		yield return new WaitForSeconds(duration);
		head.SetInvincible(true);
		head.canbeAttacked = false;
		if (!head.dead)
		{
			if (!this.isDead)
			{
				this.entityAnimator.entityAnimator.SetTrigger(this.riseAnimations[(int)head.head]);
			}
		}
		yield break;
	}

	public void Spit(BossHydraHead head, GameEntity target)
	{
		base.StartCoroutine(this.SpitCoroutine(head, target));
	}

	private IEnumerator SpitCoroutine(BossHydraHead head, GameEntity target)
	{
		this.entityAnimator.entityAnimator.SetTrigger(this.shootAnimations[(int)head.head]);
		yield return new WaitForSeconds(0.1f);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			Projectile spit = Projectile.Spawn(this, ProjectileModel.corrosiveSmegma, head.transform.position, false);
			if (spit != null)
			{
				spit.FireProjectile(head, target, null, 0f);
			}
		}
		yield return new WaitForSeconds(1f);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			// Applied to the original target 1.1 s after the shoot trigger, independent of the
			// projectile. For example, level 5 passes 750.
			target.actualStatics.AddNewStatusEffect(new SE_XenoacidicDischarge(target, this, 150f * this.entityStats.level, 5f), false);
		}
		yield break;
	}

	public GameObject[] headTransforms;
	public GameObject headPrefab;
	private BossHydraHead[] heads;
	private bool hasActuallyDied;
	/// <summary>
	/// Trigger names per head, indexed by the HydraHead value.
	/// </summary>
	private readonly string[] deathAnimations = new string[]
	{
		"LDeath",
		"LMDeath",
		"RMDeath",
		"RDeath"
	};
	private readonly string[] regenAnimations = new string[]
	{
		"LRegen",
		"LMRegen",
		"RMRegen",
		"RRegen"
	};
	private readonly string[] shootAnimations = new string[]
	{
		"LShoot",
		"LMShoot",
		"RMShoot",
		"RShoot"
	};
	private readonly string[] smashAnimations = new string[]
	{
		"LSmash",
		"LMSmash",
		"RMSmash",
		"RSmash"
	};
	private readonly string[] riseAnimations = new string[]
	{
		"LRise",
		"LMRise",
		"RMRise",
		"RRise"
	};

}
