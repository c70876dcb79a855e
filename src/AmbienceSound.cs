/// <summary>
/// Room ambience loops; each value indexes CombatAmbienceContainer.soundAssets.
/// </summary>
public enum AmbienceSound
{
    forest,
    mushroomForest,
    desert,
    ruinedCity,
    snow,
    succulentForest,
    shipDeep,
    cyborgBunker1,
    cyborgBunker2,
    cyborgBunker3,
    gloriousBunker,
    mine,
    primordialTemple
}
