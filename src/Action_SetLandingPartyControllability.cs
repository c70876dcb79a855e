/*
 * On trigger, turns the landing party control UI on or off through its shared instance, according
 * to the flag fixed at construction. Clone copies that flag.
 */
using UnityEngine;

public class Action_SetLandingPartyControllability : EventCinematicAction {

    private bool controlsActive;

    public Action_SetLandingPartyControllability(bool controlsActive) {
        this.controlsActive = controlsActive;
    }

    public override void Trigger() {
        LandingPartyControlUI.instance.ToggleActive(controlsActive);
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_SetLandingPartyControllability eventAction = new Action_SetLandingPartyControllability(controlsActive);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
