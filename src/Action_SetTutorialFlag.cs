/*
 * On trigger, sets one of six tutorial progress flags on the tutorial manager, chosen by exact
 * match of the flag string. An unmatched string changes nothing, and this action only ever sets
 * flags to true.
 */
using UnityEngine;

public class Action_SetTutorialFlag : EventCinematicAction {

    private string flag;

    public Action_SetTutorialFlag(string flag) {
        this.flag = flag;
    }

    public override void Trigger() {
        // The checks are independent, but all six strings differ, so at most one flag is set per
        // trigger.
        if(flag == "capacitor") {
            TutorialManager.instance.hasTeleportedWithCapacitor = true;
        }
        if(flag == "teleported_with_device") {
            TutorialManager.instance.hasTeleportedWithDevice = true;
        }
        if(flag == "dinged") {
            TutorialManager.instance.hasDinged = true;
        }
        if(flag == "gained_device") {
            TutorialManager.instance.hasGainedDevice = true;
        }
        if(flag == "devices_transported") {
            TutorialManager.instance.hasDevicesBeenTransported = true;
        }
        if(flag == "tutorial_started") {
            TutorialManager.instance.hasTutorialStarted = true;
        }
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SetTutorialFlag eventAction = new Action_SetTutorialFlag(flag);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
