/// <summary>
/// Settings categories, with All first at zero, ahead of General, Video and Multiplayer.
/// </summary>
public enum SettingCategory
{
    All,
    General,
    Video,
    Multiplayer
}
