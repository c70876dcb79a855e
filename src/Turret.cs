/*
 * Turret entity, either deployed by an owner through Spawn or placed on its own through
 * SpawnShipTurret. Awake tags it as a turret, and also as an enemy unless a crew member owns it.
 * It counts as rotative when a barrel object is assigned. Start records the barrel's idle angle
 * and installs the threat condition. Update then slerps the barrel toward the angle given by
 * SetTargetRotation or RotateTowards. AI state changes open or close the cover and set the turning
 * speed. The spawn methods build a turret from a model name, stats, a weapon and an AI profile.
 */
using System;
using System.Linq;

using UnityEngine;

public class Turret : GameEntity
{
	public float baseRotationSpeed = 40f;
	public Animator coverAnimator;
	public GameObject barrel, cursorObject;

	private bool hasBeenActivated;
	private bool isRotative;

	private bool isOnWallorSomeOtherSpecialplace;

	public bool isActivated
	{
		get { return hasBeenActivated; }
	}

	public bool rotative
	{
		get
		{
			return isRotative;
		}
	}

	public bool isOnWall
	{
		get { return isOnWallorSomeOtherSpecialplace; }
		set { isOnWallorSomeOtherSpecialplace = value; }
	}

	public float idleRotation
	{
		get { return initialRotation; }
	}

	public float targetAngle
	{
		get { return targetAngleInDegrees; }
	}

