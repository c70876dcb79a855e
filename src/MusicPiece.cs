/// <summary>
/// Music tracks; none is -1, so galaxyScreen is 0, combatBoss is 8 and numSounds equals 9.
/// </summary>
public enum MusicPiece
{
    none = -1,
    galaxyScreen,
    mainThemeStartup,
    combatStandard,

    // Ship Music
    cantineSong1,
    cantineSong2,
    cantineSong3,

    banter,
    combatExotic,
    combatBoss,
	numSounds
}
