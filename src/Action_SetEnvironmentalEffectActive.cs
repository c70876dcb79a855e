/// <summary>
/// At generation, activates or deactivates the environmental effect registered under the given name
/// in the event's namedEnvironmentals. An unknown name does nothing.
/// </summary>
public class Action_SetEnvironmentalEffectActive : EventAction
{
    private bool setActive;
    private string id;

    public Action_SetEnvironmentalEffectActive(string id, bool active)
    {
        setActive = active;
        this.id = id;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }
        // The lookup uses the exact dictionary key, so the name must match the registered one.
        if (randomEvent.namedEnvironmentals.ContainsKey(id))
        {
            if (setActive)
            {
                randomEvent.namedEnvironmentals[id].Activate();
            }
            else
            {
                randomEvent.namedEnvironmentals[id].Deactivate();
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetEnvironmentalEffectActive clone = new Action_SetEnvironmentalEffectActive(id, setActive);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
