/*
 * During generation, rebuilds the stats of each character target that is not the player's. The
 * crew member's stats are reset, the extra training points are added to its free pool, and then
 * the pool is spent for the given class.
 */
using UnityEngine;

public class Action_AllocateNPCStats : EventAction {

    private string entity;
    private CharacterClass characterClass;
    private int extraTP;

    public Action_AllocateNPCStats(string entityID, CharacterClass charClass, int additionalTP) {
        entity = entityID;
        characterClass = charClass;
        extraTP = additionalTP;
    }

    public override void Generate() {

        if (!WillHappen())
            return;

        // Negative extra points clamp to zero, so -3 becomes 0 and the free pool is not lowered.
        // Clone copies this clamped value.
        extraTP = (extraTP < 0) ? 0 : extraTP;

        ForEachTarget(entity, (e) => {
            GameEntity gameEntity = (GameEntity)e;

            if (gameEntity != null && !gameEntity.IsPlayerOrOwnedByPlayer()) {

                Character character = gameEntity as Character;
                if (character != null && character.crewMember != null) {
                    // Resetting comes first so the extra points are added to the pool left after
                    // the reset, before AllocateTrainingPoints spends it.
                    character.crewMember.ResetStats();
                    character.crewMember.stats.SetFreeTP(character.crewMember.stats.freeTP + extraTP);
                    character.crewMember.AllocateTrainingPoints(characterClass);
                }
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_AllocateNPCStats eventAction = new Action_AllocateNPCStats(entity, characterClass, extraTP);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
