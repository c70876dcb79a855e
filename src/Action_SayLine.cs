/*
 * On trigger, has a line spoken by each living target entity. When no entity ID is set, the
 * TalkingObject component on a named event object speaks it instead. The entity path passes the
 * confirmation flag on, while the object path always passes false.
 */
using UnityEngine;

public class Action_SayLine : EventCinematicAction {

    private string lineName;
    private string entity;
    private string objID;
    private bool confirmation;

    public Action_SayLine(string entityID, string objectID, string line, bool confirmation = false) {
        lineName = line;
        entity = entityID;
        objID = objectID;
        this.confirmation = confirmation;
    }

    public override void Trigger() {

        // The entity ID takes precedence, so the object ID is used only when the entity ID is null
        // or empty.
        if (!string.IsNullOrEmpty(entity)) {
            ForEachTarget(entity, (e) => {
                GameEntity otherGameEntity = e as GameEntity;
                
                if(otherGameEntity.dead == false) {
                    otherGameEntity.SayLine(lineName, confirmation);
                }
            });

        } else if (!string.IsNullOrEmpty(objID)) {

            GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(objID);

            // A missing object, or one without a TalkingObject, stays silent.
            if (eventObject != null) {
                TalkingObject talkingObject = eventObject.GetComponent<TalkingObject>();

                if (talkingObject != null) {
                    talkingObject.SayLine(lineName, false);
                }
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SayLine eventAction = new Action_SayLine(entity, objID, lineName, confirmation);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
