/*
 * Holds a weighted distribution over ItemQuality values and draws qualities from it. The weighted
 * constructor stores each raw weight and a running cumulative total per quality. The draw methods
 * pick the first cumulative entry that reaches a uniform roll between 0 and the overall sum. The
 * shared preset tables are static and stay null until InitializeDefaultTables runs. The loot
 * handler multiplies tables by the default and one presets, so that call must come before loot
 * generation. Multiplying two tables multiplies their weights quality by quality and rebuilds the
 * cumulative totals.
 */
using UnityEngine;
using System;

public class QualityTable
{
	private static QualityTable defaultQualityTable;
    private static QualityTable marketQualityTable;
    private static QualityTable blackMarketQualityTable;
    private static QualityTable improvedBlackMarketQualityTable;
    private static QualityTable startItemQualityTable;
    private static QualityTable startItemPremiumQualityTable;
    /// <summary>
    /// All weights are 1, so the product with any table keeps that table's weights; this makes it
    /// the neutral multiplier.
    /// </summary>
    private static QualityTable theOneTable; // dont touch this

	/// <summary>
	/// Cumulative totals added in parameter order poor to ultimate; with the defaults poor holds
	/// 0.08, common 0.30, uncommon 0.50 and ultimate about 0.6677.
	/// </summary>
	float[] table;
	/// <summary>
	/// Raw per-quality weights, kept so the * operator can recombine tables.
	/// </summary>
	float[] weights;
	/// <summary>
	/// Upper bound for the roll; the weights need not add up to 1 or 100.
	/// </summary>
	float sum;

	public QualityTable(float poor		 = 0.08f,
                        float common     = 0.22f,
                        float uncommon   = 0.20f,
                        float exceptional= 0.10f,
						float rare       = 0.05f,
                        float epic       = 0.015f,
                        float artifact   = 0.0025f,
                        float legendary  = 0.000225f,
                        float ultimate   = 0.00002f
        ) // these weights are not exactly in per cent
	{
		// ItemQuality.numTypes sizes both arrays, so every quality from poor to ultimate needs an
		// index below it.
		table = new float[(int)ItemQuality.numTypes];
        weights = new float[(int)ItemQuality.numTypes];
		sum = 0;

		sum += poor;
		table[(int)ItemQuality.poor] = sum;
		sum += common;
		table[(int)ItemQuality.common] = sum;
		sum += uncommon;
		table[(int)ItemQuality.uncommon] = sum;
		sum += exceptional;
		table[(int)ItemQuality.exceptional] = sum;
		sum += rare;
		table[(int)ItemQuality.rare] = sum;
		sum += epic;
		table[(int)ItemQuality.epic] = sum;
        sum += artifact;
        table[(int)ItemQuality.artifact] = sum;
        sum += legendary;
        table[(int)ItemQuality.legendary] = sum;
        sum += ultimate;
        table[(int)ItemQuality.ultimate] = sum;

        weights[(int)ItemQuality.poor] = poor;
        weights[(int)ItemQuality.common] = common;
        weights[(int)ItemQuality.uncommon] = uncommon;
        weights[(int)ItemQuality.exceptional] = exceptional;
        weights[(int)ItemQuality.rare] = rare;
        weights[(int)ItemQuality.epic] = epic;
        weights[(int)ItemQuality.artifact] = artifact;
        weights[(int)ItemQuality.legendary] = legendary;
        weights[(int)ItemQuality.ultimate] = ultimate;
	}

	public QualityTable(ItemQuality quality)
	{
		table = new float[(int)ItemQuality.numTypes];
        weights = new float[(int)ItemQuality.numTypes];
		// sum is 1 with a single table and weight entry of 1, so the draw targets that one
		// quality; a value matched by no case, such as numTypes, leaves every entry 0.
		sum = 1f;

		switch (quality)
		{
		case ItemQuality.poor:
			table[(int)ItemQuality.poor] = 1;
            weights[(int)ItemQuality.poor] = 1;
            break;
		case ItemQuality.common:
			table[(int)ItemQuality.common] = 1;
            weights[(int)ItemQuality.common] = 1;
            break;
		case ItemQuality.uncommon:
			table[(int)ItemQuality.uncommon] = 1;
            weights[(int)ItemQuality.uncommon] = 1;
            break;
		case ItemQuality.exceptional:
			table[(int)ItemQuality.exceptional] = 1;
            weights[(int)ItemQuality.exceptional] = 1;
            break;
		case ItemQuality.rare:
			table[(int)ItemQuality.rare] = 1;
            weights[(int)ItemQuality.rare] = 1;
            break;
		case ItemQuality.epic:
			table[(int)ItemQuality.epic] = 1;
            weights[(int)ItemQuality.epic] = 1;
            break;
        case ItemQuality.legendary:
            table[(int)ItemQuality.legendary] = 1;
            weights[(int)ItemQuality.legendary] = 1;
            break;
        case ItemQuality.artifact:
            table[(int)ItemQuality.artifact] = 1;
            weights[(int)ItemQuality.artifact] = 1;
            break;
        case ItemQuality.ultimate:
            table[(int)ItemQuality.ultimate] = 1;
            weights[(int)ItemQuality.ultimate] = 1;
            break;
        }
	}

	public static QualityTable defaultTable
	{
		get
		{
			return defaultQualityTable;
		}
	}

    public static QualityTable market
    {
        get
        {
            return marketQualityTable;
        }
    }

