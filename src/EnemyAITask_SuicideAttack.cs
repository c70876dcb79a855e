/*
 * Moves an enemy to within 0.2 of its target and then kills it. Its death handler waits 1.75
 * seconds and creates a physical explosion at its feet, scaled by level. The explosion is created
 * only when this instance is not a network client.
 */
using UnityEngine;
using System.Collections;

public class EnemyAITask_SuicideAttack : EntityAITask_Move
{
    private GameEntity entity;

    public EnemyAITask_SuicideAttack(EntityAI ai) : base(ai, 0, 0)
    {
        taskType = EnemyAITask.suicideAttack;
        targetDistanceMax = 0.2f; //Suicide bombers explode when really close
        entity = (GameEntity)ai.entity;
        // The handler does not check the killer, so any death of this entity explodes, not only
        // the self-kill.
        entity.OnEntityDeath += OnEntityDeath;
    }

    public override string GetDescription()
    {
        return "Attacking" + (entity.target != null ? " " + entity.target.stats.entityName : string.Empty);
    }

    public override bool Process()
    {
        if (entity.target == null)
        {
            return false;
        }
        Vector3 targetPosition = entity.target.transform.position;
        // The second argument is true only when the target has moved more than 0.2 in x from the
        // current move target.
        SetTargetPosition(targetPosition, (Mathf.Abs(target.x - targetPosition.x) > 0.2f));
        return base.Process();
    }

    protected override EntityAITask ProcessComplete()
    {
        isNotReadyToComplete = true;
        entity.Kill(entity); // Explode
        return null;
    }

    private void OnEntityDeath(Entity killed, Entity killer)
    {
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // Host handles damage
            entity.StartCoroutine(Explode(entity));
        }
    }

    /// <summary>
    /// Damage grows with level: level 10 gives 100/(1+1)=50, then 105*50/30=175, plus 900 is 1075,
    /// times 2.5 is 2687.5; level 1 gives 233.75.
    /// </summary>
    private IEnumerator Explode(GameEntity entity)
    {
        // Pause for a moment
        yield return new WaitForSeconds(1.75f);

        // Create damage
        float damage = (105 * (entity.stats.level * entity.stats.level / (Mathf.Log10(entity.stats.level) + 1))
                / 30 + 90 * entity.stats.level) * 2.5f;

        MonoSingleton<ExplosionHandler>.instance.CreateExplosion(entity, entity.transform.position, ExplosionDamageSpot.feet
            , ExplosionType.squishyExplosion, damage, 0.75f, DamageType.physical, 2, 0.15f, false, false, false);
    }
}
