using UnityEngine;

/// <summary>
/// Spawns tumors every 15 seconds on its own, or sooner after being hit.
/// </summary>
public class EnemyAITask_SpawnTumors : GameEntityAITask_UseGenericTool
{
    const float PassiveSpawnInterval = 15;
    const float HitSpawnInterval = 5;
    float toolUsedPreviously = 0;
    bool spawnHitTumor = false;
    
    public EnemyAITask_SpawnTumors(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.spawnTumors;
        ((Entity)entity).OnEntityDamage += OnTakeDamage;
    }
    
    public override string GetDescription()
    {
        return "Spawning tumors";
    }
    
    protected override bool CanUseTool()
    {
        // A pending hit spawn skips the passive interval but still needs the spawner to have room
        // for more enemies.
        return tool != null && ((EnemyAbility_TumorSpawner)tool).CanSpawnMoreEnemies() && (Time.time > toolUsedPreviously + PassiveSpawnInterval || spawnHitTumor);
    }
    
    protected override ToolUsageHandler GetTool()
    {
        return entity.GetToolUsage<EnemyAbility_TumorSpawner>();
    }
    
    protected override void OnToolUsed()
    {
        base.OnToolUsed();
        spawnHitTumor = false;
        // Both timers count from the last use, so a hit spawn also restarts the passive interval.
        toolUsedPreviously = Time.time;
    }
    
    public override void Destroy()
    {
        // Unsubscribes from damage events so this removed task stops receiving them.
        base.Destroy();
        ((Entity)entity).OnEntityDamage -= OnTakeDamage;
    }
    
    /// <summary>
    /// With a 5 second window, a hit 3 seconds after a spawn does nothing, but a hit at 6 seconds
    /// queues a spawn.
    /// </summary>
    void OnTakeDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
    {
        // If we have been away for a while and you accidentally touch the blob which spawns enemies all the time, it feels bad.
        // This solves that by only letting the blob spawn enemies when you hit it if it's been a while.
        if (Time.time > toolUsedPreviously + HitSpawnInterval)
            spawnHitTumor = true;
    }
}
