/*
 * Lets a tool spawn holographic decoys that draw enemy aggro away from the user. The hologram cap
 * comes from SetParent, and the decoy damage and threat values from the constructor. Use runs only
 * on the host, not on clients. It evicts the oldest decoy when the cap is full, spawns decoys
 * beside the user and copies the user's threat onto them. It also gives each decoy a floor-depth
 * offset and, once the decoy has started, a status effect. Death handlers keep the
 * spawnedHolograms list in step with the decoys that are still alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HoloProjector : ToolUsageHandler
{
	public HoloProjector(InventoryToolItem tool, GameEntity parent) :
		base(parent)
	{
		usageType = ToolUsage.holoprojector;
		hasTarget = false;
		isStaticTool = true;
		useInCombatOnly = true;
		// 3 * 60 gives a cooldown of 180.
		cooldownTime = 3 * 60;
		executionTime = 3;
		parentTool = tool;
		GetProjectorStats();
		skillBarIconSprite = "Holoprojector";
	}
	
	public bool canSpawnMoreHolograms
	{
		get
		{
			// spawnedHolograms is created only in SetParent, so this property and Use depend on
			// SetParent having run.
			return spawnedHolograms.Count < maxHolograms;
		}
	}

	private void GetProjectorStats()
	{
		// Example: itemLevel 50 and quality value 2 give 0.2 + 0.125 + 0.01 = 0.335, so the decoy
		// deals 33.5%.
		decoyDamagePercentage = 0.2f + 0.25f * (parentTool.itemLevel / 100f) + 0.005f * (int)parentTool.actualQuality;
		// The multiplier is the inverse of the damage share: 1.1 / 0.335 ≈ 3.28 for the example
		// above.
		decoyThreatMultiplier = 1.1f * (1f / decoyDamagePercentage);
	}

	public override string GetStatString()
	{
		return Language.GetTranslationByOriginal("DAMAGE PERCENTAGE:");
	}

	public override string GetStatValueString()
	{
		if (parentTool.unidentified)
			return "???";
		return (decoyDamagePercentage * 100f).ToString("N1") + "%";
	}

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        // Clients still run the base use and stop above, but only the host spawns decoys.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        // When the cap is full, the oldest decoy is faded out, so the loop below can spawn exactly
        // one replacement.
        if (!canSpawnMoreHolograms)
        {
            var holo = spawnedHolograms[0];
            holo.DeactivateAndFadeOut();
            spawnedHolograms.Remove(holo);
        }

        var holoModel = EntityModelManager.instance.GetModel("holographic_decoy");

        if (holoModel != null)
        {
            // The loop fills up to the cap. With a cap of 3 and one decoy alive, it spawns two and
            // then returns at the count check.
            for (int i = 0; i < maxHolograms; i++)
            {
                if (spawnedHolograms.Count >= maxHolograms)
                    return;

                var spawnPosition = FindValidSpawnPosition(user);
                var hologram = SubEntity.SpawnSubEntity(holoModel, user.currentRoom, spawnPosition, user, true, false, true) as HolographicEntity;
                hologram.OnEntityDeath += OnHologramDeath;
                spawnedHolograms.Add(hologram);

                user.StartCoroutine(NerfHologramSometimeInTheFuture(user, hologram));

                CopyThreatFromParent(user, hologram);

                // Compute holo offset relative to parent entity along the depth of the room
                float floorMinY;
                float floorMaxY;
                user.currentRoom.FloorBoundaries(spawnPosition.x, spawnPosition.y, user.onPlatform, out floorMinY, out floorMaxY);

                // Spreads decoys over the floor depth by loop index. A cap of 2 gives fractions
                // 0.15 and 0.75, a cap of 3 gives 0.05, 0.45 and 0.85, and a cap of 1 gives a
                // random value in 0.2–0.8.
                float margin = 0;
                if (maxHolograms == 1)
                    margin = UnityEngine.Random.Range(0.2f, 0.8f);
                if (maxHolograms == 2)
                    margin = 0.15f + i % 2 * 0.6f;
                if (maxHolograms == 3)
                    margin = 0.05f + i % 3 * 0.4f;
                
                // Example: a floor depth of 0.4 with a margin of 0.75 gives an offset of 0.3.
                float offset = margin * (floorMaxY - floorMinY);
                hologram.parentFollowrFloorOffset = offset;

                hologram.ai.RefreshState();
            }
        }
    }

    private Vector3 FindValidSpawnPosition(GameEntity user)
    {
        var parentPosition = user.transform.position;

        Vector3 spawnPosition;

        var room = user.currentRoom;
        // The do-while with a post-decrement tries up to eleven candidates. If none is inside the
        // room and clear of walls, the last candidate is returned anyway.
        int attempts = 10;
        do
        {
            spawnPosition = parentPosition + new Vector3((Utils.FlipCoin(0.5f) ? 1 : -1) * UnityEngine.Random.Range(0.2f, 0.4f), 0, 0);
            if (room.IsInRoomAndNotInAWall(spawnPosition))
                break;
        } while (attempts-- > 0);

        return spawnPosition;
    }

    private void CopyThreatFromParent(GameEntity user, HolographicEntity hologram)
    {
        // Make all enemies who are in aggro towards the player be in aggro towards the hologram, too.
        foreach (Threat.ThreatEntity threatEntity in user.threat.threatEntityList)
        {
            if (threatEntity.entity.dead)
                continue;

            var e = threatEntity.entity;
            if (!e.threat.IsThreatening(hologram))
                e.threat.AddEntity(hologram);

            // Sets the decoy's threat 1% above the user's, so a user threat of 100 becomes 101 and
            // the decoy ranks first.
            e.threat.SetThreat(hologram, e.threat.GetThreat(user) * 1.01f);
        }
    }

    private System.Collections.IEnumerator NerfHologramSometimeInTheFuture(GameEntity spawner, HolographicEntity hologram)
    {
        // Waits frame by frame until the hologram has started before adding its status effect.
        while (!hologram.hasStarted)
            yield return null;

        hologram.actualStatics.AddNewStatusEffect(new SE_HolographicDecoy(hologram, spawner, decoyDamagePercentage, decoyThreatMultiplier), false);
    }

	private void OnParentDeath(Entity entity, Entity death)
	{
        // Immediatelly deactivate all holograms
		if (entity != parentEntity)
			return;

        foreach (var hologram in spawnedHolograms)
            hologram.DeactivateAndFadeOut();

        spawnedHolograms.Clear();
	}

    private void OnHologramDeath(Entity entity, Entity death)
    {
        var hologram = entity as HolographicEntity;
        if (hologram != null && spawnedHolograms.Contains(hologram))
            spawnedHolograms.Remove(hologram);
    }

    public override void SetParent(GameEntity parent)
	{
		base.SetParent(parent);

		if (parent != null)
		{
			parent.OnEntityDeath += OnParentDeath;
		}

        // The cap is 1, plus one each for the scout_VI and scout_XV techs, so it ranges from 1 to
        // 3.
        maxHolograms = 1;
        if (parent != null && parent.techs.scout_VI.achieved)
            ++maxHolograms;
        if (parent != null && parent.techs.scout_XV.achieved)
            ++maxHolograms;

		// Replaces the list, so any decoys spawned under a previous parent are no longer tracked.
		spawnedHolograms = new List<HolographicEntity>();
    }

	private float decoyDamagePercentage;
	private float decoyThreatMultiplier;
    private int maxHolograms;

	private List<HolographicEntity> spawnedHolograms;
}
