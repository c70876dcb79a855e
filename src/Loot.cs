/*
 * Defines item flags and an abstract item definition for the backend. LootBaseData bundles five
 * flags for Loot's constructor. Loot holds display and string-table keys, weight, item level,
 * price, quality table and one list of modifiers or modifier actions per trigger. Subclasses
 * supply Clone and fill the protected fields, and CopyActions and CopyBaseData let an item take
 * over another item's lists and flags. The getters hand out the live lists, so callers change an
 * item's lists in place.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Resources;

// Some general information about base items made easier to pass around to classes that duplicate itself.
public class LootBaseData
{
    public bool tradeable;
    public bool destroyable;
    public bool sellable;
    public bool replicable;
    public bool qdtExclude;

    /// <summary>
    /// The defaults allow everything: all four permissions are true and qdtExclude is false.
    /// </summary>
    public LootBaseData()
    {
        tradeable   = true;
        destroyable = true;
        sellable    = true;
        replicable  = true;
        qdtExclude  = false;
    }

    public LootBaseData(bool tradeable, bool destroyable, bool sellable, bool replicable, bool qdtExclude )
    {
        this.tradeable      = tradeable;
        this.destroyable    = destroyable;
        this.sellable       = sellable;
        this.replicable     = replicable;
        this.qdtExclude     = qdtExclude;
    }
}

// This class is used to construct an item in the backend.
public abstract class Loot
{
    protected GameObject                icon;
    protected string                    name;
    protected string                    iconFileName;
    protected LootType                  lootType;

    // Some items may only be Dropped at event end, `canBeEquipped` is where this kind of restriction is confirmed.
    protected bool                      pCanBeEquipped;

    /// <summary>
    /// Nothing in this class assigns weight, minimum item level or base price, so they stay 0
    /// unless a subclass sets them.
    /// </summary>
    protected float                     pWeight;
    protected int                       pMinILvl;
    protected float                     pBasePrice;
    protected QualityTable              qualityTable;
    protected string                    itemDescription;

    // On equip, modifier-actions and modifiers are performed until item is unequipped.
    protected List<ItemModifier>        onEquipModifierList;
    protected List<ItemModifierAction>  onEquipActionList;

    // Actions by an elusive name, every time one of these happens (from weapons, tools), the succeeding actions are run.
    protected List<ItemModifierAction>  onToolUseActionList;
    protected List<ItemModifierAction>  onWeaponFireActionList;
    protected List<ItemModifierAction>  onWeaponReloadActionList;
    protected List<ItemModifierAction>  onWeaponHitActionList;
    protected List<ItemModifierAction>  onWeaponCritActionList;

    // When a character is killed (whether the user equipping this item or anyone else)
    protected List<ItemModifierAction>  onDeathActionList;

    // When an enemy is killed
    protected List<ItemModifierAction>  onKillActionList;

    // When health of landing party is changed
    protected List<ItemModifierAction>  onHealthChangeActionList;

    // When the character is being hit this actions are played
    protected List<ItemModifierAction>  onEquipperBeingHitList;

    // Base data.
    protected bool                      pTradeable;
    protected bool                      pDestroyable;
    protected bool                      pSellable;
    protected bool                      pReplicable;
    protected bool                      pQDTExclude;
    /// <summary>
    /// Both string-table keys stay null until SetStringKeyForName or SetStringKeyForDescription is
    /// called.
    /// </summary>
    protected string                    stringTabKey_name;
    protected string                    stringTabKey_description;

    /// <summary>
    /// Each subclass decides how deep its copy goes; CopyActions and CopyBaseData cover the shared
    /// parts.
    /// </summary>
    public abstract Loot Clone();
    /// <summary>
    /// Allocates one empty list per trigger, so the list getters never return null for a new item.
    /// </summary>
    public Loot()
    {
        onEquipModifierList     = new List<ItemModifier>();
        onEquipActionList       = new List<ItemModifierAction>();
        onToolUseActionList     = new List<ItemModifierAction>();
        onWeaponFireActionList  = new List<ItemModifierAction>();
        onWeaponReloadActionList= new List<ItemModifierAction>();
        onWeaponHitActionList   = new List<ItemModifierAction>();
        onWeaponCritActionList  = new List<ItemModifierAction>();
        onDeathActionList       = new List<ItemModifierAction>();
        onKillActionList        = new List<ItemModifierAction>();
        onHealthChangeActionList= new List<ItemModifierAction>();
        onEquipperBeingHitList  = new List<ItemModifierAction> ();
    }
    /// <summary>
    /// Runs the parameterless constructor first, so the lists exist. With null baseData the five
    /// flags keep the C# default false, which is stricter than a default LootBaseData, whose
    /// permissions are all true.
    /// </summary>
    public Loot(LootBaseData baseData) : this()
    {
        if (baseData != null)
        {
            pTradeable      = baseData.tradeable;
            pDestroyable    = baseData.destroyable;
            pSellable       = baseData.sellable;
            pReplicable     = baseData.replicable;
            pQDTExclude     = baseData.qdtExclude;
        }
    }

    public string StringTabKey_name
    {
        get { return stringTabKey_name; }
    }

    public string StringTabKey_description
    {
        get { return stringTabKey_description; }
    }

    public string lootName
    {
        get { return name; }
    }

    public string iconName
    {
        get { return iconFileName; }
    }

    public LootType type
    {
        get { return lootType; }
    }

    public bool canBeEquipped
    {
        get { return pCanBeEquipped; }
    }

    public float weight
    {
        get { return pWeight; }
    }

    public int minILvl
    {
        get { return pMinILvl; }
    }

    public float basePrice
    {
        get { return pBasePrice; }
    }

    public QualityTable quality
    {
        get { return qualityTable; }
    }

    /// <summary>
    /// Virtual, so a subclass may build its description instead of returning itemDescription.
    /// </summary>
    public virtual string description
    {
        get { return itemDescription; }
    }

    /// <summary>
    /// Returns the stored list itself, not a copy. Adding to it changes this item and any item that
    /// shares the list through CopyActions.
    /// </summary>
    public List<ItemModifier> onEquipModifiers
    {
        get { return this.onEquipModifierList; }
    }

    public List<ItemModifierAction> onEquipActions
    {
        get { return this.onEquipActionList; }
    }

    public List<ItemModifierAction> onToolUseActions
    {
        get { return this.onToolUseActionList; }
    }

    public List<ItemModifierAction> onWeaponFireActions
    {
        get { return this.onWeaponFireActionList; }
    }

    public List<ItemModifierAction> onWeaponReloadActions
    {
        get { return this.onWeaponReloadActionList; }
    }

    public List<ItemModifierAction> onWeaponHitActions
    {
        get { return this.onWeaponHitActionList; }
    }

    public List<ItemModifierAction> onWeaponCritActions
    {
        get { return this.onWeaponCritActionList; }
    }

    public List<ItemModifierAction> onDeathActions
    {
        get { return this.onDeathActionList; }
    }

    public List<ItemModifierAction> onKillActions
    {
        get { return this.onKillActionList; }
    }

    public List<ItemModifierAction> onHealthChangeActions
    {
        get { return this.onHealthChangeActionList; }
    }

    public List<ItemModifierAction> onEquipperBeingHitActions
    {
        get { return this.onEquipperBeingHitList;  }
    }

    public bool tradeable
    {
        get { return pTradeable; }
    }

    public bool destroyable
    {
        get { return pDestroyable; }
    }

    public bool sellable
    {
        get { return pSellable; }
    }

    public bool replicable
    {
        get { return pReplicable; }
    }

    public bool QDTExclude
    {
        get { return pQDTExclude; }
    }

    public void SetStringKeyForName( string key )
    {
        stringTabKey_name = key;
    }

    public void SetStringKeyForDescription( string key )
    {
        stringTabKey_description = key;
    }

    // Direct copying, used for immutable actions/modifiers (at time of writing).
    public void CopyActions(Loot other)
    {
        // Shares list references rather than copying contents. After the call both items point to
        // the same lists, so a change through either shows in both, and this item's previous lists
        // are dropped.
        onEquipModifierList     = other.onEquipModifierList;
        onEquipActionList       = other.onEquipActionList;
        onToolUseActionList     = other.onToolUseActionList;
        onWeaponFireActionList  = other.onWeaponFireActionList;
        onWeaponReloadActionList= other.onWeaponReloadActionList;
        onWeaponHitActionList   = other.onWeaponHitActionList;
        onWeaponCritActionList  = other.onWeaponCritActionList;
        onDeathActionList       = other.onDeathActionList;
        onKillActionList        = other.onKillActionList;
        onHealthChangeActionList= other.onHealthChangeActionList;
        onEquipperBeingHitList  = other.onEquipperBeingHitList;
    }

    public void CopyBaseData(Loot other)
    {
        // Copies only the five base flags; name, price, quality and the lists are left as they
        // were.
        pTradeable      = other.pTradeable;
        pDestroyable    = other.pDestroyable;
        pSellable       = other.pSellable;
        pReplicable     = other.pReplicable;
        pQDTExclude     = other.pQDTExclude;
    }

    public void OverrideItemDescription(string newText)
    {
        // Replaces the text the base description getter returns; the string-table keys are
        // untouched.
        this.itemDescription = newText;
    }
}
