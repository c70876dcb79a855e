/*
 * An untargeted enemy ability that releases one randomly chosen minion every 22 seconds.
 * StartUsing plays special action 1. On Use, non-client instances pick a model through
 * GetSubEntityModel and spawn it as a sub entity at the caster's weapon grip point, or at the
 * caster itself when there is no grip point. Clients only end the ability.
 */
using UnityEngine;

public class EnemyAbility_SpawnEnemiesWhileFlying : EnemyAbilityHandler
{
    public EnemyAbility_SpawnEnemiesWhileFlying(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        range = 0.3f;

        cooldownTime = 22f;

        executionTime = 1.0f;
        stationaryTime = 1.0f;
        castBarVisible = false;

        usageType = ToolUsage.enemy_spawn_enemies_while_flying;
        aiTaskIDs = new int[] { EnemyAITask.spawnEnemiesWhileFlying };
    }

    public override void StartUsing(GameEntity caster)
    {
        base.StartUsing(caster);

        if (caster.entityAnimator != null)
        {
            caster.entityAnimator.TriggerSpecialAction(1);
        }
    }

    public override void Use(GameEntity caster)
    {
        base.Use(caster);

        // Clients end the ability here, so only the host or a single-player instance creates the
        // minion.
        if (NetworkManager.instance.isClient == true)
        {
            StopUsing(caster, true);
            return;
        }

        GameObject prefab = GetSubEntityModel();

        if (prefab != null)
        {
            Vector3 pos = caster.weaponGripPoint != null ?
                caster.weaponGripPoint.transform.position :
                caster.transform.position;

            // The spawned entity is not stored or counted in this class, so the number of minions
            // is bounded only by the cooldown.
            GameEntity newEntity = SubEntity.SpawnSubEntity(prefab, caster.currentRoom, pos) as GameEntity;
        }

        StopUsing(caster, true);
    }

    /// <summary>
    /// Chooses a random sub entity to spawn
    /// </summary>
    /// <returns></returns>
    protected GameObject GetSubEntityModel()
    {
        // Four equal bands of the roll choose the model. For example, 0.3 is past 0.25 but under
        // 0.5, so it picks the ladybug. A roll of 0.75 or above picks the second exploding bug.
        float rand = UnityEngine.Random.Range(0, 1f);
        string modelName = null;

        if (rand < 0.25f)
        {
            modelName = "trychfilian_dreamshroom";
        }
        else if (rand < 0.5f)
        {
            modelName = "trychfilian_ladybug";
        }
        else if (rand < 0.75f)
        {
            modelName = "trychfilian_explodingbug1";
        }
        else
        {
            modelName = "trychfilian_explodingbug2";
        }

        return EntityModelManager.instance.GetModel(modelName);
    }
}
