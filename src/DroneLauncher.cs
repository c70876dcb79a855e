/*
 * Spawns combat drones for the parent, keeps no more than maxDrones deployed, and switches them
 * between attack and guard AI profiles. Use only spawns on peers that are not network clients. At
 * the cap it first retires the oldest drone, then spawns a new one with the tool's damage bonus
 * plus the user's drone-damage bonus. It syncs the spawn when hosting and applies the current
 * mode's profile. If the user is fighting, it also links the drone into the room's and user's
 * threat lists. deployedDrones is only assigned in SetParent, and drones leave it through
 * DestroyDrone, either on replacement or on their death event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DroneLauncher : ToolUsageHandler
{
    public const byte ToolModeAttack = 0;

    public const byte ToolModeGuard = 1;

    private int maxDrones;

    private float damageBonus;

    private List<Drone> deployedDrones;

    public bool canSpawnMoreDrones => deployedDrones.Count < maxDrones;

    public DroneLauncher(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        cooldownTime = 1.5f;
        executionTime = 0f;
        maxDrones = 1;
        hasTarget = false;
        isStaticTool = true;
        useInCombatOnly = false;
        useAutomagically = true;
        parentTool = tool;
        GetDroneLauncherStats();
        skillBarIconSprite = "Assault Drones";
        usageType = ToolUsage.drone_launch;
        // Both mode constants are registered, and SetMode only re-profiles drones for modes in
        // this list.
        toolModeList = new List<byte>();
        toolModeList.Add(0);
        toolModeList.Add(1);
    }

    private void GetDroneLauncherStats()
    {
        // The level is divided by 15 and truncated, so level 44 gives 1 + 2 = 3 drones. Any level
        // from 60 up would give 5 and is clamped to 4.
        maxDrones = 1 + (int)((float)parentTool.itemLevel / 15f);
        if (maxDrones > 4)
        {
            maxDrones = 4;
        }
        // At level 100 the log base 100 is 1, so with actualQuality 3 the bonus is 100*4*(4 + 2) +
        // 4 = 2404. At level 1 the log is 0 and the bonus is 4.
        damageBonus = Mathf.Log((float)this.parentTool.itemLevel, 100f) * (float)this.parentTool.itemLevel * 4f * (4f + (float)this.parentTool.actualQuality / 1.5f) + 4f;
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("MAX DRONES:\n\nDRONE DAMAGE:");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???\n\n???";
        }
        return maxDrones.ToString("N0") + "\n\n+" + damageBonus.ToString("N0");
    }

    public override void SetMode(byte mode, bool isSynced = false)
    {
        base.SetMode(mode, isSynced);
        // Clients record the mode through the base call but leave drone AI to the host side.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        if (toolModeList.Contains(mode))
        {
            foreach (Drone deployedDrone in deployedDrones)
            {
                // Any mode other than 1 maps to the drone_assault profile, and a missing profile
                // leaves a drone unchanged.
                EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile((mode != 1) ? "drone_assault" : "drone_guard");
                if (profile != null)
                {
                    deployedDrone.ai.SetProfile(profile);
                }
            }
        }
    }

    public override string GetModeName(int mode)
    {
        return mode switch
        {
            0 => Language.GetTranslationByOriginal("Attack"),
            1 => Language.GetTranslationByOriginal("Guard"),
            _ => base.GetModeName(mode),
        };
    }

    public override string GetModeDescription(int mode)
    {
        string description = Language.GetTranslationByOriginal("Drone behaviour can be changed by right clicking the tool usage button.");
        string attackModeText = string.Format(Language.GetTranslationByOriginal("{0}Current mode:{1} Attack any enemies in sight."), "[0090DA]", "[FFFFFF]");
        string guardModeText = string.Format(Language.GetTranslationByOriginal("{0}Current mode:{1} Protect the engineer, only attack enemies in range."), "[0090DA]", "[FFFFFF]");
        switch (mode)
        {
            case 0:
                description = description + Environment.NewLine + Environment.NewLine + $"{attackModeText}";
                break;
            case 1:
                description = description + Environment.NewLine + Environment.NewLine + $"{guardModeText}";
                break;
        }
        return description;
    }

    public override string GetModeSkillBarIcon(int mode)
    {
        return mode switch
        {
            0 => Language.GetTranslationByOriginal("Drones Attack mode"),
            1 => Language.GetTranslationByOriginal("Drones Guard mode"),
            _ => skillBarIconSprite,
        };
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        // Add appends, so index 0 is the oldest drone and is the one replaced.
        if (deployedDrones.Count >= maxDrones)
        {
            Drone d = deployedDrones[0];
            DestroyDrone(d);
        }
        string droneModel = "assault_drone";
        // The current random seed is read before spawning and passed along in the host's spawn
        // message.
        int seed = UnityEngine.Random.seed;
        Drone drone = Drone.Spawn(droneModel, user, damageBonus + user.actualStatics.TotalDroneDmgBonus(), SyncManager.InvalidNetworkID);
        if (drone != null)
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                // The message carries only the tool's damageBonus, without the user's drone-damage
                // bonus added at spawn.
                HostSend.EntitySync.SpawnDrone(droneModel, drone.id, drone.transform.position, drone.floorOffset, seed, user, damageBonus, false);
            }
            // Uses the handler's current mode with the same mapping as SetMode.
            EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile((mode != 1) ? "drone_assault" : "drone_guard");
            if (profile != null)
            {
                drone.ai.SetProfile(profile);
            }
            drone.ForceRoomUpdate();
            // Lets a dead drone remove itself from deployedDrones through DestroyDrone.
            drone.OnEntityDeath += OnDroneDeath;
            // The threat linking is skipped when the user's AI state has value 0.
            if (user.ai.state != 0)
            {
                user.currentRoom.RegisterThreatEntity(drone);
                foreach (Threat.ThreatEntity threatEntity in user.threat.threatEntityList)
                {
                    // Threat is linked both ways, and only with living entities the drone is not
                    // already threatening, so repeated links are avoided.
                    if (!threatEntity.entity.dead && !drone.threat.IsThreatening(threatEntity.entity))
                    {
                        drone.threat.AddEntity(threatEntity.entity);
                        threatEntity.entity.threat.AddEntity(drone);
                    }
                }
            }
            deployedDrones.Add(drone);
        }
    }

    private void DestroyDrone(Drone drone)
    {
        // Only tracked drones are deactivated and removed, so a second call for the same drone
        // does nothing.
        if (deployedDrones.Contains(drone))
        {
            drone.Deactivate();
            deployedDrones.Remove(drone);
        }
    }

    private void OnDroneDeath(Entity drone, Entity killer)
    {
        DestroyDrone((Drone)drone);
    }

    public override void SetParent(GameEntity parent)
    {
        base.SetParent(parent);
        // Each call starts a new empty list, so earlier drones are no longer tracked but are not
        // deactivated.
        deployedDrones = new List<Drone>();
    }
}
