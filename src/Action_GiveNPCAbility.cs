/*
 * Adds an AI tool usage to each target that is not the player's during generation. The ability
 * type string is parsed into a type, and an instance is created for that entity and attached. The
 * AI state is refreshed when the entity is aggroed, or when it is idle and the new tool is flagged
 * useAlways.
 */
using UnityEngine;

public class Action_GiveNPCAbility : EventAction {

    private string entity;
    private string abilityType;

    public Action_GiveNPCAbility(string entityID, string type) {
        entity = entityID;
        abilityType = type;
    }

    public override void Generate() {

        if (!WillHappen())
            return;

        ForEachTarget(entity, (e) => {
            GameEntity gameEntity = e as GameEntity;

            if (gameEntity.IsPlayerOrOwnedByPlayer())
                return;

            // A name that does not parse gives null, and the target is left unchanged.
            System.Type type = ToolUsageHandler.Parse(abilityType);

            if (type != null) {
                ToolUsageHandler newTool = ToolUsageHandler.Create(type, gameEntity);

                if(newTool != null) {
                    gameEntity.AddToolUsage(newTool);

                    // An idle entity whose new tool is not flagged useAlways keeps its current
                    // state without a refresh.
                    if (gameEntity.ai.state == EntityAI.State.aggro || (gameEntity.ai.state == EntityAI.State.idle && newTool.useAlways)) {
                        gameEntity.ai.RefreshState();
                    }
                }
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_GiveNPCAbility eventAction = new Action_GiveNPCAbility(entity, abilityType);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
