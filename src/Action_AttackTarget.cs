/*
 * When triggered, makes each target entity hostile toward a chosen group: every event entity for
 * "enemies", every landing party crew member for "crew", or one event entity looked up by event ID
 * otherwise. Each pairing adds both sides to each other's threat lists and aggroes the victim onto
 * the attacker. The threat target is updated once, after the pairings for that attacker.
 */
using UnityEngine;

public class Action_AttackTarget : EventCinematicAction {
    private string entity;
    private string targetName;

    public Action_AttackTarget(string entityID, string target) {
        entity = entityID;
        targetName = target;
    }

    public override void Trigger() {
        ForEachTarget(entity, (e) => {
            GameEntity gameEntity = (GameEntity)e;
            if(targetName == "enemies") {
                foreach(Entity entityTo in randomEvent.entities) {
                    gameEntity.threat.AddEntity(entityTo);
                    entityTo.threat.AddEntity(gameEntity);
                    gameEntity.threat.AggroUs(entityTo);
                }

                gameEntity.threat.UpdateThreatEntity();
            } else if(targetName == "crew") {
                // The friendly flag is cleared only in the crew case, not for the other targets.
                gameEntity.npcFriendly = false;
                foreach(Character character in LandingPartyHandler.instance.crew) {
                    gameEntity.threat.AddEntity(character);
                    character.threat.AddEntity(gameEntity);
                    gameEntity.threat.AggroUs(character);
                }
                gameEntity.threat.UpdateThreatEntity();
            } else {
                // Any other name is treated as an event ID. If it resolves to nothing, no pairing
                // is made, but the threat target is still updated.
                GameEntity otherEntity = randomEvent.GetEntityByEventID(targetName) as GameEntity;

                if(otherEntity != null) {
                    gameEntity.threat.AddEntity(otherEntity);
                    otherEntity.threat.AddEntity(gameEntity);
                    gameEntity.threat.AggroUs(otherEntity);
                }
                gameEntity.threat.UpdateThreatEntity();
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_AttackTarget eventAction = new Action_AttackTarget(entity, targetName);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
