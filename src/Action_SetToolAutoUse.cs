/// <summary>
/// When triggered, turns automatic tool use on or off for each landing party member.
/// </summary>
public class Action_SetToolAutoUse : EventCinematicAction
{
    private bool enabled;

    public Action_SetToolAutoUse(bool enabled)
    {
        this.enabled = enabled;
        return;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        foreach (Character member in LandingPartyHandler.instance.party.members)
        {
            if (enabled)
            {
                // Enabling only sets the flag and leaves any tool currently in use alone.
                member.usingToolAutomatically = true;
            }
            else
            {
                // Disable tool as well
                if (member.usingTool && member.toolBeingUsed != null)
                {
                    // A tool that is in use is stopped first, so turning auto use off also ends
                    // the current use. Members with no tool in use only get the flag cleared.
                    member.toolBeingUsed.StopUsing(member);
                }

                member.usingToolAutomatically = false;
            }
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SetToolAutoUse(enabled);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
