/// <summary>
/// Main menu sound cues; none is -1, so real cues index from 0 and numSounds equals 4.
/// </summary>
public enum MainMenuSound
{
    none = -1,
    clickButton,
    deleteSave,
    notice,
    hover,
    numSounds,
}
