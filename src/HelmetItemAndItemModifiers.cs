/*
 * A helmet loot item that holds armor, three resistances and a paperdoll sprite index, plus the
 * item-modifier system. ItemModifier sorts ItemSubModifiers into ten trigger lists: equip, tool
 * use, weapon fire, reload, hit and crit, death, kill, health change, and being hit. Each Apply
 * method runs the actions of every sub-modifier in the matching list. Constructing an ItemModifier
 * registers it in ModifierHandler under its name, unless the name is "I" or already taken, so the
 * first instance built for a name stays registered. Clone rebuilds each list from sub-modifier
 * clones bound to a new item, and gathers their actions into the clone's flat actions list.
 */
using System;
using System.Collections.Generic;

public class HelmetItem : Loot
{
	/// <summary>
	/// Weight, minimum item level, base price, equip flag and quality table go into fields
	/// inherited from Loot, and lootType is fixed to helmet.
	/// </summary>
	public HelmetItem(string helmetName, string helmetIconFileName, int spriSheetNum, int spriSheetInd, float helmetArmor, float helmetFR, float helmetRR, float helmetCR, float helmetWeight, int minimumItemLevel, float itemBasePrice, bool equippable = true, QualityTable quality = null, LootBaseData baseData = null) : base(baseData)
	{
		name = helmetName;
		iconFileName = helmetIconFileName;
		pModel = new PaperdollItemIndex(spriSheetNum, spriSheetInd);
		pArmor = helmetArmor;
		pFireResistance = helmetFR;
		pRadiationResistance = helmetRR;
		pCorrosionResistance = helmetCR;
		pWeight = helmetWeight;
		pMinILvl = minimumItemLevel;
		pBasePrice = itemBasePrice;
		lootType = LootType.helmet;
		pCanBeEquipped = equippable;
		qualityTable = quality;
	}
	
	public float	armor
	{
		get
		{
			return pArmor;
		}
	}
	
	public float	fireResistance
	{
		get
		{
			return pFireResistance;
		}
	}
	
	public float	radiationResistance
	{
		get
		{
			return pRadiationResistance;
		}
	}
	
	public float	corrosionResistance
	{
		get
		{
			return pCorrosionResistance;
		}
	}
	
	public PaperdollItemIndex	model
	{
		get
		{
			return pModel;
		}
	}
	
	/// <summary>
	/// The copy is rebuilt through the constructor, so it gets its own PaperdollItemIndex. Base
	/// data is left null there and then copied by CopyBaseData, along with the actions.
	/// </summary>
	public override Loot Clone()
	{
		Loot result = new HelmetItem(lootName, iconName, pModel.sheetNumber, pModel.sheetIndex, armor, fireResistance, radiationResistance, corrosionResistance, weight, minILvl, basePrice, canBeEquipped, qualityTable);
		result.CopyActions(this);
		result.CopyBaseData(this);
		return result;
	}
	
	private float	pArmor;
	private float	pFireResistance;
	private float	pRadiationResistance;
	private float	pCorrosionResistance;
	private PaperdollItemIndex	pModel;
}

public class ItemModifier
{
	/// <summary>
	/// The three multipliers default to 0. Clone passes zeros here and copies the real values
	/// afterwards.
	/// </summary>
	public ItemModifier(string nameOfTheModifier, int minLvl = 0, float priceMultiplier = 0f, float replicationFailureMultiplier = 0f, float replicationCostMultiplier = 0f)
	{
		modifierName = nameOfTheModifier;
		onEquipModifiers = new List<ItemSubModifier>();
		onToolUseModifiers = new List<ItemSubModifier>();
		onWeaponFireModifiers = new List<ItemSubModifier>();
		onWeaponReloadModifiers = new List<ItemSubModifier>();
		onWeaponHitModifiers = new List<ItemSubModifier>();
		onWeaponCritModifiers = new List<ItemSubModifier>();
		onDeathModifiers = new List<ItemSubModifier>();
		onKillModifiers = new List<ItemSubModifier>();
		onHealthChangeModifiers = new List<ItemSubModifier>();
		onEquipperBeingHitModifiers = new List<ItemSubModifier>();
		modMinLevel = minLvl;
		// rarity reads this same field, which its initializer has already set to 1, so a new
		// modifier starts at rarity 1 until SetItemRarity is called.
		modRarirty = rarity;
		modifierPriceMultiplier = priceMultiplier;
		modifierReplicationFailureMultiplier = replicationFailureMultiplier;
		modifierReplicationCostMultiplier = replicationCostMultiplier;
		// A clone is built with the original's name, which is already registered, so it never
		// replaces the registered instance.
		if(nameOfTheModifier != "I" && !ModifierHandler.instance.modifiers.ContainsKey(nameOfTheModifier))
			ModifierHandler.instance.modifiers.Add(nameOfTheModifier, this);
		// By default the filter accepts every item.
		itemFilter = (InventoryItem i) => true;
	}

