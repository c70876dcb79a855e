/*
 * Maps item qualities to display text. Names keeps the nine English names, and GetName returns the
 * Language translation of the name that matches a quality.
 */
using UnityEngine;

public struct ItemQualityNames
{
    /// <summary>
    /// These are the raw English strings, the same ones GetName uses as translation keys.
    /// </summary>
    public static string[] Names = { 
                                     "Poor",
                                     "Common",
                                     "Uncommon",//Green
                                     "Exceptional",
                                     "Rare",//Blue
                                     "Epic",//Purple
                                     "Artifact",//Red
                                     "Legendary",//Orange
                                     "Ultimate"//Cyan
    };

    /// <summary>
    /// Each case passes its English name as the lookup key, so renaming one needs matching
    /// translation data. A value that matches no case skips translation and returns a fixed
    /// literal.
    /// </summary>
    public static string GetName(ItemQuality quality)
    {
        switch (quality)
        {
            case ItemQuality.poor: return Language.GetTranslationByOriginal("Poor");
            case ItemQuality.common: return Language.GetTranslationByOriginal("Common");
            case ItemQuality.uncommon: return Language.GetTranslationByOriginal("Uncommon");
            case ItemQuality.exceptional: return Language.GetTranslationByOriginal("Exceptional");
            case ItemQuality.rare: return Language.GetTranslationByOriginal("Rare");
            case ItemQuality.epic: return Language.GetTranslationByOriginal("Epic");
            case ItemQuality.artifact: return Language.GetTranslationByOriginal("Artifact");
            case ItemQuality.legendary: return Language.GetTranslationByOriginal("Legendary");
            case ItemQuality.ultimate: return Language.GetTranslationByOriginal("Ultimate");
        }
        return "Lol";
    }
}
