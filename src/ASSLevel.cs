/// <summary>
/// Difficulty level, from 0 (omChant, the easiest) to 8 (vuvuzelaOrchestra). radioSilence, 3, is
/// the usual level. The value is saved as a char and sent as a byte, and the quest screen's list
/// holds the levels at their own index.
/// </summary>
public enum ASSLevel
{
    omChant,
    whalesong,
    smoothJazz,
    radioSilence,
    yourMamaJokes,
    profanities,
    racialInsults,
    blasphemy,
    vuvuzelaOrchestra,

    /// <summary>
    /// Level given to save files written before the level was saved: the usual one.
    /// </summary>
    onlyLandingPartyDetails = radioSilence
}
