/// <summary>
/// Ways item tags are shown: toggled, held, or shown for ten seconds; numModes equals 3.
/// </summary>
public enum ItemTagMode
{
    pushToToggle,
    holdToShow,
    pushToShowFor10s,
    numModes
}
