/*
 * Core part of the drone hive boss that takes hits on the boss's behalf. Each accepted hit is
 * forwarded to the boss, and the health the boss actually lost is reported back so it counts
 * toward the drone-spawn threshold. The core's own health mirrors the boss's relative health
 * through the boss's damage event. An extra trigger collider is kept placed relative to the boss's
 * bottom point.
 */
using UnityEngine;

public class BossDroneHiveCore : Enemy
{
	protected override void Awake()
	{
		base.Awake();
		this.gameEntityType |= GameEntityType.boss;
		this.SetIndependentAI(false);
	}

	protected override void Start()
	{
		base.Start();
		this.myTransform = base.transform;
		Transform bottomPointTransform = this.boss.bottomPointPosition;
		// The collider's center is the core's offset from the bottom point with y negated.
		// LateUpdate recomputes it each frame after movement.
		this.additionalTriggerCollider = base.gameObject.AddComponent<BoxCollider>();
		this.additionalTriggerCollider.isTrigger = true;
		this.additionalTriggerCollider.size = new Vector3(0.2f, 0.2f, 0.01f);
		this.additionalTriggerCollider.center = new Vector3(this.myTransform.position.x - bottomPointTransform.position.x, -(this.myTransform.position.y - bottomPointTransform.position.y), -0.1f);
	}

	protected override void Update()
	{
		base.Update();
		if (this.isDead)
		{
			return;
		}
		if (!this.isDead && this.aiHandler.state != EntityAI.State.idle && this.targetEntity != null)
		{
			this.threatHandler.RefreshEntity(this.targetEntity);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		Transform bottomPointTransform = this.boss.bottomPointPosition;
		this.additionalTriggerCollider.center = new Vector3(this.myTransform.position.x - bottomPointTransform.position.x, -(this.myTransform.position.y - bottomPointTransform.position.y), -1f);
	}

	public override void OnDamage(Entity attacker, Weapon wep, float damage, DamageType type, bool reflectedDamage = false, bool processAbsorbAndResist = true, Entity.Bullet bullet = null)
	{
		// Hits are dropped unless ToggleExhausted has opened the core, and also once the boss is
		// dead.
		if (!this.canbeAttacked || this.invincible || this.boss.dead)
		{
			return;
		}
		// Health is read before and after the forwarded hit, so the count reflects what the boss
		// really lost; for example, 1000 before and 940 after counts 60.
		float bossHealth = this.boss.actualStatics.health;
		// The boss is vulnerable only for this one call, and its hit effect is drawn on the core.
		this.boss.SetInvincible(false);
		this.boss.SetOverrideHitEffectTarget(this);
		this.boss.OnDamage(attacker, wep, damage, type, reflectedDamage, processAbsorbAndResist, bullet);
		this.boss.SetInvincible(true);
		float damageTaken = bossHealth - this.boss.actualStatics.health;
		if (damageTaken > 0f)
		{
			this.boss.OnTakeDamageViaExhaustionPoint(damageTaken);
		}
	}

	public override void OnDeath(Entity killer)
	{
		base.OnDeath(killer);
		Debug.Log(this + " LOL kuolin");
		if (this.collisionEntity.entityTriggerCollider != null)
		{
			this.collisionEntity.entityTriggerCollider.enabled = false;
		}
		if (this.additionalTriggerCollider != null)
		{
			this.additionalTriggerCollider.enabled = false;
		}
	}

	private void OnBossDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
	{
		// For example, a boss at 0.4 relative health and a core max of 500 set core health to 200.
		this.actualStats.health = this.boss.actualStatics.relativeHealth * this.actualStats.TotalMaxHealth(false);
	}

	public static BossDroneHiveCore Spawn(GameObject prefab, BossDroneHive parent, Transform spawnPosition)
	{
		Vector3 position = spawnPosition.position;
		// Falls back to the room at the spawn position when the parent has no room yet.
		Room currentRoom = parent.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(position);
		BossDroneHiveCore bossDroneHiveCore = Enemy.Spawn(prefab, null, currentRoom, position, 0f, false, null, ushort.MaxValue, -1, null) as BossDroneHiveCore;
		bossDroneHiveCore.tintEntity.overrideRenderer = parent.tintEntity.mainRenderer;
		// Parented to the anchor at zero local offset so it moves with the boss.
		bossDroneHiveCore.transform.parent = spawnPosition;
		bossDroneHiveCore.transform.localPosition = Vector3.zero;
		bossDroneHiveCore.boss = parent;
		parent.OnEntityDamage += bossDroneHiveCore.OnBossDamage;
		parent.AddChildEntity(bossDroneHiveCore);
		return bossDroneHiveCore;
	}

	private BossDroneHive boss;
	private BoxCollider additionalTriggerCollider;
	private Transform myTransform;
}
