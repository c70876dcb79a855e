/*
 * Turns an enemy into a spawner of sub-entities picked at random from subEntityPrefabs, in one of
 * two modes. In time mode a countdown starts when the AI leaves idle. Once spawnThreshold seconds
 * pass, the spawner spawns one sub-entity and is then killed. In health mode it starts at a third
 * of its health and regenerates while active. Each time OnHeal sees the threshold reached it
 * spawns one, up to a cap set by crew size, then resets and repeats. The AI callbacks, the
 * per-frame Update and the two spawn coroutines share spawningEntity, isInvincible and
 * spawnedEntities.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemySpawner : Enemy {
	public EnemySpawnMethod spawnMethod = EnemySpawnMethod.time;
	public GameEntity[] subEntityPrefabs;
	public Transform spawnPosition;
	/// <summary>
	/// True while a spawn is building up: set when the AI leaves idle, cleared by idle or when a
	/// spawn starts.
	/// </summary>
	bool spawningEntity;
	float entitySpawnStarted;
	/// <summary>
	/// Seconds of non-idle time in time mode; in health mode OnHeal compares the same field against
	/// relativeHealth.
	/// </summary>
	public float spawnThreshold = 15f;
	int maxSpawnedEntities;
	List<Entity> spawnedEntities;

	public EnemySpawner() {
	}

	protected override void Start() {
		base.Start();
		// The spawn cap depends on crew size: 4 or fewer gives 2, 5 or 6 gives 3, and more gives
		// 4.
		int partySize = MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
		if (partySize <= 4)
			maxSpawnedEntities = 2;
		else if (partySize <= 6)
			maxSpawnedEntities = 3;
		else
			maxSpawnedEntities = 4;
		spawnedEntities = new List<Entity>();

		Initialize();
	}

	void Initialize() {
		if (spawnPosition == null)
			spawnPosition = transform;

		if (spawnMethod == EnemySpawnMethod.health) {
			// Health mode restarts from one third of max health, both at start and after each
			// non-lethal spawn, so the animator's health value is set to the matching 33.
			actualStatics.health = 1f / 3f * actualStatics.TotalMaxHealth(false);
			if (entityAnimator != null)
				entityAnimator.entityAnimator.SetInteger("health", 33);
		}
	}

	protected override void Update() {
		base.Update();
		if (!spawningEntity || isDead)
			return;

		if (spawnMethod == EnemySpawnMethod.health) {
			if (!GetState(Entity.State.incapacitated) && !isIncapacitated) {
				// Regenerates 5% of max health per second, scaled by deltaTime; each heal goes
				// through OnHeal, which decides when to spawn.
				OnHeal(null, 0.05f * actualStatics.TotalMaxHealth(false) * Time.deltaTime, false, false, false);
			}
		} else if (spawnMethod == EnemySpawnMethod.time) {
			// The timer counts from the last non-idle AI state change; e.g. with the default 15, a
			// spawner engaged at time 100 spawns at 115.
			float holdTime = NetTime.time - entitySpawnStarted;
			if (holdTime >= spawnThreshold) {
				if (entityAnimator != null)
					entityAnimator.TriggerSpecialAction(1);
				// Cleared and made invincible before the coroutine starts, so this branch runs
				// only once while the coroutine's 1.5 s of waits pass.
				spawningEntity = false;
				isInvincible = true;

				StartCoroutine(KillMeAndSpawnTheSubEntity());
			}
		}
	}

	public override void OnAIStateChange(EntityAI.State state) {
		base.OnAIStateChange(state);

		// Every non-idle state change restarts the timer, so switching between active states
		// delays a time-mode spawn.
		if (state != EntityAI.State.idle && !invincible) {
			spawningEntity = true;
			entitySpawnStarted = NetTime.time;
		} else if (state == EntityAI.State.idle) {
			spawningEntity = false;
		}
	}

	public override void OnDeath(Entity killer) {
		if (entityAnimator != null && !invincible && spawnMethod == EnemySpawnMethod.health)
			entityAnimator.entityAnimator.SetInteger("health", 0);
		base.OnDeath(killer);
	}

	public override void OnDamage(Entity attacker, Weapon wep, float damage, DamageType type, bool reflectedDamage = false,
		bool processAbsorbAndResistances = true, Entity.Bullet bullet = null) {
		base.OnDamage(attacker, wep, damage, type, reflectedDamage, processAbsorbAndResistances, bullet);
		if (spawnMethod != EnemySpawnMethod.health)
			return;

		if (entityAnimator != null)
			entityAnimator.entityAnimator.SetInteger("health", (int)(100f * actualStatics.relativeHealth));
	}

	public override void OnHeal(Entity healer, float healAmount, bool healFromPills = false, bool healFromConsumable = false, bool healFromLeech = false) {
		base.OnHeal(healer, healAmount, false, false, false);
		if (spawnMethod != EnemySpawnMethod.health)
			return;

		float currentHealth = actualStatics.relativeHealth;
		// Capped at 99 so that the animator's 100 is only reached when a spawn triggers below.
		if (entityAnimator != null)
			entityAnimator.entityAnimator.SetInteger("health", Mathf.Min(99, (int)(100f * currentHealth)));

		// Only health mode checks the cap; spawnedEntities shrinks as sub-entities die, which
		// frees slots again.
		if (currentHealth >= spawnThreshold && spawnedEntities.Count < maxSpawnedEntities) {
			if (entityAnimator != null)
				entityAnimator.entityAnimator.SetInteger("health", 100);

			spawningEntity = false;
			isInvincible = true;

			StartCoroutine(DontKillMeAndSpawnTheSubEntity());
		}
	}

	IEnumerator KillMeAndSpawnTheSubEntity() {
		yield return new WaitForSeconds(1f);

		// Spawn and kill sit in separate try blocks, so a failed spawn is logged and the spawner
		// is still killed.
		try {
			SpawnSubEntity();
		} catch (Exception ex) {
			Debug.LogError("EnemySpawner broke! " + ex.Message);
		}
		yield return new WaitForSeconds(0.5f);

		try {

			if (spawnRoom != null)
			spawnRoom.randomEvent.WaitAnotherFrame();
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				Kill(this);
			}
		}catch (Exception ex) {
			Debug.LogError("EnemySpawner broke! " + ex.Message);
		}
		yield return null;
	}

	IEnumerator DontKillMeAndSpawnTheSubEntity() {
		yield return new WaitForSeconds(1f);

		SpawnSubEntity();
		yield return new WaitForSeconds(0.5f);

		// Invincibility lifts and spawning resumes whatever the AI state, and Initialize drops
		// health back to a third, which starts the next cycle.
		isInvincible = false;
		spawningEntity = true;
		Initialize();

		yield return null;
	}

	private void SpawnSubEntity() {
		// The animation plays on every peer; only the non-client side goes on to create the
		// entity.
		if (entityAnimator != null)
			entityAnimator.TriggerSpecialAction(1);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;

		if (subEntityPrefabs.Length == 0)
			return;

		float floorOffset = this.floorOffset;
		Vector3 position = spawnPosition.position;
		// The seed is read before Random.Range picks the prefab, and the host sends it with its
		// spawn message.
		int seed = UnityEngine.Random.seed;
		position.y += 0.15f;

		GameEntity gameEntity = Enemy.Spawn(subEntityPrefabs[UnityEngine.Random.Range(0, subEntityPrefabs.Length)].gameObject,
			null, room, position, floorOffset, false, null, SyncManager.InvalidNetworkID, -1, null) as GameEntity;
		room.randomEvent.AddEntity(gameEntity);
		gameEntity.disabled = false;
		gameEntity.rigidbody.isKinematic = false;

		gameEntity.ForceRoomUpdate(null);
		gameEntity.collisionEntity.ForceUpdate();

		gameEntity.AddType(GameEntityType.subEntity);

		var enemy = gameEntity as Enemy;
		// Sub-entities that are enemies are tied to this room and give no loot or XP on death.
		if (enemy != null) {
			enemy.spawnRoom = this.room;
			enemy.SetSpawnLootOnDeath(false);
			enemy.SetRewardsXpOnDeath(false);
		}

		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
			ModelInfo modelInfo = gameEntity.GetComponent<ModelInfo>();
			HostSend.EntitySync.SpawnEnemy(modelInfo.modelName, gameEntity.id, position, floorOffset, seed, null, NetEntity.SpawnFlags.none);
		}

		//* Removing the subentity from list if it dies
		room.RegisterThreatEntity(gameEntity, true);
		// Tracked so that health mode can count live sub-entities against maxSpawnedEntities.
		spawnedEntities.Add(gameEntity);
		gameEntity.OnEntityDeath += OnSubentityDeath;
	}

	/// <summary>
	/// Frees a slot under the cap when a tracked sub-entity dies.
	/// </summary>
	void OnSubentityDeath(Entity entity, Entity killer) {
		if (spawnedEntities.Contains(entity))
			spawnedEntities.Remove(entity);
	}
}
