/*
 * Drone hive boss whose body cannot be hit directly. Awake spawns a core and, for each coil
 * position, a tesla coil and a target point that share an index. Damage reaches the body only
 * through parts that forward hits to it: the core while ToggleExhausted has opened it, and target
 * points once their coil is dead. SetActiveTeslaCoil powers one coil at a time. Damage taken
 * through the core counts toward a threshold set in Start; reaching it makes ableToSpawnDrones
 * report false for 16 seconds. OnDeath kills every remaining part.
 */
using System;
using UnityEngine;

public class BossDroneHive : Boss
{
	public BossDroneHiveCore core
	{
		get
		{
			return this.droneHiveCore;
		}
	}

	public int activeTeslaCoilIndex
	{
		get
		{
			return this.currentTeslaCoilIndex;
		}
	}

	/// <summary>
	/// droneSpawnInabilityEnds starts at 0, so this is true from the start until the first lockout.
	/// </summary>
	public bool ableToSpawnDrones
	{
		get
		{
			return Time.time >= this.droneSpawnInabilityEnds;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.hasOutline = false;
		this.meleeOverrideTargetPosition = this.bottomPointPosition;

		// Coils and target points are built only when both prefabs are set. Index i links a coil
		// to its target point, which is how OnCoilDeath finds the point for a dead coil.
		if (this.teslaCoilPrefab != null && this.teslaCoilTargetPointPrefab != null)
		{
			this.teslaCoils = new BossDroneHiveTeslaCoil[this.teslaCoilPositions.Length];
			this.targetPoints = new BossDroneHiveTargetPoint[this.teslaCoilPositions.Length];
			for (int i = 0; i < this.teslaCoilPositions.Length; i++)
			{
				BossDroneHiveTeslaCoil newCoil = BossDroneHiveTeslaCoil.Spawn(this.teslaCoilPrefab, this, this.teslaCoilPositions[i], i);
				newCoil.OnEntityDeath += new Entity.OnEntityDeathCB(this.OnCoilDeath);
				// Coils start out of reach; OnAIStateChange makes them attackable on aggro.
				newCoil.canbeAttacked = false;
				this.teslaCoils[i] = newCoil;
				BossDroneHiveTargetPoint newPoint = BossDroneHiveTargetPoint.Spawn(this.teslaCoilTargetPointPrefab, this, this.teslaCoilPositions[i], i);
				newPoint.canbeAttacked = false;
				newPoint.SetInvincible(true);
				this.targetPoints[i] = newPoint;
				// The renderer array may be shorter than the coil list; missing or null entries
				// get no outline override.
				if (this.targetPointRenderers.Length > i && this.targetPointRenderers[i] != null)
				{
					this.targetPoints[i].outline.AddOverrideRenderer(this.targetPointRenderers[i]);
				}
			}
		}

		// Core spawn
		if (this.corePrefab != null)
		{
			this.droneHiveCore = BossDroneHiveCore.Spawn(this.corePrefab, this, this.corePosition);
			this.droneHiveCore.canbeAttacked = false;
			this.droneHiveCore.SetInvincible(true);
			this.droneHiveCore.meleeOverrideTargetPosition = this.bottomPointPosition;
			Renderer[] topRendererObjects = this.topRenderers;
			for (int j = 0; j < topRendererObjects.Length; j++)
			{
				Renderer renderer = topRendererObjects[j];
				if (renderer != null)
				{
					this.droneHiveCore.outline.AddOverrideRenderer(renderer);
				}
			}
		}

		// The core and target points lift this invincibility only for the duration of a forwarded
		// hit.
		this.isInvincible = true;
		this.canbeAttacked = false;
	}

	protected override void Start()
	{
		base.Start();
		int playerCount = MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
		// With level 2 and a scaler result of 1.5: 13 × (125 + 2×1.5×8 + 2×50) = 13 × 249 = 3237,
		// and two players then make it 3237 × 0.44 ≈ 1424.
		this.droneSpawnEndDamage = 13f * (125f + this.entityStats.level * base.EnemyStatScaler(this.entityStats.level, 3f) * 8f + this.entityStats.level * 50f);
		// Smaller crews need less damage. Six or more use 0.82, and a count of 0 or less keeps the
		// full value.
		if (playerCount == 1)
		{
			this.droneSpawnEndDamage *= 0.3f;
		}
		else if (playerCount == 2)
		{
			this.droneSpawnEndDamage *= 0.44f;
		}
		else if (playerCount == 3)
		{
			this.droneSpawnEndDamage *= 0.5f;
		}
		else if (playerCount == 4)
		{
			this.droneSpawnEndDamage *= 0.6f;
		}
		else if (playerCount == 5)
		{
			this.droneSpawnEndDamage *= 0.7f;
		}
		else if (playerCount >= 6)
		{
			this.droneSpawnEndDamage *= 0.82f;
		}
	}

	public GameObject GetRandomDronePrefab()
	{
		// Int Random.Range excludes the upper bound, so every prefab can be picked. Returns null
		// when the array is empty.
		if (this.dronePrefabs.Length != 0)
		{
			return this.dronePrefabs[UnityEngine.Random.Range(0, this.dronePrefabs.Length)];
		}
		return null;
	}

	/// <summary>
	/// Opening the hatch makes the core attackable and vulnerable and turns off the bar's
	/// showWhenInvincible flag. Closing it reverses both.
	/// </summary>
	public void ToggleExhausted(bool exhausted)
	{
		if (this.entityAnimator != null)
		{
			this.entityAnimator.SetSpecialState(BossAnimator.SpecialState.exhausted, exhausted);
		}
		AudioHandler.instance.PlaySoundFromGO(base.gameObject, exhausted ? CombatSound.drone_hive_open_hatch : CombatSound.drone_hive_close_hatch);
		if (this.barHandler != null)
		{
			this.barHandler.showWhenInvincible = !exhausted;
		}
		this.core.canbeAttacked = exhausted;
		this.core.SetInvincible(!exhausted);
		this.core.threat.GenerateGlobalThreat(1f);
		this.isExhausted = exhausted;
	}

	/// <summary>
	/// Damage accumulates only while drones can spawn, so hits during the lockout are not carried
	/// over. Reaching the threshold starts the 16 s lockout and resets the counter.
	/// </summary>
	public void OnTakeDamageViaExhaustionPoint(float amount)
	{
		if (!this.ableToSpawnDrones)
		{
			return;
		}
		this.damageTakenSinceExhaustion += amount;
		if (this.damageTakenSinceExhaustion >= this.droneSpawnEndDamage)
		{
			this.droneSpawnInabilityEnds = Time.time + DroneSpawnInabilityPeriod;
			this.damageTakenSinceExhaustion = 0f;
		}
	}

	public override void OnAIStateChange(EntityAI.State state)
	{
		base.OnAIStateChange(state);
		// Reasserted after the base handler on every state change, so the body stays unhittable
		// whatever the base sets.
		this.isInvincible = true;
		this.canbeAttacked = false;
		if (state == EntityAI.State.aggro)
		{
			this.droneHiveCore.threat.GenerateGlobalThreat(1f);
			for (int i = 0; i < this.teslaCoils.Length; i++)
			{
				this.teslaCoils[i].canbeAttacked = true;
				this.teslaCoils[i].threat.GenerateGlobalThreat(1f);
			}
			if (this.droneHiveCore.HealthBar != null && this.droneHiveCore.HealthBar.panicBar != null)
			{
				this.droneHiveCore.HealthBar.panicBar.offset = new Vector3(0f, -0.5f, -5f);
			}
		}
	}

	public override void OnDeath(Entity killer)
	{
		// The active coil is powered down first, so its activation effect is destroyed before the
		// parts are killed.
		if (this.currentTeslaCoilIndex != -1)
		{
			this.teslaCoils[this.currentTeslaCoilIndex].Activate(false);
		}
		base.OnDeath(killer);
		// Parts may already be dead. Each one still alive is killed with the boss's killer.
		if (!this.droneHiveCore.dead)
		{
			this.droneHiveCore.Kill(killer);
		}
		for (int i = 0; i < this.teslaCoils.Length; i++)
		{
			if (!this.teslaCoils[i].dead)
			{
				this.teslaCoils[i].Kill(killer);
			}
			if (this.entityAnimator != null)
			{
				// Animator weakspot flags are numbered from 1, while coil indices start at 0.
				this.entityAnimator.entityAnimator.SetBool("weakspot" + (i + 1), false);
			}
		}
		for (int j = 0; j < this.targetPoints.Length; j++)
		{
			if (!this.targetPoints[j].dead)
			{
				this.targetPoints[j].Kill(killer);
			}
		}
	}

	private void OnCoilDeath(Entity entity, Entity killer)
	{
		// Ignored once the boss counts as dead, so no explosion or weak spot follows.
		if (this.isDead)
		{
			return;
		}
		BossDroneHiveTeslaCoil coil = (BossDroneHiveTeslaCoil)entity;
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(this, coil.transform.position, ExplosionDamageSpot.feet, ExplosionType.explosion3, 0f, 0f, DamageType.physical, 0f, 0f, false, false, false);
		coil.Deactivate(0f, true);
		// A dead coil exposes the target point at the same index: the point is registered as a
		// room threat and, when an animator exists, activated with its weakspot flag raised.
		BossDroneHiveTargetPoint targetPoint = this.targetPoints[coil.index];
		targetPoint.currentRoom.RegisterThreatEntity(targetPoint, true);
		if (this.entityAnimator != null)
		{
			this.targetPoints[coil.index].Activate(true);
			this.entityAnimator.entityAnimator.SetBool("weakspot" + (coil.index + 1), true);
		}
	}

	public float GetTargetPointDamageMultiplier()
	{
		// Fraction of target points hit in the last 3 seconds; for example, 2 of 4 gives 0.5. The
		// forwarding point has just stamped its hit time, so during a forwarded hit the result is
		// at least 1/Length.
		int damagedPoints = 0;
		for (int i = 0; i < this.targetPoints.Length; i++)
		{
			if (this.targetPoints[i].wasDamagedRecently)
			{
				damagedPoints++;
			}
		}
		return (float)damagedPoints / (float)this.targetPoints.Length;
	}

	public void SetActiveTeslaCoil(int index)
	{
		// -1 means no coil has been made active yet.
		if (this.currentTeslaCoilIndex != -1)
		{
			this.teslaCoils[this.currentTeslaCoilIndex].Activate(false);
			this.targetPoints[this.currentTeslaCoilIndex].Activate(false);
			if (this.entityAnimator != null)
			{
				this.entityAnimator.entityAnimator.SetBool("weakspot" + (this.currentTeslaCoilIndex + 1), false);
			}
		}
		this.currentTeslaCoilIndex = index;
		this.teslaCoils[this.currentTeslaCoilIndex].Activate(true);
		// If the newly active coil is already dead, its target point is exposed again after the
		// deactivation pass above.
		if (this.entityAnimator != null && this.teslaCoils[this.currentTeslaCoilIndex].dead)
		{
			this.targetPoints[this.currentTeslaCoilIndex].Activate(true);
			this.entityAnimator.entityAnimator.SetBool("weakspot" + (this.currentTeslaCoilIndex + 1), true);
		}
	}

	/// <summary>
	/// Seconds during which ableToSpawnDrones stays false after the damage threshold is reached.
	/// </summary>
	private const float DroneSpawnInabilityPeriod = 16f;
	public Transform[] droneSpawnPositions;
	public Transform[] teslaCoilPositions;
	public Transform corePosition;
	public Transform bottomPointPosition;
	public GameObject[] dronePrefabs;
	public GameObject teslaCoilPrefab;
	public GameObject teslaCoilTargetPointPrefab;
	public GameObject corePrefab;
	public Renderer[] topRenderers;
	public Renderer[] targetPointRenderers;
	private BossDroneHiveTeslaCoil[] teslaCoils;
	private BossDroneHiveTargetPoint[] targetPoints;
	private BossDroneHiveCore droneHiveCore;
	private int currentTeslaCoilIndex = -1;
	private bool isExhausted;
	/// <summary>
	/// Core damage needed to trigger the lockout; set once in Start from level and crew size.
	/// </summary>
	private float droneSpawnEndDamage;
	private float damageTakenSinceExhaustion;
	private float droneSpawnInabilityEnds;
}
