/*
 * Holds the fixed stats of an armor loot item: armor, unscaled armor, fire, radiation and
 * corrosion resistance, armor type, secondary stat and a paperdoll model index. The constructor
 * sets them once and read-only properties expose them. Clone builds an equal copy.
 */
using UnityEngine;

public class ArmorItem : Loot
{
    private float pArmor;
    private float pFireResistance;
    private float pRadiationResistance;
    private float pCorrosionResistance;
    private ArmorType pArmorType;
    private ModifiableStats pSecondaryStat;
    private float pUnscaledArmor;

    private PaperdollItemIndex pModel;

    /// <summary>
    /// Stores each argument in its field or in an inherited Loot member and builds the paperdoll
    /// index from x and y. lootType is always armour, whatever the arguments say. baseData goes
    /// only to the base constructor.
    /// </summary>
    public ArmorItem(string n, string s, ArmorType h, int x, int y, float a, float unscaledArmor, float b, float c, float d, float e, int f, float g, ModifiableStats secondaryStat = ModifiableStats.none, bool equippable = true, QualityTable quality = null, LootBaseData baseData = null) : base(baseData)
    {
        name = n;
        iconFileName = s;
        pModel = new PaperdollItemIndex(x, y);
        pArmorType = h;
        pArmor = a;
        pUnscaledArmor = unscaledArmor;
        pFireResistance = b;
        pRadiationResistance = c;
        pCorrosionResistance = d;
        pWeight = e;
        pMinILvl = f;
        pBasePrice = g;
        pSecondaryStat = secondaryStat;
        lootType = LootType.armour;
        pCanBeEquipped = equippable;
        qualityTable = quality;
    }

    public float armor
    {
        get
        {
            return pArmor;
        }
    }

    public float fireResistance
    {
        get
        {
            return pFireResistance;
        }
    }

    public float radiationResistance
    {
        get
        {
            return pRadiationResistance;
        }
    }

    public float corrosionResistance
    {
        get
        {
            return pCorrosionResistance;
        }
    }

    public PaperdollItemIndex model
    {
        get
        {
            return pModel;
        }
    }
    
    public ArmorType armorType
    {
        get
        {
            return pArmorType;
        }
    }

    public ModifiableStats secondaryStat
    {
        get
        {
            return pSecondaryStat;
        }
    }

    // The armor of the ArmorItem without multipliers applied
    public float unscaledArmor
    {
        get
        {
            return pUnscaledArmor;
        }
    }

    /// <summary>
    /// Rebuilds the item through the constructor from its current values, reading the model's sheet
    /// number and index back out. baseData is left at its default here. CopyActions and
    /// CopyBaseData then carry this instance's actions and base data over to the copy.
    /// </summary>
    public override Loot Clone()
    {
        Loot item = new ArmorItem(lootName, iconName, pArmorType, pModel.sheetNumber, pModel.sheetIndex, armor, pUnscaledArmor, fireResistance, radiationResistance, corrosionResistance, weight, minILvl, basePrice, secondaryStat, canBeEquipped, qualityTable);
        item.CopyActions(this);
        item.CopyBaseData(this);

        return item;
    }
}
