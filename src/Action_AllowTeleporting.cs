/// <summary>
/// When triggered, passes the stored flag to the landing party handler, which enables or disables
/// teleporting.
/// </summary>
public class Action_AllowTeleporting : EventCinematicAction
{
    private bool allowTeleporting;

    public Action_AllowTeleporting(bool allow)
    {
        allowTeleporting = allow;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        // True and false go through the same call, so this one action can either lift or impose
        // the restriction.
        MonoSingleton<LandingPartyHandler>.instance.SetTeleportingAllowed(allowTeleporting);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_AllowTeleporting(allowTeleporting);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
