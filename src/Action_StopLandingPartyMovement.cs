/*
 * On trigger, stops the landing party's movement through the map singleton, which is cast to
 * GameMap first. The action carries no settings.
 */
using UnityEngine;

public class Action_StopLandingPartyMovement : EventCinematicAction {

    public Action_StopLandingPartyMovement() { }

    public override void Trigger() {
        ((GameMap)MonoSingleton<IMap>.instance).StopLandingPartyMovement();
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_StopLandingPartyMovement eventAction = new Action_StopLandingPartyMovement();
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
