/*
 * Moves the user next to its owner after a one-second cast. A teleport effect and sound play at
 * the old spot, the user is placed near the owner on the owner's floor, and a second effect plays
 * at the new spot.
 */
using UnityEngine;

public class EnemyAbility_TeleportToOwner : EnemyAbilityHandler
{
	private GameObject castEffectObject;

	public EnemyAbility_TeleportToOwner(GameEntity parent) : base(parent)
	{
		hasTarget = false;
		castBarVisible = true;
		isInterrutable = false;
		cooldownTime = 10f;
		executionTime = 1f;
		stationaryTime = 1f;
		usageType = ToolUsage.enemy_teleport_to_owner;
	}

	public override void StopUsing(GameEntity user, bool usedTool = false)
	{
		base.StopUsing(user, usedTool);
		EntityEffect.DestroyEffect(castEffectObject, 1f);
		castEffectObject = null;
	}

	public override void Use(GameEntity user)
	{
		// Without an owner nothing happens, not even the base Use.
		if (user.owner == null) { return; }
		base.Use(user);
		StopUsing(user, true);

		if (user.thruster != null)
		{
			// Entities with a thruster have their stationary period cleared so they can move at
			// once.
			stationarityEnds = 0f;
		}

		Object.Instantiate(EffectContainer.instance.itemTeleportPrefab, user.transform.position, Quaternion.identity);
		AudioHandler.instance.PlaySoundFromPosition(user.transform.position, CombatSound.itemTransport);

		Vector3 pos = user.owner.transform.position;
		// The x position gets a random offset within 0.1 either way, and y and z are then derived
		// for that x.
		pos.x += Random.Range(-0.1f, 0.1f);
		pos.y = user.owner.currentRoom.FloorHeight(pos.x, pos.y, user.owner.onPlatform) + user.floorOffset;
		pos.z = user.owner.currentRoom.CalculateZFromFloorOffset(pos.x, user.floorOffset, user.onPlatform);
		user.SetPosition(pos);

		Object.Instantiate(EffectContainer.instance.itemTeleportPrefab, pos, Quaternion.identity);
	}
}
