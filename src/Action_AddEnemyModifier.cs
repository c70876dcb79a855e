/*
 * Attaches an enemy modifier to each living Enemy among an event's targets during generation. It
 * picks either a named modifier or a random one from the shared modifier handler, and Clone copies
 * both settings into a new action bound to another event.
 */
using UnityEngine;

public class Action_AddEnemyModifier : EventAction {

    private string entity;
    private string modifier;

    public Action_AddEnemyModifier(string entityID, string modifierName) {
        entity = entityID;
        modifier = modifierName;
    }

    public override void Generate() {

        if (!WillHappen())
            return;

        ForEachTarget(entity, (e) => {

            if (e.dead)
                return;

            Enemy enemy = e as Enemy;

            if (enemy != null) {
                EnemyModifier enemyMod = null;

                // A null name and the literal "random" both pick a random modifier. Targets that
                // are not Enemy instances never reach this point.
                if (modifier == null || modifier == "random") {
                    enemyMod = EnemyModifierHandler.instance.GetRandomModifier();
                } else {
                    enemyMod = EnemyModifierHandler.instance.GetModifier(modifier);
                }

                // A name the handler does not know gives null, and the enemy is left unchanged.
                if (enemyMod != null) {
                    enemy.AddModifier(enemyMod);
                }
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_AddEnemyModifier eventAction = new Action_AddEnemyModifier(entity, modifier);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
