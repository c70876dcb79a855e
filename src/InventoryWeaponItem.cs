/*
 * Represents one weapon in an inventory. It pairs a WeaponItem base-stat template with an item
 * level, a quality, its modifiers and three one-way upgrade flags. CalculateActualStats derives
 * the effective stats. Each SetActual method starts with multiplier 1 and flat 0, lets every
 * modifier adjust both for that stat, then combines them, usually with the base value.
 * SetItemLevel restores the LootHandler template, scales it for the new level, rescales the
 * modifiers and recalculates. Price, black-market price, dps and the primary stat all read those
 * results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryWeaponItem : InventoryItem
{

	public static InventoryWeaponItem empty;
	/// <summary>
	/// The base-stat template. ResetToBaseStats and SetItemLevel can replace it with a fresh
	/// template, and ScaleBaseStats replaces it with a scaled copy.
	/// </summary>
	private WeaponItem weaponStats;
	protected string modelName;
	/// <summary>
	/// One-way upgrade flags. The Activate methods set them, nothing here clears them, and Clone
	/// copies them. Each one changes the starting multiplier of a single stat.
	/// </summary>
	private bool superAcidFluids;
	private bool nanoMaterials;
	private bool magneticMonopoly;
	
	private float itemActualArmor;

	
	/// <summary>
	/// Takes the model name from the template and copies its actions. Actual stats are not computed
	/// here.
	/// </summary>
	public InventoryWeaponItem (string name, WeaponItem weaponItemBaseStats, int level) : base (name, level)
	{
		itemType = InventoryItem.Type.weapon;
		weaponStats = weaponItemBaseStats;
		modelName = weaponItemBaseStats.modelName;
		CloneActions (weaponItemBaseStats);
	}
	
	public WeaponItem baseStats {
	
		get {
			return weaponStats;
		}
	}
	
	public override Loot lootTemplate {
		get {
			return weaponStats;
		}
	}
	
	public string model {
		get {
			return modelName;
		}
		set {
			modelName = value;
		}
	}
	
	public bool superAcidFluidsActive
	{
		get {
			return superAcidFluids;
		}
	}

	public void ActivateSuperAcidFluids()
	{
		 superAcidFluids = true;
	}
	
	public bool nanoMaterialsActive
	{
		get {
			return nanoMaterials;
		}
	}

	public void ActivateNanoMaterials()
	{
		 nanoMaterials = true;
	}
	
	public bool magneticMonopolyActive
	{
		get {
			return magneticMonopoly;
		}
	}

	public void ActivateMagneticMonopoly()
	{
		 magneticMonopoly = true;
	}

	public float actualArmor {
		get {
			return itemActualArmor;
		}
	}

	/// <summary>
	/// No base armor is read. The result is flat times multi from the modifiers, so a weapon
	/// without armor modifiers has 0 armor.
	/// </summary>
	private void SetActualArmor ()
	{
		float multi = 1f;
		float flat = 0;	
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.armor, ref multi, ref flat, itemActualQuality);
		}
		itemActualArmor = multi * flat;
	}

	/// <summary>
	/// Runs after SetActualMaxDmg in CalculateActualStats, so the swap compares against the fresh
	/// max and keeps min no larger than max. Example: base min 10 and max 12 with a flat +5 min
	/// modifier give min 15, which is swapped to min 12, max 15.
	/// </summary>
	protected override void SetActualMinDmg ()
	{
		float multi = 1f;
		float flat = 0;
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.minDmg, ref multi, ref flat, itemActualQuality);
		}
		itemActualMinDmg = multi * baseStats.minDmg + flat;
		
		if (itemActualMinDmg > itemActualMaxDmg) {
			float temp = itemActualMaxDmg;
			itemActualMaxDmg = itemActualMinDmg;
			itemActualMinDmg = temp;
		} 
	}

	/// <summary>
	/// Compares against the min left over from the previous calculation. SetActualMinDmg checks
	/// again right after this runs.
	/// </summary>
	protected override void SetActualMaxDmg ()
	{
		float multi = 1f;
		float flat = 0;
		
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.maxDmg, ref multi, ref flat, itemActualQuality);
		}
		
		itemActualMaxDmg = multi * baseStats.maxDmg + flat;
		
		if (itemActualMinDmg > itemActualMaxDmg) {
			float temp = itemActualMaxDmg;
			itemActualMaxDmg = itemActualMinDmg;
			itemActualMinDmg = temp;
		}
	}

	/// <summary>
	/// A positive result below 1 is raised to 1, so 0.4 becomes 1. Zero and negative values stay as
	/// they are.
	/// </summary>
	protected override void SetActualFireDmg ()
	{
		float multi = 1f;
		float flat = 0;		
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.fireDmg, ref multi, ref flat, itemActualQuality);
		}	
		itemActualFireDmg = multi * baseStats.fireDmg + flat;
		if (itemActualFireDmg > 0 && itemActualFireDmg < 1) {
			itemActualFireDmg = 1;
		}
	}
	
	/// <summary>
	/// superAcidFluids starts the multiplier at 1.02 instead of 1 before the modifiers adjust it.
	/// The same floor of 1 as fire damage applies.
	/// </summary>
	protected override void SetActualCorrDmg ()
	{
		float multi = 1f;
		float flat = 0;	
		
		if(superAcidFluids){
			multi = 1.02f;
		}
		
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.corrDmg, ref multi, ref flat, itemActualQuality);
		}
		itemActualCorrDmg = multi * baseStats.corrDmg + flat;
		if (itemActualCorrDmg > 0 && itemActualCorrDmg < 1) {
			itemActualCorrDmg = 1;
		}
	}
	
	protected override void SetActualRadDmg ()
	{
		float multi = 1f;
		float flat = 0;	
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.radDmg, ref multi, ref flat, itemActualQuality);
		}
		itemActualRadDmg = multi * baseStats.radDmg + flat;
		if (itemActualRadDmg > 0 && itemActualRadDmg < 1) {
			itemActualRadDmg = 1;
		}
	}
	
	/// <summary>
	/// The result is a relative adjustment, not seconds: dps multiplies the base reload time by (1
	/// + this). magneticMonopoly starts the multiplier at 0.5, which here scales only the
	/// modifiers' flat part.
	/// </summary>
	protected override void SetActualReloadTime ()
	{
		float multi = 1f;
		float flat = 0;	
		
		if(magneticMonopoly){
			multi = 0.5f;
		}
		
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.reloadTime, ref multi, ref flat, itemActualQuality);
		}
		itemActualReloadTime = multi * flat;
	}

	/// <summary>
	/// flat acts as a fractional bonus on the base clip size, and multi is not used. Example: flat
	/// 0.25 on a clip of 20 gives 25.
	/// </summary>
	protected override void SetActualClipSize ()
	{
		float multi = 1f;
		float flat = 0;	
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.clipSize, ref multi, ref flat, itemActualQuality);
		}
		itemActualClipSize = baseStats.clipSize * (1 + flat);
	}

	protected override void SetActualFireRate ()
	{
		float multi = 1f;
		float flat = 0;	
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.fireRate, ref multi, ref flat, itemActualQuality);
		}
		itemActualFireRate = multi * baseStats.fireRate + flat;
	}


	/// <summary>
	/// nanoMaterials starts the multiplier at 0.75 before the modifiers adjust it.
	/// </summary>
	protected override void SetActualWeight ()
	{
		float multi = 1f;
		float flat = 0;	
		
		if(nanoMaterials){
			multi = 0.75f;
		}
		
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.weight, ref multi, ref flat, itemActualQuality);
		}
		itemActualWeight = multi * baseStats.weight + flat;
	}

	/// <summary>
	/// Like armor, range comes only from the modifiers, as flat times multi.
	/// </summary>
	protected override void SetActualRange ()
	{
		float multi = 1f;
		float flat = 0;	
		foreach (ItemModifier m in modifiers) {
			m.ApplyOnEquipModifiers (ModifiableStats.range, ref multi, ref flat, itemActualQuality);
		}
		itemActualRange = multi * flat;
	}

	/// <summary>
	/// Quality is computed first because every modifier call receives it. Max damage is set before
	/// min so the min/max swap works. SetActualPrice comes last so it sees the final quality and
	/// price multiplier.
	/// </summary>
	public override void CalculateActualStats ()
	{
		CalculateActualQuality ();
		SetActualMaxDmg ();
		SetActualMinDmg ();

		SetActualStrength ();
		SetActualAgility ();
		SetActualSpeed ();
		SetActualIntelligence ();
		SetActualWillpower ();
		SetActualStamina ();
		SetAdditionalDodgeBonus ();
		SetActualHitRating ();

		SetActualReloadTime ();
		SetActualFireRate ();
		SetActualClipSize ();

		SetActualCritRating ();
		SetActualCritDmgMult ();

		SetActualMovementSpeed ();
		SetActualMoral ();
		SetActualRange ();
		SetActualArmor ();
		SetActualFireResistance ();
		SetActualCorrosionResistance ();
		SetActualRadiationResistance ();

		SetActualFireDmg ();
		SetActualCorrDmg ();
		SetActualRadDmg ();

		SetActualHealthLeech ();
		SetActualBulletLeech ();
		SetActualWeight ();
		SetActualToolUsageMultiplier ();
		SetActualAbilityCDMultiplier ();
		SetActualBulletRicochetChance ();

		SetActualFireDmgMult ();
		SetActualCorrDmgMult ();
		SetActualRadDmgMult ();

		SetActualFireDmgTransf ();
		SetActualCorrDmgTransf ();
		SetActualRadDmgTransf ();

		SetActualMeleeDmgBonus ();
		SetActualRangedDmgBonus ();
		SetActualAntiAirBonus ();
		SetActualCarryCapacity ();
		SetActualDamageBonus ();
		SetActualDmgReductionBonus ();
		SetActualHealingBonus ();
		SetActualDroneDmgBonus ();
		SetActualTurretDmgMult ();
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
		SetActualPriceMult ();
		SetActualPrice ();
	}

	/// <summary>
	/// At level 1 the log term is 0, so the price is basePrice times (quality index + 1) times the
	/// rarity coefficient. For example, basePrice 100 at quality index 2 gives 300 times the
	/// coefficient. That result is then scaled by 1 + actualPriceMult. Higher levels add 0.3 times
	/// log base 2.145 of the level, times the level, times basePrice times (quality index + 1).
	/// </summary>
	public override void SetActualPrice ()
	{
		itemActualPrice = (0.3f * Mathf.Log (itemLevel, 2.145f) 
			* (itemLevel * baseStats.basePrice * ((int)itemActualQuality + 1)) + baseStats.basePrice * ((int)itemActualQuality + 1))
				* GetModifierRarityCoefficient ();
		itemActualPrice *= 1 + actualPriceMult;
	}
	/// <summary>
	/// Ignores quality and modifiers. Example: basePrice 90 gives (5 × 0.2 + 1) × 8.5 = 17. At
	/// level 1 the log term is 0, so the price is 17 × 28 = 476.
	/// </summary>
	public override float ActualBlackMarketPrice ()
	{
		float price = (baseStats.basePrice / 18 * 0.2f + 1) * 8.5f;		
		return 0.3f * Mathf.Log (itemLevel, 2.145f) * (itemLevel * price * 28)
			+ price * 28;
	}

	/// <summary>
	/// Uses itemQuality, not the actual quality. An unlisted quality keeps scale 1. Example: a
	/// common weapon at level 9 gives log10(10) × (9 + 9 + 1) + 1 = 20, and level 0 always gives 1.
	/// </summary>
	public float ItemLevelScaleFactor ()
	{
		float ilvlScale = 1f;
		switch (itemQuality) {
		case ItemQuality.poor:
			ilvlScale = 0.5f;
			break;
		case ItemQuality.common:
			ilvlScale = 1;
			break;
		case ItemQuality.uncommon:
			ilvlScale = 2.5f;
			break;
		case ItemQuality.exceptional:
			ilvlScale = 3.5f;
			break;
		case ItemQuality.rare:
			ilvlScale = 4.5f;
			break;
		case ItemQuality.epic:
			ilvlScale = 6;
			break;
		case ItemQuality.artifact:
			ilvlScale = 7.6f;
			break;
		case ItemQuality.legendary:
			ilvlScale = 9.4f;
			break;
		case ItemQuality.ultimate:
			ilvlScale = 12;
			break;
		}
		return (Mathf.Log10 ((float)itemLevel + 1) * ((float)itemLevel + itemLevel * ilvlScale + 1)) + 1;
	}

	/// <summary>
	/// Fire rate times the sum of the average physical hit and the three elemental damages.
	/// </summary>
	public override float GetPrimaryStat ()
	{	
		return actualFireRate * ((actualMinDmg + actualMaxDmg) / 2 + actualFireDmg + actualCorrDmg + actualRadDmg);
	}

	/// <summary>
	/// Keeps the current stats if LootHandler has no WeaponItem template under this loot name.
	/// </summary>
	public override void ResetToBaseStats ()
	{
		base.ResetToBaseStats ();
		var template = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate (weaponStats.lootName) as WeaponItem;
		if (template != null) {
			weaponStats = template;
		}
	}

	/// <summary>
	/// Shots in a clip divided by the time to fire them and reload, which is reloadTime plus
	/// clipSize over fireRate.
	/// </summary>
	private float ScaleScaler ()
	{
		return weaponStats.clipSize / (weaponStats.reloadTime + 1 / weaponStats.fireRate * weaponStats.clipSize); 
	}

	/// <summary>
	/// Multiplies only the five damage values by ItemLevelScaleFactor and copies everything else.
	/// Calling it twice therefore compounds the scaling, which is why SetItemLevel restores the
	/// template before calling it.
	/// </summary>
	public override void ScaleBaseStats ()
	{
		base.ScaleBaseStats ();
		var newStats = new WeaponItem (weaponStats.lootName, weaponStats.iconName, weaponStats.modelName,
			weaponStats.minDmg * ItemLevelScaleFactor (), weaponStats.maxDmg * ItemLevelScaleFactor (), weaponStats.fireDmg * ItemLevelScaleFactor (),
			weaponStats.corrDmg * ItemLevelScaleFactor (), weaponStats.radDmg * ItemLevelScaleFactor (), weaponStats.fireRate, 
			weaponStats.weaponRange, weaponStats.weaponType, weaponStats.meleeWeaponType, weaponStats.clipSize, weaponStats.warmupTime, 
			weaponStats.reloadTime, weaponStats.maxClips, weaponStats.weight, weaponStats.minILvl, weaponStats.basePrice, 
			weaponStats.isTwoHanded, weaponStats.areaDamageEffectProperties, weaponStats.canBeEquipped, null, null);
		newStats.CopyActions (weaponStats);
		newStats.CopyBaseData (weaponStats);
		weaponStats = newStats;
	}

	public void SetItemLevel (int newILvl)
	{
		// The order matters: base stats are reset and scaled to the new level, then modifiers, then
		// actual stats are rebuilt from both.
		itemLevel = newILvl;
		var template = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate (weaponStats.lootName) as WeaponItem;
		if (template != null) {
			weaponStats = template;
		}
		ScaleBaseStats ();
		ScaleModifiers ();
		CalculateActualStats ();
	}

	/// <summary>
	/// For ranged weapons, dps is one full clip's damage divided by the time to reload and empty
	/// the clip. Example: clip 10, average hit 5, no elemental damage, actualReloadTime 0, base
	/// reload 2 and fire rate 5 give 50 / (2 + 2) = 12.5. For melee weapons it is per-hit damage
	/// times fire rate.
	/// </summary>
	public float dps {

		get {
			float dps =  
				(!baseStats.isMelee ? actualClipSize * ((actualMinDmg + actualMaxDmg) / 2 + actualFireDmg + actualCorrDmg + actualRadDmg) /
				((1 + actualReloadTime) * baseStats.reloadTime + (1 / actualFireRate) * actualClipSize) :
				((actualMinDmg + actualMaxDmg) / 2 + actualFireDmg + actualCorrDmg + actualRadDmg) * actualFireRate);
			return dps;
		}
	}

	/// <summary>
	/// Each modifier is cloned against the new weapon and its actions are appended. The upgrade
	/// flags are copied before CalculateActualStats because the corrosion, reload and weight
	/// calculations read them.
	/// </summary>
	public override InventoryItem Clone ()
	{
		var newBase = (WeaponItem)baseStats.Clone ();
		var newWpn = new InventoryWeaponItem (name, newBase, itemLevel);
		foreach (ItemModifier modifier in modifiers) {
			ItemModifier newModifier = modifier.Clone (newWpn);
			newWpn.modifiers.Add (newModifier);
			newWpn.actions.AddRange (newModifier.actions);
		}
		newWpn.SetName (name, baseName);
		newWpn.itemQuality = itemQuality;
		newWpn.superAcidFluids = superAcidFluids;
		newWpn.nanoMaterials = nanoMaterials;
		newWpn.magneticMonopoly = magneticMonopoly;
		newWpn.CalculateActualStats ();
		newWpn.iconName = iconName;
		return newWpn;
	}
}
