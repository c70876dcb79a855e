/*
 * A passive skill that spawns assault drones under the caster, with at most three alive at once.
 * Three uses share one cooldown. Only non-client peers spawn drones, and the host relays each
 * spawn to clients.
 */
using UnityEngine;

public class DroneHive : EnemySkillHandler
{
    public const int maxDroneCount = 3;
    public DroneHive(GameEntity parent) : base(parent)
    {
        cooldownTime = 15f;
        executionTime = 1f;

        charges = maxDroneCount;
        chargesUsed = 0;

        hasTarget = false;
        isPassive = true;
        enemySkill = EnemySkill.droneHive;
        aiTaskID = EnemySkillAITask.droneHive;
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);
        StopUsing(caster);
        // The cooldown starts only after the third use, when chargesUsed reaches 3, and then the
        // counter resets. Uses 1 and 2 therefore carry no cooldown.
        chargesUsed++;
        if(chargesUsed >= charges)
        {
            chargesUsed = 0;
            cooldownEnds = Time.time + cooldownTime;
        }

        // Clients still count charges and set the cooldown, but they never spawn drones
        // themselves.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        // The drone cap is checked against the caster's child entities of drone type, so destroyed
        // drones free a slot.
        if (caster.CountChildEntities((e) =>
        {
            return ((GameEntity)e).IsType(GameEntityType.drone);
        }) < maxDroneCount)
        {
            string modelName = "cyborg_assault_drone1";
            // This value is read before Spawn runs, so the seed sent to clients is the one in
            // effect when the drone was made.
            int spawnSeed = Random.seed;
            Drone drone = Drone.Spawn(modelName, caster);
            drone.rotating = true;
            caster.currentRoom.RegisterThreatEntity(drone);
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SpawnDrone(modelName, drone.id, drone.transform.position, drone.floorOffset, spawnSeed, caster, 0f, true);
        }
    }

    public override void Interrupt(GameEntity user)
    {
        base.Interrupt(user);
        // An interrupted skill discards partial charges, so the next three uses count from zero
        // again.
        chargesUsed = 0;
    }
}
