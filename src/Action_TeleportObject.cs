/*
 * On trigger, makes a named event prop appear or disappear with a teleport effect. A teleport
 * prefab is spawned at the prop's position. Tintable props fade through the stealth effect and are
 * toggled one second later, while props that are not tintable are toggled at once with a warning.
 * Both paths set the room's navgridIsDirty flag.
 */
using UnityEngine;
using Extensions;

public class Action_TeleportObject : EventCinematicAction {

    private string objectID;
    private bool teleportIn;

    public Action_TeleportObject(string objID, bool beamIn) {
        objectID = objID;
        teleportIn = beamIn;
    }

    public override void Trigger() {

        if (string.IsNullOrEmpty(objectID))
            return;

        GameObject eventObject = randomEvent.eventRoom.FindEventObjectByID(objectID);

        if (eventObject == null)
            return;

        Object.Instantiate(MonoSingleton<EffectContainer>.instance.itemTeleportPrefab, eventObject.transform.position, Quaternion.identity);

        TintableEntity tintableEntity = eventObject.GetComponent<TintableEntity>();
        if(tintableEntity == null) {
            Debug.LogWarning("[Action_TeleportObject] Trying to teleport a prop which is not tintable! (" + eventObject.name + ")");
            eventObject.SetActive(teleportIn);
            randomEvent.eventRoom.navgridIsDirty = true;
            return;
        }

        // A minimum cloak alpha of 0 lets the stealth effect fade all the way out before the
        // delayed toggle.
        tintableEntity.SetMinCloakAlpha(0f);
        tintableEntity.ApplyStealthEffect(true, false);

        Utils.ExecuteAfter(() => {
            eventObject.SetActive(teleportIn);
            randomEvent.eventRoom.navgridIsDirty = true;
        }, 1.0f);

        // Emission rates of all child particle systems are set to zero at once, before the delayed
        // SetActive runs.
        ParticleSystem[] particleSystems = eventObject.GetComponentsInChildren<ParticleSystem>();

        particleSystems.ForEach((p) => p.emissionRate = 0);
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_TeleportObject eventAction = new Action_TeleportObject(objectID, teleportIn);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
