/*
 * Smoke trap that, on start, adds a bulkhead built from its position and smokeRange to its room
 * and applies SE_PoisonousSmoke to entities that trigger it. The bulkhead stays until DestroySelf
 * removes it. Its losTester reports no blocking for player-side entities once any player has the
 * thermal goggles tech.
 */
using UnityEngine;
using System;

public class TrapSmokeFlyGas : Trap
{
	public const float smokeRange = 0.4f;

	/// <summary>
	/// The bulkhead used for blocking LOS while the smoke screen exists.
	/// </summary>
	RoomBulkhead smokeScreen;

	protected override bool TriggerCondition(GameEntity entity) {
		if (ownerEntity == null) {
			return false;
		}

		// Already-smoked entities are skipped, so the debuff is not reapplied while it lasts.
		if (entity.actualStatics.HasDebuffOfType(StatusEffectType.poisonousSmoke)) {
			return false;
		}
		return base.TriggerCondition (entity);
	}

	protected override void Start ()
	{
		base.Start();

		smokeScreen = new RoomBulkhead(myTransform.position, smokeRange, true, false);
		smokeScreen.losTester = new Predicate<Entity>(BlocksLineOfSight);
		room.AddBulkhead(smokeScreen);

		AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_smokeBomb, gameObject, -1);
	}

	public override void DestroySelf(bool isSynced = false)
	{
		bool shipBuilder = GameManager.instance.shipBuilder;

		if(NetworkManager.instance.isClient && !isSynced && !shipBuilder)
			return;

		if(smokeScreen != null)
		{
			room.RemoveBulkhead(smokeScreen);
			smokeScreen = null;
		}

		base.DestroySelf(isSynced);
	}

	public override void Trigger (GameEntity entity, bool isSynced = false)
	{
		if(NetworkManager.instance.isClient && !isSynced)
			return;

		GameEntity damageSource = ownerEntity;
		
		if(damageSource == null)
			damageSource = entity;

		// Duration scales with the owner's level, or with the victim's if the owner is gone: level
		// 3 gives 15.
		float duration = 5 * damageSource.stats.level;
		
		entity.actualStatics.AddNewStatusEffect(new SE_PoisonousSmoke(entity, damageSource, duration, this), false);
	}

	bool BlocksLineOfSight(Entity entity)
	{
		if(((GameEntity)entity).IsPlayerOrOwnedByPlayer() && TechTree.AnyPlayerAchieved(TechTree.local.thermalGoggles))
			return false;
		return true;
	}
}
