/*
 * Hover task that chases the current target and kills its own entity once within 0.1 units
 * horizontally. Its death handler then spawns a smoke gas trap 0.7 seconds later on the non-client
 * side. Altitude drops as the target gets closer, and with no target the entity only hovers.
 */
using UnityEngine;
using System.Collections;

public class EnemyAITask_SuicideBomber : EntityAITask_Hover
{
    const float explosionRange = 0.4f;
    
    float altitude;
    
    public EnemyAITask_SuicideBomber(EntityAI ai) : base(ai)
    {
        taskType = EnemyAITask.suicideBomber;
        // It is neither permanent nor blocking, so other tasks can run alongside it.
        permanentTask = false;
        blocking = false;
        
        ((Entity)ai.entity).OnEntityDeath += OnDeath;

        altitude = 0.1f;
    }
    
    public override string GetDescription()
    {
        return "Flying";
    }
    
    protected override void SetThrusterParameters()
    {
        base.SetThrusterParameters();
        thruster.SetAltitude(altitude);
    }
    
    public override bool Process()
    {
        GameEntity targetEntity = hoverEntity.target as GameEntity;
        if (targetEntity == null)
        {
            return base.Process();
        }
        
        thruster.SetTargetPosition(targetEntity.transform.position);
        
        float distance = Mathf.Abs(targetEntity.transform.position.x - hoverEntity.transform.position.x);
        
        // Only horizontal distance counts, so height differences do not delay the kill.
        if (distance < 0.1f)
        {
            hoverEntity.Kill(hoverEntity);
        }
        else if (distance < 1)
        {
            // Example: at distance 0.5, Lerp gives 0.35 and altitude 0.035; beyond 1 unit the
            // altitude jumps to 0.8.
            altitude = 0.1f * Mathf.Lerp(0, 0.7f, distance / 1);
        }
        else
        {
            altitude = 0.8f;
        }
        
        hoverEntity.TurnTowards(targetEntity.transform.position);
        
        // Reapplied after the altitude update so the new altitude takes effect this tick.
        SetThrusterParameters();
        return base.Process();
    }
    
    void OnDeath(Entity entity, Entity killer)
    {
        // Only the non-client side spawns the trap; the coroutine runs on the dead entity.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            entity.StartCoroutine(Explode(entity));
    }
    
    IEnumerator Explode(Entity entity)
    {
        yield return new WaitForSeconds(0.7f);

        // Uses the dying entity's level and passes it as the trap's owner.
        Trap.Create("trap_smokeflygas", entity.stats.level, ItemQuality.common, entity as GameEntity, false);
    }
}
