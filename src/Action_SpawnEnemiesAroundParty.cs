/*
 * Spawns one simulacrum enemy per landing-party crew member, placed at the horizontally mirrored
 * position of that crew member in the event room. Each spawn is tied to its crew member's looks,
 * has its simulacrum ability tasks removed, and is registered with the spawner and event while its
 * danger cost is taken from the room.
 */
using UnityEngine;

public class Action_SpawnEnemiesAroundParty : Action_EnemySpawnParent
{
    private float distanceFromEdge;

    public Action_SpawnEnemiesAroundParty()
    {
    }

    public override void Generate()
    {
        if (!WillHappen())
        {
            return;
        }
        // The model key is fixed; if it yields no model, no crew member gets a copy.
        GameObject model = EntityModelManager.instance.GetModel("pacifier_simulacrum");
        if (model == null)
        {
            return;
        }
        EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile("enemy_default", null);
        Entity entity = null;
        foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            Vector2 normalizedPosition = randomEvent.eventRoom.GetNormalizedPosition(character.transform.position);
            // Normalized x is flipped with 1 - x while y is kept, so a crew member at (0.2, 0.7)
            // gets an enemy at (0.8, 0.7); a failed spawn skips only that crew member.
            entity = Enemy.Spawn(model, profile, randomEvent.eventRoom, false, false, null, 1f - normalizedPosition.x, normalizedPosition.y);
            if (entity == null)
            {
                continue;
            }
            GameEntity gameEntity = entity as GameEntity;
            // The clone-looks task is queued for this crew member before the simulacrum ability's
            // own AI tasks are removed.
            entity.ai.AddTask(new EnemyAITask_CloneLooks(entity.ai, character), 10, true);
            gameEntity.GetToolUsage<EnemyAbility_Simulacrum>().RemoveAITasks();
            if (entity != null)
            {
                AddSpawnedEnemy(entity);
                Enemy enemy = entity as Enemy;
                if (enemy != null)
                {
                    enemy.spawnRoom = randomEvent.eventRoom;
                }
                randomEvent.entities.Add(entity);
                if (entity.stats.hint != null)
                {
                    randomEvent.entityHints.Add(entity.stats.hint);
                }
                randomEvent.eventRoom.SetDangerLevel(randomEvent.eventRoom.dangerLevel - entity.stats.dangerCost, randomEvent.eventRoom.eventDangerLevel, randomEvent.eventRoom.distanceFromStartRoom);
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnEnemiesAroundParty action_SpawnEnemiesAroundParty = new Action_SpawnEnemiesAroundParty();
        action_SpawnEnemiesAroundParty.CloneFrom(this, myEvent);
        return action_SpawnEnemiesAroundParty;
    }
}
