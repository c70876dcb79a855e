/// <summary>
/// Special state numbers of boss animators, as EntityAnimationController.SetSpecialState takes
/// them.
/// </summary>
public static class BossAnimator
{
    public static class SpecialState
    {
        /// <summary>
        /// The drone hive's open-core state, also set as state 1 by its drone spawning mode.
        /// </summary>
        public const int exhausted = 1;
    }
}
