/*
 * Boss task that aims the president's throw-into-air ability at a random eligible entity in the
 * current room. It does nothing until the president has gained the gravity cast, and keeps the
 * president facing the target while the tool is in use.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class BossAITask_UsePresidentialAntiGravityBeam : GameEntityAITask_UseToolOnTarget<BossAbility_ThrowIntoAir>
{
    BossPresident president;

    public BossAITask_UsePresidentialAntiGravityBeam(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossUsePresidentialAntiGravityBeam;
        president = ai.entity as BossPresident;
    }

    override public string GetDescription()
    {
        return "Levitating someone";
    }

    override protected GameEntity GetTarget()
    {
        // Candidates are every entity in the room that CanUseToolOn accepts.
        List<Entity> enemies = entity.currentRoom.GetEntities((Entity e) => { return CanUseToolOn(e as GameEntity); });
        return enemies.GetRandom() as GameEntity;
    }

    public override bool Process()
    {
        if (!president.gainedGravityCast) return false;

        if (usingTool) entity.TurnTowards(targetEntity.transform.position);
        return base.Process();
    }
}
