/*
 * Defines the item models that cannot be equipped. MiscItem fills the shared Loot fields and sets
 * the misc loot type. Each subclass adds one value: research points, fuel or matter amount,
 * credits, a ship module type, a stack size or a handler object. Every Clone rebuilds the object
 * through its own constructor with the current values, then calls CopyActions and CopyBaseData.
 * baseData is therefore never passed to the constructor but copied from the source afterwards.
 * Handler and defence objects are passed to the copy as the same references.
 */
using UnityEngine;

public class MiscItem : Loot
{
    /// <summary>
    /// Set at construction, read through miscType and passed on by every Clone.
    /// </summary>
    protected MiscItemType pMiscType;

    public MiscItem(string itemName, string icon, float weight, int minLvl, float basePrice, MiscItemType type, string description, QualityTable quality = null, LootBaseData baseData = null) : base(baseData)
    {
        name = itemName;
        iconFileName = icon;
        pWeight = weight;
        pMinILvl = minLvl;
        pBasePrice = basePrice;
        // Fixed for every misc item regardless of arguments, together with pCanBeEquipped = false.
        lootType = LootType.misc;
        pCanBeEquipped = false;
        pMiscType = type;
        itemDescription = description;
        qualityTable = quality;
    }

    public MiscItemType miscType { get { return pMiscType; } }
    
