/*
 * Each call removes the zombified entity's control tasks. It then targets what the zombifier's
 * threat table ranks most threatening, skipping the entity itself and airborne entities. It also
 * says a zombie noise every 5 to 10 seconds, the first on the first call, and always returns
 * false.
 */
using System;
using UnityEngine;
public class GameEntityAITask_Zombified : EntityAITask
{
    private GameEntity entity;
    private GameEntity caster;
    private float chatTimer;
    public GameEntityAITask_Zombified(EntityAI ai, GameEntity zombifier)
        : base(ai)
    {
        taskType = GameEntityAITask.zombified;
        entity = (GameEntity)ai.entity;
        caster = zombifier;
        // Player crew members stop any dash in progress.
        if (!entity.isNPC && entity.IsType(GameEntityType.crewMember))
        {
            ((Character)entity).dashing = false;
        }
    }
    public override string GetDescription()
    {
        return "Zombified";
    }
    public override bool Process()
    {
        entity.RemoveAllControlTasks();
        float threatTaken;
        Entity mostThreateningEntityMatching = caster.threat.GetMostThreateningEntityMatching((Entity x) => x != (Entity)entity && !x.inAir, out threatTaken);
        entity.SetTargetEntity(mostThreateningEntityMatching, true);
        float time = Time.time;
        if (time > chatTimer)
        {
            chatTimer = time + UnityEngine.Random.Range(5f, 10f);
            entity.SayLine("zombie_noise");
        }
        return false;
    }
}
