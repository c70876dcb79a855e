/*
 * Wraps loot templates as inventory items: a misc base holding a MiscItem template, subclasses for
 * alien items, fuel and matter packets, credits, quest items, ship modules, consumables, ship
 * defences, ship consumables and abyss gems, plus a tool item holding a ToolItem template. Most
 * ScaleBaseStats overrides build a fresh template with level-scaled values, copy actions and base
 * data into it, and swap the reference in rather than editing the old template.
 * CalculateActualStats then derives quality, stats and price from the template and the modifiers.
 * Every Clone except the credits one copies the template, rebuilds the modifiers against the new
 * item, restores name and quality, then recalculates.
 */
using UnityEngine;

public class InventoryMiscItem : InventoryItem
{
	protected MiscItem miscStats;
	
	public InventoryMiscItem(string name, MiscItem miscBase, int level) : base(name, level)
	{
		this.miscStats = miscBase;
		this.itemType = InventoryItem.Type.misc;
		// Weight comes straight from the template; the misc CalculateActualStats below only works
		// out quality, so no modifier changes this weight.
		itemActualWeight = miscBase.weight;
	}
	
	
	
	public MiscItem stats { get{ return miscStats; } }
	
	
	
	public override Loot lootTemplate
	{
		get { return miscStats; }
	}
	
	public override void CalculateActualStats()
	{
		CalculateActualQuality();
	}
}

public class InventoryAlienMiscItem : InventoryMiscItem
{
	public bool isGuarateedDrop;
	public InventoryAlienMiscItem(string name, AlienMiscItem miscBase, int level) : base(name, miscBase, level)
	{
		
	}
	public float ItemLevelScaleFactor(){
		// Worked example at level 1: log base 1.048 of 2 is about 14.78, so 1*1/15.78*85 is about
		// 5.39, plus 15 gives about 20.39. ScaleBaseStats multiplies the base research points by
		// this and adds 400.
		return (itemLevel*itemLevel/(Mathf.Log((1f*itemLevel+1f), 1.048f)+1f)*85f+ itemLevel*15f);
	}
	public override void SetActualPrice (){
		// At level 1 both Log(1) and (itemLevel - 1) are zero, so the first term drops out and the
		// price is basePrice*(quality index + 1). Actual quality drives the scaled term while
		// itemQuality drives the flat term.
		itemActualPrice = 0.25f * Mathf.Log(itemLevel, 2.145f) * (itemLevel*stats.basePrice*(itemLevel-1)*((int)itemActualQuality + 1))+stats.basePrice*((int)itemQuality + 1);
	}
	public override void ScaleBaseStats ()
	{
		base.ScaleBaseStats ();
		
		// Reads baseResearchPoints from the current template, so calling this twice compounds the
		// scaling on an already scaled value.
		AlienMiscItem newStats = new AlienMiscItem(stats.lootName, stats.iconName, ( ((AlienMiscItem)stats).baseResearchPoints * ItemLevelScaleFactor() + 400f ), stats.weight, stats.minILvl, stats.basePrice, stats.miscType, stats.description);
		newStats.CopyActions(stats);
		newStats.CopyBaseData(stats);
		
		// Replaces the reference; any other holder of the old template keeps the unscaled values.
		miscStats = newStats;
	}
	
