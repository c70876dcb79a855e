/*
 * Spawns one simulacrum per landing-party crew member at that member's horizontally mirrored room
 * position, each set to copy its crew member's looks and stripped of its simulacrum ability's AI
 * tasks. Spawned enemies are registered with the spawner and event, and each one's danger cost is
 * subtracted from the room.
 */
using UnityEngine;

public class Action_SpawnSimulacrumMirrorMatch : Action_EnemySpawnParent
{
    public Action_SpawnSimulacrumMirrorMatch()
    {
    }

    public override void Generate()
    {
        if (!WillHappen())
        {
            return;
        }
        // Nothing spawns for any crew member if the fixed model key finds no model.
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
            // x becomes 1 - x and y is kept, so a crew member at x 0.3 gets a copy at x 0.7 at the
            // same height.
            entity = Enemy.Spawn(model, profile, randomEvent.eventRoom, false, false, null, 1f - normalizedPosition.x, normalizedPosition.y);
            GameEntity gameEntity = entity as GameEntity;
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
                // Each copy lowers the room's danger level by its own cost, so three cost-5 copies
                // remove 15.
                randomEvent.eventRoom.SetDangerLevel(randomEvent.eventRoom.dangerLevel - entity.stats.dangerCost, randomEvent.eventRoom.eventDangerLevel, randomEvent.eventRoom.distanceFromStartRoom);
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SpawnSimulacrumMirrorMatch action_SpawnSimulacrumMirrorMatch = new Action_SpawnSimulacrumMirrorMatch();
        action_SpawnSimulacrumMirrorMatch.CloneFrom(this, myEvent);
        return action_SpawnSimulacrumMirrorMatch;
    }
}
