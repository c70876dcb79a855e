/*
 * For player entities on the server or in singleplayer, waits until the game is ready, then spawns
 * a holographic decoy beside the holder. A second coroutine waits for the decoy to start, then
 * gives it a status effect whose damage share grows with item level and quality. The decoy fades
 * out when its parent dies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModAction_SpawnHolographicDecoy : ItemModifierAction
{
	private HolographicEntity hologram;

	public ModAction_SpawnHolographicDecoy()
	{
	}

	public override string GetDescription() 
	{
		return "Spawns a holographic decoy at mission start";
	}
	
	public override string GetActionDescription() 
	{
		return string.Empty;
	}

	public override void Apply(GameEntity entity, GameEntity target, InventoryItem item)
	{
		base.Apply(entity, target, item);

		// server only
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient || entity.isNPC)
			return;
		
		// The coroutine is hosted by the InitGame singleton, the same object whose gameReady flag
		// it polls.
		MonoSingleton<InitGame>.instance.StartCoroutine(SpawnHologramSometimeInTheFutureWhenTheGameHasLoaded(entity, item));
	}
	
	IEnumerator SpawnHologramSometimeInTheFutureWhenTheGameHasLoaded(GameEntity parent, InventoryItem item)
	{
		while(!MonoSingleton<InitGame>.instance.gameReady)
			yield return null;

		GameObject prefab = EntityModelManager.instance.GetModel("holographic_decoy");
		if (prefab != null)
		{
			Vector3 position = FindValidSpawnPosition(parent);
			HolographicEntity holoDude = SubEntity.SpawnSubEntity(prefab, parent.currentRoom, position, parent, true, false) as HolographicEntity;
			// The handler is subscribed once per spawn and ignores deaths of entities other than
			// the decoy's parent.
			parent.OnEntityDeath += OnParentDeath;
			parent.StartCoroutine(NerfHologramSometimeInTheFuture(parent, holoDude, item));

			// Setup their position in the world
			float minY;
			float maxY;
			parent.currentRoom.FloorBoundaries(position.x, position.y, parent.onPlatform, out minY, out maxY);
			holoDude.parentFollowrFloorOffset = parent.currentRoom.CalculateRandomFloorOffset(position);
			holoDude.ai.RefreshState();
			
			this.hologram = holoDude;
		}
	}

	Vector3 FindValidSpawnPosition(GameEntity user)
	{
		Vector3 pos = user.transform.position;
		Vector3 copyLocation;
		Room room = user.currentRoom;

		int maxAttempts = 10;
		
		do
		{
			// Each try offsets 0.2 to 0.4 units left or right, on x only. The do-while makes 11
			// tries in all, the first plus 10 retries. If none lands inside the room and clear of
			// walls, the last position tried is returned.
			copyLocation = pos + new Vector3((Utils.FlipCoin(0.5f) ? 1f : -1f) * Random.Range(0.2f, 0.4f), 0, 0);
			if (room.IsInRoomAndNotInAWall(copyLocation))
				return copyLocation;
		}while(maxAttempts-- > 0);

		return copyLocation;
	}

	IEnumerator NerfHologramSometimeInTheFuture(GameEntity spawner, HolographicEntity hologram, InventoryItem item)
	{
		while(!hologram.hasStarted)
			yield return null;

		// Level 40 at quality value 3 gives 0.2 + 0.1 + 0.015 = 0.315. The threat multiplier is
		// 1.1 divided by that, about 3.49, so a weaker decoy draws more threat.
		float decoyDamagePercentage = 
				.2f + 
				.25f * (item.itemLevel / 100f) +
				.005f * (int)item.actualQuality;
		
		float decoyThreatMultiplier = 
				(1.1f) * (1f / decoyDamagePercentage);
		
		hologram.actualStatics.AddNewStatusEffect(new SE_HolographicDecoy(hologram, spawner, decoyDamagePercentage, decoyThreatMultiplier));
	}

	void OnParentDeath(Entity entity, Entity killer)
	{
		// Acts only if this action's decoy still exists, is alive and belongs to the entity that
		// died.
		if(hologram == null || hologram.dead || hologram.parent != entity)
			return;

		hologram.DeactivateAndFadeOut();
		hologram = null;
	}

	public override ItemModifierAction Clone(ModifierType type, InventoryItem parentItem)
	{
		return new ModAction_SpawnHolographicDecoy()
		{
			actionType = type,
			parentItem = parentItem,
		};
	}
}
