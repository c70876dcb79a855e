/*
 * Heals non-NPC entities close to the caster in its room. The amount scales with the tool's heal
 * bonus and the caster's intelligence and healing bonus. Visuals and sound play on every peer.
 * Only non-client peers apply the heal and, with the metabWasteRel tech, toxic residue. With the
 * artifGuardAngels tech each use may also spawn a healer drone, limited by the number of drone
 * child entities the caster already has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MPhaseBooster : HealingTool
{
    private float healBonus;

    public MPhaseBooster(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        range = 0.65f;
        hasTarget = false;
        cooldownTime = 4f;
        executionTime = 2.5f;
        parentTool = tool;
        toolHealType = HealType.direct;
        GetMPhaseBoosterStats();
        skillBarIconSprite = "M-Phase Booster";
        usageType = ToolUsage.mphaseboost;
    }

    private void GetMPhaseBoosterStats()
    {
        // At level 199 with quality 1, log200(200) = 1 and 200 + 200*1 = 400, so healBonus =
        // 10*400/4 + 25 = 1025.
        healBonus = (10f * Mathf.Log((float)this.parentTool.itemLevel + 1f, 200f) * ((float)this.parentTool.itemLevel + 1f + ((float)this.parentTool.itemLevel + 1f) * (float)this.parentTool.quality) / 4f) + 25;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("HEALING POWER:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        return healBonus.ToString("N0");
    }

    public float ActualTotalHeal(GameEntityStats caster)
    {
        // With healBonus 100, intelligence 23 and no healing bonus: 100*3*92/230 = 120, plus 100
        // gives 220, and times 1.7 gives 374.
        float totalHeal = healBonus * 3f * (caster.ActualIntelligence() * 4f) / 230f + healBonus + caster.TotalHealingBonus();
        totalHeal *= 1.7f;
        return totalHeal;
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Targets must be alive, friendly, neither decoy nor mechanical, and on the caster's
        // floor.
        return !target.dead && user.IsFriendly(target) && !target.IsType(GameEntityType.decoy) && !target.IsType(GameEntityType.mechanical) && IsTargetOnSameFloor(user, target);
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        StopUsing(caster);
        EntityEffect.Create(caster, MonoSingleton<EffectContainer>.instance.mphaseAOEPrefab);
        foreach (Entity entity in caster.currentRoom.entities)
        {
            // Only x and y count toward the 0.65 range, and dead entities and NPCs are skipped.
            if (!entity.isNPC && !entity.dead && Vector2.Distance(new Vector2(caster.transform.position.x, caster.transform.position.y), new Vector2(entity.transform.position.x, entity.transform.position.y)) < range)
            {
                // The same caster stats give the same amount for every entity in range.
                float healAmount = ActualTotalHeal(caster.actualStatics);
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    entity.OnHeal(caster, healAmount);
                    if (caster.techs.metabWasteRel.achieved)
                    {
                        SE_ToxicResidue toxicResidue = new SE_ToxicResidue((GameEntity)entity, caster, caster.actualStatics.ActualIntelligence() * 10f, 8f);
                        ((GameEntity)entity).actualStatics.AddNewStatusEffect(toxicResidue);
                    }
                }
                // Every entity that passes the range check is cast to GameEntity for the effect
                // and tint.
                GameEntity gameEntity = (GameEntity)entity;
                EntityEffect.Create(gameEntity, MonoSingleton<EffectContainer>.instance.healCastPrefab);
                gameEntity.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f, false, true);
                AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.mPhaseBooster);
            }
        }
        if (caster.techs.artifGuardAngels.achieved)
        {
            SpawnHealingDrone(caster);
        }
    }

    private void SpawnHealingDrone(GameEntity caster)
    {
        List<Entity> childEntities = caster.GetChildEntities((Entity e) => ((GameEntity)e).IsType(GameEntityType.drone));
        // Spawning stops on clients and once the caster has 5 or more drone children.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient || childEntities.Count >= 5)
        {
            return;
        }
        string droneName = "healer_drone";
        int seed = UnityEngine.Random.seed;
        Drone drone = Drone.Spawn(droneName, caster, 0f, SyncManager.InvalidNetworkID);
        EnemyAbility_DroneHeal toolUsage = drone.GetToolUsage<EnemyAbility_DroneHeal>();
        if (toolUsage != null)
        {
            // At level 10 with quality 2 this is 5*10*(2 + 0.5) = 125, plus a tenth of the
            // caster's healing bonus.
            float droneHealAmount = 5f * (float)parentTool.itemLevel * (2f + (float)parentTool.quality * 0.25f) + caster.actualStatics.TotalHealingBonus() / 10f;
            toolUsage.SetHealingAmount(droneHealAmount);
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            // The host sync sends 0 as the damage bonus, matching the value used at spawn.
            HostSend.EntitySync.SpawnDrone(droneName, drone.id, drone.transform.position, drone.floorOffset, seed, caster, 0f, false);
        }
    }
}
