/// <summary>
/// The colossus boss's animator numbers. Its shield ability triggers special action 3.
/// </summary>
public static class Colossus
{
    /// <summary>
    /// Special actions for EntityAnimationController.TriggerSpecialAction.
    /// </summary>
    public enum SpecialAction
    {
        jumpAfterTarget = 1,
        jumpDown = 2,
        stomp = 4
    }
}