    public override Loot Clone()
    {
        // baseData is left out here because CopyBaseData below takes it from the source item.
        Loot l = new MiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription, qualityTable);
        // Actions are copied after construction since the constructor does not take them.
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class AlienMiscItem : MiscItem
{
    /// <summary>
    /// Read by baseResearchPoints and carried into clones; nothing here changes it after
    /// construction.
    /// </summary>
    private float pBaseResearchPoints;

    /// <summary>
    /// researchPoints is stored as the base research points. It comes before weight here,
    /// unlike the base constructor's order.
    /// </summary>
    public AlienMiscItem(string name, string icon, float researchPoints, float weight, int minLvl, float basePrice, MiscItemType type, string description, QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        pBaseResearchPoints = researchPoints;
    }

    public float baseResearchPoints { get { return pBaseResearchPoints; } }

    public override Loot Clone()
    {
        Loot l = new AlienMiscItem(name, iconFileName, baseResearchPoints, weight, minILvl, basePrice, miscType, itemDescription, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class FuelPacketMiscItem : MiscItem
{
    /// <summary>
    /// Fixed at construction; the fuelAmount argument sits before weight, as in AlienMiscItem.
    /// </summary>
    private float pBaseFuelAmount;

    public FuelPacketMiscItem(string name, string icon, float fuelAmount, float weight, int minLvl, float basePrice, MiscItemType type, string description, QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        pBaseFuelAmount = fuelAmount;
    }

    public float baseFuelAmount { get { return pBaseFuelAmount; } }

    public override Loot Clone()
    {
        Loot l = new FuelPacketMiscItem(name, iconFileName, baseFuelAmount, weight, minILvl, basePrice, miscType, itemDescription, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class MatterPacketMiscItem : MiscItem
{
    /// <summary>
    /// Same pattern as the fuel packet, holding the matter amount.
    /// </summary>
    private float pBaseMatterAmount;

    public MatterPacketMiscItem(string name, string icon, float matterAmount, float weight, int minLvl, float basePrice, MiscItemType type, string description, QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        pBaseMatterAmount = matterAmount;
    }

    public float baseMatterAmount { get { return pBaseMatterAmount; } }

    public override Loot Clone()
    {
        Loot l = new MatterPacketMiscItem(name, iconFileName, baseMatterAmount, weight, minILvl, basePrice, miscType, itemDescription, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class CreditsMiscItem : MiscItem
{
    private int pCreditsBaseAmount;

    /// <summary>
    /// Constructs a CreditsMiscItem.
    /// </summary>
    /// <param name="creditAmount">How many credits this item contains</param>
    public CreditsMiscItem(int creditAmount) : base("credits", "credits2", 0.1f, 1, 0.00f, MiscItemType.credits, string.Empty)
    {
        // Everything except the amount is fixed by the base call: name, icon, weight 0.1, minimum
        // level 1, price 0, the credits type, an empty description, and no quality table or base
        // data.
        pCreditsBaseAmount = creditAmount;
        // Assigns the same name the base call already set.
        name = "credits";
    }

    public int creditsBaseAmount { get { return pCreditsBaseAmount; } }

    /// <summary>
    /// Mutable, unlike the other subclass values; Clone reads the current amount, so a changed
    /// value carries into copies.
    /// </summary>
    public void SetCredits(int credits)
    {
        pCreditsBaseAmount = credits;
    }

    public override Loot Clone()
    {
        // Rebuilt from the amount alone, since all other constructor values are fixed.
        Loot l = new CreditsMiscItem(pCreditsBaseAmount);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class QuestMiscItem : MiscItem
{
    /// <summary>
    /// Fixed at construction and carried into clones; only the getter exposes it.
    /// </summary>
    private bool pShownInShipInventory;

    public QuestMiscItem(string name, string icon, float weight, int minLvl, float basePrice, MiscItemType type, string description, bool shownInShipInventory, QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        pShownInShipInventory = shownInShipInventory;
    }

    public bool shownInShipInventory { get { return pShownInShipInventory; } }

    public override Loot Clone()
    {
        // shownInShipInventory sits before the quality argument, matching this constructor's
        // order.
        Loot l = new QuestMiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription, shownInShipInventory, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class ShipModuleMiscItem : MiscItem
{
    protected MainShipRoomType shipModuleType;

    public ShipModuleMiscItem(string name, string icon, float weight, int minLvl, float basePrice, MiscItemType type, string description, MainShipRoomType moduleType, QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        shipModuleType = moduleType;
    }

    public MainShipRoomType moduleType { get { return shipModuleType; } }

    public override Loot Clone()
    {
        Loot l = new ShipModuleMiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription, moduleType, quality);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class ConsumableMiscItem : MiscItem
{
    /// <summary>
    /// Stored as a byte, so the value ranges from 0 to 255.
    /// </summary>
    byte itemMaxStack;
    string itemSkillbarIcon;
    /// <summary>
    /// The same handler reference is given to every clone, so clones share it.
    /// </summary>
    ConsumableHandler consumableHandler;

	public ConsumableMiscItem(string name, string icon, float weight, int minLvl, float basePrice, MiscItemType type, string description, byte maxStack, string skillbarIcon, ConsumableHandler usage, QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        itemMaxStack = maxStack;
        itemSkillbarIcon = skillbarIcon;
        consumableHandler = usage;
    }

    public byte maxStack { get { return itemMaxStack; } }
    public string skillbarIcon { get { return itemSkillbarIcon; } }
    public ConsumableHandler usage { get { return consumableHandler; } }
    public override string description
    {
        get
        {
            // When the tech is achieved, the Hyper Wound Gel shows a different translated text.
            // The handler must be non-null whenever a local tech tree exists and that tech is
            // achieved.
            if (TechTree.local != null && TechTree.local.general_VIII.achieved && consumableHandler.consumableType == ConsumableType.healthCube)
            {
                // Only the returned text changes; itemDescription itself stays as stored.
                return Language.GetTranslationByOriginal("Immediately heals 80% of the max health for the current character. 1 minute cooldown.");
            }
            return itemDescription;
        }
    }

    public override Loot Clone()
    {
        // Passes itemDescription rather than the description property, so a clone never bakes in
        // the tech-dependent text.
        Loot l = new ConsumableMiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription, itemMaxStack, itemSkillbarIcon, consumableHandler, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class ShipDefenceMiscItem : MiscItem
{
    byte itemMaxStack;
    /// <summary>
    /// Handed unchanged to clones, so every copy points at the same defence object.
    /// </summary>
    ShipDefenceObject defenceObjectHandler;

    public ShipDefenceMiscItem(string name, string icon, float weight, int minLvl, float basePrice, MiscItemType type, string description, byte maxStack,
        ShipDefenceObject handler, QualityTable quality = null, LootBaseData baseData = null) : 
        base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        itemMaxStack = maxStack;
        defenceObjectHandler = handler;
    }

    public byte maxStack { get { return itemMaxStack; } }
    public ShipDefenceObject defenceObject { get { return defenceObjectHandler; } }

    public override Loot Clone()
    {
        Loot l = new ShipDefenceMiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription, itemMaxStack, defenceObjectHandler, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}


public class ShipConsumableMiscItem : MiscItem
{
    /// <summary>
    /// ShipConsumableHandler is a class that keeps the item and crew member from its last Use, so
    /// clones sharing this reference also share that stored state.
    /// </summary>
    ShipConsumableHandler consumableHandler;

    public ShipConsumableMiscItem(string name, string icon, float weight, int minLvl, float basePrice, MiscItemType type, string description, ShipConsumableHandler usage,
        QualityTable quality = null, LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type, description, quality, baseData)
    {
        consumableHandler = usage;
    }

    public ShipConsumableHandler usage { get { return consumableHandler; } }

    public override Loot Clone()
    {
        Loot l = new ShipConsumableMiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription, consumableHandler, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }
}

public class AbyssGemMiscItem : MiscItem
{
    /// <summary>
    /// The nested enum below, not System.Type.
    /// </summary>
    private Type abyssGemType;

    public AbyssGemMiscItem(string name, string icon, float weight, int minLvl, float basePrice,
                            MiscItemType type, string description, Type gemType, QualityTable quality = null,
                            LootBaseData baseData = null) : base(name, icon, weight, minLvl, basePrice, type,
                                                                 description, quality, baseData)
    {
        abyssGemType = gemType;
    }

    public Type gemType
    {
        get { return abyssGemType; }
    }

    public override Loot Clone()
    {
        Loot l = new AbyssGemMiscItem(name, iconFileName, weight, minILvl, basePrice, miscType, itemDescription,
                                      abyssGemType, qualityTable);
        l.CopyActions(this);
        l.CopyBaseData(this);
        return l;
    }

    public enum Type
    {
        /// <summary>
        /// Sits below the colour values, which count up from green = 0.
        /// </summary>
        invalid = -1,
        green = 0,
        blue,
        pink,
        yellow,
        red,
        /// <summary>
        /// Equals the number of colours: green through red take 0 to 4, so numTypes is 5.
        /// </summary>
        numTypes
    }
}
