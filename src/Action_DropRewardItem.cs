/*
 * On trigger, places the event's chosen reward item at the inherited target entity's position, and
 * does nothing when the event has no reward item.
 */
using UnityEngine;

public class Action_DropRewardItem : Action_BuyRewardItem {

    public Action_DropRewardItem(string dropEntityID) : base(dropEntityID) { }

    public override void Trigger() {

        if (randomEvent.rewardItem == null)
            return;

        InstantiateRewardItem(randomEvent.rewardItem, GetTargetPosition());
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_DropRewardItem eventAction = new Action_DropRewardItem(entityID);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
