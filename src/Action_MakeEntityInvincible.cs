/*
 * During generation, if the action happens, sets or clears invincibility on each target entity
 * according to the flag given at construction. Clone keeps both the entity ID and the flag.
 */
using UnityEngine;

public class Action_MakeEntityInvincible : EventAction {

    private string entity;
    private bool invincible;

    public Action_MakeEntityInvincible(string entityID, bool isInvincible) {
        entity = entityID;
        invincible = isInvincible;
    }

    public override void Generate() {

        if (!WillHappen())
            return;

        ForEachTarget(entity, (e) => {
            GameEntity gameEntity = (GameEntity)e;
            gameEntity.SetInvincible(invincible);
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_MakeEntityInvincible eventAction = new Action_MakeEntityInvincible(entity, invincible);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
