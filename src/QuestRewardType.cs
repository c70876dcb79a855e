/// <summary>
/// Reward state for a quest: not selected, unavailable, or loot, fuel or matter.
/// </summary>
public enum QuestRewardType
{
    notSelected,
    unavailable,
    loot,
    fuel,
    matter
}