	public override bool isRotativeTurret
	{
		get
		{
			return IsType(GameEntityType.turret) && isRotative;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// The flags are OR'd in, so types set by base.Awake are kept.
		gameEntityType |= GameEntityType.turret;

		// Awake runs inside Instantiate, before Spawn assigns the owner. Spawned turrets therefore
		// get the enemy flag here, and Spawn removes it again for crew-member owners.
		if (ownerEntity == null || !ownerEntity.IsType(GameEntityType.crewMember))
		{
			gameEntityType |= GameEntityType.enemy;
		}

		isRotative = barrel != null;

	}

	protected override void Start()
	{
		base.Start();

		if (isRotative)
		{
			barrelTransform = barrel.transform;

			initialRotation = barrelTransform.rotation.eulerAngles.z;

			startRotation = barrelTransform.rotation;
			targetRotation = startRotation;
			// A progress of 1 means no turn is pending until SetTargetRotation resets it.
			rotationProgress = 1f;
		}

		// A target qualifies only if all of these hold. It is alive, not incapacitated and
		// targetable. For a rotative wall turret, it is in the same room. It is visible. It either
		// has aggroed us and still does, or it is unfriendly and within aggro range. The turret
		// also needs a weapon, the target must be inside the weapon's total range, and the line of
		// sight must be clear.
		threat.SetCondition((Entity e) => 
			(!e.dead && !e.incapacitated) && e.targetable
			&& (!isRotative || !isOnWallorSomeOtherSpecialplace || room == e.currentRoom)
			&& CanOurEntitySee(e) && (threat.HasAggroedUs(e) && threat.IsStillAggroing(e) || (!IsFriendly(e) && IsWithinAggroRange(e)))
			&& weapon != null && Vector2.Distance(e.transform.position, transform.position) < actualStatics.TotalRange(weapon.actualStats) && IsLineOfSightClear(e, true));

		if (ownerEntity != null)
		{
			// Owned turrets start in the owner's current AI state.
			aiHandler.SetState(ownerEntity.ai.state);
		}

		if (!isOnWallorSomeOtherSpecialplace)
		{
			transform.rotation = Quaternion.identity;
		}
	}

	protected override void Update()
	{
		base.Update();

		if (!isDead && isRotative && hasStarted)
		{
			ProcessTurretRotation();
		}

		// Turrets not on a wall are reset to identity every frame, so only the barrel turns.
		if (!isDead && !isOnWallorSomeOtherSpecialplace)
		{
			transform.rotation = Quaternion.identity;
		}
	}

	public float EnemyStatScaler(int level, float stat)
	{
		// Growth is small at low levels. At level 1 the log term is 0, giving about stat. At level
		// 4 with stat 10: 1 × 10 × log40(4) ≈ 3.76, plus (4/28000) × (160/3) ≈ 0.008, plus 10, for
		// about 13.77.
		return Mathf.Sqrt(level / 4f) * stat * Mathf.Log(level, 40f) + (level / 28000f) * ((stat * level * level) / 3) + stat;
	}

	public override void ScaleStats()
	{
		// Only the six primary attributes are scaled. Base HP, minimum level, XP value and name
		// pass through unchanged.
		stats.SetPrimaryStats(
			EnemyStatScaler(stats.level, stats.strength),
			EnemyStatScaler(stats.level, stats.agility),
			EnemyStatScaler(stats.level, stats.speed),
			EnemyStatScaler(stats.level, stats.stamina),
			EnemyStatScaler(stats.level, stats.intelligence),
			EnemyStatScaler(stats.level, stats.willpower),
			stats.baseHP,
			stats.minLevel,
			stats.minXPGainedByKilling,
			stats.entityName);
	}

	public override bool IsFriendly(Entity other)
	{
		// An ownerless turret in a ship event judges friendliness by whether the other entity is
		// friendly towards the player.
		if (ownerEntity == null && GameManager.instance.shipEventSet)
		{
			return other.IsFriendlyTowardsPlayer();
		}

		return base.IsFriendly(other);
	}

	public override void OnDeath(Entity killer)
	{
		base.OnDeath(killer);

		GameObject deathEffect = (GameObject)Instantiate(EffectContainer.instance.droneDeathPrefab, this.transform.position, Quaternion.identity);
		// Parenting ties the death effect to the turret's transform.
		deathEffect.transform.parent = this.transform;

		Activate(false);
	}

	public override void OnAIStateChange(EntityAI.State state)
	{
		base.OnAIStateChange(state);

		// The cover is open only in the aggro state. Activate ignores repeated values, so the
		// animator only receives changes.
		Activate(state == EntityAI.State.aggro);

		// initialRotation is valid only after Start, hence the hasStarted check.
		if (state == EntityAI.State.idle && hasStarted)
		{
			SetTargetRotation(initialRotation);
		}

		// With the default base speed, idle turns at 12 degrees per second and every other state
		// at 100.
		rotationSpeed = (state == EntityAI.State.idle ? 0.3f : 2.5f) * baseRotationSpeed;
	}

	public void Activate(bool active)
	{
		if (active == hasBeenActivated)
		{
			return;
		}
		hasBeenActivated = active;
		if (coverAnimator != null)
		{
			coverAnimator.SetBool("activate", active);
		}
	}

	private Transform barrelTransform;
	private float rotationSpeed;
	private float initialRotation;

	private float rotationDistance;
	private float rotationProgress;
	private Quaternion startRotation, targetRotation;

	public void RotateTowards(Vector2 position)
	{
		Vector2 dir = position - (Vector2)barrelTransform.position;
		// Atan2 measures from +x, and subtracting 90 makes 0 point along +y. A target straight to
		// the right gives -90.
		SetTargetRotation(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
	}

	public bool reachedTargetRotation
	{
		get
		{
			// Non-rotative turrets and finished turns always count as reached. Otherwise the
			// barrel must be within 5 degrees of the target.
			if (!isRotative || rotationProgress >= 1f)
			{
				return true;
			}

			return Mathf.Abs(Mathf.DeltaAngle(barrelTransform.rotation.eulerAngles.z, targetRotation.eulerAngles.z)) < 5f;
		}
	}

	private float targetAngleInDegrees;

	public void SetTargetRotation(float deg)
	{
		if (!isRotative) return;

		targetAngleInDegrees = deg;

		// Starting from the barrel's current rotation lets a new target taken mid-turn continue
		// from where the barrel is.
		startRotation = barrelTransform != null ? barrelTransform.rotation : Quaternion.identity;
		targetRotation = Quaternion.Euler(0f, 0f, deg);

		// This is the shortest angular gap. From 350 to 10 degrees it is 20.
		rotationDistance = Mathf.Abs(Mathf.DeltaAngle(startRotation.eulerAngles.z, deg));
		rotationProgress = 0f;
	}

	private void ProcessTurretRotation()
	{
		if (rotationProgress >= 1f)
		{
			return;
		}

		// A zero gap finishes at once, which avoids dividing by zero.
		if (rotationDistance == 0)
		{
			rotationProgress = 1f;
		}
		else
		{
			// Progress grows at rotationSpeed degrees per second over the gap. A 90-degree turn at
			// 100 degrees per second takes about 0.9 s.
			rotationProgress += Time.deltaTime * rotationSpeed / rotationDistance;
			rotationProgress = Mathf.Clamp01(rotationProgress);
		}

		barrelTransform.rotation = Quaternion.Slerp(startRotation, targetRotation, rotationProgress);
	}

	public static Turret Spawn(string modelName, GameEntity owner, ushort entityID = ushort.MaxValue)
	{
		GameObject model = EntityModelManager.instance.GetModel(modelName);
		if (model == null)
		{
			Debug.LogError("Can't spawn turret '" + modelName + "', model not found");
			return null;
		}

		Vector3 startPos = owner.transform.position;

		GameObject newTurretObj = (GameObject)Instantiate(model, startPos, Quaternion.identity);
		if (newTurretObj == null)
		{
			return null;
		}

		Turret newTurret = newTurretObj.GetComponent<Turret>();
		
		SyncManager.instance.AddSyncObject(newTurret, entityID);

		// Main stuff
		newTurret.name = modelName + " (" + owner.stats.entityName + ")";
		newTurret.owner = owner;

		// This undoes the enemy flag that Awake added before the owner was known.
		if(owner.IsType(GameEntityType.crewMember))
			newTurret.gameEntityType &= ~GameEntityType.enemy;

		newTurret.floorOffset = owner.floorOffset;
		newTurret.disabled = false;

		//TURRET STATS
		newTurret.SetStats(EnemyStatHandler.instance.GetEntityStats(newTurret.GetComponent<ModelInfo>().modelName));
		newTurret.stats.level = owner.stats.level;
		newTurret.stats.SetName(newTurret.stats.entityName + " (" + owner.stats.entityName + ")");
		newTurret.ScaleStats();
		newTurret.CreateActualStats();

		// When the stats name no weapon, the "Fist Melee Attack" model is used. The weapon is
		// equipped only if the created item really is a weapon.
		InventoryItem invWeapon = InventoryManager.instance.CreateRandomFromModel(!String.IsNullOrEmpty(newTurret.stats.weaponName) ? newTurret.stats.weaponName : "Fist Melee Attack", newTurret.stats.level, new QualityTable(ItemQuality.uncommon), false, false, true, true);
		if (invWeapon != null && invWeapon.type == InventoryItem.Type.weapon)
		{
			InventoryWeaponItem invWeaponItem = (InventoryWeaponItem)invWeapon;
			Weapon wep = newTurret.AddWeapon(invWeaponItem);
			newTurret.SetCurrentWeapon(wep);
		}
		else
		{
			Debug.LogWarning("Turret " + newTurret + " has no weapon template defined!");
		}

		// Different from regular mobility/intelligence tool.
		// Turrets need to be fixed as tools are not shown in turrets, but they won't degrade!
		newTurret.SetArmor(InventoryArmorItem.empty);
		newTurret.SetHelmet(InventoryHelmetItem.empty);
		newTurret.SetTool(InventoryToolItem.empty);

		if (newTurret.stats.abilities.Length > 0)
		{
			// Each ability type becomes an EnemyAbilityHandler, and null results are skipped.
			foreach (Type ability in newTurret.stats.abilities)
			{
				EnemyAbilityHandler newAbility = EnemyAbilityHandler.Create(ability, newTurret);
				if (newAbility != null)
				{
					newTurret.AddToolUsage(newAbility);
				}
			}
		}

		EntityAIProfile EAI = EntityAIProfileManager.instance.GetProfile(newTurret.stats.aiProfile, null);
		newTurret.ai.SetProfile(EAI);

		// Only an ownerless turret starts idle and independent. Owned turrets take the owner's
		// state in Start.
		newTurret.independentAI = (owner == null);

		if (newTurret.independentAI)
		{
			newTurret.ai.SetState(EntityAI.State.idle);
		}

		if (owner != null)
		{
			owner.AddChildEntity(newTurret);
		}

		// The deploy effect sits 0.1 above the turret and 1 back in z, and is parented to the
		// turret.
		GameObject deployEffect = EffectContainer.instance.SpawnEffect("turretSpawnEffect", owner.currentRoom);
		deployEffect.transform.position = newTurret.gameObject.transform.position + new Vector3(0f, 0.1f, -1f);
		deployEffect.transform.parent = newTurret.gameObject.transform;
		AudioHandler.instance.PlaySoundFromGO(deployEffect, CombatSound.engi_deploy_turret);

		return newTurret;
	}

	/// <summary>
	/// Places an ownerless turret at a given position and level. Unlike Spawn, it uses floor offset
	/// 0 and the plain stats name, adds no abilities, and always starts idle and independent.
	/// </summary>
	public static Turret SpawnShipTurret(string modelName, Vector3 position, int level)
	{
		GameObject model = EntityModelManager.instance.GetModel(modelName);
		if (model == null)
		{
			Debug.LogError("Can't spawn turret '" + modelName + "', model not found");
			return null;
		}
		
		GameObject newTurretObj = (GameObject)Instantiate(model, position, Quaternion.identity);
		if (newTurretObj == null)
		{
			return null;
		}

		Turret newTurret = newTurretObj.GetComponent<Turret>();

		SyncManager.instance.AddSyncObject(newTurret, ushort.MaxValue);

		// Main stuff
		newTurret.name = modelName;
		newTurret.floorOffset = 0;
		newTurret.disabled = false;

		//TURRET STATS
		newTurret.SetStats(EnemyStatHandler.instance.GetEntityStats(newTurret.GetComponent<ModelInfo>().modelName));
		newTurret.stats.level = level;
		newTurret.stats.SetName(newTurret.stats.entityName);
		newTurret.ScaleStats();
		newTurret.CreateActualStats();

		InventoryItem invWeapon = InventoryManager.instance.CreateRandomFromModel(newTurret.stats.weaponName, newTurret.stats.level, new QualityTable(ItemQuality.uncommon), true, false, true, true);
		if (invWeapon != null && invWeapon.type == InventoryItem.Type.weapon)
		{
			InventoryWeaponItem invWeaponItem = (InventoryWeaponItem)invWeapon;
			Weapon wep = newTurret.AddWeapon(invWeaponItem);
			newTurret.SetCurrentWeapon(wep);
		}
		else
		{
			Debug.LogWarning("Turret " + newTurret + " has no weapon template defined!");
		}

		newTurret.SetArmor(InventoryArmorItem.empty);
		newTurret.SetHelmet(InventoryHelmetItem.empty);
		newTurret.SetTool(InventoryToolItem.empty);

		EntityAIProfile EAI = EntityAIProfileManager.instance.GetProfile(newTurret.stats.aiProfile, null);
		newTurret.ai.SetProfile(EAI);
		newTurret.ai.SetState(EntityAI.State.idle);
		newTurret.independentAI = true;
		// This is set before Start runs, so Start and Update leave the turret's rotation alone and
		// the same-room targeting rule applies.
		newTurret.isOnWallorSomeOtherSpecialplace = true;

		return newTurret;
	}
}
