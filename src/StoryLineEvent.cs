/// <summary>
/// Story events are numbered 0 to 7. notSet is -1, and numEvents holds their count, 8.
/// </summary>
public enum StoryLineEvent
{
    notSet = -1,
    strangerEncounter = 0,
    bossColossus = 1,
    bossBulbous = 2,
    bossDroneHive = 3,
    bossHydra = 4,
    finalBossActive = 5,
    infestedCompanyShip = 6,
    bossPresident = 7,
    numEvents = 8,
}
