/*
 * A flying entity spawned for an owner with stats, a weapon and abilities taken from its stats
 * entry. Spawn instantiates the model and ties it to the owner. It levels and scales the stats to
 * the owner's level, equips a random weapon and empty armor, helmet and tool, and sets the AI
 * profile. It registers the drone with the sync manager and the owner. While the drone is alive,
 * Update keeps the rotation tween running exactly while it is in the air.
 */
using UnityEngine;

public class Drone : GameEntity 
{
	public GameObject bulletPrefab;
	public TweenRotation rotationTweener;
	bool isRotating;

	// thrusters on max power
	public float thrusters = 0.9f;
	
	public bool rotating
	{
		get
		{
			return isRotating;
		}
		
		set
		{
			isRotating = value;

			if(rotationTweener != null)
				rotationTweener.enabled = value;
		}
	}
	
	protected override void Awake ()
	{
		base.Awake();

		gameEntityType |= GameEntityType.drone;
		isInAir = true;

		// drones owned by a character should be their own entity, but they shouldn't
		// be considered enemies for pathfinding, tweener, etc.
		if(ownerEntity == null || !ownerEntity.IsType(GameEntityType.crewMember))
		{
			gameEntityType |= GameEntityType.enemy;
		}
	}

	protected override void Start()
	{
		if(stats == null)
			Debug.Log("dronen statit oli null ");
		
		base.Start();
		
		rigidbody.isKinematic = false;
		
		if(!isRotating && rotationTweener != null)
			rotationTweener.enabled = false;

		if(rotationTweener != null)
			rotationTweener.duration = Random.Range(0.1f,0.5f);

		if(ownerEntity != null)
			aiHandler.SetState(ownerEntity.ai.state);
	}
	
	public float EnemyStatScaler(int level, float stat)
	{
		// Grows a stat with level: sqrt(level/4)*stat*log40(level) + level/28000*stat*level²/3 +
		// stat. Example: level 40 and stat 10 give 31.62 + 7.62 + 10 ≈ 49.24. Level 1 leaves the
		// stat almost unchanged.
		return Mathf.Sqrt((float) level / 4f) * stat * Mathf.Log((float) level,40) + level / 28000f * (stat * level * level / 3f) + stat;
	}
	
	public override void ScaleStats()
	{
		// Only the six primary stats are scaled; base HP, levels, XP and name pass through
		// unchanged.
		stats.SetPrimaryStats(EnemyStatScaler(stats.level,stats.strength),
		                      EnemyStatScaler(stats.level,stats.agility),
		                      EnemyStatScaler(stats.level,stats.speed),
		                      EnemyStatScaler(stats.level,stats.stamina),
		                      EnemyStatScaler(stats.level,stats.intelligence),
		                      EnemyStatScaler(stats.level,stats.willpower),stats.baseHP,
		stats.minLevel,stats.minXPGainedByKilling,stats.entityName);
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(isDead)
			return;

		if(isInAir != isRotating)
		{
			rotating = isInAir;
		}
	}

	public override void OnDeath (Entity killer)
	{
		base.OnDeath (killer);

		GameObject deathEffect = Instantiate(MonoSingleton<EffectContainer>.instance.droneDeathPrefab,transform.position,Quaternion.identity);
		deathEffect.transform.parent = transform;

		rotating = false;
	}
	
	public static Drone Spawn(string modelName, GameEntity owner, float damageBonus = 0,ushort entityID = SyncManager.InvalidNetworkID)
	{
		GameObject model = EntityModelManager.instance.GetModel(modelName);
		
		if(model == null)
		{
			Debug.LogError("Can't spawn drone '"+modelName+"', model not found");
			return null;
		}

		// The drone appears at the owner's left arm, or at the owner's position when there is no
		// left arm.
		Vector3 position = owner.leftArm != null ? owner.leftArm.transform.position : owner.transform.position;

		GameObject droneModel = (GameObject) MonoBehaviour.Instantiate(model,position,Quaternion.identity);
		
		if(droneModel == null)
			return null;
		
		Drone d = droneModel.GetComponent<Drone>();

		d.name = modelName + " (" + owner.stats.entityName + ")";
		d.owner = owner;

		// Awake runs inside Instantiate, before owner is assigned, so the enemy flag is cleared
		// here for a crew member's drone.
		if(owner.IsType(GameEntityType.crewMember))
			d.gameEntityType &= ~GameEntityType.enemy;
		
		d.floorOffset = owner.currentRoom.CalculateRandomFloorOffset(position);
		
		d.disabled = false;
		d.spawnedInAir = true;
		
		// InvalidNetworkID, the default, lets the sync manager pick a free ID.
		SyncManager.instance.AddSyncObject(d,entityID);
		
		EntityStats cloneStats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(d.GetComponent<ModelInfo>().modelName);
		d.SetStats(cloneStats);

		// The level is copied from the owner before ScaleStats, so the scaling matches the owner's
		// level.
		d.stats.level = owner.stats.level;
		d.stats.SetName(d.stats.entityName + " (" + owner.stats.entityName + ")");
		d.ScaleStats();
		d.CreateActualStats();
		
		InventoryItem weaponTemplate = Singleton<InventoryManager>.instance.CreateRandomFromModel(d.stats.weaponName,d.stats.level,new QualityTable(ItemQuality.uncommon),false,false,true,true);

		if(weaponTemplate != null && weaponTemplate.type == InventoryItem.Type.weapon)
		{
			InventoryWeaponItem wepData = (InventoryWeaponItem) weaponTemplate;

			// damageBonus is added flat to both minimum and maximum damage. Example: 4-8 damage
			// with a bonus of 2 becomes 6-10.
			if(damageBonus != 0)
			{
				wepData.ScaleBaseStats();
				wepData.baseStats.SetOverrideDamage(wepData.actualMinDmg+damageBonus,wepData.actualMaxDmg+damageBonus);
				wepData.CalculateActualStats();
			}
			
			Weapon weap = d.AddWeapon(wepData);
			
			d.SetCurrentWeapon(weap);
		}
		else
		{
			Debug.LogWarning("Drone "+d+" has no weapon template defined!");
		}
		
		d.SetArmor(InventoryArmorItem.empty);
		d.SetHelmet(InventoryHelmetItem.empty);
		d.SetTool(InventoryToolItem.empty);
		
		if(d.stats.abilities.Length > 0)
		{
			foreach(System.Type util in d.stats.abilities)
			{
				EnemyAbilityHandler eAb = EnemyAbilityHandler.Create(util,d);
				if(eAb != null)
				{
					d.AddToolUsage(eAb);
				}
			}
		}
		
		EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(d.stats.aiProfile);
		d.ai.SetProfile(profile);

		d.independentAI = owner == null;
		d.rigidbody.isKinematic = false;
		
		d.collisionEntity.ForceUpdate();
		d.ForceRoomUpdate();
		
		if (owner != null)
		{
			owner.AddChildEntity(d);
		}
		
		return d;
	}
}
