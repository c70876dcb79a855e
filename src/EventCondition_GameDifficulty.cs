/// <summary>
/// Passes only when the game manager's current difficulty equals the one given at construction. The
/// condition may be used as a room requirement, and Clone keeps the same difficulty.
/// </summary>
public class EventCondition_GameDifficulty : EventCondition
{
    Difficulty difficulty;

    public EventCondition_GameDifficulty(Difficulty diff)
    {
        difficulty = diff;
        canbeUsedAsRoomRequirement = true;
    }

    public override bool HasBeenMet()
    {
        return GameManager.instance.difficulty == difficulty;
    }

    public override EventCondition Clone(RandomEvent myEvent)
    {
        EventCondition_GameDifficulty condition = new EventCondition_GameDifficulty(difficulty);
        condition.CloneFrom(this, myEvent);
        return condition;
    }
}
