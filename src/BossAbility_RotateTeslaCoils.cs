/*
 * A BossDroneHive ability that moves the active tesla coil to a different random position each
 * time it is used. The constructor registers each coil position as a tool mode. The server picks
 * the new mode and sets it, and every peer then activates the coil whose index is that mode.
 */
using UnityEngine;
using Extensions;

public class BossAbility_RotateTeslaCoils : BossAbilityHandler
{
    private BossDroneHive droneHive;

    public BossAbility_RotateTeslaCoils(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.rotateTeslaCoils;
        hasTarget = false;
        castBarVisible = false;
        isInterrutable = false;
        cooldownTime = 8.0f;
        executionTime = 0.0f;
        stationaryTime = 0.0f;
        actionDescription = "Activating tesla coils";

        droneHive = parent as BossDroneHive;
        aiTaskIDs = new int[] { 726 };

        for (int i=0; i < droneHive.teslaCoilPositions.Length; ++i) {
            modeList.Add((byte)i);
        }
    }

    public override void Use(GameEntity user)
    {
        // Pick a random position
        int mode = toolMode;
        // The server redraws until the index differs from the active coil, so with 3 positions and
        // coil 1 active it ends on 0 or 2. Clients use the mode already set on them.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            do {
                mode = modeList.GetRandom(false);
            } while (mode == droneHive.activeTeslaCoilIndex);
            SetMode((byte)mode);
        }

        base.Use(user);
        StopUsing(user, true);

        droneHive.SetActiveTeslaCoil(mode);
    }
}
