/// <summary>
/// During generation, switches room shadows on or off for the current map through the IMap
/// singleton, using the flag given at construction.
/// </summary>
public class Action_SetShadowsActive : EventAction
{
    private bool shadowsActive;

    public Action_SetShadowsActive(bool active)
    {
        shadowsActive = active;
    }

    public override void Generate()
    {
        if (!WillHappen())
            return;

        // This runs in Generate rather than Trigger, so the change is made at the event's
        // generation step.
        MonoSingleton<IMap>.instance.SetRoomShadowsActive(shadowsActive);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SetShadowsActive(shadowsActive);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