    /// <summary>
    /// The constructor leaves this empty, and Clone fills it with the actions of every cloned
    /// sub-modifier across all ten lists.
    /// </summary>
    public System.Collections.Generic.List<ItemModifierAction> actions = new System.Collections.Generic.List<ItemModifierAction>();
	
	public string	name
	{
		get
		{
			return modifierName;
		}
	}
	
	public int	minLevel
	{
		get
		{
			return modMinLevel;
		}
	}
	
	public float	rarity
	{
		get
		{
			return modRarirty;
		}
	}
	
	public float	priceMultiplier
	{
		get
		{
			return modifierPriceMultiplier;
		}
	}
	
	public float	replicationFailureMultiplier
	{
		get
		{
			return modifierReplicationFailureMultiplier;
		}
	}
	
	public float	replicationCostMultiplier
	{
		get
		{
			return modifierReplicationCostMultiplier;
		}
	}
	
	/// <summary>
	/// Only the on-equip list is checked, so negative sub-modifiers in other lists are not
	/// reported.
	/// </summary>
	public bool	hasNegative
	{
		get
		{
			foreach (ItemSubModifier item in onEquipModifiers)
			{
				if (item.IsNegative())
					return true;
			}
			return false;
		}
	}
	
	public void	SetItemRarity(float rarity)
	{
		modRarirty = rarity;
	}
	
	/// <summary>
	/// Stat-modifying sub-modifiers are cast to OnEquipModifier here and in the methods below. Any
	/// other type with that flag set would throw InvalidCastException.
	/// </summary>
	public void	SetParentItem(InventoryItem item)
	{
		foreach (ItemSubModifier subMod in onEquipModifiers)
		{
			if (subMod.statModifying)
			{
				OnEquipModifier stat = (OnEquipModifier)subMod;
				stat.SetParentItem(item);
			}
		}
	}
	
	/// <summary>
	/// Folds every stat sub-modifier for the given stat into the caller's running multiplier and
	/// addition. The caller supplies the starting values, and each match adjusts them in list
	/// order.
	/// </summary>
	public void	ApplyOnEquipModifiers(ModifiableStats stat, ref float multiplier, ref float addition, ItemQuality quality)
	{
		foreach (ItemSubModifier subMod in this.onEquipModifiers)
		{
			if (subMod.statModifying)
			{
				OnEquipModifier onEquipModifier = (OnEquipModifier)subMod;
				if (onEquipModifier.stat == stat)
					onEquipModifier.ApplyOnEquipModifier(ref multiplier, ref addition, quality);
			}
		}
	}
	
	/// <summary>
	/// Runs the actions of all on-equip sub-modifiers, stat-modifying ones included, with no
	/// target.
	/// </summary>
	public void	ApplyOnEquipModifiers(GameEntity entity, InventoryItem item)
	{
		foreach (ItemSubModifier mod in onEquipModifiers)
		{
			mod.ApplyActions(entity, null, item);
		}
	}
	
	public void	ApplyOnToolUseModifiers(GameEntity entity, GameEntity target, InventoryItem tool)
	{
		foreach (ItemSubModifier mod in onToolUseModifiers)
		{
			mod.ApplyActions(entity, target, tool);
		}
	}
	
	public void	ApplyOnWeaponFireModifiers(GameEntity entity, GameEntity target, InventoryItem weapon)
	{
		foreach (ItemSubModifier mod in onWeaponFireModifiers)
		{
			mod.ApplyActions(entity, target, weapon);
		}
	}
	
	public void	ApplyOnWeaponReloadModifiers(GameEntity entity, InventoryItem weapon)
	{
		foreach (ItemSubModifier mod in onWeaponReloadModifiers)
		{
			mod.ApplyActions(entity, null, weapon);
		}
	}
	
	public void	ApplyOnWeaponHitModifiers(GameEntity entity, GameEntity target, InventoryItem weapon)
	{
		foreach (ItemSubModifier mod in onWeaponHitModifiers)
		{
			mod.ApplyActions(entity, target, weapon);
		}
	}
	
	public void	ApplyOnWeaponCritModifiers(GameEntity entity, GameEntity target, InventoryItem weapon)
	{
		foreach (ItemSubModifier mod in onWeaponCritModifiers)
		{
			mod.ApplyActions(entity, target, weapon);
		}
	}
	