    public static QualityTable blackMarket
    {
        get
        {
            return blackMarketQualityTable;
        }
    }

    public static QualityTable improvedBlackMarket
    {
        get
        {
            return improvedBlackMarketQualityTable;
        }
    }

    public static QualityTable startItem
    {
        get
        {
            return startItemQualityTable;
        }
    }

    public static QualityTable startItemPremium
    {
    get
        {
            return startItemPremiumQualityTable;
        }
    }
    
    /// <summary>
    /// a.k.a. the 100% sure table
    /// </summary>
    public static QualityTable oneTable
    {
        get
        {
            return theOneTable;
        }
    }

    /// <summary>
    /// Must run before any preset getter is used, since the fields are null until then; each call
    /// replaces the presets with new instances.
    /// </summary>
    public static void InitializeDefaultTables()
	{
        defaultQualityTable			= new QualityTable(0.08f, 0.22f, 0.20f, 0.10f, 0.05f, 0.015f, 0.0025f, 0.000225f, 0.00002f);
        // Market weights use a larger scale than the defaults, which works because each draw rolls
        // against its own table's sum.
        marketQualityTable			= new QualityTable(      0,     0,   10.0f,   2.0f,  0.40f,  0.08f,       0,         0,        0);
        blackMarketQualityTable     = new QualityTable(      0,     0,   12.0f,   9.0f,  6.00f,  3.00f,  1.00f,      0.10f,  0.001f);
        improvedBlackMarketQualityTable = new QualityTable(0, 0,    11.0f, 8.0f,         5.00f,  2.00f,  1.00f,      0.01f,  0.001f);
        startItemQualityTable       = new QualityTable(      1,     2, 0.20f,      0,         0,     0,       0,       0,        0);//uncommon, cause rares and expensives are saved for the ships
        startItemPremiumQualityTable= new QualityTable(      0,     2,     1,    0.5f,        0,     0,       0,       0,        0);//common, uncommon, exceptional
        theOneTable                 = new QualityTable(      1,     1,     1,      1,        1,     1,       1,       1,        1);	
    }

	public float this[ItemQuality quality]
	{
		get
		{
			// Returns the cumulative total up to this quality, not its own weight.
			return table[(int) quality];
		}
	}

	public ItemQuality GetRandomQuality(int lvl, bool limitQualityByLevel = true)
	{
        // The float Range may return sum itself, which still matches the last entry because that
        // entry was assigned the same final sum.
        float rand = UnityEngine.Random.Range(0, sum);
        float random;
        // Clamped then scaled: level 10 gives (10 + 3) / 23 * 100 ≈ 56.5, levels at or below 3
        // give about 26.1, and level 20 or more gives 100.
        float maximum = (Mathf.Clamp(lvl, 3, 20) + 3) / 23f * 100;
		
		for (int i = 0 ; i < (int) ItemQuality.numTypes ; i++)
		{
            // Only indexes after uncommon get this extra roll, and each one gets a fresh roll.
            if (limitQualityByLevel && i > (int)ItemQuality.uncommon)
            {
                random = UnityEngine.Random.Range(0f, 100f);

                if (random > maximum)
                {
                    return (ItemQuality)i;
                }
            }

			// Picks the first index whose cumulative total reaches the roll.
			if (table[i] >= rand)
			{
				return (ItemQuality) i;
			}
		}
        
        Debug.Log("jotain outoo tapahtu " + ItemQuality.poor + " sum: " + sum + " random: " + rand);
		return ItemQuality.poor;
	}


    /// <summary>
    /// Always use this one for misc items!
    /// </summary>
    public ItemQuality GetRandomMiscQuality()
    {
        float rand = UnityEngine.Random.Range(0, sum);

        for (int i = 0; i < (int)ItemQuality.numTypes; i++)
        {
            // Strict >, so a quality with zero weight, whose total equals its predecessor's, can
            // never be chosen; there is no level limit here.
            if (table[i] > rand)
            {
                return (ItemQuality)i;
            }
        }

        return ItemQuality.poor;
    }


	public static ItemQuality ParseItemQuality(string text)
	{
		try
		{
			// Enum.Parse is case-sensitive here and throws on null, empty or unknown text; every
			// such failure is caught below.
			var itemQuality = (ItemQuality) Enum.Parse(typeof (ItemQuality), text);
			return itemQuality;
		}
		catch
		{
			// numTypes serves as the result for text that names no quality.
			return ItemQuality.numTypes;
		}
	}
    
    /// <summary>
    /// To be used to multiply quality weights from modelinfos with creature and loot level quality tables
    /// </summary>
    public static QualityTable operator*(QualityTable t1, QualityTable t2)
    {
        // Weights multiply index by index, e.g. blackMarket's uncommon weight 12 times the
        // default's 0.20 gives 2.4; the new instance then rebuilds its own cumulative table and
        // sum, and a null operand throws when its weights are read.
        return new QualityTable( t1.weights[0] * t2.weights[0],
                                 t1.weights[1] * t2.weights[1],
                                 t1.weights[2] * t2.weights[2],
                                 t1.weights[3] * t2.weights[3],
                                 t1.weights[4] * t2.weights[4],
                                 t1.weights[5] * t2.weights[5],
                                 t1.weights[6] * t2.weights[6],
                                 t1.weights[7] * t2.weights[7],
                                 t1.weights[8] * t2.weights[8]);
    }
}
