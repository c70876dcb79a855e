/*
 * On trigger, teleports each living target in or out according to the flag. It then plays one long
 * transport sound, but only if at least one target was teleported.
 */
using UnityEngine;

public class Action_TeleportEntity : EventCinematicAction {

    private string entity;
    private bool teleportIn;

    public Action_TeleportEntity(string entityID, bool beamIn) {
        entity = entityID;
        this.teleportIn = beamIn;
    }

    public override void Trigger() {

        // The lambda sets this shared local, so a single sound plays after the loop rather than
        // one per entity.
        bool entitiesWereTeleported = false;

        ForEachTarget(entity, (e) => {
            GameEntity gameEntity = (GameEntity)e;
            if (gameEntity.dead == false) {
                gameEntity.Teleport(teleportIn, false, false, true);
                entitiesWereTeleported = true;
            }
        });

        if (entitiesWereTeleported)
            AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_TeleportEntity eventAction = new Action_TeleportEntity(entity, teleportIn);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
