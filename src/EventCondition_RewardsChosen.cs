/// <summary>
/// Passes when the reward window reports that nobody is still choosing rewards. The player returned
/// through the out parameter is discarded.
/// </summary>
public class EventCondition_RewardsChosen : EventCondition
{
    public EventCondition_RewardsChosen() { }

    public override bool HasBeenMet()
    {
        NetPlayer somePlayer;
        return !EventRewardWindow.instance.IsSomeoneChoosingRewards(out somePlayer);
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_RewardsChosen condition = new EventCondition_RewardsChosen();
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
