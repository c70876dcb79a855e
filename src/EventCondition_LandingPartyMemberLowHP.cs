/// <summary>
/// Passes when any landing party member's relative health is strictly below the low-HP warning
/// limit from settings. An empty party never passes, and the first member found low ends the scan.
/// </summary>
public class EventCondition_LandingPartyMemberLowHP : EventCondition
{
    public EventCondition_LandingPartyMemberLowHP() { }

    public override bool HasBeenMet()
    {
        if (LandingPartyHandler.instance.crew.Count == 0)
            return false;

        foreach (Character crew in LandingPartyHandler.instance.crew)
        {
            if (crew.actualStatics.relativeHealth < SettingsManager.instance.LowHPWarningLimit)
                return true;
        }

        return false;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_LandingPartyMemberLowHP condition = new EventCondition_LandingPartyMemberLowHP();
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
