/*
 * Ten-second growth debuff that ends in a burst. Activate attaches a growth visual to the victim.
 * When the duration runs out, the non-client side deals heavy physical damage and spawns a tumor
 * entity that is tossed out of the victim. Destroy removes the visual and, off the client, calls
 * DisconnectLink on a living caster.
 */
using System;
using Extensions;
using UnityEngine;

public class SE_MutagenicGrowth : StatusEffect
{
	private GameObject growthEffectInstance;

	public SE_MutagenicGrowth(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		this.duration = 10f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.mutagenicGrowth;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_MutagenicGrowth";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Target has a huge tumorous growth.");
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, true, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Mutagenic Growth");
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.generalDebuffPrefab;
		base.AddStatusEffectGroupsToDescription();
	}

	public override void Activate()
	{
		base.Activate();
		this.growthEffectInstance = (GameObject)UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.mutagenicGrowthPrefab, this.parentEntity.transform.position, Quaternion.identity);
		// Parented to particleEffectPosition when the entity has one, otherwise to its root
		// transform, so the visual follows the victim.
		this.growthEffectInstance.transform.parent = ((this.parentEntity.particleEffectPosition != null) ? this.parentEntity.particleEffectPosition : this.parentEntity.transform);
		this.growthEffectInstance.transform.localRotation = Quaternion.identity;
		this.growthEffectInstance.GetComponent<EntityComponentController>().parentTransform = this.parentEntity.transform;
		this.growthEffectInstance.name = "Mutagenic Growth";
	}

	public override void Destroy()
	{
		base.Destroy();
		if (this.growthEffectInstance != null)
		{
			UnityEngine.Object.Destroy(this.growthEffectInstance);
			this.growthEffectInstance = null;
		}
		if (!this.casterEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			this.casterEntity.DisconnectLink(true);
		}
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		if (this.timeSinceStartup > this.duration)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// Deals 60% of the victim's total max health as physical damage; for example, 200
				// max health gives 120.
				this.parentEntity.OnDamage(this.caster, null, this.parentEntity.actualStatics.TotalMaxHealth(false) * 0.6f, DamageType.physical, false, false, null);
			}
			GameObject randomModel = EntityModelManager.instance.GetRandomModel("glorious_tumor", 1);
			// Tumor spawning is limited to non-clients and is skipped when no glorious_tumor model
			// is returned.
			if (randomModel != null && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				this.SpawnTumor(this.parentEntity, randomModel);
			}
			this.toBeRemoved = true;
		}
	}

	private void SpawnTumor(GameEntity host, GameObject tumorPrefab)
	{
		Room currentRoom = host.currentRoom;
		// Random floor offset between 0.1 and the room's floor height minus 0.13.
		float floorOffset = UnityEngine.Random.Range(0.1f, currentRoom.floorBoundaries.height - 0.13f);
		Vector3 spawnPosition = host.weaponGripPoint.transform.position;
		// The random seed is read just before Enemy.Spawn and sent in the host's spawn message
		// together with the same position and offset.
		int seed = UnityEngine.Random.seed;
		spawnPosition.y += 0.15f;
		GameEntity gameEntity = Enemy.Spawn(tumorPrefab, null, currentRoom, spawnPosition, floorOffset, false, null, ushort.MaxValue, -1, null) as GameEntity;
		currentRoom.randomEvent.AddEntity(gameEntity);
		gameEntity.disabled = false;
		// Made non-kinematic so the rigidbody can take the velocity set at the end.
		gameEntity.rigidbody.isKinematic = false;
		gameEntity.collisionEntity.ForceUpdate();
		gameEntity.AddType(GameEntityType.subEntity);
		Enemy enemy = gameEntity as Enemy;
		if (enemy != null)
		{
			enemy.spawnRoom = currentRoom;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			ModelInfo modelInfo = gameEntity.GetComponent<ModelInfo>();
			// Only the host sends the spawn to clients, using the tumor's model name, id,
			// position, floor offset and seed.
			HostSend.EntitySync.SpawnEnemy(modelInfo.modelName, gameEntity.id, spawnPosition, floorOffset, seed, null, NetEntity.SpawnFlags.none);
		}
		currentRoom.RegisterThreatEntity(gameEntity, true);
		// Random sideways speed of -1 to 1 and upward speed of 0.2 to 1.13, so the tumor is thrown
		// up and to either side.
		Vector3 newVelocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0.2f, 1.13f), 0f);
		gameEntity.SetVelocity(newVelocity);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_MutagenicGrowth(parent, caster);
	}
}
