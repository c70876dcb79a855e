/*
 * On trigger, calls SayLineActual with the line and confirmation flag on each living target
 * entity. There is no object path, so a null or empty entity ID makes the trigger do nothing.
 */
using UnityEngine;

public class Action_SayLineActual : EventCinematicAction {

    private string lineName;
    private string entity;
    private bool confirmation;

    public Action_SayLineActual(string entityID, string line, bool confirmation = false) {
        lineName = line;
        entity = entityID;
        this.confirmation = confirmation;
    }

    public override void Trigger() {

        if (!string.IsNullOrEmpty(entity)) {
            ForEachTarget(entity, (e) => {
                GameEntity otherGameEntity = e as GameEntity;
                // Dead targets are skipped, so only living entities speak.
                if (otherGameEntity.dead == false) {

                    otherGameEntity.SayLineActual(lineName, confirmation);
                }
            });
        }
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SayLineActual eventAction = new Action_SayLineActual(entity, lineName, confirmation);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
