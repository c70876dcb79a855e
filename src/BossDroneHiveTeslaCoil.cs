/*
 * Destructible tesla coil part of the drone hive boss, one per coil position. Activation powers it
 * up with an effect and a sound and makes it invincible, so only unpowered coils can be damaged.
 * Its animator "health" integer follows its relative health on a 0–100 scale. The boss handles its
 * death through OnEntityDeath.
 */
using UnityEngine;

public class BossDroneHiveTeslaCoil : Enemy
{
	public int index
	{
		get
		{
			return this.coilIndex;
		}
	}

	public bool poweredUp
	{
		get
		{
			return this.isPoweredUp;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (this.entityAnimator != null)
		{
			// Starts at 100, matching full relative health.
			this.entityAnimator.entityAnimator.SetInteger("health", 100);
		}
		this.gameEntityType |= GameEntityType.boss;
		// Starts powered down, which leaves it attackable until the boss spawner overrides that.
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
		// The stored effect reference prevents a second effect or a repeated sound on repeated
		// Activate(true). Deactivation destroys the effect after 1 second.
		if (!activate && this.activationEffect != null)
		{
			EntityEffect.DestroyEffect(this.activationEffect, 1f);
			this.activationEffect = null;
		}
		else if (activate && this.activationEffect == null)
		{
			this.activationEffect = EntityEffect.Create(this, MonoSingleton<EffectContainer>.instance.droneHiveTeslaCoilActivationPrefab);
			AudioHandler.instance.PlaySoundFromGO(base.gameObject, CombatSound.drone_hive_tesla_powerup);
		}
		this.isPoweredUp = activate;
		this.isInvincible = activate;
		this.canbeAttacked = !activate;
		if (activate)
		{
			this.threatHandler.GenerateGlobalThreat(1f);
		}
	}

	public override void OnDamage(Entity attacker, Weapon wep, float damage, DamageType type, bool reflectedDamage = false, bool processAbsorbAndResist = true, Entity.Bullet bullet = null)
	{
		base.OnDamage(attacker, wep, damage, type, reflectedDamage, processAbsorbAndResist, bullet);
		if (this.entityAnimator != null)
		{
			// For example, relative health 0.374 gives 37, because the cast drops the fraction.
			int healthAnimVal = (int)(100f * this.actualStatics.relativeHealth);
			this.entityAnimator.entityAnimator.SetInteger("health", healthAnimVal);
		}
	}

	public override void OnDeath(Entity killer)
	{
		base.OnDeath(killer);
	}

	public static BossDroneHiveTeslaCoil Spawn(GameObject prefab, BossDroneHive parent, Transform spawnPosition, int id)
	{
		Vector3 position = spawnPosition.position;
		Room currentRoom = parent.currentRoom ?? MonoSingleton<IMap>.instance.GetRoom(parent.transform.position);
		BossDroneHiveTeslaCoil bossDroneHiveTeslaCoil = Enemy.Spawn(prefab, null, currentRoom, position, 0f, false, null, ushort.MaxValue, -1, null) as BossDroneHiveTeslaCoil;
		bossDroneHiveTeslaCoil.tintEntity.overrideRenderer = parent.tintEntity.mainRenderer;
		bossDroneHiveTeslaCoil.transform.parent = spawnPosition;
		bossDroneHiveTeslaCoil.transform.localPosition = Vector3.zero;
		bossDroneHiveTeslaCoil.coilIndex = id;
		// Indices 1 and 2 get a floor offset measured 0.01 below the spawn height; the other
		// indices are placed with SetPosition.
		if (id == 1 || id == 2)
		{
			bossDroneHiveTeslaCoil.floorOffset = currentRoom.CalculateFloorOffset(position.x, position.y - 0.01f, false, true);
		}
		else
		{
			bossDroneHiveTeslaCoil.SetPosition(bossDroneHiveTeslaCoil.transform.position, true);
		}
		parent.AddChildEntity(bossDroneHiveTeslaCoil);
		return bossDroneHiveTeslaCoil;
	}

	private int coilIndex;
	private bool isPoweredUp;
	private GameObject activationEffect;
}