	public void	ApplyOnDeathModifiers(GameEntity entity, GameEntity killer, InventoryItem item)
	{
		foreach (ItemSubModifier mod in onDeathModifiers)
		{
			mod.ApplyActions(entity, killer, item);
		}
	}
	
	public void	ApplyOnKillModifiers(GameEntity entity, GameEntity victim, InventoryItem item)
	{
		foreach (ItemSubModifier mod in onKillModifiers)
		{
			mod.ApplyActions(entity, victim, item);
		}
	}
	
	/// <summary>
	/// previousHealth is passed through to each action so it can compare against the new health.
	/// </summary>
	public void	ApplyOnHealthChangeModifiers(GameEntity entity, GameEntity victim, InventoryItem item, float previousHealth)
	{
		foreach (ItemSubModifier mod in onHealthChangeModifiers)
		{
			mod.ApplyActions(entity, victim, item, previousHealth);
		}
	}
	
	public void	ApplyOnEquipperBeingHitModifiers(GameEntity entity, GameEntity attacker, InventoryItem item)
	{
		foreach (ItemSubModifier mod in onEquipperBeingHitModifiers)
		{
			mod.ApplyActions(entity, attacker, item);
		}
	}
	
	public bool	Modifies(ModifiableStats stat)
	{
		foreach (ItemSubModifier subMod in this.onEquipModifiers)
		{
			if (subMod.statModifying && ((OnEquipModifier)subMod).stat == stat)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns a new list each call, ordered list by list from on-equip through being-hit.
	/// </summary>
	public System.Collections.Generic.List<ItemSubModifier>	GetAllSubModifiers()
	{
		System.Collections.Generic.List<ItemSubModifier> result = new System.Collections.Generic.List<ItemSubModifier>();
		result.AddRange(onEquipModifiers);
		result.AddRange(onToolUseModifiers);
		result.AddRange(onWeaponFireModifiers);
		result.AddRange(onWeaponReloadModifiers);
		result.AddRange(onWeaponHitModifiers);
		result.AddRange(onWeaponCritModifiers);
		result.AddRange(onDeathModifiers);
		result.AddRange(onKillModifiers);
		result.AddRange(onHealthChangeModifiers);
		result.AddRange(onEquipperBeingHitModifiers);
		return result;
	}
	
	/// <summary>
	/// Each copy keeps its source's modifier type and is bound to the clone item. Its actions are
	/// appended to the clone modifier's flat list before the copy is stored.
	/// </summary>
	private void	CloneSubModifierList(InventoryItem clone, ItemModifier cloneModifier, System.Collections.Generic.List<ItemSubModifier> sourceList, System.Collections.Generic.List<ItemSubModifier> destinationList)
	{
		foreach (ItemSubModifier subMod in sourceList)
		{
			ItemSubModifier clonedSubMod = subMod.Clone(subMod.type, clone);
			foreach (ItemModifierAction act in clonedSubMod.actionList)
			{
				cloneModifier.actions.Add(act);
			}
			destinationList.Add(clonedSubMod);
		}
	}
	
	/// <summary>
	/// The filter delegate reference is shared with the original, not rebuilt.
	/// </summary>
	public ItemModifier	Clone(InventoryItem clone)
	{
		ItemModifier result = new ItemModifier(this.name, this.modMinLevel, 0f, 0f, 0f);
		this.CloneSubModifierList(clone, result, this.onEquipModifiers, result.onEquipModifiers);
		this.CloneSubModifierList(clone, result, this.onToolUseModifiers, result.onToolUseModifiers);
		this.CloneSubModifierList(clone, result, this.onWeaponFireModifiers, result.onWeaponFireModifiers);
		this.CloneSubModifierList(clone, result, this.onWeaponReloadModifiers, result.onWeaponReloadModifiers);
		this.CloneSubModifierList(clone, result, this.onWeaponHitModifiers, result.onWeaponHitModifiers);
		this.CloneSubModifierList(clone, result, this.onWeaponCritModifiers, result.onWeaponCritModifiers);
		this.CloneSubModifierList(clone, result, this.onDeathModifiers, result.onDeathModifiers);
		this.CloneSubModifierList(clone, result, this.onKillModifiers, result.onKillModifiers);
		this.CloneSubModifierList(clone, result, this.onHealthChangeModifiers, result.onHealthChangeModifiers);
		this.CloneSubModifierList(clone, result, this.onEquipperBeingHitModifiers, result.onEquipperBeingHitModifiers);
		result.SetItemRarity(rarity);
		result.itemFilter = itemFilter;
		result.modifierPriceMultiplier = priceMultiplier;
		result.modifierReplicationCostMultiplier = replicationCostMultiplier;
		result.modifierReplicationFailureMultiplier = replicationFailureMultiplier;
		return result;
	}
	
	/// <summary>
	/// Non-tool items always pass. A tool passes only if its class toggle equals one of the given
	/// classes, so an empty argument list rejects every tool.
	/// </summary>
	public static bool	IsValidForClasses(InventoryItem i, params CharacterClass[] classes)
	{
		if (i.type != InventoryItem.Type.tool)
			return true;
		InventoryToolItem toolItem = (InventoryToolItem)i;
		int index = 0;
		while (index < classes.Length)
		{
			CharacterClass characterClass = classes[index];
			if (toolItem.baseStats.characterClassToggle == characterClass)
				return true;
			index++;
		}
		return false;
	}

    private string modifierName;
	
	public System.Predicate<InventoryItem> itemFilter;
	
	private int	modMinLevel;

	private float modRarirty = 1f;

	protected float modifierPriceMultiplier;

	protected float modifierReplicationFailureMultiplier;

	protected float modifierReplicationCostMultiplier;

	public System.Collections.Generic.List<ItemSubModifier> onEquipModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onToolUseModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onWeaponFireModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onWeaponReloadModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onWeaponHitModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onWeaponCritModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onDeathModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onKillModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onHealthChangeModifiers;

	public System.Collections.Generic.List<ItemSubModifier> onEquipperBeingHitModifiers;
}

/// <summary>
/// Base sub-modifier holding a list of actions. Nothing here sets the stat or immunity flags, so
/// they stay false and a plain instance counts as an action modifier.
/// </summary>
public class ItemSubModifier
{
	protected ModifierType	modifierType;
	protected InventoryItem	parentItem;
	protected bool			isStatModifying;
	protected bool			hasImmunityProperties;
	protected List<ItemModifierAction>	actions;

	public 	ItemSubModifier()
	{
		actions = new List<ItemModifierAction>();
	}
	
	public ItemSubModifier(params ItemModifierAction[] actionList)
	{
		actions = new List<ItemModifierAction>();
		foreach (ItemModifierAction action in actionList)
		{
			AddAction(action);
		}
	}
	
	public 	ModifierType	type
	{
		get
		{
			return modifierType;
		}
	}
	
	public 	InventoryItem	parent
	{
		get
		{
			return parentItem;
		}
	}
	
	public 	bool			statModifying
	{
		get
		{
			return isStatModifying;
		}
	}
	
	public 	bool			providesImmunities
	{
		get
		{
			return hasImmunityProperties;
		}
	}
	
	public bool	isActionModifier
	{
		get
		{
			return !this.isStatModifying && !this.hasImmunityProperties;
		}
	}
	
	public List<ItemModifierAction>	actionList
	{
		get
		{
			return actions;
		}
	}
	
	private void	AddAction(ItemModifierAction action)
	{
		actions.Add(action);
	}
	
	public virtual void	ScaleModifier(int level)
	{
	}
	
	/// <summary>
	/// The base class returns −1.
	/// </summary>
	public virtual float	GetScaledModifier(int level)
	{
		return -1f;
	}
	
	public virtual bool	IsNegative()
	{
		return false;
	}
	
	public void ApplyActions(GameEntity entity, GameEntity target, InventoryItem item)
	{
		foreach (ItemModifierAction action in actions)
		{
			action.Apply(entity, target, item);
		}
	}
	
	public void ApplyActions(GameEntity entity, GameEntity target, InventoryItem item, float previousDataPoint)
	{
		foreach (ItemModifierAction action in actions)
		{
			action.Apply(entity, target, item, previousDataPoint);
		}
	}
	
	/// <summary>
	/// The copied actions use this instance's modifierType and parentItem, so both must be set
	/// before the call, as Clone does.
	/// </summary>
	protected void CloneActions(ItemSubModifier template)
	{
		foreach (ItemModifierAction action in template.actions)
		{
			ItemModifierAction item = action.Clone(modifierType, parentItem);
			actions.Add(item);
		}
	}
	
	/// <summary>
	/// The base clone copies only type, parent and actions. The stat and immunity flags stay false,
	/// and any subclass data is lost unless the subclass overrides this.
	/// </summary>
	public virtual ItemSubModifier Clone(ModifierType type, InventoryItem parentItem)
	{
		ItemSubModifier result = new ItemSubModifier();
		result.parentItem = parentItem;
		result.modifierType = type;
		result.CloneActions(this);
		return result;
	}
}
