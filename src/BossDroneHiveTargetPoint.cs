/*
 * Weak-spot part of the drone hive boss, one per coil index. It starts inactive, and the boss
 * activates it when its coil dies. While active it forwards hits to the boss, scaled by the share
 * of target points hit in the last 3 seconds. Its own health tracks the boss's relative health.
 */
using UnityEngine;

public class BossDroneHiveTargetPoint : Enemy
{
	public int index
	{
		get
		{
			return this.coilIndex;
		}
	}

	public bool wasDamagedRecently
	{
		get
		{
			return Time.time - this.lastDamageEvent < 3f;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.gameEntityType |= GameEntityType.boss;
		this.Activate(false);
		this.SetIndependentAI(false);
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

	public void Activate(bool activate)
	{
		// This is the inverse of the coil's Activate: an active point can be hit, while an active
		// coil cannot.
		this.isInvincible = !activate;
		this.canbeAttacked = activate;
		if (activate)
		{
			this.threatHandler.GenerateGlobalThreat(1f);
		}
	}

	public override void OnDamage(Entity attacker, Weapon wep, float damage, DamageType type, bool reflectedDamage = false, bool processAbsorbAndResist = true, Entity.Bullet bullet = null)
	{
		if (!this.canbeAttacked || this.invincible || this.boss.dead)
		{
			return;
		}
		// Stamped before forwarding, so this point counts itself in
		// GetTargetPointDamageMultiplier. With 4 points and only this one recent, a hit of 100
		// reaches the boss as 25.
		this.lastDamageEvent = Time.time;
		this.boss.SetInvincible(false);
		this.boss.SetOverrideHitEffectTarget(this);
		this.boss.OnDamage(attacker, wep, this.boss.GetTargetPointDamageMultiplier() * damage, type, reflectedDamage, processAbsorbAndResist, bullet);
		this.boss.SetInvincible(true);
	}

	private void OnBossDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
	{
		this.actualStats.health = this.boss.actualStatics.relativeHealth * this.actualStats.TotalMaxHealth(false);
	}

	public static BossDroneHiveTargetPoint Spawn(GameObject prefab, BossDroneHive parent, Transform spawnPosition, int id)
	{
		Vector3 position = spawnPosition.position;
		// Falls back to the room at the parent's position.
		Room currentRoom = parent.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(parent.transform.position);
		BossDroneHiveTargetPoint bossDroneHiveTargetPoint = Enemy.Spawn(prefab, null, currentRoom, position, 0f, false, null, ushort.MaxValue, -1, null) as BossDroneHiveTargetPoint;
		bossDroneHiveTargetPoint.tintEntity.overrideRenderer = parent.tintEntity.mainRenderer;
		bossDroneHiveTargetPoint.transform.parent = spawnPosition;
		bossDroneHiveTargetPoint.transform.localPosition = Vector3.zero;
		bossDroneHiveTargetPoint.coilIndex = id;
		bossDroneHiveTargetPoint.boss = parent;
		// Indices 1 and 2 get a floor offset measured just below the spawn height; the other
		// indices are placed with SetPosition.
		if (id == 1 || id == 2)
		{
			bossDroneHiveTargetPoint.floorOffset = currentRoom.CalculateFloorOffset(position.x, position.y - 0.005f, false, true);
		}
		else
		{
			bossDroneHiveTargetPoint.SetPosition(bossDroneHiveTargetPoint.transform.position, true);
		}
		parent.OnEntityDamage += bossDroneHiveTargetPoint.OnBossDamage;
		parent.AddChildEntity(bossDroneHiveTargetPoint);
		return bossDroneHiveTargetPoint;
	}

	private int coilIndex;
	private float lastDamageEvent;
	private BossDroneHive boss;
}
