/*
 * Counts how many copies of one named item have been researched, split by quality. It also builds
 * a text line from the total, the item name and the template's description. LogData adds one to
 * the total and one to the matching quality counter. Because every item lands in exactly one
 * counter, the total equals the sum of the nine per-quality counts. DisplayString looks up the
 * item template by name and formats the text, adding the description only when the template exists
 * and has a non-empty one.
 */
using UnityEngine;


public class ResearchItemData
{
    public string ItemName;

    public int NumResearchedPoor;
    public int NumResearchedCommon;
    public int NumResearchedUncommon;
    public int NumResearchedExceptional;
    public int NumResearchedRare;
    public int NumResearchedEpic;
    public int NumResearchedArtifact;
    public int NumResearchedLegendary;
    public int NumResearchedUltimate;
    /// <summary>
    /// Incremented for every logged item, whatever its quality.
    /// </summary>
    public int NumTotalResearched;

    public void LogData(InventoryItem item)
    {
        NumTotalResearched++;

        switch (item.actualQuality)
        {
            case ItemQuality.poor:
                NumResearchedPoor++;
                break;
            case ItemQuality.common:
                NumResearchedCommon++;
                break;
            case ItemQuality.uncommon:
                NumResearchedUncommon++;
                break;
            case ItemQuality.exceptional:
                NumResearchedExceptional++;
                break;
            case ItemQuality.rare:
                NumResearchedRare++;
                break;
            case ItemQuality.epic:
                NumResearchedEpic++;
                break;
            case ItemQuality.artifact:
                NumResearchedArtifact++;
                break;
            case ItemQuality.legendary:
                NumResearchedLegendary++;
                break;
            case ItemQuality.ultimate:
                NumResearchedUltimate++;
                break;
            // Qualities not listed above are counted as common, which keeps the total equal to the
            // sum of the counters.
            default:
                NumResearchedCommon++;
                break;
        }
    }

    public string DisplayString()
    {
        // The Colors table holds 0–255 components. Dividing by 255 converts them to the 0–1 range
        // of Unity colors before EncodeColor wraps the count in NGUI color markup.
        string poorCount = NGUIText.EncodeColor(NumResearchedPoor.ToString(), ItemQualityColors.Colors[(int)ItemQuality.poor] / 255.0f);
        string commonCount = NGUIText.EncodeColor(NumResearchedCommon.ToString(), ItemQualityColors.Colors[(int)ItemQuality.common] / 255.0f);
        string uncommonCount = NGUIText.EncodeColor(NumResearchedUncommon.ToString(), ItemQualityColors.Colors[(int)ItemQuality.uncommon] / 255.0f);
        string exceptionalCount = NGUIText.EncodeColor(NumResearchedExceptional.ToString(), ItemQualityColors.Colors[(int)ItemQuality.exceptional] / 255.0f);
        string rareCount = NGUIText.EncodeColor(NumResearchedRare.ToString(), ItemQualityColors.Colors[(int)ItemQuality.rare] / 255.0f);
        string epicCount = NGUIText.EncodeColor(NumResearchedEpic.ToString(), ItemQualityColors.Colors[(int)ItemQuality.epic] / 255.0f);
        string artifactCount = NGUIText.EncodeColor(NumResearchedArtifact.ToString(), ItemQualityColors.Colors[(int)ItemQuality.artifact] / 255.0f);
        string legendaryCount = NGUIText.EncodeColor(NumResearchedLegendary.ToString(), ItemQualityColors.Colors[(int)ItemQuality.legendary] / 255.0f);
        string ultimateCount = NGUIText.EncodeColor(NumResearchedUltimate.ToString(), ItemQualityColors.Colors[(int)ItemQuality.ultimate] / 255.0f);

        string tooltip = null;

        // A missing template and an empty description both produce just "count x name".
        Loot itemInfo = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(ItemName);

        if (itemInfo != null)
        {
            if (!string.IsNullOrEmpty(itemInfo.description))
            {
                // For example, 3 copies of an item named Blaster with a description give: 3x
                // Blaster - "description text".
                tooltip = string.Format("{0}x {1} - \"{2}\"", NumTotalResearched, ItemName, itemInfo.description);
            }
            else
            {
                tooltip = string.Format("{0}x {1}", NumTotalResearched, ItemName);
            }
        }
        else
        {
            tooltip = string.Format("{0}x {1}", NumTotalResearched, ItemName);
        }

        return tooltip;
    }
}
