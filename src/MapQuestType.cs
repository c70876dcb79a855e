/// <summary>
/// Objective kinds a map quest can have; none is zero, the default value.
/// </summary>
public enum MapQuestType
{
    none,
    collectDrops,
    killEnemies,
    collectSamples,
    surveyEnvironment,
    killBounty,
    rescuePrisoners
}
