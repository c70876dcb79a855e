/*
 * Enemy ability that cloaks the user while casting, then moves it to a random floor spot in the
 * same room. Stealth is turned on in StartUsing and off in StopUsing, both only off the client.
 * Use teleports before calling StopUsing, so the user is already at the new spot when stealth
 * ends.
 */
using UnityEngine;

public class EnemyAbility_StealthTeleport : EnemyAbilityHandler
{
	public EnemyAbility_StealthTeleport (GameEntity parent) : base(parent) {
		hasTarget = false;
		isStaticTool = true;

		executionTime = 4;
		stationaryTime = 1;
		cooldownTime = 12;
		range = 1;
		isInterrutable = false;
		castBarVisible = false;
		usageType = ToolUsage.enemy_stealth_teleport;
		aiTaskIDs = new int[] { EnemyAITask.stealthTeleport };
	}

	public override void StartUsing (GameEntity user) {
		base.StartUsing(user);
		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			user.ApplyStealthEffect(true);
		}
	}

	public override void StopUsing (GameEntity user, bool usedTool = false) {
		base.StopUsing(user, usedTool);
		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			user.ApplyStealthEffect(false);
		}
	}

	public override void Use (GameEntity user) {
		base.Use(user);

		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			Vector3 myPos = user.transform.position;
			// Records the user's current height above the floor so it can be reapplied at the new
			// position.
			float heightOffset = user.currentRoom.CalculateFloorOffset(myPos.x, myPos.y, user.onPlatform);

			myPos = user.currentRoom.GetRandomPositionOnFloor();
			myPos.y = user.currentRoom.FloorHeight(myPos.x, myPos.y, user.onPlatform) + heightOffset;

			user.SetPosition(myPos, false);
		}

		StopUsing(user, true);
	}
}