	public override void CalculateActualStats ()
	{
		base.CalculateActualStats ();
		// Must run after base.CalculateActualStats, because the price reads itemActualQuality,
		// which that call sets.
		SetActualPrice();
	}
	public override InventoryItem Clone ()
	{
		MiscItem miscBase = (MiscItem)stats.Clone();
		InventoryAlienMiscItem clone = new InventoryAlienMiscItem(this.name, (AlienMiscItem)miscBase, this.itemLevel);
		// The guaranteed-drop flag is not set by the constructor, so it has to be copied by hand.
		clone.isGuarateedDrop = this.isGuarateedDrop;
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			// Each modifier is cloned with the new item as its owner, so the clone never shares
			// modifier instances with the original.
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.quality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		// Runs only after the modifiers and quality are in place, so the derived stats reflect
		// both.
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryFuelPacketMiscItem : InventoryMiscItem
{	
	public InventoryFuelPacketMiscItem(string name, FuelPacketMiscItem miscBase, int level) : base(name, miscBase, level)
	{
		
	}
	public override float ActualPrice (){
		// ScaleBaseStats stores ItemLevelPriceScaled as the new basePrice, so after scaling this
		// returns the level-scaled price.
		return stats.basePrice;
	}
	
	public float ItemLevelScaleFactor()
	{
		// (quality index + 1)/2 is integer division; for example, level 5 with quality index 2
		// gives (5 + 1)*100 = 600.
		return (itemLevel + (((int)quality + 1)/2))*100f;
	}
	
	
	public float ItemLevelPriceScaled()
	{
		// Example with basePrice 100 at level 1: Log(1) is 0, so the result is 0.01*700 = 7.
		float priceScaled = 0.01f * (Mathf.Log(itemLevel, 2.145f) * (itemLevel*stats.basePrice*3f) + stats.basePrice*7f);
		return priceScaled;
	}
	
	public override void ScaleBaseStats()
	{
		base.ScaleBaseStats();
		
		// The fuel amount is kept as is; only the price is rescaled by level here.
		FuelPacketMiscItem newStats = new FuelPacketMiscItem(stats.lootName, stats.iconName, ((FuelPacketMiscItem)stats).baseFuelAmount, stats.weight, stats.minILvl, ItemLevelPriceScaled(), stats.miscType, stats.description);
		newStats.CopyActions(miscStats);
		newStats.CopyBaseData(miscStats);
		
		miscStats = newStats;
	}
	
	public override InventoryItem Clone ()
	{
		MiscItem miscBase = (MiscItem)stats.Clone();
		InventoryFuelPacketMiscItem clone = new InventoryFuelPacketMiscItem(this.name, (FuelPacketMiscItem)miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.quality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryMatterPacketMiscItem : InventoryMiscItem
{	
	public InventoryMatterPacketMiscItem(string name, MatterPacketMiscItem miscBase, int level) : base(name, miscBase, level)
	{
		
	}
	public override float ActualPrice (){
		return stats.basePrice;
	}
	public float ItemLevelScaleFactor()
	{
		// Level is clamped to 10..100 and mapped linearly onto 1..11: level 55 gives 1 + 45/90*10
		// = 6, level 5 gives 1, and level 200 gives 11.
		float scaleFactor = 1f + (Mathf.Clamp(itemLevel, 10, 100) - 10f) / 90f * 10f;
		return scaleFactor;
	}
	
	
	public float ItemLevelPriceScaled()
	{
		// Same curve as the fuel packet with a 0.0115 factor. Levels 1 to 6 are then scaled down
		// by 0.4 up to 0.9, so basePrice 100 at level 1 gives 0.0115*700*0.4 = 3.22.
		float priceScaled = 0.0115f * (Mathf.Log(itemLevel, 2.145f) * (itemLevel*stats.basePrice*3f) + stats.basePrice*7f);
		if(itemLevel == 1)
			priceScaled *= 0.4f;
		if(itemLevel == 2)
			priceScaled *= 0.5f;
		if(itemLevel == 3)
			priceScaled *= 0.6f;
		if(itemLevel == 4)
			priceScaled *= 0.7f;
		if(itemLevel == 5)
			priceScaled *= 0.8f;
		if(itemLevel == 6)
			priceScaled *= 0.9f;
		return priceScaled;
	}
	
	public override void ScaleBaseStats()
	{
		base.ScaleBaseStats();
		
		// Unlike the fuel packet, the matter amount is scaled by ItemLevelScaleFactor as well as
		// the price.
		MatterPacketMiscItem newStats = new MatterPacketMiscItem(stats.lootName, stats.iconName, ((MatterPacketMiscItem)stats).baseMatterAmount * ItemLevelScaleFactor(), stats.weight, stats.minILvl, ItemLevelPriceScaled(), stats.miscType, stats.description);
		newStats.CopyActions(miscStats);
		newStats.CopyBaseData(miscStats);
		
		miscStats = newStats;
	}
	
	public override InventoryItem Clone ()
	{
		MiscItem miscBase = (MiscItem)stats.Clone();
		InventoryMatterPacketMiscItem clone = new InventoryMatterPacketMiscItem(this.name, (MatterPacketMiscItem)miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.quality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryCreditsMiscItem : InventoryMiscItem
{
	private string creditDropName;
	public InventoryCreditsMiscItem( CreditsMiscItem miscBase, int level) : base ("credits", miscBase, level)
	{
		// Set before any scaling from the unscaled base amount, and always plural here;
		// ScaleBaseStats and SetCredits rebuild it with singular handling.
		creditDropName = ((CreditsMiscItem)stats).creditsBaseAmount.ToString() + " credits";
	}
	
	public override string unidentifiedName {
		get {
			return creditDropName;
		}
	}
	
	public float ScaleByLevel()
	{
		// Random.Range makes the amount differ on each call, and Mathf.Max keeps the factor at
		// least 1. At level 1 with 10 base credits the log term is 0, so the factor is r*6.34 for
		// r in 0.2..1.5, roughly 1.27 to 9.51.
		float scaleFactor = Mathf.Max(1f ,Random.Range(0.2f, 1.5f)*0.317f * (Mathf.Log(1f*itemLevel, 2.145f) * (1f*itemLevel*((CreditsMiscItem)stats).creditsBaseAmount*2f) + ((CreditsMiscItem)stats).creditsBaseAmount*2f));
		return scaleFactor;
	}
	
	public override void ScaleBaseStats()
	{
		base.ScaleBaseStats();
		
		// The new template is built from the amount alone, and ScaleByLevel reads the old template
		// before the swap, so the order here matters.
		miscStats = new CreditsMiscItem( (int) ( ((CreditsMiscItem)stats).creditsBaseAmount*ScaleByLevel() ) );
		// Reads the newly assigned template, giving for example "1 credit" or "37 credits".
		creditDropName = ((CreditsMiscItem)stats).creditsBaseAmount.ToString() + " credit"+ (((CreditsMiscItem)stats).creditsBaseAmount == 1 ? "" : "s");
	}
	
	public override InventoryItem Clone ()
	{
		Debug.LogError("Tried to clone money. BAD BOY!");
		// Cloning credits is refused: callers get null and an error in the log.
		return null;
	}
	
	public void SetCredits(int credits)
	{
		((CreditsMiscItem)stats).SetCredits(credits);
		creditDropName = credits.ToString () + " credit" + (credits == 1 ? "" : "s");
	}
}

public class InventoryQuestMiscItem : InventoryMiscItem
{
	private QuestItemHandler questItemHandler;
	private byte questItemIndex = 0;
	private byte questItemTypeIndex = 0;
	
	private LootItem lootItem;
	
	public InventoryQuestMiscItem(string name, QuestMiscItem miscBase, int level) : base(name, miscBase, level) {
		
	}
	
	public QuestItemHandler itemHandler { get { return questItemHandler; } }
	public byte itemIndex { get { return questItemIndex; } }
	public byte itemTypeIndex { get { return questItemTypeIndex; } }
	public LootItem loot { get {return lootItem; } }
	
	public void MarkAsQuestCollectible(byte questIndex, byte typeIndex, QuestItemHandler parentQuestHandler)
	{
		questItemIndex = questIndex;
		questItemTypeIndex = typeIndex;
		// A non-null handler is what marks the item as a collectible; indices alone are not
		// checked.
		questItemHandler = parentQuestHandler;
	}
	
	public bool IsQuestCollectible()
	{
		return questItemHandler != null;
	}
	public void SetLootItem(LootItem loot)
	{
		this.lootItem = loot;
	}
	public override InventoryItem Clone ()
	{
		QuestMiscItem miscBase = (QuestMiscItem)stats.Clone();
		// The clone gets no quest handler, indices or loot item, so IsQuestCollectible is false on
		// it until it is marked again.
		InventoryQuestMiscItem clone = new InventoryQuestMiscItem(this.name, miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.itemQuality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryShipModuleMiscItem : InventoryMiscItem
{
	public InventoryShipModuleMiscItem(string name, ShipModuleMiscItem miscBase, int level) : base(name, miscBase, level) {
		
	}
	
	public override float ActualPrice (){
		return ItemLevelPriceScaled();
	}
	
	private float ItemLevelPriceScaled()
	{
		// Linear plus a small quadratic term: basePrice 50 at level 10 gives 6000 + 500 = 6500.
		float priceScaled = (stats.basePrice * 12f * itemLevel) + (0.1f * stats.basePrice * itemLevel * itemLevel);
		return priceScaled;
	}
	
	public override InventoryItem Clone ()
	{
		ShipModuleMiscItem miscBase = (ShipModuleMiscItem)stats.Clone();
		InventoryShipModuleMiscItem clone = new InventoryShipModuleMiscItem(this.name, miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.itemQuality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryConsumableMiscItem : InventoryMiscItem
{
	public InventoryConsumableMiscItem(string name, ConsumableMiscItem miscBase, int level) : base(name, miscBase, level)
	{
		//ItemStackable=============================
		if(miscBase.maxStack != 0)
		{
			itemMaxStack = miscBase.maxStack;
			itemFlags |= InventoryItem.Flags.stackable;
			itemStack = 1;
		}
	}
	
	public ConsumableMiscItem consumableStats { get{ return miscStats as ConsumableMiscItem; } }
	
	public override void CalculateActualStats ()
	{
		base.CalculateActualStats ();
		SetActualPrice();
	}
	public override float ActualPrice (){
		// Returns the cached value, so it is only meaningful after CalculateActualStats has run
		// SetActualPrice.
		return itemActualPrice;
	}
	public override void SetActualPrice (){
		itemActualPrice = stats.basePrice*100f;
	}
	
	public override InventoryItem Clone ()
	{
		ConsumableMiscItem miscBase = (ConsumableMiscItem)stats.Clone();
		InventoryConsumableMiscItem clone = new InventoryConsumableMiscItem(this.name, miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.itemQuality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryShipDefenceMiscItem : InventoryMiscItem
{
	ShipDefenceObject defenceObjectHandler;

	public InventoryShipDefenceMiscItem(string name, ShipDefenceMiscItem miscBase, int level) : base(name, miscBase, level)
	{
		//ItemStackable=============================
		if(miscBase.maxStack != 0)
		{
			itemMaxStack = miscBase.maxStack;
			itemFlags |= InventoryItem.Flags.stackable;
			itemStack = 1;
		}

		// Each inventory item gets its own defence object, cloned with this item as its owner,
		// instead of sharing the template's.
		defenceObjectHandler = miscBase.defenceObject.Clone(this);
	}

	public ShipDefenceObject defenceObject { get { return defenceObjectHandler; } }

	public override float ActualPrice (){
		return ItemLevelPriceScaled();
	}

	private float ItemLevelPriceScaled()
	{
		// At level 1 the (itemLevel - 1) factor zeroes the first term, so with the 0.4 discount
		// the price is 0.035*10*basePrice*0.4 = 0.14*basePrice.
		float priceScaled = 0.035f * (Mathf.Log(itemLevel, 2.145f) * (itemLevel*stats.basePrice*(itemLevel - 1)*2.2f) + stats.basePrice*10f);
		if(itemLevel == 1)
			priceScaled *= 0.4f;
		if(itemLevel == 2)
			priceScaled *= 0.5f;
		if(itemLevel == 3)
			priceScaled *= 0.6f;
		if(itemLevel == 4)
			priceScaled *= 0.7f;
		if(itemLevel == 5)
			priceScaled *= 0.8f;
		if(itemLevel == 6)
			priceScaled *= 0.9f;
		return priceScaled;
	}
	
	public override InventoryItem Clone ()
	{
		ShipDefenceMiscItem miscBase = (ShipDefenceMiscItem)stats.Clone();
		InventoryShipDefenceMiscItem clone = new InventoryShipDefenceMiscItem(this.name, miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.itemQuality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryShipConsumableMiscItem : InventoryMiscItem
{
	public InventoryShipConsumableMiscItem(string name, ShipConsumableMiscItem miscBase, int level) : base(name, miscBase, level)
	{

	}
	public ShipConsumableMiscItem consumableStats { get{ return miscStats as ShipConsumableMiscItem; } }
	public override InventoryItem Clone ()
	{
		ShipConsumableMiscItem miscBase = (ShipConsumableMiscItem)stats.Clone();
		InventoryShipConsumableMiscItem clone = new InventoryShipConsumableMiscItem(this.name, miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.itemQuality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryAbyssGemMiscItem : InventoryMiscItem
{
	public InventoryAbyssGemMiscItem(string name, AbyssGemMiscItem miscBase, int level) : base(name, miscBase, level)
	{
	}
	
	public AbyssGemMiscItem gemStats { get { return miscStats as AbyssGemMiscItem; } }

	public override InventoryItem Clone ()
	{
		AbyssGemMiscItem miscBase = (AbyssGemMiscItem)stats.Clone();
		InventoryAbyssGemMiscItem clone = new InventoryAbyssGemMiscItem(this.name, miscBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			clone.modifiers.Add( modClone.Clone(clone) );
		}
		clone.itemQuality = this.itemQuality;
		clone.SetName(this.name, this.baseName);
		clone.CalculateActualStats();
		clone.icon = iconName;
		return clone;
	}
}

public class InventoryToolItem : InventoryItem
{
	public static InventoryToolItem empty;
	private ToolItem toolStats;
	private ToolUsageHandler toolUsageContainer;

	private float itemActualArmor; //Armor is not a property of items but it is of this subclass of items and of ships.
	
	public InventoryToolItem(string name, ToolItem toolBase, int level) : base(name, level)
	{
		this.toolStats = toolBase;
		this.itemType = InventoryItem.Type.tool;

		// Only the template's actions are copied here; Clone appends the modifier actions
		// separately.
		CloneActions ( toolBase );
	}
	
	
	public ToolItem baseStats { get{ return toolStats; } }
	
	
	
	public override Loot lootTemplate
	{
		get { return toolStats; }
	}
	
	public ToolUsageHandler usageContainer { get {return toolUsageContainer; } }
	
	public float actualArmor { get { return itemActualArmor; } }

	private void SetActualArmor ()
	{
		float mult = 1f;
		float flatBonus = 0;

		foreach ( ItemModifier mod in modifiers)
		{
			mod.ApplyOnEquipModifiers ( ModifiableStats.armor, ref mult, ref flatBonus, itemActualQuality );
		}

		// Armor comes only from modifiers: with none, flatBonus stays 0 and armor is 0; the
		// multipliers scale the summed flat bonuses.
		itemActualArmor = mult * flatBonus;
	}

	protected override void SetActualWeight ()
	{
		float mult = 1f;
		float flatBonus = 0;
		
		foreach ( ItemModifier mod in modifiers)
		{
			mod.ApplyOnEquipModifiers ( ModifiableStats.weight, ref mult, ref flatBonus, itemActualQuality );
		}
		
		// Unlike armor, the template weight is the base, multiplied first, and the flat bonuses
		// are then added on top.
		itemActualWeight = mult * baseStats.weight + flatBonus;
	}
	
	public void SetValues(){
	}
	
	public override void CalculateActualStats ()
	{
		// Quality has to come first, because every SetActual call below passes itemActualQuality
		// to the modifiers.
		CalculateActualQuality();
		
		SetActualStrength();
		SetActualAgility();
		SetActualSpeed();
		SetActualIntelligence();
		SetActualWillpower();
		SetActualStamina();
		SetAdditionalDodgeBonus();
		SetActualHitRating();
		SetActualReloadTime();
		SetActualFireRate();
		SetActualClipSize();
		SetActualCritRating();
		SetActualCritDmgMult();
		SetActualMovementSpeed();

		SetActualMoral();
		SetActualRange();
		
		SetActualArmor();
		SetActualFireResistance();
		SetActualCorrosionResistance();
		SetActualRadiationResistance();
		SetActualFireDmg();
		SetActualCorrDmg();
		SetActualRadDmg();
		
		SetActualHealthLeech();
		SetActualBulletLeech();
		SetActualWeight();
		SetActualMaxDmg();
		SetActualMinDmg();
		SetActualToolUsageMultiplier();
		SetActualAbilityCDMultiplier();
		SetActualBulletRicochetChance();
		SetActualFireDmgMult();
		SetActualCorrDmgMult();
		SetActualRadDmgMult();
		SetActualFireDmgTransf();
		SetActualCorrDmgTransf();
		SetActualRadDmgTransf();
		
		SetActualMeleeDmgBonus();
		SetActualRangedDmgBonus();

		SetActualAntiAirBonus ();
		SetActualCarryCapacity ();

		SetActualDamageBonus ();
		SetActualDmgReductionBonus ();

		SetActualHealingBonus ();
		SetActualDroneDmgBonus ();
		SetActualTurretDmgMult ();
		SetActualToolProcIncrease ();
		SetActualTwoHandedWpnDmgMult ();
		SetActualAntiBioMult ();

		SetActualDmgReductionsBySource ();
		SetActualReplicationChanceMult ();
		SetActualEnergyRicochetChance ();
		SetActualKnockbackReduction ();
		SetActualAuraEffectMult ();
		SetActualThreatMult ();
		SetActualLastBulletMult ();
		SetActualResurrectionCostMult ();
		SetActualLootDropChanceMult ();
		SetActualAntiMetalMult ();
		SetActualDroneHealth ();
		SetActualTurretHealth ();
		SetActualHealth ();
		SetActualBlockAmount ();
		SetActualBlockChance ();
		SetActualReplicationCostMult ();
		// Must precede SetActualPrice, which multiplies by (1 + actualPriceMult).
		SetActualPriceMult ();

		// A new usage handler replaces the previous one on every recalculation, so its random
		// properties are rolled again each time.
		toolUsageContainer = ToolUsageHandler.Create(toolStats.usage, this, null);
		
		if(toolUsageContainer != null)
		{
			toolUsageContainer.SetRandomProperties();
		}

		SetActualPrice();
	}
	
	public float ItemLevelScaleFactor(){
		return 1f*(itemLevel+(((int)quality + 1))/2)/10f;
	}
	
	public override void SetActualPrice (){
		// Example with Log(1) = 0 at level 1: price = basePrice*(quality index + 1)*rarity
		// coefficient, before the price multiplier is applied.
		itemActualPrice = (0.15f * Mathf.Log(itemLevel, 2.145f) * (itemLevel*baseStats.basePrice*((int)itemActualQuality + 1))+baseStats.basePrice*((int)itemActualQuality + 1)) * GetModifierRarityCoefficient();
		itemActualPrice *= (1f + actualPriceMult);
	}
	
	public override float ActualBlackMarketPrice(){
		// Ignores quality and modifiers. With basePrice 18 the value is (0.2 + 1)*8.5 = 10.2, and
		// at level 1 the price is 10.2*28 = 285.6.
		float blackMarketValue = (baseStats.basePrice / 18f * 0.2f + 1) * 8.5f;
		return 0.15f * Mathf.Log(itemLevel, 2.145f) * (itemLevel*blackMarketValue*28f)+blackMarketValue*28f;
	}
	
	public override float GetPrimaryStat ()
	{
		return actualWeight;	//This is the artificial primary stat of tools. A smaller number is better.
	}
	
	public override void ResetToBaseStats ()
	{
		base.ResetToBaseStats ();
		
		// Looks the template up again by loot name; if nothing matching is found, the current
		// template is kept.
		ToolItem newStats = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(toolStats.lootName) as ToolItem;
		
		if(newStats != null)
			toolStats = newStats;
	}
	
	public override void ScaleBaseStats()
	{
		base.ScaleBaseStats ();
		
		ToolItem newStats = new ToolItem(toolStats.lootName, toolStats.iconName, toolStats.characterClassToggle, toolStats.usage, toolStats.toolAIProfile, 
			                toolStats.weight, toolStats.minILvl, toolStats.basePrice, toolStats.description, toolStats.model.sheetNumber, toolStats.model.sheetIndex, true);
		newStats.CopyActions( toolStats );
		newStats.CopyBaseData ( toolStats );
		
		toolStats = newStats;
	}
	
	
	public void SetItemLevel ( int newILvl ) {
		itemLevel = newILvl;
		
		// Scaling has to precede recalculation so that the derived stats read the rescaled
		// template.
		this.ScaleBaseStats();
		this.CalculateActualStats();
	}
	
	public override InventoryItem Clone ()
	{
		ToolItem toolBase = (ToolItem)baseStats.Clone();
		InventoryToolItem clone = new InventoryToolItem(this.name, toolBase, this.itemLevel);
		
		foreach(ItemModifier modClone in this.modifiers)
		{
			ItemModifier clonedMod = modClone.Clone(clone);
			clone.modifiers.Add( clonedMod );
			// The cloned modifier's actions are added to the clone's action list, matching what
			// the constructor leaves out.
			clone.actions.AddRange( clonedMod.actions);
		}
		clone.SetName(this.name, this.baseName);
		clone.itemQuality = this.itemQuality;
		clone.CalculateActualStats();
		
		clone.iconName = iconName;

		return clone;
	}

	public override void SetRandomPropertySeed (int seed)
	{
		base.SetRandomPropertySeed(seed);

		if(toolUsageContainer != null)
		{
			// Re-rolls the usage handler's properties after the base has stored the new seed.
			toolUsageContainer.SetRandomProperties();
		}
	}
}
