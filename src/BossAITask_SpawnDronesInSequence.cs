/*
 * Boss task that keeps the hive's sequential drone-spawn ability in step with the hive's
 * ableToSpawnDrones flag and fires the ability when allowed. After firing, the task keeps
 * returning true until the ability stops asking the boss to stay stationary.
 */
using UnityEngine;
using Extensions;

public class BossAITask_SpawnDronesInSequence : EntityAITask
{
    BossDroneHive boss;
    BossAbility_SpawnDronesInSequence spawnAbility;
    bool isAbleToSpawnDrones;
    bool isSpawningDrones;

    public BossAITask_SpawnDronesInSequence(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossSpawnDronesInSequence;
        ignoreIdleTimers = true;
        boss = ai.entity as BossDroneHive;
        spawnAbility = boss.GetToolUsage<BossAbility_SpawnDronesInSequence>();
    }

	public override string GetDescription()
    {
        return "Spawning drones";
    }

    public override bool Process()
    {
        // While a spawn sequence runs, the task stays busy. The flag clears once the ability no
        // longer wants the boss stationary, so the next tick can fire again.
        if (isSpawningDrones) 
        {
            if (!spawnAbility.ShouldStayStationary()) isSpawningDrones = false;
            return true;
        }

        // Mode is pushed to the ability only when the hive flag changes: 1 when spawning is
        // allowed, 0 when it is not.
        if (isAbleToSpawnDrones != boss.ableToSpawnDrones)
        {
            isAbleToSpawnDrones = boss.ableToSpawnDrones;
            spawnAbility.SetMode((byte)(isAbleToSpawnDrones ? 1 : 0));
        }
            
        if (!isAbleToSpawnDrones || boss.usingTool) return false;
        if (!spawnAbility.CanBeUsed(boss)) return false;

        isSpawningDrones = true;
        spawnAbility.Use(boss);

        return true;
    }
}
