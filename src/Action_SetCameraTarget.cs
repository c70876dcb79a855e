/// <summary>
/// When triggered, points the landing-party camera at an entity chosen by keyword or by event ID,
/// over the stored transition time.
/// </summary>
public class Action_SetCameraTarget : EventCinematicAction
{
    private string entity;
    private float transition;

    public Action_SetCameraTarget(string entityID, float transitionTime)
    {
        entity = entityID;
        transition = transitionTime;
    }

    public override void Trigger()
    {
        // "default" hands the camera back its own current target, with the last flag true.
        if (entity == "default")
        {
            LandingPartyCamera.instance.SetOverrideTarget(LandingPartyCamera.instance.target, transition, true);
            return;
        }
        Entity target = null;
        // "random" picks a uniformly random event entity, since Range's upper bound is exclusive.
        // With no entities it falls through to the else branch and looks up the ID "random".
        if (entity == "random" && randomEvent.entities.Count != 0)
        {
            target = randomEvent.entities[UnityEngine.Random.Range(0, randomEvent.entities.Count)];
        }
        else if (entity == "leader")
        {
            target = MonoSingleton<LandingPartyHandler>.instance.leader;
        }
        else
        {
            target = randomEvent.GetEntityByEventID(entity);
        }
        // A target that cannot be resolved leaves the camera unchanged.
        if (target != null)
        {
            LandingPartyCamera.instance.SetOverrideTarget(target, transition, false);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetCameraTarget clone = new Action_SetCameraTarget(entity, transition);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
