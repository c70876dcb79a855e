using UnityEngine;

public struct ItemQualityNames
{
    /// <summary>
    /// Untranslated tier names in tier order. Use GetName for display text.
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
    /// Each tier is translated from its English name, so these keys must match the language table.
    /// An unlisted value falls through to the fixed string below.
    /// </summary>
    public static string GetName(InventoryItem.ItemQuality quality)
    {
        switch (quality)
        {
            case InventoryItem.ItemQuality.poor: return Language.GetTranslationByOriginal("Poor");
            case InventoryItem.ItemQuality.common: return Language.GetTranslationByOriginal("Common");
            case InventoryItem.ItemQuality.uncommon: return Language.GetTranslationByOriginal("Uncommon");
            case InventoryItem.ItemQuality.exceptional: return Language.GetTranslationByOriginal("Exceptional");
            case InventoryItem.ItemQuality.rare: return Language.GetTranslationByOriginal("Rare");
            case InventoryItem.ItemQuality.epic: return Language.GetTranslationByOriginal("Epic");
            case InventoryItem.ItemQuality.artifact: return Language.GetTranslationByOriginal("Artifact");
            case InventoryItem.ItemQuality.legendary: return Language.GetTranslationByOriginal("Legendary");
            case InventoryItem.ItemQuality.ultimate: return Language.GetTranslationByOriginal("Ultimate");
        }
        return "Lol";
    }
}
