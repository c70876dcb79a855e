/*
 * Spawns spinal worms from the caster's weapon grip point, with at most three alive at once.
 * CanBeUsed reads a live counter. Use raises the counter on each spawn, and each worm's death
 * handler lowers it and then unsubscribes itself. Only non-client instances spawn worms; clients
 * just end the ability.
 */
using UnityEngine;

public class EnemyAbility_SpawnWorms : EnemyAbilityHandler
{
    private const int MaxWorms = 3;

    /// <summary>
    /// Counts the worms from this caster that are still alive. It rises in Use and falls in
    /// OnWormDeath.
    /// </summary>
    private int wormsSpawned;
    
	public EnemyAbility_SpawnWorms(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        cooldownTime = 13.5f;

        executionTime = 0.25f;
        stationaryTime = 1.25f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_spawn_worms;
        aiTaskIDs = new int[] { EnemyAITask.spawnWorms };
    }

    public override bool CanBeUsed()
    {
        // For example, after three spawns the ability is blocked until one worm dies and brings
        // the count back to 2.
        return wormsSpawned < MaxWorms;
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(7);
        }
    }

    /// <summary>
    /// Spawn an worm
    /// </summary>
    /// <param name="caster"></param>
    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        // Clients never spawn, so their counter stays at zero.
        if (NetworkManager.instance.isClient == true)
        {
            StopUsing(caster, true);
            return;
        }

        GameObject prefab = EntityModelManager.instance.GetModel("trychfilian_spinalworm");

        if (prefab != null)
        {
            Vector3 pos = caster.weaponGripPoint != null ?
                caster.weaponGripPoint.transform.position :
                caster.transform.position;

            GameEntity newEntity = SubEntity.SpawnSubEntity(prefab, caster.currentRoom, pos) as GameEntity;
            newEntity.triggerSpawnAnimation = true;

            wormsSpawned++;
            // The handler is subscribed right after the count is raised, so each worm's death
            // gives exactly one decrement.
            newEntity.OnEntityDeath += OnWormDeath;
        }

        StopUsing(caster, true);
    }

    private void OnWormDeath(Entity worm, Entity killer)
    {
        wormsSpawned--;
        // The handler unsubscribes itself, so a repeated death event on the same worm cannot lower
        // the count twice.
        worm.OnEntityDeath -= OnWormDeath;
    }
}
