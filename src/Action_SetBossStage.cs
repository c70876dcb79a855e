/*
 * On trigger, moves each living Boss among the targets to the named stage, and ignores targets
 * that are not bosses. The stage string is passed to SetStage unchanged.
 */
using UnityEngine;

public class Action_SetBossStage : EventCinematicAction {

    private string entityID;
    private string stage;

    public Action_SetBossStage(string entityIdentifier, string stageName) {
        entityID = entityIdentifier;
        stage = stageName;
    }

    public override void Trigger() {
        ForEachTarget(entityID, (e) => {
            GameEntity gameEntity = (GameEntity)e;
            Boss boss = gameEntity as Boss;
            if(boss != null && boss.dead == false) {
                boss.SetStage(stage);
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SetBossStage eventAction = new Action_SetBossStage(entityID, stage);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
