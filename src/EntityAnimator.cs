/// <summary>
/// Special action and special state numbers of entity animators, as
/// EntityAnimationController.TriggerSpecialAction and SetSpecialState take them (1 and up).
/// </summary>
public static class EntityAnimator
{
    public static class SpecialAction
    {
        public const int action2 = 2;
    }

    /// <summary>
    /// Each state is the first special state of the animator of the enemy that uses it.
    /// </summary>
    public enum SpecialState
    {
        Rolling = 1,
        HoppingDance = 1
    }
}
