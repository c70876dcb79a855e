/*
 * On trigger, switches the AI of each living target entity to a named profile from the profile
 * manager. An unknown profile name ends the action before any target is visited, so no entity gets
 * a profile that does not exist.
 */
using UnityEngine;

public class Action_SetAIProfile : EventCinematicAction {

    private string entityID;
    private string profileName;

    public Action_SetAIProfile(string entityIdentifier, string name) {
        entityID = entityIdentifier;
        profileName = name;
    }

    public override void Trigger() {

        if (!MonoSingleton<EntityAIProfileManager>.instance.ProfileExists(profileName))
            return;

        ForEachTarget(entityID, (e) => {
            if (e.dead) return;
            
            GameEntity gameEntity = (GameEntity)e;

            // The profile is fetched again for each target rather than once before the loop.
            EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(profileName);
            gameEntity.ai.SetProfile(profile);
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SetAIProfile eventAction = new Action_SetAIProfile(entityID, profileName);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
