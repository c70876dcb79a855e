/*
 * Fills prefixTemplateList, one pool per InventoryItem.Type, with weighted ItemModifier templates,
 * then prepares those pools for drawing. Each template gets a display name, a second constructor
 * argument, sub-modifiers on the event list that decides when it acts, and often an itemFilter
 * delegate that tests the item's type, class or base stats. The same object is then added with a
 * weight to every pool it belongs in, so pools share templates rather than copies. Tiers of one
 * family raise the amount while lowering the weight. Weight sums and rarities are computed last,
 * after every Add.
 */
using UnityEngine;
using System;


public partial class ModifierHandler : MonoBehaviour
{
	//list of different modifier categories
	private void CreatePrefixes()
	{

		//weapon damage flat
		ItemModifier softPrefix = new ItemModifier("Soft",0);
		// Prefixes with no itemFilter assigned are left to whatever default ItemModifier has. They
		// are not restricted here.
		softPrefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.reduction,2));
		// Weights are relative within one pool. Here 0.5 against the 1 given to "Cracked" makes
		// "Soft" half as likely as "Cracked" wherever both pass their filters.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(softPrefix,0.5f);

		// Only the string "Cracked" and the object reach the pool, so the variable name
		// flimsyPrefix can be changed freely. The seven minDmg entries form a ladder of -2, -1,
		// +1, +2, +3, +5 and +7.
		ItemModifier flimsyPrefix = new ItemModifier("Cracked",0);
		flimsyPrefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.reduction,1));
		// Weight 1 here and on "Customized" is the highest in the minDmg ladder. The two one-point
		// changes are therefore the most likely of the seven whenever all of them are eligible.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(flimsyPrefix,1);

		// The positive side mirrors the negative side. "Customized" cancels "Cracked" and "Rigged"
		// cancels "Soft", with matching weights of 1 and 0.5. None of the minDmg entries sets
		// itemFilter, unlike the ricochet block that follows.
		ItemModifier lightPrefix = new ItemModifier("Customized",0);
		lightPrefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(lightPrefix,1);

		ItemModifier highImpactPrefix = new ItemModifier("Rigged",0);
		highImpactPrefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.addition,2));
		// "Soft" and "Rigged" both weigh 0.5, so the pool holds as much weight for a two-point
		// loss as for a two-point gain. The lower four tiers are balanced around zero.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(highImpactPrefix,0.5f);

		// Past this point the second constructor argument grows (6, 12, 18) while the pool weight
		// drops (0.25, 0.125, 0.06). Higher tiers are rarer within pool 0.
		ItemModifier lv3Prefix = new ItemModifier("Terbium",6);
		// "Terbium" adds 3 at weight 0.25, three times the bonus of "Customized" at a quarter of
		// its weight. This is the first tier where the weight falls faster than the amount rises.
		lv3Prefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(lv3Prefix,0.25f);

		ItemModifier lv4Prefix = new ItemModifier("Plutonite", 12);
		// 0.125 is exactly half of 0.25, so "Plutonite" is twice as rare as "Terbium" for a bonus
		// of 5 instead of 3.
		lv4Prefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.addition,5));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(lv4Prefix,0.125f);

		ItemModifier lv5Prefix = new ItemModifier("Brane Tearing",18);
		// 0.06 is a little under half of 0.125, which would be 0.0625. This tier is therefore
		// about 2.08 times rarer than "Plutonite" rather than exactly twice, and about 16.7 times
		// rarer than "Customized".
		lv5Prefix.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.minDmg,OnEquipOperation.addition,7));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(lv5Prefix,0.06f);

		//bullet bounce percent chance 
		ItemModifier regularBounce = new ItemModifier("Elastic",0, 0.05f, 0.05f, 0.05f);
		// This is the five-argument constructor, with three floats after the second argument that
		// the two-argument form used above does not pass. All three ricochet tiers add the same
		// 0.0333 to bulletRicochetChance. They differ in constructor arguments, filter, pools and
		// weight, not in the stat change.
		regularBounce.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.bulletRicochetChance,OnEquipOperation.addition,0.0333f));
		// The && short-circuit checks the item type before the cast to InventoryWeaponItem.
		// Swapping the operands would make the cast throw on tools, armour and helmets.
		regularBounce.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		// The same ItemModifier instance goes into pools 0 and 2, so its filter and sub-modifiers
		// are shared rather than copied per pool.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularBounce,1f);
		// The filter's tool branch can pass only a tool and its weapon branch only a weapon. For a
		// tool, only the IsValidForClasses test can make the filter return true. For a weapon,
		// only the isMelee test can.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularBounce,1f);

		// "Rebound" repeats the "Elastic" filter as a separate delegate. The two are independent,
		// so a change to which items take ricochet must be made in each copy.
		ItemModifier quintupleBounce = new ItemModifier("Rebound",6, 0.15f, 0.1f, 0.1f);
		quintupleBounce.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.bulletRicochetChance,OnEquipOperation.addition,0.0333f));
		quintupleBounce.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		// At 0.3 against the 1 of "Elastic", this tier is about 3.3 times rarer. The ratio is the
		// same in the weapon and tool pools because both use the same numbers.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleBounce,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleBounce,0.3f);

		// Across the ricochet tiers the second argument goes 0, 6, 12 and the first trailing float
		// goes 0.05, 0.15, 0.2. The middle floats go 0.05, 0.1, 0.1 and the last go 0.05, 0.1,
		// 0.15.
		ItemModifier decuplePierce = new ItemModifier("Continuum",12, 0.2f, 0.1f, 0.15f);
		// Unlike the two tiers before it, this filter has no scout-tool branch and the prefix is
		// added to pool 0 only. Only non-melee weapons can take it.
		decuplePierce.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		// Here itemFilter is assigned before the sub-modifier is added, the reverse of the tiers
		// above. Both steps still happen before the object is handed to Add, as with every entry
		// in this method.
		decuplePierce.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.bulletRicochetChance,OnEquipOperation.addition,0.0333f));
		// 0.07 against the 1 of "Elastic" makes this the rarest ricochet tier, about 14 times
		// rarer in the weapon pool. It is the only one of the three that is not placed in the tool
		// pool.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(decuplePierce,0.07f);

		//corrosion damage percent
		ItemModifier regularAcid = new ItemModifier("Pungent",0);
		// The three elemental multiplier families (corrosion here, then radiation and fire) match
		// entry for entry. They share amounts 0.04, 0.08, 0.1, weights 0.3, 0.07, 0.01, second
		// arguments 0, 6, 12, and one filter text. Only the stat differs, so a balance change
		// meant for all three must be made nine times.
		regularAcid.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmgMult,OnEquipOperation.addition,0.04f));
		// The armour branch casts to InventoryArmorItem only after the type test, which follows
		// the same short-circuit rule as the weapon casts.
		regularAcid.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		// Each elemental tier goes into pools 1, 0 and 2 with one weight. Changing the weight in
		// only one pool shifts that prefix's odds in that pool alone.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularAcid,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularAcid,0.3f);
		// For a tool, the filter passes only when IsValidForClasses accepts the item for scout,
		// engineer or marine. Helmets appear in neither the filter nor the pools for this family.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularAcid,0.3f);

		ItemModifier tripleAcid = new ItemModifier("Supra-Acidic",6);
		// The amount doubles from 0.04 to 0.08 while the weight falls from 0.3 to 0.07. This tier
		// is about 4.3 times rarer than "Pungent".
		tripleAcid.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmgMult,OnEquipOperation.addition,0.08f));
		tripleAcid.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleAcid,0.07f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(tripleAcid,0.07f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleAcid,0.07f);

		ItemModifier quintupleAcid = new ItemModifier("Cocatalytic",12);
		// The top tier adds only 0.02 over the middle one (0.1 against 0.08), yet it is seven
		// times rarer (0.01 against 0.07) and thirty times rarer than the base.
		quintupleAcid.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmgMult,OnEquipOperation.addition,0.1f));
		quintupleAcid.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleAcid,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleAcid,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleAcid,0.01f);

		//radiation damage percent
		ItemModifier regularRadio = new ItemModifier("Exciting",0);
		regularRadio.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmgMult,OnEquipOperation.addition,0.04f));
		// This filter text is identical to the corrosion tiers' filter. The armour branch reads
		// baseStats.armorType only after the type test, so heavy armour returns false instead of
		// failing the cast.
		regularRadio.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularRadio,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularRadio,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularRadio,0.3f);

		ItemModifier tripleRadio = new ItemModifier("Hypernuclear",6);
		tripleRadio.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmgMult,OnEquipOperation.addition,0.08f));
		tripleRadio.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleRadio,0.07f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(tripleRadio,0.07f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleRadio,0.07f);

		ItemModifier quintupleRadio = new ItemModifier("Wiggler Fitted",12);
		quintupleRadio.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmgMult,OnEquipOperation.addition,0.1f));
		// As in the other two families, the top tier goes into the armour, weapon and tool pools
		// at 0.01. No radiation multiplier tier is added to the helmet pool.
		quintupleRadio.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleRadio,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleRadio,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleRadio,0.01f);

		//fire damage percent
		ItemModifier regularIncendiary = new ItemModifier("Heated",0);
		// Fire multipliers complete the three elemental families with the same amounts, weights
		// and filter. Changing only this family's weights would shift fire's odds against
		// corrosion and radiation inside the same pools.
		regularIncendiary.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmgMult,OnEquipOperation.addition,0.04f));
		regularIncendiary.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularIncendiary,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularIncendiary,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularIncendiary,0.3f);

		ItemModifier tripleIncendiary = new ItemModifier("Pyromaniac's",6);
		tripleIncendiary.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmgMult,OnEquipOperation.addition,0.08f));
		tripleIncendiary.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleIncendiary,0.07f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(tripleIncendiary,0.07f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleIncendiary,0.07f);

		ItemModifier quintupleIncendiary = new ItemModifier("Scorching",12);
		quintupleIncendiary.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmgMult,OnEquipOperation.addition,0.1f));
		quintupleIncendiary.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleIncendiary,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleIncendiary,0.01f);
		// Each elemental multiplier family puts 0.3 + 0.07 + 0.01 = 0.38 of weight into each of
		// the armour, weapon and tool pools. Together the three families add 1.14 to each of those
		// pools.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleIncendiary,0.01f);

		//fire damage transfer
		ItemModifier regularFlame = new ItemModifier("Thermofeed",6);
		// The transfer families start at a second argument of 6 rather than 0 and run 6, 12, 18.
		// Their weights run 0.4, 0.08, 0.02 in every pool, so the base weight is above the
		// multiplier families' 0.3.
		regularFlame.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmgTransf,OnEquipOperation.addition,0.04f));
		// This filter also accepts helmets, so this family is added to pool 3 as well as 1, 0 and
		// 2.
		regularFlame.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularFlame,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularFlame,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularFlame,0.4f);
		// Without the helmet branch at the end of the filter, the filter would return false for
		// every helmet. This helmet-pool Add would then have no item it could pass.
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularFlame,0.4f);

		// At 0.08 against 0.4 for "Thermofeed", this tier is five times rarer in each of its four
		// pools, for twice the transfer amount.
		ItemModifier fireLeachLast1 = new ItemModifier("Transenergetic",12);
		fireLeachLast1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmgTransf,OnEquipOperation.addition,0.08f));
		fireLeachLast1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(fireLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(fireLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(fireLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(fireLeachLast1,0.08f);

		// "Entropial" is four times rarer than the middle tier (0.02 against 0.08) and twenty
		// times rarer than the base, for a transfer of 0.1.
		ItemModifier fireLeachLast2 = new ItemModifier("Entropial",18);
		fireLeachLast2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmgTransf,OnEquipOperation.addition,0.1f));
		fireLeachLast2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(fireLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(fireLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(fireLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(fireLeachLast2,0.02f);

		//corrosion damage transfer
		ItemModifier regularCorrosion = new ItemModifier("Oxidating",6);
		// Corrosion transfer copies the fire transfer family number for number: 0.04, 0.08, 0.1 at
		// weights 0.4, 0.08, 0.02. It uses the same four pools and the same filter text, and only
		// corrDmgTransf differs.
		regularCorrosion.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmgTransf,OnEquipOperation.addition,0.04f));
		regularCorrosion.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularCorrosion,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularCorrosion,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularCorrosion,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularCorrosion,0.4f);
		
		ItemModifier corrosionLeachLast1 = new ItemModifier("Oxomorphic",12);
		corrosionLeachLast1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmgTransf,OnEquipOperation.addition,0.08f));
		corrosionLeachLast1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(corrosionLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(corrosionLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(corrosionLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(corrosionLeachLast1,0.08f);
		
		ItemModifier corrosionLeachLast2 = new ItemModifier("Hydronergic",18);
		corrosionLeachLast2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmgTransf,OnEquipOperation.addition,0.1f));
		corrosionLeachLast2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(corrosionLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(corrosionLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(corrosionLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(corrosionLeachLast2,0.02f);

		//radiation damage transfer
		ItemModifier regularRadiation = new ItemModifier("Ionizing",6);
		// Radiation transfer is the third copy of the same pattern, on radDmgTransf. Across the
		// three transfer families, each of the four pools receives nine entries with a total
		// weight of 3 × (0.4 + 0.08 + 0.02) = 1.5.
		regularRadiation.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmgTransf,OnEquipOperation.addition,0.04f));
		regularRadiation.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularRadiation,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularRadiation,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularRadiation,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularRadiation,0.4f);
		
		ItemModifier radiationLeachLast1 = new ItemModifier("Bound State",12);
		radiationLeachLast1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmgTransf,OnEquipOperation.addition,0.08f));
		radiationLeachLast1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(radiationLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(radiationLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(radiationLeachLast1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(radiationLeachLast1,0.08f);
		
		ItemModifier radiationLeachLast2 = new ItemModifier("Nucleus Tearing",18);
		radiationLeachLast2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmgTransf,OnEquipOperation.addition,0.1f));
		radiationLeachLast2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(radiationLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(radiationLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(radiationLeachLast2,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(radiationLeachLast2,0.02f);

		//melee damage flat
		ItemModifier regularMeleeDamage = new ItemModifier("Muscle-Boosting",0);
		// meleeDmgBonus uses the transfer families' amounts and weights: 0.04, 0.08, 0.1 at 0.4,
		// 0.08, 0.02. Its base tier starts at a second argument of 0, and only the upper two tiers
		// use the five-argument constructor.
		regularMeleeDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.meleeDmgBonus,OnEquipOperation.addition,0.04f));
		// The melee family accepts every armour type but only melee weapons. The ranged family
		// further down accepts only light armour and non-melee weapons.
		regularMeleeDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine})) || i.type == InventoryItem.Type.armour || (i.type == InventoryItem.Type.weapon && ((InventoryWeaponItem)i).baseStats.isMelee);} ;
		// The filter has no helmet branch and there is no helmet-pool Add, so this family is kept
		// off helmets. Its armour branch has no armorType test, so light and heavy armour both
		// pass.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularMeleeDamage,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularMeleeDamage,0.4f);
		// The tool branch lists only engineer and marine. Scout tools, which the ranged family
		// accepts, return false here.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularMeleeDamage,0.4f);

		// The trailing floats 0.15, 0.1, 0.1 match those of "Rebound" and "Recoil-Compensating".
		ItemModifier tripleMeleeDamage = new ItemModifier("Pugilist's",6, 0.15f, 0.1f, 0.1f);
		tripleMeleeDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.meleeDmgBonus,OnEquipOperation.addition,0.08f));
		tripleMeleeDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine})) || i.type == InventoryItem.Type.armour || (i.type == InventoryItem.Type.weapon && ((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleMeleeDamage,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(tripleMeleeDamage,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleMeleeDamage,0.08f);

		// The trailing floats 0.25, 0.15, 0.2 are shared with "Assassin's" and "Epitemporal". The
		// melee and ranged families use the same three values at each tier.
		ItemModifier quintupleMeleeDamage = new ItemModifier("Impaler's",12, 0.25f, 0.15f, 0.2f);
		quintupleMeleeDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.meleeDmgBonus,OnEquipOperation.addition,0.1f));
		quintupleMeleeDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine})) || i.type == InventoryItem.Type.armour || (i.type == InventoryItem.Type.weapon && ((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleMeleeDamage,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleMeleeDamage,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleMeleeDamage,0.02f);

		//ranged damage flat
		ItemModifier regularRangedDamage = new ItemModifier("Gunslinger's",0);
		// rangedDmgBonus mirrors the melee family number for number. The filters differ: the
		// weapon branch needs isMelee to be false, armour must be light, and the tool branch adds
		// scout.
		regularRangedDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.rangedDmgBonus,OnEquipOperation.addition,0.04f));
		regularRangedDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularRangedDamage,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularRangedDamage,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularRangedDamage,0.4f);

		ItemModifier tripleRangedDamage = new ItemModifier("Recoil-Compensating",6, 0.15f, 0.1f, 0.1f);
		tripleRangedDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.rangedDmgBonus,OnEquipOperation.addition,0.08f));
		tripleRangedDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleRangedDamage,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(tripleRangedDamage,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleRangedDamage,0.08f);

		ItemModifier quintupleRangedDamage = new ItemModifier("Assassin's",12, 0.25f, 0.15f, 0.2f);
		quintupleRangedDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.rangedDmgBonus,OnEquipOperation.addition,0.1f));
		quintupleRangedDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.engineer,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleRangedDamage,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleRangedDamage,0.02f);
		// Like the melee family, the ranged family has no helmet-pool Add, so its three tiers add
		// 0.5 to each of the other three pools.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleRangedDamage,0.02f);

		//drone health flat
		ItemModifier regularDroneHealth = new ItemModifier("Engineer's",0);
		// The flat amounts here and in the two tiers below carry fractional parts (80.04, 100.08,
		// 120.1). They are passed as given.
		regularDroneHealth.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.droneHealth,OnEquipOperation.addition,80.04f));
		// The filter tests only the class list, with no item-type branch. Any item that
		// IsValidForClasses accepts for engineer qualifies, and the prefix sits in pool 2 only.
		regularDroneHealth.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		// Drone health, turret health, drone damage and turret damage share one shape. Each has an
		// engineer class filter, sits in the tool pool only, and uses weights 0.4, 0.08, 0.02 for
		// its three tiers.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularDroneHealth,0.4f);

		ItemModifier tripleDroneHealth = new ItemModifier("Inventive",6);
		// Drone health steps from 80.04 to 100.08 to 120.1, roughly 20 per tier.
		tripleDroneHealth.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.droneHealth,OnEquipOperation.addition,100.08f));
		tripleDroneHealth.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleDroneHealth,0.08f);

		ItemModifier quintupleDroneHealth = new ItemModifier("Manufacturing",12);
		quintupleDroneHealth.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.droneHealth,OnEquipOperation.addition,120.1f));
		quintupleDroneHealth.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		// The three drone health tiers add 0.4 + 0.08 + 0.02 = 0.5 to the tool pool. The turret
		// health, drone damage and turret damage families each add the same 0.5.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleDroneHealth,0.02f);

		//turret health flat
		ItemModifier regularTurretHealth = new ItemModifier("Mechanic's",0);
		// Turret health steps by roughly 50 per tier (150.04, 200.08, 250.1), against roughly 20
		// for drone health.
		regularTurretHealth.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.turretHealth,OnEquipOperation.addition,150.04f));
		regularTurretHealth.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularTurretHealth,0.4f);

		ItemModifier tripleTurretHealth = new ItemModifier("Handyman",6);
		tripleTurretHealth.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.turretHealth,OnEquipOperation.addition,200.08f));
		tripleTurretHealth.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleTurretHealth,0.08f);

		ItemModifier quintupleTurretHealth = new ItemModifier("Assembly",12);
		quintupleTurretHealth.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.turretHealth,OnEquipOperation.addition,250.1f));
		quintupleTurretHealth.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleTurretHealth,0.02f);

		//weapon damage percent
		ItemModifier regularVigorPercent = new ItemModifier("Forceful",6, 0.15f, 0.15f, 0.2f);
		// No itemFilter is set, and the prefix is added to pools 1, 2 and 3 but not pool 0.
		regularVigorPercent.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.damageMult,OnEquipOperation.addition,0.0444f));
		// The two damageMult amounts, 0.0444 here and 0.0844 in "High-power", are exactly 0.04
		// apart.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularVigorPercent,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularVigorPercent,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularVigorPercent,0.4f);

		// The weight falls from 0.4 to 0.04 between the two tiers, making this tier ten times
		// rarer in each pool it shares with "Forceful".
		ItemModifier quintupleVigorPercent = new ItemModifier("High-power",18, 0.35f, 0.18f, 0.25f);
		// This family has only two tiers, and the second argument jumps from 6 to 18 with no 12
		// tier in between.
		quintupleVigorPercent.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.damageMult,OnEquipOperation.addition,0.0844f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleVigorPercent,0.04f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleVigorPercent,0.04f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(quintupleVigorPercent,0.04f);
		
		//durability flat
		ItemModifier regularVitalityPercentLoss = new ItemModifier("Unhealthy",6);
		// This is a negative prefix, using reduction on the same stat that the next entries raise
		// with addition. It is weighted 0.5 against 1 for "Vigorous".
		regularVitalityPercentLoss.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.health,OnEquipOperation.reduction,100f));
		// Vanguard tools, heavy armour and every helmet pass. The armour branch casts to
		// InventoryArmorItem only once the type test has succeeded.
		regularVitalityPercentLoss.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard} )) || ((i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy)) || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularVitalityPercentLoss,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularVitalityPercentLoss,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularVitalityPercentLoss,0.5f);

		ItemModifier regularVitalityPercentGain = new ItemModifier("Vigorous",0);
		// The health gains add 100, 200, 300 and 400, while "Unhealthy" subtracts 100, the same
		// amount this base tier adds.
		regularVitalityPercentGain.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.health,OnEquipOperation.addition,100f));
		regularVitalityPercentGain.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard} )) || ((i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy)) || i.type == InventoryItem.Type.helmet;} ;
		// Weights across the health gains are 1, 0.3, 0.08 and 0.015. "Vigorous" at 1 is twice as
		// likely as "Unhealthy" at 0.5 in each of the three pools.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularVitalityPercentGain,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularVitalityPercentGain,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularVitalityPercentGain,1f);

		ItemModifier tripleVitalityPercentGain = new ItemModifier("Posture Correcting",6);
		tripleVitalityPercentGain.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.health,OnEquipOperation.addition,200f));
		tripleVitalityPercentGain.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard} )) || ((i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy)) || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleVitalityPercentGain,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleVitalityPercentGain,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tripleVitalityPercentGain,0.3f);
		
		ItemModifier quintupleVitalityPercentGain = new ItemModifier("Athlete's",12);
		quintupleVitalityPercentGain.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.health,OnEquipOperation.addition,300f));
		// From this tier up, helmets are dropped from the filter and the prefix leaves pool 3.
		// Adding helmets back would also need an Add to pool 3.
		quintupleVitalityPercentGain.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses ( i, new CharacterClass[]{CharacterClass.vanguard} )) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleVitalityPercentGain,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleVitalityPercentGain,0.08f);
		
		ItemModifier tenfoldVitalityPercentGain = new ItemModifier("Ironman's",18);
		tenfoldVitalityPercentGain.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.health,OnEquipOperation.addition,400f));
		tenfoldVitalityPercentGain.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses (i, new CharacterClass[]{CharacterClass.vanguard} )) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		// "Ironman's" at 0.015 is about 67 times rarer than "Vigorous" (1 / 0.015) and about 5.3
		// times rarer than "Athlete's" (0.08 / 0.015).
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tenfoldVitalityPercentGain,0.015f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tenfoldVitalityPercentGain,0.015f);
		
		//drone damage flat
		ItemModifier regularDroneDamage = new ItemModifier("Artificer's",0);
		// Drone damage adds a flat 10, 20 and 30. Like the drone and turret health families, it
		// takes the engineer class filter and goes into the tool pool only.
		regularDroneDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.droneDmg,OnEquipOperation.addition,10f));
		regularDroneDamage.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularDroneDamage,0.4f);

		ItemModifier tripleDroneDamage = new ItemModifier("Transmitting",6);
		tripleDroneDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.droneDmg,OnEquipOperation.addition,20f));
		tripleDroneDamage.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleDroneDamage,0.08f);

		ItemModifier quintupleDroneDamage = new ItemModifier("Radio-Control",12);
		quintupleDroneDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.droneDmg,OnEquipOperation.addition,30f));
		quintupleDroneDamage.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleDroneDamage,0.02f);

		//turret damage percent
		ItemModifier regularTurretDamage = new ItemModifier("Machinist's",0);
		// Turret damage is a multiplier rather than a flat amount: 0.02, 0.04, 0.06, each tier
		// adding another 0.02.
		regularTurretDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.turretDmgMult,OnEquipOperation.addition,0.02f));
		regularTurretDamage.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularTurretDamage,0.4f);

		ItemModifier tripleTurretDamage = new ItemModifier("Sentry Operator's",6);
		tripleTurretDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.turretDmgMult,OnEquipOperation.addition,0.04f));
		tripleTurretDamage.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleTurretDamage,0.08f);

		ItemModifier quintupleTurretDamage = new ItemModifier("Siege Commander's",12);
		quintupleTurretDamage.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.turretDmgMult,OnEquipOperation.addition,0.06f));
		quintupleTurretDamage.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleTurretDamage,0.02f);

		//tool proc percent
		ItemModifier regularToolProcChance = new ItemModifier("Roadworn",0);
		// Tool proc chance uses a scout-only class filter and the tool pool only. Its amounts are
		// 0.015, 0.022, 0.033 at weights 0.4, 0.08, 0.02.
		regularToolProcChance.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolProcIncrease,OnEquipOperation.addition,0.015f));
		regularToolProcChance.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularToolProcChance,0.4f);

		// "Signature" is the only entry in this method with the trailing floats 0.15, 0.075, 0.1.
		ItemModifier tripleToolProcChance = new ItemModifier("Signature",6, 0.15f, 0.075f, 0.1f);
		tripleToolProcChance.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolProcIncrease,OnEquipOperation.addition,0.022f));
		tripleToolProcChance.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleToolProcChance,0.08f);

		ItemModifier quintupleToolProcChance = new ItemModifier("Epitemporal",12, 0.25f, 0.15f, 0.2f);
		quintupleToolProcChance.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolProcIncrease,OnEquipOperation.addition,0.033f));
		quintupleToolProcChance.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout}));} ;
		// "Epitemporal" at 0.02 is twenty times rarer than "Roadworn" at 0.4, for a little over
		// twice the proc increase (0.033 against 0.015).
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleToolProcChance,0.02f);

		//procs lv3
		ItemModifier regDashOnHit = new ItemModifier("Sprinter's",12, 0.35f,0.25f,0.30f);
		// Proc-style prefixes attach an ItemSubModifier wrapping a ModAction to one of the event
		// lists. Which list is used decides when the action runs.
		regDashOnHit.onEquipModifiers.Add(new ItemSubModifier(new ModAction_DashInCombat()));
		// The armour branch has no armorType test, so light and heavy armour both pass. Tools pass
		// only for vanguard or medic.
		regDashOnHit.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.medic})) || (i.type == InventoryItem.Type.armour );} ;
		// The variable name mentions a hit, but the action is attached to onEquipModifiers rather
		// than onWeaponHitModifiers.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regDashOnHit,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regDashOnHit,0.5f);

		ItemModifier regRetired2OnHit = new ItemModifier("Instant CPR",15, 0.55f, 0.25f, 1.6f);
		// No itemFilter is set, and the prefix is placed in pool 1 only.
		regRetired2OnHit.onEquipModifiers.Add(new ItemSubModifier(new ModAction_ApplyInstantCPR()));
		// At 0.3, "Instant CPR" is lighter than "Sprinter's" at 0.5 in the armour pool. Its second
		// argument of 15 and last trailing float of 1.6 are larger than those of most entries
		// above.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regRetired2OnHit,0.3f);
		
		//hit procs lv1
		ItemModifier regStunOnHit = new ItemModifier("Flashing",8);
		// Hit procs go to onWeaponHitModifiers, so they act on weapon hits rather than on equip.
		regStunOnHit.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_ApplyBlind()));
		// The weapon branch has no isMelee test, so melee and ranged weapons both pass. Tools pass
		// only for scout.
		regStunOnHit.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon);} ;
		// At 0.8, "Flashing" is forty times as likely as "Exterminator's" at 0.02 in both pools.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regStunOnHit,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regStunOnHit,0.8f);

		// "Exterminator's" passes 1.65, 0.75 and 5.6 as trailing floats, each the largest value in
		// its position across this method.
		ItemModifier regTileClearOnHit = new ItemModifier("Exterminator's", 15, 1.65f, 0.75f, 5.6f);
		regTileClearOnHit.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_KillMinorTarget()));
		regTileClearOnHit.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regTileClearOnHit,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regTileClearOnHit,0.02f);
		
		//use procs lv2
		ItemModifier regAssOnUse = new ItemModifier("Self-diluting",12);
		// The three armour-only entries under this heading share a second argument of 12, no
		// itemFilter and weight 0.8, so each is equally likely against the other two.
		regAssOnUse.onEquipModifiers.Add(new ItemSubModifier(new ModAction_ApplyDilutorComplex()));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regAssOnUse,0.8f);
		
		ItemModifier regAssOnUse2 = new ItemModifier("Self-Cooling",12);
		regAssOnUse2.onEquipModifiers.Add(new ItemSubModifier(new ModAction_ApplyCoolingSystem()));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regAssOnUse2,0.8f);
		
		ItemModifier regAssOnUse3 = new ItemModifier("Field Dampened",12);
		regAssOnUse3.onEquipModifiers.Add(new ItemSubModifier(new ModAction_ApplyDampeningField()));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regAssOnUse3,0.8f);
		
		//create procs lv2
		ItemModifier regSummonOnFire = new ItemModifier("A-Drone",12, 0.85f, 0.3f,1.8f);
		// Summon procs are registered on onWeaponFireModifiers and live only in pool 0, with no
		// filter set.
		regSummonOnFire.onWeaponFireModifiers.Add(new ItemSubModifier(new ModAction_SpawnAttackDrone()));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regSummonOnFire,0.8f);

		ItemModifier regSummonOnFire2 = new ItemModifier("G-Drone",12, 0.85f, 0.3f,1.8f);
		regSummonOnFire2.onWeaponFireModifiers.Add(new ItemSubModifier(new ModAction_SpawnGuardDrone()));
		// All four summon entries share a second argument of 12, trailing floats 0.85, 0.3, 1.8
		// and weight 0.8. Each is equally likely against the others in the weapon pool.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regSummonOnFire2,0.8f);

		ItemModifier regSummonOnFire3 = new ItemModifier("H-Drone",12, 0.85f, 0.3f,1.8f);
		regSummonOnFire3.onWeaponFireModifiers.Add(new ItemSubModifier(new ModAction_SpawnHealingDrone()));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regSummonOnFire3,0.8f);

		ItemModifier regSummonOnFire4 = new ItemModifier("Cystic",12, 0.85f, 0.3f,1.8f);
		regSummonOnFire4.onWeaponFireModifiers.Add(new ItemSubModifier(new ModAction_SpawnTumorAlly()));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regSummonOnFire4,0.8f);

		// "Illusionist's" shares its trailing floats 0.65, 0.25, 0.90 with "Mirrored".
		ItemModifier regDecoyOnProc = new ItemModifier("Illusionist's",12, 0.65f, 0.25f,0.90f);
		regDecoyOnProc.onEquipModifiers.Add(new ItemSubModifier(new ModAction_SpawnHolographicDecoy()));
		// Only light armour and helmets pass, which matches the pools chosen here (1 and 3).
		regDecoyOnProc.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.helmet);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regDecoyOnProc,0.8f);
		// This helmet-pool Add pairs with the filter's helmet branch, and both pools take the
		// prefix at 0.8.
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regDecoyOnProc,0.8f);

		//replication speed
		ItemModifier repSpeedRegular1 = new ItemModifier("Well-designed",0);
		// The replication and loot-drop entries set no itemFilter and go into all four item pools,
		// with one weight per tier.
		repSpeedRegular1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.replicationChanceMult,OnEquipOperation.addition,0.1f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(repSpeedRegular1,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(repSpeedRegular1,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(repSpeedRegular1,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(repSpeedRegular1,0.5f);

		ItemModifier repSpeedTriple1 = new ItemModifier("Streamlined",10);
		// "Streamlined" triples the replicationChanceMult bonus (0.3 against 0.1) at a fifth of
		// the weight (0.1 against 0.5).
		repSpeedTriple1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.replicationChanceMult,OnEquipOperation.addition,0.3f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(repSpeedTriple1,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(repSpeedTriple1,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(repSpeedTriple1,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(repSpeedTriple1,0.1f);
		
		//hitchance increase vs energy enemy
		ItemModifier energyMirroring2 = new ItemModifier("Mirrored",18, 0.65f, 0.25f, 0.90f);
		// energyRicochetChance appears only here, in the armour pool, with no filter. Its second
		// argument of 18 is the highest among the armour-only entries so far.
		energyMirroring2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.energyRicochetChance,OnEquipOperation.addition,0.10f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(energyMirroring2,0.8f);

		//procs lv4
		ItemModifier regExplodeOnDeath = new ItemModifier("Flashover",10);
		// This uses onDeathModifiers, as does "Altruistic" below. Both take the death event rather
		// than a hit.
		regExplodeOnDeath.onDeathModifiers.Add(new ItemSubModifier(new ModAction_ExplosionWhenDead()));
		// Any armour passes, light or heavy. Tools pass for vanguard, medic or marine.
		regExplodeOnDeath.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.medic,CharacterClass.marine})) || i.type == InventoryItem.Type.armour;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regExplodeOnDeath,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regExplodeOnDeath,0.5f);

		ItemModifier regFieldOnReload = new ItemModifier("Inter-Wall",14, 0.55f, 0.25f, 0.70f);
		// This is registered on onWeaponFireModifiers even though the variable name mentions
		// reload.
		regFieldOnReload.onWeaponFireModifiers.Add(new ItemSubModifier(new ModAction_ApplyAbsorbShield()));
		// "Inter-Wall" takes heavy armour and "Altruistic" takes light armour, with the same three
		// tool classes. Between them, each armour type can take one of the two.
		regFieldOnReload.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.marine,CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regFieldOnReload,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regFieldOnReload,0.5f);
		
		ItemModifier regHealOnKill = new ItemModifier("Altruistic",10);
		regHealOnKill.onDeathModifiers.Add(new ItemSubModifier(new ModAction_HealAlliesNearby()));
		regHealOnKill.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.marine,CharacterClass.medic}));} ;
		// "Altruistic" goes into the same two pools at the same 0.5 as "Flashover" and
		// "Inter-Wall".
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regHealOnKill,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regHealOnKill,0.5f);
		
		ItemModifier regImmunOnParry = new ItemModifier("Clotted",16);
		// ImmunityModifier is a different sub-modifier type from OnEquipModifier. It takes a
		// status effect instead of a stat and an operation.
		regImmunOnParry.onEquipModifiers.Add(new ImmunityModifier(StatusEffectType.bleed));
		// Any armour passes, and among tools only medic ones do.
		regImmunOnParry.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regImmunOnParry,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regImmunOnParry,0.5f);
		
		//critFactor, radius only
		ItemModifier regIncreasedExplosion = new ItemModifier("Emanating",14, 0.55f, 0.25f, 0.70f);
		// auraEffectMult is raised by 0.10. The filter takes light armour and engineer or marine
		// tools.
		regIncreasedExplosion.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.auraEffectMult,OnEquipOperation.addition,0.10f));
		regIncreasedExplosion.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regIncreasedExplosion,0.5f);
		// "Emanating" goes into the armour and tool pools at 0.5. Its filter has no helmet branch,
		// so it is kept out of the helmet pool.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regIncreasedExplosion,0.5f);
		
		//jumps on hit
		ItemModifier regJumpOnHit = new ItemModifier("Rocket Boosted",20, 0.95f, 0.30f, 0.60f);
		regJumpOnHit.onEquipModifiers.Add(new ItemSubModifier(new ModAction_JumpInCombat()));
		// Light armour is the only item kind this filter accepts, so pool 1 is its only pool.
		regJumpOnHit.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regJumpOnHit,0.5f);
		
		//damage up per bullet
		ItemModifier rampup1 = new ItemModifier("Charging",8, 0.35f, 0.10f, 0.20f);
		// The three lastBulletMult tiers rise 0.08, 0.15, 0.32 while their weights fall 0.5, 0.1,
		// 0.02.
		rampup1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.lastBulletMult,OnEquipOperation.addition,0.08f));
		// The rampup filter has no armour branch. Scout or marine tools and non-melee weapons
		// pass.
		rampup1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(rampup1,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(rampup1,0.5f);
		
		ItemModifier rampup2 = new ItemModifier("Windup",16, 0.65f, 0.20f, 0.40f);
		// "Windup" roughly doubles the bonus of "Charging" (0.15 against 0.08) at a fifth of its
		// weight. "Deathblow" roughly doubles it again (0.32) at a fifth of that weight (0.02).
		rampup2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.lastBulletMult,OnEquipOperation.addition,0.15f));
		rampup2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(rampup2,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(rampup2,0.1f);
		
		ItemModifier rampup3 = new ItemModifier("Deathblow",24, 0.95f, 0.30f, 0.60f);
		rampup3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.lastBulletMult,OnEquipOperation.addition,0.32f));
		rampup3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(rampup3,0.02f);
		// "Deathblow" at 0.02 is 25 times rarer than "Charging" at 0.5 in both pools.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(rampup3,0.02f);
		
		//damage reduction vs weapons by type
		ItemModifier tankArea1 = new ItemModifier("Non-Collateral",0);
		// The damage-reduction families share amounts 0.0444, 0.0644, 0.08444 and weights 1, 0.2,
		// 0.05, apart from the first bullet tier. Explosion and hammer use 0.04444 and 0.06444
		// instead. Each tier adds about 0.02 to the one before.
		tankArea1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.areaWeaponDmgReduction,OnEquipOperation.addition,0.0444f));
		// Only heavy armour and vanguard tools pass, at every tier of this family.
		tankArea1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankArea1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankArea1,1f);
		
		ItemModifier tankArea2 = new ItemModifier("Hermit's",6);
		tankArea2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.areaWeaponDmgReduction,OnEquipOperation.addition,0.0644f));
		tankArea2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		// "Hermit's" at 0.2 is five times rarer than the base, and "Shrinktec" at 0.05 is twenty
		// times rarer.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankArea2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankArea2,0.2f);
		
		ItemModifier tankArea3 = new ItemModifier("Shrinktec",12);
		tankArea3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.areaWeaponDmgReduction,OnEquipOperation.addition,0.08444f));
		tankArea3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankArea3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankArea3,0.05f);
		
		ItemModifier tankBullet1 = new ItemModifier("Anti-Shrapnel",0);
		tankBullet1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.bulletDmgReduction,OnEquipOperation.addition,0.0444f));
		// Tiers 1 and 2 accept all armour, while tier 3 narrows to heavy armour. Pool 1 weights
		// 0.6 and pool 2 weights 0.9 differ for this tier only.
		tankBullet1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankBullet1,0.6f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankBullet1,0.9f);
		
		ItemModifier tankBullet2 = new ItemModifier("Ballistic",6);
		tankBullet2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.bulletDmgReduction,OnEquipOperation.addition,0.0644f));
		tankBullet2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		// From this tier on, the bullet family uses the same weight in both pools, 0.2 and then
		// 0.05.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankBullet2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankBullet2,0.2f);
		
		ItemModifier tankBullet3 = new ItemModifier("Bulletproof",12);
		tankBullet3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.bulletDmgReduction,OnEquipOperation.addition,0.08444f));
		tankBullet3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankBullet3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankBullet3,0.05f);
		
		ItemModifier seriousToughness1 = new ItemModifier("Resilient",0);
		// The first two critDmgReduction tiers are the only reduction tiers that accept both
		// armour of any type and helmets.
		seriousToughness1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgReduction,OnEquipOperation.addition,0.0444f));
		seriousToughness1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour) || (i.type == InventoryItem.Type.helmet) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(seriousToughness1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(seriousToughness1,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(seriousToughness1,1f);
		
		ItemModifier seriousToughness2 = new ItemModifier("Vital-Shielding",6);
		seriousToughness2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgReduction,OnEquipOperation.addition,0.0644f));
		seriousToughness2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour) || (i.type == InventoryItem.Type.helmet) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(seriousToughness2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(seriousToughness2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(seriousToughness2,0.2f);
		
		ItemModifier seriousToughness3 = new ItemModifier("Micro-Oscillating",12);
		seriousToughness3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgReduction,OnEquipOperation.addition,0.08444f));
		// The third tier narrows armour to heavy but keeps helmets, so it stays in pool 3.
		seriousToughness3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.helmet) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(seriousToughness3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(seriousToughness3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(seriousToughness3,0.05f);
		
		ItemModifier tankEnergy1 = new ItemModifier("Dim",0);
		// Energy reduction uses the same filter as area reduction at all three tiers: heavy armour
		// or vanguard tools, with no helmet branch.
		tankEnergy1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.energyWeaponDmgReduction,OnEquipOperation.addition,0.0444f));
		tankEnergy1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankEnergy1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankEnergy1,1f);
		
		ItemModifier tankEnergy2 = new ItemModifier("Fuzz Alloy",6);
		tankEnergy2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.energyWeaponDmgReduction,OnEquipOperation.addition,0.0644f));
		tankEnergy2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankEnergy2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankEnergy2,0.2f);
		
		ItemModifier tankEnergy3 = new ItemModifier("Counter-Phasor",12);
		tankEnergy3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.energyWeaponDmgReduction,OnEquipOperation.addition,0.08444f));
		tankEnergy3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankEnergy3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankEnergy3,0.05f);
		
		ItemModifier tankExp1 = new ItemModifier("Burst Repellent",0);
		// The first two explosion amounts carry an extra 4 in the last place (0.04444, 0.06444)
		// compared with the other families' 0.0444 and 0.0644. The top tier matches the others at
		// 0.08444.
		tankExp1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.explosionDmgReduction,OnEquipOperation.addition,0.04444f));
		tankExp1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.medic})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.helmet);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankExp1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankExp1,1f);
		// All three explosion tiers keep the helmet branch in their filter, and all three are in
		// the helmet pool.
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tankExp1,1f);
		
		ItemModifier tankExp2 = new ItemModifier("Blast-Resistant",6);
		tankExp2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.explosionDmgReduction,OnEquipOperation.addition,0.06444f));
		tankExp2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.medic})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.helmet);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankExp2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankExp2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tankExp2,0.2f);
		
		ItemModifier tankExp3 = new ItemModifier("Bomb Technician's",12);
		tankExp3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.explosionDmgReduction,OnEquipOperation.addition,0.08444f));
		// Tier 3 drops medic from the tool classes that tiers 1 and 2 allow.
		tankExp3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || (i.type == InventoryItem.Type.helmet);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankExp3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankExp3,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tankExp3,0.05f);
		
		ItemModifier tankHammer1 = new ItemModifier("Cushioned",0);
		// Hammer reduction uses the explosion family's amounts. Its filter takes vanguard tools,
		// helmets and heavy armour.
		tankHammer1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hammerDmgReduction,OnEquipOperation.addition,0.04444f));
		tankHammer1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.helmet) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankHammer1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankHammer1,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tankHammer1,1f);
		
		ItemModifier tankHammer2 = new ItemModifier("Shock Absorbing",6);
		tankHammer2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hammerDmgReduction,OnEquipOperation.addition,0.06444f));
		tankHammer2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.helmet) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankHammer2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankHammer2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tankHammer2,0.2f);
		
		ItemModifier tankHammer3 = new ItemModifier("Kinetic Dampening",12);
		tankHammer3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hammerDmgReduction,OnEquipOperation.addition,0.08444f));
		// Tier 3 drops helmets and pool 3, unlike tiers 1 and 2 of this family.
		tankHammer3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankHammer3,0.05f);
		// With tier 3 out of the helmet pool, hammer reduction puts 1 + 0.2 = 1.2 of weight there
		// and 1.25 into each of the armour and tool pools.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankHammer3,0.05f);
		
		ItemModifier tankMelee1 = new ItemModifier("Padded",0);
		// The first two melee reduction tiers take any armour, with no armorType test, and the
		// third narrows to heavy armour. None of the three is placed in the helmet pool.
		tankMelee1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.meleeWeaponDmgReduction,OnEquipOperation.addition,0.0444f));
		tankMelee1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankMelee1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankMelee1,1f);
		
		ItemModifier tankMelee2 = new ItemModifier("Close-Quarter",6);
		tankMelee2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.meleeWeaponDmgReduction,OnEquipOperation.addition,0.0644f));
		tankMelee2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankMelee2,0.2f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankMelee2,0.2f);
		
		ItemModifier tankMelee3 = new ItemModifier("Brawler's",12);
		tankMelee3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.meleeWeaponDmgReduction,OnEquipOperation.addition,0.08444f));
		tankMelee3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tankMelee3,0.05f);
		// Melee reduction puts 1 + 0.2 + 0.05 = 1.25 of weight into each of the armour and tool
		// pools.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tankMelee3,0.05f);

		//revive cost reduction
		ItemModifier revival1 = new ItemModifier("Tissue Retaining",5);
		// resurrectionCostMult is raised by 0.04 and then by 0.1. The second arguments 5 and 10
		// depart from the 0, 6, 12 steps of most families, and 5 appears nowhere else in this
		// method.
		revival1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.resurrectionCostMult,OnEquipOperation.addition,0.04f));
		// Tier 1 accepts any armour, and tier 2 only heavy armour.
		revival1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ; 
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(revival1,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(revival1,0.8f);

		ItemModifier revival2 = new ItemModifier("Cryonic",10);
		revival2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.resurrectionCostMult,OnEquipOperation.addition,0.1f));
		revival2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ; 
		// "Cryonic" at 0.05 is sixteen times rarer than "Tissue Retaining" at 0.8, for 2.5 times
		// the amount.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(revival2,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(revival2,0.05f);

		//roll rate increase
		ItemModifier regularRoll = new ItemModifier("Lucky",8, 0.40f, 0.15f, 0.30f);
		// "Lucky" and "Hoarder's" set no filter and go into all four item pools. The loot bonus
		// triples from 0.1 to 0.3 while the weight falls from 0.5 to 0.1.
		regularRoll.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.lootDropChanceMult,OnEquipOperation.addition,0.1f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularRoll,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularRoll,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularRoll,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularRoll,0.5f);

		ItemModifier dropRateTriple1 = new ItemModifier("Hoarder's",15, 0.80f, 0.3f, 0.60f);
		// The trailing floats 0.80, 0.3, 0.60 here are the same values each stronger medic tool
		// proc below uses.
		dropRateTriple1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.lootDropChanceMult,OnEquipOperation.addition,0.3f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(dropRateTriple1,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(dropRateTriple1,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(dropRateTriple1,0.1f);
		// The replication and loot entries together add 0.5 + 0.1 + 0.5 + 0.1 = 1.2 to each of the
		// four item pools.
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(dropRateTriple1,0.1f);
		
		//healing/misc tool procs
		ItemModifier medicDamageCounter = new ItemModifier("Assault-Medic's",0, 0.40f, 0.15f, 0.30f);
		// Medic tool procs use onToolUseModifiers and are placed only in pool 2. Each pair is
		// weighted 0.8 for the base version and 0.1 for the stronger one.
		medicDamageCounter.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyHealersRevenge()));
		// The medic filter tests only IsValidForClasses, with no item-type branch, so which items
		// pass is decided entirely by that call.
		medicDamageCounter.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicDamageCounter,0.8f);

		ItemModifier medicDamageCounter2 = new ItemModifier("Strike",15, 0.80f, 0.3f, 0.60f);
		// Each stronger medic version uses its own ModAction class rather than a parameter on the
		// base action, so its behaviour is defined apart from the base tier.
		medicDamageCounter2.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyHealersRevenge2()));
		medicDamageCounter2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicDamageCounter2,0.1f);

		ItemModifier medicAreaSlow = new ItemModifier("Soothing",0, 0.40f, 0.15f, 0.30f);
		// The base medic procs all use a second argument of 0 and trailing floats 0.40, 0.15,
		// 0.30. Each stronger one uses 15 and 0.80, 0.3, 0.60.
		medicAreaSlow.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyBenumbed()));
		medicAreaSlow.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicAreaSlow,0.8f);

		ItemModifier medicAreaSlow2 = new ItemModifier("Numbing",15, 0.80f, 0.3f, 0.60f);
		medicAreaSlow2.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyBenumbed2()));
		medicAreaSlow2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicAreaSlow2,0.1f);
		
		ItemModifier medicSpeedBoost = new ItemModifier("Field-Medic's",0, 0.40f, 0.15f, 0.30f);
		medicSpeedBoost.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyMedicsFlow()));
		medicSpeedBoost.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicSpeedBoost,0.8f);

		ItemModifier medicSpeedBoost2 = new ItemModifier("Triage",15, 0.80f, 0.3f, 0.60f);
		medicSpeedBoost2.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyMedicsFlow2()));
		medicSpeedBoost2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicSpeedBoost2,0.1f);
		
		ItemModifier medicAbsorbShieldTarget = new ItemModifier("Protective",0, 0.40f, 0.15f, 0.30f);
		medicAbsorbShieldTarget.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyAbsorbShieldTarget()));
		medicAbsorbShieldTarget.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicAbsorbShieldTarget,0.8f);

		ItemModifier medicAbsorbShieldTarget2 = new ItemModifier("Safeguard",15, 0.80f, 0.3f, 0.60f);
		medicAbsorbShieldTarget2.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplyAbsorbShieldTarget2()));
		medicAbsorbShieldTarget2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicAbsorbShieldTarget2,0.1f);
		
		ItemModifier medicSpeedBoost2self = new ItemModifier("Paramedic's",0, 0.40f, 0.15f, 0.30f);
		medicSpeedBoost2self.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplySteadyHands()));
		medicSpeedBoost2self.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		// This fifth pair brings the medic entries in the tool pool to ten, with a total weight of
		// 5 × (0.8 + 0.1) = 4.5.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicSpeedBoost2self,0.8f);

		ItemModifier medicSpeedBoost2self2 = new ItemModifier("Pace Shifting",15, 0.80f, 0.3f, 0.60f);
		medicSpeedBoost2self2.onToolUseModifiers.Add(new ItemSubModifier(new ModAction_ApplySteadyHands2()));
		medicSpeedBoost2self2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic}));} ;
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(medicSpeedBoost2self2,0.1f);

		//lv1 hit procs
		ItemModifier regStunOnHit2 = new ItemModifier("Skullpulse", 7, 0.75f,0.3f,0.9f);
		// "Skullpulse" uses the same filter as "Flashing": any weapon, plus scout tools.
		regStunOnHit2.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_ApplyStun()));
		regStunOnHit2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regStunOnHit2,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regStunOnHit2,1f);
		
		ItemModifier bleedOnHit = new ItemModifier("Barbed", 7, 0.5f,0.2f,0.5f);
		bleedOnHit.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_ApplyBleed()));
		// Only melee weapons take this bleed proc among weapons. Scout tools are also allowed.
		bleedOnHit.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon && ((InventoryWeaponItem)i).baseStats.isMelee);} ;
		// The five hit procs under this heading all weigh 1, so they are equally likely against
		// one another in the weapon pool.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(bleedOnHit,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(bleedOnHit,1f);
		
		ItemModifier burnOnHit = new ItemModifier("Overheated", 7, 0.5f,0.2f,0.5f);
		burnOnHit.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_ApplyBurning()));
		// No itemFilter is set here or on "Dissolvent", unlike the neighbouring hit procs.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(burnOnHit,1f);
		
		ItemModifier burnOnHit2 = new ItemModifier("Knee Seeking", 7, 0.5f,0.2f,0.5f);
		// The variable is named burnOnHit2, but the action is ModAction_ApplyCrippled. Its filter
		// matches that of "Skullpulse".
		burnOnHit2.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_ApplyCrippled()));
		burnOnHit2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout})) || (i.type == InventoryItem.Type.weapon);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(burnOnHit2,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(burnOnHit2,1f);
		
		ItemModifier burnOnHit3 = new ItemModifier("Dissolvent", 7, 0.5f,0.2f,0.5f);
		// Like "Overheated", "Dissolvent" is added only to the weapon pool.
		burnOnHit3.onWeaponHitModifiers.Add(new ItemSubModifier(new ModAction_ApplyChemicalBurns()));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(burnOnHit3,1f);
		
		//lv2 reload procs
		ItemModifier regReloadTool = new ItemModifier("Gel-Mag", 13, 0.40f, 0.3f, 0.60f);
		regReloadTool.onWeaponReloadModifiers.Add(new ItemSubModifier(new ModAction_DropHyperWoundGel()));
		// Reload procs run through onWeaponReloadModifiers and accept only non-melee weapons.
		regReloadTool.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regReloadTool,1f);
		
		ItemModifier regReloadTool2 = new ItemModifier("M-Mag", 13, 0.40f,  0.3f, 0.60f);
		// The three reload procs share a second argument of 13, trailing floats 0.40, 0.3, 0.60,
		// the non-melee weapon filter and weight 1. They differ only in the ModAction.
		regReloadTool2.onWeaponReloadModifiers.Add(new ItemSubModifier(new ModAction_HealSelf()));
		regReloadTool2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regReloadTool2,1f);
		
		ItemModifier regReloadTool3 = new ItemModifier("X-Mag", 13, 0.40f,  0.3f, 0.60f);
		regReloadTool3.onWeaponReloadModifiers.Add(new ItemSubModifier(new ModAction_ThrowExplosive()));
		regReloadTool3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		// "X-Mag" completes the reload procs, which together add 3 to the weapon pool's weight.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regReloadTool3,1f);
		
		//others
		ItemModifier sneakAuraMarine1 = new ItemModifier("Scintillating", 20, 0.8f,0.4f,0.8f);
		// "Scintillating" takes medic or engineer tools, light armour and helmets. Its second
		// argument of 20 ties with that of "Rocket Boosted".
		sneakAuraMarine1.onEquipModifiers.Add(new ItemSubModifier(new ModAction_ApplyMPhaseScintillator()));
		sneakAuraMarine1.itemFilter = delegate(InventoryItem i) {return ((i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic,CharacterClass.engineer})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.helmet));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(sneakAuraMarine1,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(sneakAuraMarine1,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(sneakAuraMarine1,0.5f);

		ItemModifier shieldProc = new ItemModifier("Emergency", 11, 0.4f, 0.3f, 0.6f);
		// onHealthChangeModifiers is used directly here, while "Adrenaline-Boosted" below attaches
		// its health-change action to onEquipModifiers.
		shieldProc.onHealthChangeModifiers.Add(new ItemSubModifier(new ModAction_ApplyAbsorbShieldOnHealthChange()));
		// "Emergency" has no itemFilter and is added to the armour, tool and helmet pools at 0.5.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(shieldProc,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(shieldProc,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(shieldProc,0.5f);

		ItemModifier boostDashOnDamage = new ItemModifier("Adrenaline-Boosted", 11, 0.4f, 0.2f, 0.5f);
		// Tools pass for medic, scout or marine, and light armour and every helmet pass too.
		boostDashOnDamage.onEquipModifiers.Add(new ItemSubModifier(new ModAction_ApplyFlightOnHealthChange()));
		boostDashOnDamage.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.medic,CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || (i.type == InventoryItem.Type.helmet);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(boostDashOnDamage,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(boostDashOnDamage,0.5f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(boostDashOnDamage,0.5f);

		ItemModifier corrosiveProc = new ItemModifier("Toxic",7, 0.4f,0.2f,0.6f);
		// These retaliation procs use onEquipperBeingHitModifiers. Each base version goes to pools
		// 1 and 2 at weight 1, and each heavy-armour version to pool 1 at 0.05.
		corrosiveProc.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_CorrosionDamageToAttacker()));
		// The base retaliation filter accepts any armour and vanguard tools. Each heavy-armour
		// version instead accepts only heavy armour and is kept out of the tool pool.
		corrosiveProc.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(corrosiveProc,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(corrosiveProc,1f);

		ItemModifier corrosiveProcTank = new ItemModifier("Contaminated",14, 0.8f,0.3f,0.9f);
		corrosiveProcTank.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_CorrosionDamageToAttacker2()));
		// The armour cast runs only after the type test succeeds. At 0.05, this version is twenty
		// times rarer than "Toxic" in the armour pool.
		corrosiveProcTank.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(corrosiveProcTank,0.05f);

		ItemModifier flamingProc = new ItemModifier("Hot Plated",7, 0.4f,0.2f,0.6f);
		flamingProc.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_FireDamageToAttacker()));
		flamingProc.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(flamingProc,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(flamingProc,1f);

		ItemModifier flamingProcTank = new ItemModifier("Searing",14, 0.8f,0.3f,0.9f);
		flamingProcTank.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_FireDamageToAttacker2()));
		flamingProcTank.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(flamingProcTank,0.05f);

		ItemModifier radioProc = new ItemModifier("Glowing",7, 0.4f,0.2f,0.6f);
		radioProc.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_RadiationDamageToAttacker()));
		// Each element repeats one pair: a base version at 7 with trailing floats 0.4, 0.2, 0.6,
		// and a heavy version at 14 with 0.8, 0.3, 0.9.
		radioProc.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(radioProc,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(radioProc,1f);

		ItemModifier radioProcTank = new ItemModifier("Subcritical",14, 0.8f,0.3f,0.9f);
		radioProcTank.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_RadiationDamageToAttacker2()));
		radioProcTank.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(radioProcTank,0.05f);

		ItemModifier physicalProc = new ItemModifier("Spiky",7, 0.4f,0.2f,0.6f);
		physicalProc.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_PhysicalDamageToAttacker()));
		physicalProc.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(physicalProc,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(physicalProc,1f);

		ItemModifier physicalProcTank = new ItemModifier("Shrike's",14, 0.8f,0.3f,0.9f);
		physicalProcTank.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_PhysicalDamageToAttacker2()));
		physicalProcTank.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		// Each heavy-armour version is twenty times rarer than its base in the armour pool, 0.05
		// against 1.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(physicalProcTank,0.05f);

		ItemModifier tangentChance = new ItemModifier("Eldritch",19, 0.65f,0.35f,0.9f);
		// "Eldritch" widens the tool classes to vanguard and engineer and keeps any armour. At
		// weight 1 it matches the base retaliation entries.
		tangentChance.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ModAction_TentacleHelper()));
		tangentChance.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.engineer})) || (i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tangentChance,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tangentChance,1f);
		
		//damage flat
		ItemModifier negDmgFlat1 = new ItemModifier("Defective",0);
		// The flat damage entries carry no filter and live only in pool 0. Two of them lower
		// maxDmg, and the rest raise it with rising weights for smaller gains.
		negDmgFlat1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.reduction,2));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat1,0.4f);

		ItemModifier negDmgFlat2 = new ItemModifier("Fractured",0);
		negDmgFlat2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.reduction,1));
		// "Fractured" and "Grim" weigh 0.8, twice the 0.4 of "Defective" and "Malicious", so
		// one-point changes to maxDmg are twice as likely as two-point ones.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat2,0.8f);

		ItemModifier negDmgFlat3= new ItemModifier("Grim",0);
		negDmgFlat3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat3,0.8f);

		ItemModifier negDmgFlat4 = new ItemModifier("Malicious",0);
		negDmgFlat4.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat4,0.4f);
		
		ItemModifier negDmgFlat5 = new ItemModifier("Nefarious",6);
		negDmgFlat5.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.addition,3));
		// "Nefarious", "Samarium" and "Atrocious" add 3, 5 and 7, the same steps as the upper
		// minDmg tiers. Their weights are 0.15, 0.06 and 0.01 instead of 0.25, 0.125 and 0.06.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat5,0.15f);

		ItemModifier negDmgFlat6 = new ItemModifier("Samarium",12);
		negDmgFlat6.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.addition,5));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat6,0.06f);

		ItemModifier negDmgFlat7 = new ItemModifier("Atrocious",18);
		negDmgFlat7.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.maxDmg,OnEquipOperation.addition,7));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negDmgFlat7,0.01f);

		//fire damage flat
		ItemModifier negFireDmgFlat1 = new ItemModifier("Smoking",0);
		// The flat elemental families add 1, 2, 3, 4 at weights 0.8, 0.3, 0.08, 0.01, with second
		// arguments 0, 0, 12, 18. None of them sets itemFilter, and all go into the weapon pool
		// only.
		negFireDmgFlat1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmg,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negFireDmgFlat1,0.8f);

		ItemModifier negFireDmgFlat2 = new ItemModifier("Blazing",0);
		negFireDmgFlat2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmg,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negFireDmgFlat2,0.3f);

		ItemModifier negFireDmgFlat3 = new ItemModifier("Infratech",12);
		negFireDmgFlat3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmg,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negFireDmgFlat3,0.08f);

		ItemModifier negFireDmgFlat4 = new ItemModifier("Thermonuclear",18);
		negFireDmgFlat4.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireDmg,OnEquipOperation.addition,4));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negFireDmgFlat4,0.01f);

		//corrosion damage flat
		ItemModifier negCorrDmgFlat1 = new ItemModifier("Fuming",0);
		// Corrosion flat damage repeats the fire flat pattern exactly, on corrDmg.
		negCorrDmgFlat1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmg,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negCorrDmgFlat1,0.8f);

		ItemModifier negCorrDmgFlat2 = new ItemModifier("Caustic",0);
		negCorrDmgFlat2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmg,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negCorrDmgFlat2,0.3f);

		ItemModifier negCorrDmgFlat3 = new ItemModifier("Superacidic",12);
		negCorrDmgFlat3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmg,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negCorrDmgFlat3,0.08f);

		ItemModifier negCorrDmgFlat4 = new ItemModifier("Hydrohelium",18);
		negCorrDmgFlat4.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrDmg,OnEquipOperation.addition,4));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negCorrDmgFlat4,0.01f);

		//radiation damage flat
		ItemModifier negRadDmgFlat1 = new ItemModifier("Effulgent",0);
		// Radiation flat damage is the third copy of the same pattern, on radDmg.
		negRadDmgFlat1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmg,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negRadDmgFlat1,0.8f);

		// This display name is also used by the radiation transfer prefix above. The two remain
		// distinct objects with different stats and pools.
		ItemModifier negRadDmgFlat2 = new ItemModifier("Ionizing",0);
		negRadDmgFlat2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmg,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negRadDmgFlat2,0.3f);

		ItemModifier negRadDmgFlat3 = new ItemModifier("Neutropion",12);
		negRadDmgFlat3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmg,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negRadDmgFlat3,0.08f);

		ItemModifier negRadDmgFlat4 = new ItemModifier("Gamma-ray",18);
		negRadDmgFlat4.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radDmg,OnEquipOperation.addition,4));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(negRadDmgFlat4,0.01f);
		
		//block chance
		ItemModifier regularHuskBlockChancePercent1 = new ItemModifier("Fumbler's",0);
		// This is a negative block prefix, weighted 1 alongside the positive "Protector's" in the
		// same pools.
		regularHuskBlockChancePercent1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockChance,OnEquipOperation.reduction,0.05f));
		// Vanguard tools, heavy armour and every helmet pass, the same set the lower health tiers
		// accept.
		regularHuskBlockChancePercent1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularHuskBlockChancePercent1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularHuskBlockChancePercent1,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularHuskBlockChancePercent1,1f);

		ItemModifier regularHuskBlockChancePercent2 = new ItemModifier("Protector's",0);
		// "Protector's" adds 0.04 to blockChance, less than the 0.05 "Fumbler's" removes, and the
		// two share weight 1.
		regularHuskBlockChancePercent2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockChance,OnEquipOperation.addition,0.04f));
		regularHuskBlockChancePercent2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularHuskBlockChancePercent2,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularHuskBlockChancePercent2,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularHuskBlockChancePercent2,1f);

		ItemModifier tripleHuskBlockChancePercent1 = new ItemModifier("Defender's",6);
		// Block chance bonuses climb 0.04, 0.08, 0.1 with weights 1, 0.25, 0.05.
		tripleHuskBlockChancePercent1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockChance,OnEquipOperation.addition,0.08f));
		tripleHuskBlockChancePercent1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleHuskBlockChancePercent1,0.25f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleHuskBlockChancePercent1,0.25f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tripleHuskBlockChancePercent1,0.25f);

		ItemModifier quintupleHuskBlockChancePercent1 = new ItemModifier("Guardian's",12);
		quintupleHuskBlockChancePercent1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockChance,OnEquipOperation.addition,0.1f));
		quintupleHuskBlockChancePercent1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.helmet;} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleHuskBlockChancePercent1,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleHuskBlockChancePercent1,0.05f);
		// The four block entries add 1 + 1 + 0.25 + 0.05 = 2.3 to each of the armour, tool and
		// helmet pools.
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(quintupleHuskBlockChancePercent1,0.05f);

		//resistances
		ItemModifier negYellowResist = new ItemModifier("Flammable",0);
		// The negative resist entries go to pools 1 and 3 only. The regular and triple positive
		// tiers also go to pool 2, and the top two tiers only to pool 1.
		negYellowResist.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance,OnEquipOperation.reduction,1));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(negYellowResist,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(negYellowResist,0.3f);
		
		ItemModifier blueResistRegular = new ItemModifier("Asbestos",0);
		// The positive resist tiers add 1, 2, 3, 4 at weights 0.8, 0.3, 0.08, 0.01, and no resist
		// entry sets itemFilter. "Asbestos" at 0.8 is about 2.7 times as likely as "Flammable" at
		// 0.3 in the armour and helmet pools.
		blueResistRegular.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(blueResistRegular,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(blueResistRegular,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(blueResistRegular,0.8f);
		
		ItemModifier blueResistTriple = new ItemModifier("Aramid Fibre",6);
		blueResistTriple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(blueResistTriple,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(blueResistTriple,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(blueResistTriple,0.3f);
		
		ItemModifier blueResistQuintuple = new ItemModifier("Isothermal",12);
		blueResistQuintuple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(blueResistQuintuple,0.08f);
		
		ItemModifier blueResistDecuple = new ItemModifier("Subzero plated",18);
		blueResistDecuple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance,OnEquipOperation.addition,4));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(blueResistDecuple,0.01f);
		
		ItemModifier negGreenResist = new ItemModifier("Porous",0);
		// Corrosion resistance repeats the fire resistance pattern exactly.
		negGreenResist.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance,OnEquipOperation.reduction,1));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(negGreenResist,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(negGreenResist,0.3f);
		
		ItemModifier greenResistRegular = new ItemModifier("Neutralizing",0);
		greenResistRegular.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(greenResistRegular,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(greenResistRegular,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(greenResistRegular,0.8f);
		
		ItemModifier greenResistTriple = new ItemModifier("Rubbery",6);
		greenResistTriple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(greenResistTriple,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(greenResistTriple,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(greenResistTriple,0.3f);
		
		ItemModifier greenResistQuintuple = new ItemModifier("Fullerite coated",12);
		greenResistQuintuple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(greenResistQuintuple,0.08f);
		
		ItemModifier greenResistDecuple = new ItemModifier("Entropy negating",18);
		greenResistDecuple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance,OnEquipOperation.addition,4));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(greenResistDecuple,0.01f);
		
		ItemModifier negWhiteResist = new ItemModifier("Paracesium",0);
		// Radiation resistance is the third copy of the pattern.
		negWhiteResist.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance,OnEquipOperation.reduction,1));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(negWhiteResist,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(negWhiteResist,0.3f);
		
		ItemModifier whiteResistRegular = new ItemModifier("White",0);
		whiteResistRegular.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance,OnEquipOperation.addition,1));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(whiteResistRegular,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(whiteResistRegular,0.8f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(whiteResistRegular,0.8f);
		
		ItemModifier whiteResistTriple = new ItemModifier("Lead",6);
		whiteResistTriple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance,OnEquipOperation.addition,2));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(whiteResistTriple,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(whiteResistTriple,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(whiteResistTriple,0.3f);
		
		ItemModifier whiteResistQuintuple = new ItemModifier("Reflectite",12);
		whiteResistQuintuple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance,OnEquipOperation.addition,3));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(whiteResistQuintuple,0.08f);
		
		ItemModifier whiteResistDecuple = new ItemModifier("Anti-particle emitting",18);
		whiteResistDecuple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance,OnEquipOperation.addition,4));
		// Each resist element adds 0.3 + 0.8 + 0.3 = 1.4 to the helmet pool and 0.8 + 0.3 = 1.1 to
		// the tool pool. The armour pool gets all five entries, for a total of 1.49.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(whiteResistDecuple,0.01f);

		//crits
		ItemModifier critMisfire1 = new ItemModifier("Wobbly",12);
		// The rating is written as a fraction times 100, so 0.012f*100f gives 1.2. The tiers below
		// give 2.8, 4.6, 6.7 and 9.85.
		critMisfire1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critRating,OnEquipOperation.reduction,0.012f*100f));
		// "Wobbly" has no itemFilter, a second argument of 12 and no tool-pool Add. "Slippery"
		// removes the same 1.2 at a second argument of 0, with a class filter and a higher weight.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(critMisfire1,0.05f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(critMisfire1,0.05f);
		
		ItemModifier critMisfire2 = new ItemModifier("Slippery",0);
		critMisfire2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critRating,OnEquipOperation.reduction,0.012f*100f));
		// The crit filter tests only the class list, so an item of any type is judged by
		// IsValidForClasses alone.
		critMisfire2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine,CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(critMisfire2,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(critMisfire2,0.3f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(critMisfire2,0.3f);
		
		ItemModifier critRegular = new ItemModifier("Devastating",0);
		// "Devastating" at weight 1 is the most likely crit entry. "Wicked" is 2.5 times rarer,
		// "Surgical" 10 times and "Ornery" 50 times.
		critRegular.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critRating,OnEquipOperation.addition,0.028f*100f));
		critRegular.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine,CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(critRegular,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(critRegular,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(critRegular,1f);
		
		ItemModifier critDouble = new ItemModifier("Wicked",6);
		critDouble.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critRating,OnEquipOperation.addition,0.046f*100f));
		critDouble.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.engineer,CharacterClass.marine,CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(critDouble,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(critDouble,0.4f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(critDouble,0.4f);
		
		ItemModifier critTriple = new ItemModifier("Surgical",12);
		critTriple.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critRating,OnEquipOperation.addition,0.067f*100f));
		// The top two crit tiers drop engineer from the class list.
		critTriple.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.marine,CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(critTriple,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(critTriple,0.1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(critTriple,0.1f);
		
		ItemModifier critScary = new ItemModifier("Ornery",18);
		critScary.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critRating,OnEquipOperation.addition,0.0985f*100f));
		critScary.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.marine,CharacterClass.scout}));} ;
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(critScary,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(critScary,0.02f);
		// The crit entries add 0.3 + 1 + 0.4 + 0.1 + 0.02 = 1.82 to the tool pool. They add 1.87
		// to the weapon and helmet pools, where "Wobbly" contributes its 0.05.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(critScary,0.02f);

		//armor flat
		ItemModifier regArmorFlatLoss = new ItemModifier("Brittle",6);
		// This negative armour prefix takes 20 away, twice the 10 added by the base "Hardened".
		regArmorFlatLoss.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.armor,OnEquipOperation.reduction,20));
		// The lower armour tiers filter by vanguard class only, with no type branch.
		regArmorFlatLoss.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regArmorFlatLoss,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regArmorFlatLoss,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regArmorFlatLoss,0.16f);
	
		ItemModifier regArmorFlat = new ItemModifier("Hardened",0);
		regArmorFlat.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.armor,OnEquipOperation.addition,10));
		regArmorFlat.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		// "Hardened" at 1 is 6.25 times as likely as "Brittle" or "Consolidated" at 0.16.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regArmorFlat,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regArmorFlat,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regArmorFlat,1f);
		
		ItemModifier regArmorFlat2 = new ItemModifier("Consolidated",6);
		// "Consolidated" adds back exactly the 20 that "Brittle" takes away, at the same weight.
		regArmorFlat2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.armor,OnEquipOperation.addition,20));
		regArmorFlat2.itemFilter = delegate(InventoryItem i) {return (ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard}));} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regArmorFlat2,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regArmorFlat2,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regArmorFlat2,0.16f);
		
		ItemModifier regArmorFlat3 = new ItemModifier("Titanite",12);
		regArmorFlat3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.armor,OnEquipOperation.addition,30));
		// Tiers 3 and 4 switch from a class-only filter to vanguard tools plus heavy armour, and
		// leave pool 3.
		regArmorFlat3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		// "Titanite" adds 30 at 0.08, half the weight of "Consolidated", and "Adamantine" adds 40
		// at 0.01.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regArmorFlat3,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regArmorFlat3,0.08f);

		ItemModifier regArmorFlat4 = new ItemModifier("Adamantine",18);
		regArmorFlat4.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.armor,OnEquipOperation.addition,40));
		regArmorFlat4.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regArmorFlat4,0.01f);
		// The armour and tool pools each receive all five armour entries, 0.16 + 1 + 0.16 + 0.08 +
		// 0.01 = 1.41. The helmet pool receives only the first three, 1.32.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regArmorFlat4,0.01f);
		
		

		//fire rates
		ItemModifier firerateTan = new ItemModifier("Tacky",12);
		// Negative fire-rate entries use reduction. The higher second argument here (12) goes with
		// the larger 0.1 penalty and the lower weight.
		firerateTan.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireRate,OnEquipOperation.reduction,0.1f));
		// "Tacky" is the stronger penalty (0.1 against the 0.05 of "Sloppy") and four times rarer
		// (0.02 against 0.08). No fire-rate entry sets itemFilter, and all of them go into the
		// weapon and tool pools.
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(firerateTan,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(firerateTan,0.02f);

		ItemModifier firerateTan2 = new ItemModifier("Sloppy",6);
		firerateTan2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireRate,OnEquipOperation.reduction,0.05f));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(firerateTan2,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(firerateTan2,0.08f);

		ItemModifier firerateRegular1 = new ItemModifier("Snappy",0);
		// fireRate bonuses run 0.01, 0.02, 0.07, 0.1 with weights 1, 0.32, 0.08, 0.01. The largest
		// jump in amount comes between the second and third tiers.
		firerateRegular1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireRate,OnEquipOperation.addition,0.01f));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(firerateRegular1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(firerateRegular1,1f);

		ItemModifier firerateTriple1 = new ItemModifier("Well Tuned",6);
		firerateTriple1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireRate,OnEquipOperation.addition,0.02f));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(firerateTriple1,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(firerateTriple1,0.32f);

		ItemModifier firerate2Triple2 = new ItemModifier("Chronotronic",12);
		firerate2Triple2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireRate,OnEquipOperation.addition,0.07f));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(firerate2Triple2,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(firerate2Triple2,0.08f);

		ItemModifier firerate3Triple3 = new ItemModifier("Paratemporal",18);
		firerate3Triple3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireRate,OnEquipOperation.addition,0.1f));
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(firerate3Triple3,0.01f);
		// The six fire-rate entries add 0.02 + 0.08 + 1 + 0.32 + 0.08 + 0.01 = 1.51 to each of the
		// weapon and tool pools.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(firerate3Triple3,0.01f);

		//reload speed
		ItemModifier reloadspeedRegular1 = new ItemModifier("Bungler's",6);
		// This uses addition on reloadTime, while the other reload prefixes use reduction. Keep
		// the operation in mind when adjusting the amount.
		reloadspeedRegular1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.reloadTime,OnEquipOperation.addition,0.01f));
		// The tool branch here lists vanguard and scout, while "Ergonomic", "Multi-Feed" and
		// "Quickload" also list marine.
		reloadspeedRegular1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.scout})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(reloadspeedRegular1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(reloadspeedRegular1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(reloadspeedRegular1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(reloadspeedRegular1,0.02f);
		
		ItemModifier reloadspeedRegular2 = new ItemModifier("Ergonomic",0);
		// Reload reductions run 0.01, 0.02, 0.03, 0.04 at weights 0.32, 0.16, 0.08, 0.01, with the
		// weight halving across the first three.
		reloadspeedRegular2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.reloadTime,OnEquipOperation.reduction,0.01f));
		reloadspeedRegular2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(reloadspeedRegular2,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(reloadspeedRegular2,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(reloadspeedRegular2,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(reloadspeedRegular2,0.32f);

		ItemModifier reloadspeedTriple1 = new ItemModifier("Multi-Feed",6);
		reloadspeedTriple1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.reloadTime,OnEquipOperation.reduction,0.02f));
		reloadspeedTriple1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(reloadspeedTriple1,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(reloadspeedTriple1,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(reloadspeedTriple1,0.16f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(reloadspeedTriple1,0.16f);

		ItemModifier reloadspeed2Triple3 = new ItemModifier("Quickload",12);
		reloadspeed2Triple3.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.reloadTime,OnEquipOperation.reduction,0.03f));
		reloadspeed2Triple3.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.vanguard,CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(reloadspeed2Triple3,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(reloadspeed2Triple3,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(reloadspeed2Triple3,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(reloadspeed2Triple3,0.08f);

		ItemModifier reloadspeedQuintuple1 = new ItemModifier("Homeomorphic",18);
		reloadspeedQuintuple1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.reloadTime,OnEquipOperation.reduction,0.04f));
		// The top tier drops vanguard from the tool classes.
		reloadspeedQuintuple1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]{CharacterClass.scout,CharacterClass.marine})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(reloadspeedQuintuple1,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(reloadspeedQuintuple1,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(reloadspeedQuintuple1,0.01f);
		// Each of the four pools gets 0.02 + 0.32 + 0.16 + 0.08 + 0.01 = 0.59 from the reload
		// entries.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(reloadspeedQuintuple1,0.01f);
		
		//hitchance
		ItemModifier regularYelloHitChance1 = new ItemModifier("Spastic",12);
		// "Spastic" removes 20 hitRating, twice the 10 that "Slipshod" removes, and is four times
		// rarer (0.02 against 0.08).
		regularYelloHitChance1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating,OnEquipOperation.reduction,20));
		// The last clause, !(type == armour), already passes every non-armour item, including
		// melee weapons. In effect the filter accepts any non-armour item or light armour.
		regularYelloHitChance1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee ) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || !(i.type == InventoryItem.Type.armour);} ;
		// "Spastic" is not added to pool 2, while the milder "Slipshod" below is.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularYelloHitChance1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularYelloHitChance1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularYelloHitChance1,0.02f);

		ItemModifier regularYelloHitChance2 = new ItemModifier("Slipshod",6);
		regularYelloHitChance2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating,OnEquipOperation.reduction,10));
		regularYelloHitChance2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee ) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || !(i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularYelloHitChance2,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularYelloHitChance2,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularYelloHitChance2,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularYelloHitChance2,0.08f);

		ItemModifier regularBlueHitChance1 = new ItemModifier("Precise",0);
		// hitRating bonuses rise by 20 a tier (20, 40, 60, 80) with weights 1, 0.32, 0.08, 0.01.
		// All six hit entries share one filter text.
		regularBlueHitChance1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating,OnEquipOperation.addition,20));
		regularBlueHitChance1.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee ) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || !(i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularBlueHitChance1,1f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularBlueHitChance1,1f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularBlueHitChance1,1f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularBlueHitChance1,1f);
		
		ItemModifier tripleBlueHitChance = new ItemModifier("Sharpshooter's",6);
		tripleBlueHitChance.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating,OnEquipOperation.addition,40));
		tripleBlueHitChance.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee ) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || !(i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(tripleBlueHitChance,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(tripleBlueHitChance,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(tripleBlueHitChance,0.32f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(tripleBlueHitChance,0.32f);
		
		ItemModifier quintupleBlueHitChance = new ItemModifier("Holosight",12);
		quintupleBlueHitChance.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating,OnEquipOperation.addition,60));
		quintupleBlueHitChance.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee ) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || !(i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleBlueHitChance,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleBlueHitChance,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(quintupleBlueHitChance,0.08f);
		// The hit entries add 1.51 to each of the armour, weapon and helmet pools. They add 0.08 +
		// 1 + 0.32 + 0.08 = 1.48 to the tool pool, which lacks "Spastic" and "Vibradaptive".
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleBlueHitChance,0.08f);

		ItemModifier quintupleBlueHitChance2 = new ItemModifier("Vibradaptive",18);
		quintupleBlueHitChance2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating,OnEquipOperation.addition,80));
		quintupleBlueHitChance2.itemFilter = delegate(InventoryItem i) {return (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee ) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || !(i.type == InventoryItem.Type.armour);} ;
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleBlueHitChance2,0.01f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleBlueHitChance2,0.01f);
		// This top tier, like "Spastic", stays out of pool 2.
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(quintupleBlueHitChance2,0.01f);
		//weight
		ItemModifier regularWeight1 = new ItemModifier("Cumbersome",6);
		// Weight uses multiply and division rather than addition. For example, 1.1 raises weight
		// by 10%, and dividing by 1.25 leaves 80% of it.
		regularWeight1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.weight,OnEquipOperation.multiply,1.1f));
		// No weight entry sets itemFilter. "Cumbersome" is the only one that multiplies, while the
		// other three divide.
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularWeight1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularWeight1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularWeight1,0.08f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularWeight1,0.08f);
	
		ItemModifier regularWeight2 = new ItemModifier("Portable",0);
		regularWeight2.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.weight,OnEquipOperation.division,1.25f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(regularWeight2,0.12f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(regularWeight2,0.12f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(regularWeight2,0.12f);
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(regularWeight2,0.12f);
		
		ItemModifier quintupleWeight1 = new ItemModifier("Aerographite",12);
		// Dividing by 1.65 leaves about 61% of the weight, so an item weighing 10 would come to
		// about 6.06.
		quintupleWeight1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.weight,OnEquipOperation.division,1.65f));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(quintupleWeight1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(quintupleWeight1,0.02f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(quintupleWeight1,0.02f);
		// The weight entries add 0.08 + 0.12 + 0.02 + 0.005 = 0.225 to the armour, weapon and
		// helmet pools, and 0.22 to the tool pool.
		prefixTemplateList[(int)InventoryItem.Type.tool].Add(quintupleWeight1,0.02f);

		ItemModifier decupleWeight1 = new ItemModifier("Axionic",18);
		// Dividing by 2 halves weight. This is the rarest entry in its pools at 0.005 and is
		// absent from pool 2.
		decupleWeight1.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.weight,OnEquipOperation.division,2));
		prefixTemplateList[(int)InventoryItem.Type.armour].Add(decupleWeight1,0.005f);
		prefixTemplateList[(int)InventoryItem.Type.weapon].Add(decupleWeight1,0.005f);
		prefixTemplateList[(int)InventoryItem.Type.helmet].Add(decupleWeight1,0.005f);
		
		//nullprefix
		prefixTemplateList[(int)InventoryItem.Type.misc].Add(emptyModifier,1f);
		
		// Sums are computed only after every Add above has run. An Add placed after this block
		// would be missing from its pool's totals.
		prefixTemplateList[(int)InventoryItem.Type.armour].CalculateWeightSums();
		// The helmet pool's sum covers only what was added to it above. Families such as the melee
		// and ranged damage bonuses are not added to it in this method.
		prefixTemplateList[(int)InventoryItem.Type.helmet].CalculateWeightSums();
		prefixTemplateList[(int)InventoryItem.Type.tool].CalculateWeightSums();
		// The weapon pool's sum includes the minDmg, maxDmg and flat elemental entries, which go
		// into that pool alone.
		prefixTemplateList[(int)InventoryItem.Type.weapon].CalculateWeightSums();
		// Pool 4 still gets its sum, so the rarity pass sees all five pools in the same state.
		prefixTemplateList[(int)InventoryItem.Type.misc].CalculateWeightSums();
		// Rarities are derived from the pools only after all five pools have their weight sums, so
		// this call stays last.
		CalculateModifierRarities(prefixTemplateList);
	}
}
