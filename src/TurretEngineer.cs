/*
 * On each use, starts a 20 s cooldown. On non-client peers it also spawns a turret for the user
 * and registers it as a threat in the user's room; the host then sends the spawn to clients.
 */
using UnityEngine;

public class TurretEngineer : EnemySkillHandler
{
    public TurretEngineer(GameEntity parent) : base(parent)
    {
        cooldownTime = 20f;
        executionTime = 2.5f;

        hasTarget = false;
        enemySkill = EnemySkill.turretEngineer;
        aiTaskID = 505;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user);
        cooldownEnds = Time.time + cooldownTime;

        // The cooldown is set before this check, so clients track it too, but only the host or a
        // solo game spawns the turret.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        // Unlike DroneHive, there is no limit on how many turrets already exist.
        string modelName = "cyborg_turret";
        int spawnSeed = Random.seed;
        Turret turret = Turret.Spawn(modelName, user);
        user.currentRoom.RegisterThreatEntity(turret);
        if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.EntitySync.SpawnTurret(modelName, turret.id, turret.transform.position, turret.floorOffset, spawnSeed, user);
    }

}
