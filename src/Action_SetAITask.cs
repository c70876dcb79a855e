/*
 * When triggered, queues a named AI task on each living target. GetTaskByName maps names to task
 * classes, and the extra string arguments feed the tasks that need one. The priority and
 * ignore-state flag pass straight through to AddTask.
 */
using UnityEngine;

public class Action_SetAITask : EventCinematicAction {

    private string taskName;
    private string entity;
    private int taskPriority;
    private bool ignoreCurrentState;
    private string[] args;

    public Action_SetAITask(string entityID, string name, int priority, bool ignoreState, params string[] args) {
        entity = entityID;

        taskName = name;
        taskPriority = priority;
        ignoreCurrentState = ignoreState;
        this.args = args;
        manualTriggerSync = true;
    }

    public override void Trigger() {
        ForEachTarget(entity, (e) => {
            GameEntity gameEntity = (GameEntity)e;

            // A new task object is built for each target, because each wraps that target's AI. An
            // unknown name gives null and adds nothing.
            EntityAITask tempTask = GetTaskByName(gameEntity.ai, taskName);
            if (tempTask != null && gameEntity.dead == false) {
                gameEntity.ai.AddTask(tempTask, taskPriority, ignoreCurrentState);
            }
        });
    }

    /// <summary>
    /// Maps a task name to a new task for the given AI by exact string match. The two chat tasks
    /// need at least one argument, which is passed as their text. Without one, the name matches
    /// nothing and null is returned. For example, "idle_chat" with args {"greet"} builds an
    /// idle-and-chat task given "greet".
    /// </summary>
    private EntityAITask GetTaskByName(EntityAI ai, string name) {

        if (name == "walk_out_of_toilet") {
            return new GameEntityAITask_WalkOutOfToilet(ai);
        } else if (name == "drone_hover_out_of_toilet") {
            return new DroneAITask_HoverOutOfToilet(ai);
        } else if (name == "walk_out_of_hatch") {
            return new GameEntityAITask_WalkOutOfHatch(ai);
        } else if (name == "boss_walk_forward") {
            return new BossAITask_WalkForward(ai);
        } else if (name == "boss_start_hovering") {
            return new BossAITask_StartHovering(ai);
        } else if (name == "idle_chat" && args.Length >= 1) {
            return new GameEntityAITask_IdleAndChat(ai, args[0]);
        } else if (name == "wander_chat" && args.Length >= 1) {
            return new EnemyAITask_WanderAndChat(ai, args[0]);
        } else if (name == "make_prone") {
            return new GameEntityAITask_MakeProne(ai);
        } else if (name == "idle") {
            // The idle task is created with 0 as its second argument.
            return new EntityAITask_Idle(ai, 0);
        } else if (name == "npcFaceLeader") {
            return new GameEntityAITask_NPCFaceLeader(ai);
        } else if (name == "faceEntity") {
            // The first argument is an event ID, resolved to another event entity that the task
            // faces.
            GameEntity otherEntity = randomEvent.GetEntityByEventID(args[0]) as GameEntity;
            return new GameEntityAITask_FaceEntity(ai, otherEntity);
        }

        return null;
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SetAITask eventAction = new Action_SetAITask(entity, taskName, taskPriority, ignoreCurrentState, args);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
