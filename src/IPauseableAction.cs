/// <summary>
/// Internal contract for an action that runs with a user entity acting on a target entity.
/// </summary>
internal interface IPauseableAction
{
    void Execute(GameEntity user, GameEntity target);
}
