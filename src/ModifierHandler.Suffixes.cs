/*
 * Builds the weighted suffix tables used when item suffixes are rolled, with one list per item
 * type, indexed by casting an InventoryItem.Type to int. Each block builds an ItemModifier and
 * attaches stat changes, triggered actions or immunities to it. It may then set an itemFilter
 * predicate over InventoryItem, and finally registers the one object, each with its own weight, in
 * every type list where it may roll. Once every template is registered, each list computes its
 * weight sums, the misc list receives only emptyModifier, and CalculateModifierRarities reads the
 * finished lists. The method writes into suffixTemplateList and reads emptyModifier, so both must
 * exist before it runs. Otherwise the first index or Add throws a NullReferenceException.
 */
using System;

public partial class ModifierHandler : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Fills suffixTemplateList with every suffix template and its drop weight per list. Indices 0
	/// to 3 hold the rolled suffixes and index 4 holds only emptyModifier. Every Add must come
	/// before the weight-sum pass at the end. Weights are relative within one list, not
	/// probabilities, so a template added at 1f to a list is ten times as likely as one added at
	/// 0.1f there, before filters.
	/// </summary>
	private void CreateSuffixes()
	{
		// Each block reuses one local: construct the template, attach its effects, optionally set
		// itemFilter, then Add it to one or more lists. A block that never calls Add leaves its
		// template out of every list. The integer after the name steps through values like 0, 6,
		// 12 and 18 as the stat bonus grows. The three floats are all zero for plain stat suffixes
		// and nonzero mainly for effect-heavy or defensive ones.
		ItemModifier itemModifier = new ItemModifier("of Weakness", 6, 0f, 0f, 0f);
		// A reduction with 1f lowers strength by one point while equipped. Negative suffixes use
		// the reduction operation with a positive amount, not a negative amount with addition.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.strength, OnEquipOperation.reduction, 1f));
		// The same template object is added to several lists, so the filter and the modifiers are
		// shared by every list it sits in. The armour cast only runs after the type check has
		// passed, because of short-circuit evaluation. Tools must also pass IsValidForClasses for
		// scout or vanguard, while any weapon passes without a class check.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.weapon);
		// The same weight in lists 1, 0 and 2 keeps the suffix equally likely relative to other
		// entries of those lists. List sums still differ, so the real odds differ per list.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.16f);
		// The weapon clause of the filter tests the type alone, so melee and ranged weapons drawn
		// from the weapon list both pass. Only tools get a class check, and only armour gets a
		// weight-class check.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.16f);
		// A tool drawn from the tool list takes this penalty only if IsValidForClasses accepts it
		// for scout or vanguard. A tool that fails that check gets false from every clause,
		// because the armour and weapon clauses test other types.
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.16f);
		// This is the baseline strength bonus. At 0.32 it weighs twice the 0.16 of both the
		// penalty above and the +3 tier below, so it is the strength entry drawn most often in any
		// list that holds all three.
		itemModifier = new ItemModifier("of Strong Arm", 0, 0f, 0f, 0f);
		// Adds two strength, where the penalty above removes one. The two templates are separate
		// objects, so changing one amount leaves the other as it is.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.strength, OnEquipOperation.addition, 2f));
		// This lambda repeats the penalty's filter text but is a separate delegate on a separate
		// template. Editing its class list here does not change which items can take "of
		// Weakness".
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.weapon);
		// In the armour list this entry is twice as likely as the 0.16 penalty and four times as
		// likely as the 0.08 Steroid Injector tier, because only the ratio of weights within one
		// list counts.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.32f);
		// The third strength template adds 3 at the integer 6, the same integer the one-point
		// penalty uses, so that integer does not separate penalties from bonuses.
		itemModifier = new ItemModifier("of Brawn", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.strength, OnEquipOperation.addition, 3f));
		// Light armour fails every clause here. The armour clause needs heavy, and a light armour
		// item is neither a tool nor a weapon. Every strength template's filter rejects light
		// armour in the same way.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.weapon);
		// This is half the weight of "of Strong Arm". Comparing just those two strength entries in
		// the armour list, +3 comes up once for every two +2 draws.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.16f);
		// The weapon clause is dropped from here on, so this tier can roll on tools and heavy
		// armour but not on weapons. That matches it being absent from list 0.
		itemModifier = new ItemModifier("with Steroid Injector", 12, 0f, 0f, 0f);
		// Adds 4 strength, one step above "of Brawn", at the integer 12.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.strength, OnEquipOperation.addition, 4f));
		// The tool clause still accepts scout or vanguard at this tier. A weapon reaching this
		// filter fails both remaining clauses and gets false, so registering this template in the
		// weapon list would add weight that no weapon could use.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		// Added only to lists 1 and 2. The strength line from "of Strong Arm" to this block runs
		// 0.32, 0.16, 0.08, then 0.01 for the next tier.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		// The tool list gets the same 0.08 as the armour list, so the tier has the same relative
		// weight in both, even though the two lists have different totals.
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// Only vanguard tools qualify at this tier, narrower than the scout-or-vanguard check on
		// the lower strength suffixes.
		itemModifier = new ItemModifier("with Thermal Muscle Control", 18, 0f, 0f, 0f);
		// Adds 5 strength, the largest strength amount among these templates, at the integer 18.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.strength, OnEquipOperation.addition, 5f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		// A weight of 0.01 against 1f entries like "of Elegance" in the same list makes this about
		// a hundredth as likely as those, before filtering.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		// The tool list keeps the same 0.01. For a tool, only the vanguard check inside the filter
		// decides whether this entry can apply.
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// The filter lets through everything except heavy armour: light armour passes the first
		// clause, and every non-armour type passes the second.
		itemModifier = new ItemModifier("of Paralysis", 12, 0f, 0f, 0f);
		// Removes two agility, twice the point taken by "of Clumsiness", and weighs 0.02 against
		// that suffix's 0.08. The harsher penalty is therefore a quarter as likely in the armour
		// list.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.agility, OnEquipOperation.reduction, 2f));
		// Any item that is not armour passes, so tools of every class qualify here with no class
		// check.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type != InventoryItem.Type.armour);
		// Added only to list 1, so its broad filter only matters for items drawn from that list.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.02f);
		// This is the mildest agility penalty. Unlike "of Paralysis", it is registered in the
		// armour, weapon and tool lists, not the armour list alone.
		itemModifier = new ItemModifier("of Clumsiness", 6, 0f, 0f, 0f);
		// A reduction with 1f takes one agility point away while the item is worn.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.agility, OnEquipOperation.reduction, 1f));
		// Every armour passes this filter, heavy or light, unlike the agility bonuses below, which
		// accept only light armour.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		})) || i.type == InventoryItem.Type.armour || i.type == InventoryItem.Type.weapon);
		// Weight 0.08 in each list it joins. Against "of Elegance" at 1f, this entry is drawn once
		// for every 12.5 Elegance draws by weight.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// This is the baseline agility bonus at integer 0. In the armour list its 1f is 12.5 times
		// the 0.08 of "of Elastomuscles" and 100 times the 0.01 of "of the Mutant Worm".
		itemModifier = new ItemModifier("of Elegance", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.agility, OnEquipOperation.addition, 1f));
		// Tools need marine, scout or engineer, the same set as "of Clumsiness". No agility tool
		// check names vanguard or medic, so tools accepted only for those classes never pass one.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon);
		// Weight 1f is the common baseline in these lists. Rarer tiers are fractions of it, such
		// as 0.08 or 0.001.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Jumps from +1 to +5 agility in one step, at the integer 6.
		itemModifier = new ItemModifier("of Elastomuscles", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.agility, OnEquipOperation.addition, 5f));
		// The filter text is the same as on "of Elegance", so exactly the same items qualify for
		// both tiers.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// Adds 8 agility at integer 12. Weapons are missing from the filter, so this tier is
		// registered only in the armour and tool lists.
		itemModifier = new ItemModifier("of the Mutant Worm", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.agility, OnEquipOperation.addition, 8f));
		// With the weapon clause gone, the only routes through are a tool that passes the
		// three-class check or an item of light armour.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		// Weight 0.01 is an eighth of the 0.08 on "of Elastomuscles" in the same lists.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// The top agility tier drops engineer from the class list and uses weight 0.001, a
		// thousandth of the baseline.
		itemModifier = new ItemModifier("with Ubernium Stabilizers", 18, 0f, 0f, 0f);
		// Adds 10 agility, the largest agility amount among these templates.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.agility, OnEquipOperation.addition, 10f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		// Registered only in the armour and tool lists, matching the filter, which admits no
		// weapons or helmets.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.001f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.001f);
		// The tool clause allows only vanguard, but all armour passes regardless of weight class.
		itemModifier = new ItemModifier("of Apathy", 12, 0f, 0f, 0f);
		// Removes two speed, twice the single point of "of Delay" below, at a quarter of its 0.08
		// weight.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.reduction, 2f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || i.type == InventoryItem.Type.armour);
		// Weapons and helmets fail both clauses of the filter, which matches the template's
		// absence from the weapon and helmet lists.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.02f);
		itemModifier = new ItemModifier("of Delay", 6, 0f, 0f, 0f);
		// Removes one speed at the integer 6.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.reduction, 1f));
		// The tool class list is vanguard, marine, engineer and medic, with scout absent. Weapons
		// and armour of either weight class pass with no further checks.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard,
			CharacterClass.marine,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.armour);
		// Weight 0.08 in all three lists, half the 0.16 on "of Swiftness".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The baseline speed bonus adds 3 at integer 0. The baseline bonuses of strength and
		// agility add 2 and 1.
		itemModifier = new ItemModifier("of Swiftness", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 3f));
		// Same shape as the "of Delay" filter, so the penalty and this bonus can land on exactly
		// the same items.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard,
			CharacterClass.marine,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.armour);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.16f);
		// This name is capitalised "With" where most suffixes use lowercase. The string is used as
		// given.
		itemModifier = new ItemModifier("With Reflexobooster", 6, 0f, 0f, 0f);
		// Adds 4 speed, one more than "of Swiftness", at integer 6.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 4f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard,
			CharacterClass.marine,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.armour);
		// This tier has weight 0.32, higher than the 0.16 of the weaker "of Swiftness". Among the
		// speed suffixes, weight does not fall steadily as the bonus rises.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.32f);
		// Adds 5 speed at integer 12. From this tier on, the filter drops weapons and keeps only
		// light armour, so the weapon list is skipped.
		itemModifier = new ItemModifier("With Stimulant Dispenser", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 5f));
		// A heavy armour item fails the armorType check and, not being a tool, fails the first
		// clause too, so it cannot take this tier.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard,
			CharacterClass.marine,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		// Weight 0.08 is a quarter of the 0.32 on "With Reflexobooster".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// Doubles the previous speed amount from 5 to 10, at integer 18.
		itemModifier = new ItemModifier("of Insane Licks", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 10f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard,
			CharacterClass.marine,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		// In the armour list, "With Reflexobooster" at 0.32 outweighs this 0.001 entry 320 to one.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.001f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.001f);
		// There is no itemFilter, so any item drawn from list 3 can take this suffix. Only list 3
		// receives it.
		itemModifier = new ItemModifier("of Ignorance", 12, 0f, 0f, 0f);
		// A reduction by 2f, twice the point that "of Ineptness" removes, at the integer 12.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.reduction, 2f));
		// The weight 0.02 matches the other doubled-penalty suffixes, "of Paralysis" and "of
		// Apathy".
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.02f);
		// This is the single-point intelligence penalty. Unlike "of Ignorance", its filter limits
		// which items can take it.
		itemModifier = new ItemModifier("of Ineptness", 6, 0f, 0f, 0f);
		// A reduction with 1f takes one intelligence point away.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.reduction, 1f));
		// Helmets are admitted here, which is why intelligence suffixes are also added to list 3.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet);
		// This is the first template registered in all four type lists (armour, weapon, helmet and
		// tool), each at the same 0.08.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The baseline intelligence bonus adds 1 at integer 0, with weight 1f in all four lists.
		itemModifier = new ItemModifier("of Curiosity", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 1f));
		// Same clauses as "of Ineptness": scout, engineer or medic tools, light armour, any weapon
		// and any helmet.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet);
		// At 1f this entry is 12.5 times as likely as "of Ineptness" in the armour list.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 3 intelligence at integer 6 with weight 0.32. That is higher than the 0.16 of "of
		// Brawn" and the 0.08 of "of Elastomuscles", the integer-6 bonuses of strength and
		// agility.
		itemModifier = new ItemModifier("of Clear Thoughts", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 3f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer,
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.weapon || i.type == InventoryItem.Type.helmet);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.32f);
		// Weapons and armour are excluded from this tier onward, so it is added only to lists 3
		// and 2.
		itemModifier = new ItemModifier("With a Neuron Stimulator", 12, 0f, 0f, 0f);
		// Adds 5 intelligence at integer 12.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 5f));
		// Only a helmet, or a medic, scout or engineer tool, passes. Any weapon or armour item
		// falls through both clauses.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.scout,
			CharacterClass.engineer
		})) || i.type == InventoryItem.Type.helmet);
		// Weight 0.08 in the helmet and tool lists, a quarter of the 0.32 on "of Clear Thoughts".
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The top intelligence tier adds 8 at integer 18. Its tool check keeps medic and engineer
		// and drops scout.
		itemModifier = new ItemModifier("of Acumen", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 8f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.engineer
		})) || i.type == InventoryItem.Type.helmet);
		// Weight 0.01 in both lists, an eighth of the 0.08 on the tier below.
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// Removes one stamina point at integer 6.
		itemModifier = new ItemModifier("of Cowardice", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.reduction, 1f));
		// "i.type != tool" passes every non-tool item, so the class check only limits tools, to
		// medic or vanguard.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		})) || i.type != InventoryItem.Type.tool);
		// Weight 0.02 is a quarter of the 0.08 used by "of Clumsiness", "of Delay" and "of
		// Ineptness", the other single-point penalties.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.02f);
		// The baseline stamina bonus adds one point, weighted 1f in all four lists.
		itemModifier = new ItemModifier("of Persistence", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 1f));
		// Same filter as the penalty: every non-tool passes, and tools need medic or vanguard.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		})) || i.type != InventoryItem.Type.tool);
		// In each list this entry is fifty times as likely as "of Cowardice" at 0.02.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 5 stamina at integer 6 with the same filter, so any helmet, weapon or armour item
		// can carry it.
		itemModifier = new ItemModifier("with Titanite Skin Hardener", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 5f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		})) || i.type != InventoryItem.Type.tool);
		// Weight 0.08 in all four lists, so this entry is drawn once for every 12.5 draws of "of
		// Persistence" by weight.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// Adds 8 stamina at integer 12. The filter narrows to vanguard tools and heavy armour, so
		// helmets and weapons fail and the template joins only the armour and tool lists.
		itemModifier = new ItemModifier("of Moxie", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 8f));
		// Light armour fails the armorType check, so heavy armour is the only armour that reaches
		// this tier.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// The top stamina tier adds 10 at integer 18 and has the same filter as "of Moxie".
		itemModifier = new ItemModifier("of Adamantite Blood", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 10f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		// Weight 0.001 is a tenth of the 0.01 on "of Moxie" in the same lists.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.001f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.001f);
		// critDmgMult uses fractional-looking tiers 1.1, 3.3, 4.4 and 5.5, with the reduction at
		// 1f. The amounts are applied as written here.
		itemModifier = new ItemModifier("of Imprecision", 6, 0f, 0f, 0f);
		// A reduction by 1f, while the baseline bonus below adds 1.1f.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgMult, OnEquipOperation.reduction, 1f));
		// Weapons and helmets pass on type alone, armour passes only when light, and tools need
		// scout, engineer or marine.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || i.type == InventoryItem.Type.weapon);
		// Weight 0.02 in all four lists, a fiftieth of the 1f on "of Finesse".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.02f);
		// The baseline critDmgMult bonus adds 1.1 at integer 0.
		itemModifier = new ItemModifier("of Finesse", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgMult, OnEquipOperation.addition, 1.1f));
		// Same clauses as the penalty above, so any item that can get one can also get the other.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || i.type == InventoryItem.Type.weapon);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 3.3 at integer 6, three times the baseline 1.1.
		itemModifier = new ItemModifier("of Carnage", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgMult, OnEquipOperation.addition, 3.3f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || i.type == InventoryItem.Type.weapon);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// Adds 4.4 at integer 12, four times 1.1. The tool check keeps scout and marine and drops
		// engineer.
		itemModifier = new ItemModifier("of Beheading", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgMult, OnEquipOperation.addition, 4.4f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || i.type == InventoryItem.Type.weapon);
		// Weight 0.11 is above the 0.08 used for the weaker "of Carnage", so this higher tier is
		// the more common of the two in each list.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.11f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.11f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.11f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.11f);
		// The top crit tier adds 5.5, five times 1.1, at integer 18, with the same filter as "of
		// Beheading".
		itemModifier = new ItemModifier("of Neurolaceration", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.critDmgMult, OnEquipOperation.addition, 5.5f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet || i.type == InventoryItem.Type.weapon);
		// At 0.08 this top tier is as likely as "of Carnage" and less likely than "of Beheading"
		// at 0.11, so the crit weights do not fall steadily with tier.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// Only ranged weapons pass: the cast to InventoryWeaponItem runs after the weapon type
		// check, and isMelee must be false.
		itemModifier = new ItemModifier("of Misplacement", 6, 0f, 0f, 0f);
		// Lowers clipSize by 0.2f. The bonus tiers below add 0.3f, 0.615f, 1f and 1.5f.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.clipSize, OnEquipOperation.reduction, 0.2f));
		// A melee weapon passes the type test and the cast, then fails on isMelee. The cast
		// assumes every item of weapon type is an InventoryWeaponItem; any other runtime type
		// would throw an InvalidCastException.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.engineer,
			CharacterClass.scout,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee));
		// Added to lists 0 and 2 only. The filter allows no armour, so list 1 would have no item
		// that passes.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.02f);
		// Also 0.02 in the tool list, where only tools accepted by the engineer, scout or marine
		// check can take it.
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.02f);
		// The baseline clip bonus adds 0.3 at integer 0.
		itemModifier = new ItemModifier("with Modified Feed", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.clipSize, OnEquipOperation.addition, 0.3f));
		// Armour passes this filter regardless of weight class, unlike the penalty above, so list
		// 1 is included.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.engineer,
			CharacterClass.scout,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.armour);
		// Weight 0.66 is the largest in the clip line. Against "of Miniaturization" at 0.01, this
		// entry is drawn 66 times as often in the same list.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.66f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.66f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.66f);
		// Adds 0.615 at integer 6, with the same filter as "with Modified Feed".
		itemModifier = new ItemModifier("with Extra-Supplies", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.clipSize, OnEquipOperation.addition, 0.615f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.engineer,
			CharacterClass.scout,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.armour);
		// Weight 0.46 is about seven tenths of the 0.66 baseline.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.46f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.46f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.46f);
		// Adds 1 at integer 12. The tool check keeps engineer and marine and drops scout.
		itemModifier = new ItemModifier("of Miniaturization", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.clipSize, OnEquipOperation.addition, 1f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.engineer,
			CharacterClass.marine
		})) || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.armour);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// There is no tool clause, so list 2 is left out. Only ranged weapons and armour can take
		// it.
		itemModifier = new ItemModifier("of Tunneling", 18, 0f, 0f, 0f);
		// Adds 1.5 clipSize at integer 18, the largest clip amount here.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.clipSize, OnEquipOperation.addition, 1.5f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.armour);
		// Half the 0.01 weight of "of Miniaturization" in the armour and weapon lists.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.005f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.005f);
		// Range amounts are small fractions like 0.005 to 0.04, next to whole-number stats like
		// strength.
		itemModifier = new ItemModifier("of Restriction", 12, 0f, 0f, 0f);
		// A reduction by 0.01 at integer 12, twice the 0.005 of "of Limitation".
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.range, OnEquipOperation.reduction, 0.01f));
		// Ranged weapons only. The template goes to list 0 alone.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.02f);
		// The smaller range penalty, 0.005 at integer 6.
		itemModifier = new ItemModifier("of Limitation", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.range, OnEquipOperation.reduction, 0.005f));
		// Helmets pass as well, so the suffix is also added to list 3.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.helmet);
		// Weight 0.08 in the weapon and helmet lists, four times the 0.02 of "of Restriction".
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		// The baseline range bonus adds 0.005 at integer 0, the same size that "of Limitation"
		// removes.
		itemModifier = new ItemModifier("of Reach", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.range, OnEquipOperation.addition, 0.005f));
		// Identical to the "of Limitation" filter: a ranged weapon or any helmet.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.helmet);
		// The baseline range bonus weighs 0.32, not 1f as in the strength, agility and
		// intelligence lines.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.32f);
		// Adds 0.01, twice the baseline, at weight 0.16, half the baseline's weight.
		itemModifier = new ItemModifier("of Extension", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.range, OnEquipOperation.addition, 0.01f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee) || i.type == InventoryItem.Type.helmet);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.16f);
		// Adds 0.03 at integer 12. Helmets fall out of the filter, so the template goes to the
		// weapon list only.
		itemModifier = new ItemModifier("with Impulse Injector", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.range, OnEquipOperation.addition, 0.03f));
		// Only the ranged-weapon clause is left, so a helmet evaluated here gets false.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		// The top range tier adds 0.04 at integer 18, with weight 0.01.
		itemModifier = new ItemModifier("with Warp Amplifier", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.range, OnEquipOperation.addition, 0.04f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.01f);
		// toolUsageMultiplier is inverted in naming: "of Handicap" adds 0.01 and is the penalty,
		// while "of Utility" and stronger tiers use reduction. There is no filter, so every list
		// entry applies.
		itemModifier = new ItemModifier("of Handicap", 6, 0f, 0f, 0f);
		// The 0.01 added here is the same size as the reduction that "of Utility" applies, so the
		// two entries mirror each other.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolUsageMultiplier, OnEquipOperation.addition, 0.01f));
		// The penalty weight is only 0.01, rarer than the 0.32 of the matching "of Utility".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// The baseline for this stat lowers toolUsageMultiplier by 0.01 at integer 0, with weight
		// 0.32 in all four lists.
		itemModifier = new ItemModifier("of Utility", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolUsageMultiplier, OnEquipOperation.reduction, 0.01f));
		// No filter is set, so any item drawn from these four lists can take it.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.32f);
		// Lowers the stat by 0.02 at integer 6, twice the baseline amount, at half the baseline's
		// weight.
		itemModifier = new ItemModifier("with Proper Manual", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolUsageMultiplier, OnEquipOperation.reduction, 0.02f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.16f);
		// Tool items pass here with no class check, unlike the stat suffixes above.
		itemModifier = new ItemModifier("with Neurosnap Grip", 12, 0f, 0f, 0f);
		// Lowers the stat by 0.03 at integer 12.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolUsageMultiplier, OnEquipOperation.reduction, 0.03f));
		// Light armour, any tool and any helmet pass. Weapons and heavy armour fail, and the
		// template skips the weapon list.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.tool || i.type == InventoryItem.Type.helmet);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The top tier lowers the stat by 0.04 at integer 18 and drops helmets from the filter, so
		// it joins only the armour and tool lists.
		itemModifier = new ItemModifier("with Temporal Overclocking", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.toolUsageMultiplier, OnEquipOperation.reduction, 0.04f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.tool);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// Stiffness and the Matrix accept only light armour and go to list 1 alone.
		itemModifier = new ItemModifier("of Stiffness", 12, 0f, 0f, 0f);
		// Lowers dodge by 0.1, the same size that the top bonus "of the Matrix" adds.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dodge, OnEquipOperation.reduction, 0.1f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.02f);
		// There is no filter, so these dodge suffixes roll on any item in lists 1 and 2, heavy
		// armour included.
		itemModifier = new ItemModifier("of Constraint", 6, 0f, 0f, 0f);
		// Lowers dodge by 0.05 at integer 6, half of "of Stiffness".
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dodge, OnEquipOperation.reduction, 0.05f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The baseline dodge bonus adds 0.035 at integer 0, weighted 1f in the armour and tool
		// lists.
		itemModifier = new ItemModifier("of Evasion", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dodge, OnEquipOperation.addition, 0.035f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 0.055 with weight 0.32, about a third of the baseline.
		itemModifier = new ItemModifier("of Avoidance", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dodge, OnEquipOperation.addition, 0.055f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.32f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.32f);
		// Dodge values are fractions: 0.035, 0.055, 0.075, then 0.1 at the top tier.
		itemModifier = new ItemModifier("with Aggression Sensors", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dodge, OnEquipOperation.addition, 0.075f));
		// Light armour or any tool passes. Heavy armour, which took the unfiltered tiers, is left
		// out from this tier on.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.tool);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The top dodge tier, at integer 18, weighted 0.01 in the armour list.
		itemModifier = new ItemModifier("of the Matrix", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dodge, OnEquipOperation.addition, 0.1f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		// The walk speed penalty and the first bonus share the same 0.008 size, so the two roll as
		// mirror images.
		itemModifier = new ItemModifier("of Crawling", 6, 0f, 0f, 0f);
		// Lowers walkSpeed by 0.008 at integer 6. No filter is set.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.walkSpeed, OnEquipOperation.reduction, 0.008f));
		// Weight 0.08 against the 1f of "of Jogging", one penalty for every 12.5 Jogging draws by
		// weight.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The baseline walk speed bonus at integer 0, weighted 1f in the armour and tool lists.
		itemModifier = new ItemModifier("of Jogging", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.walkSpeed, OnEquipOperation.addition, 0.008f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 0.015, close to twice the baseline 0.008, at weight 0.16.
		itemModifier = new ItemModifier("of Sprinting", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.walkSpeed, OnEquipOperation.addition, 0.015f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.16f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.16f);
		// The top two walk speed tiers accept only light armour and go to list 1 only.
		itemModifier = new ItemModifier("with Footstrike Optimizer", 12, 0f, 0f, 0f);
		// Adds 0.03 at integer 12.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.walkSpeed, OnEquipOperation.addition, 0.03f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		// The top walk speed tier adds 0.04 at integer 18, with weight 0.01.
		itemModifier = new ItemModifier("with Mechanojoints", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.walkSpeed, OnEquipOperation.addition, 0.04f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		// A mixed suffix that trades 20 hitRating for one point each of stamina, speed and
		// intelligence. All four entries apply together, since they sit on one template.
		itemModifier = new ItemModifier("of Daring", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating, OnEquipOperation.reduction, 20f));
		// Stamina and intelligence each gain one point, matching their baseline bonuses. Speed
		// also gains one, below the 3 of "of Swiftness".
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 1f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 1f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 1f));
		// There is no type check, only a class check. Any item type that passes IsValidForClasses
		// for scout or marine can roll it, and it is added to all four lists.
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.marine
		}));
		// Weight 0.5 in each of the four lists. With no type clause, IsValidForClasses alone
		// decides whether a drawn item qualifies.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// Each step of this family scales linearly. The hitRating penalty runs 20, 40, 60 and the
		// three stat gains run 1, 2, 3.
		itemModifier = new ItemModifier("of Blind Rage", 10, 0f, 0f, 0f);
		// This middle tier uses integer 10, not one of the 6, 12 and 18 steps of the single-stat
		// lines.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating, OnEquipOperation.reduction, 40f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 2f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 2f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 2f));
		// Marine alone is listed, so an item accepted only for scout can take "of Daring" but not
		// this tier.
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine
		}));
		// Weight 0.08 in all four lists, about a sixth of the 0.5 on "of Daring".
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.08f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.08f);
		// The filter is by type only, not class: heavy armour or any weapon. It is added only to
		// lists 0 and 1, which hold those types.
		itemModifier = new ItemModifier("of Blindsight", 15, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.hitRating, OnEquipOperation.reduction, 60f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.stamina, OnEquipOperation.addition, 3f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.speed, OnEquipOperation.addition, 3f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.intelligence, OnEquipOperation.addition, 3f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.weapon);
		// Weight 0.015 in the weapon and armour lists, under a fifth of the 0.08 on "of Blind
		// Rage". Light armour drawn from the armour list fails the filter.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.015f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.015f);
		// The procrastination penalty uses reduction on abilityCDMultiplier with weight 0.1 in
		// list 2 only. There is no filter, so any item drawn from list 2 qualifies.
		itemModifier = new ItemModifier("of Procrastination", 18, 0f, 0f, 0f);
		// A reduction by 0.021 at integer 18, larger than the 0.015 of "of Exhaustion", and
		// registered in the tool list only, at 0.1.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.abilityCDMultiplier, OnEquipOperation.reduction, 0.021f));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		// The smaller cooldown penalty lowers the stat by 0.015 at integer 12, with no filter and
		// weight 0.5 in the helmet, armour and tool lists.
		itemModifier = new ItemModifier("of Exhaustion", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.abilityCDMultiplier, OnEquipOperation.reduction, 0.015f));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// From here the three floats become nonzero, and they rise with each tier: 0.8, 1.25, 1.5,
		// 2.
		itemModifier = new ItemModifier("of Preparation", 6, 0.8f, 0.2f, 0.8f);
		// Adds 0.018 to abilityCDMultiplier, the same stat that the two penalties above reduce.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.abilityCDMultiplier, OnEquipOperation.addition, 0.018f));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// Adds 0.025 at integer 12 with weight 0.1, a fifth of the 0.5 on "of Preparation".
		itemModifier = new ItemModifier("of Recovery", 12, 1.25f, 0.25f, 1.25f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.abilityCDMultiplier, OnEquipOperation.addition, 0.025f));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		// Adds 0.035 at integer 18. Armour is left out, so only the helmet and tool lists hold it.
		itemModifier = new ItemModifier("with Positive Assurations", 18, 1.5f, 0.3f, 1.5f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.abilityCDMultiplier, OnEquipOperation.addition, 0.035f));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// The highest cooldown tier appears only in list 2, with weight 0.0015.
		itemModifier = new ItemModifier("of the Zone", 24, 2f, 0.35f, 2f);
		// Integer 24, above the 18 used for the top tier of each single-stat line.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.abilityCDMultiplier, OnEquipOperation.addition, 0.045f));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.0015f);
		// Three entries lower the corrosion, fire and radiation resistances by the same amount
		// together. No filter is set, so everything in lists 1 and 2 qualifies.
		itemModifier = new ItemModifier("of Hypersensitivity", 6, 0f, 0f, 0f);
		// The resistance penalty removes 0.22 from each element, two thirds of the 0.33 that "of
		// Warding" adds.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance, OnEquipOperation.reduction, 0.22f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance, OnEquipOperation.reduction, 0.22f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance, OnEquipOperation.reduction, 0.22f));
		// Weight 0.5 in the armour and tool lists, equal to "of Warding".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// The bonus resistances step 0.33, 0.66, 1, 1.33, each equal across the three elements.
		itemModifier = new ItemModifier("of Warding", 4, 0f, 0f, 0f);
		// Integer 4 here; the later resistance tiers use 7, 14 and 20.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance, OnEquipOperation.addition, 0.33f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance, OnEquipOperation.addition, 0.33f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance, OnEquipOperation.addition, 0.33f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// The floats 0.45, 0.15 and 0.5 are nonzero from this tier of the resistance line on, and
		// here the first and third differ.
		itemModifier = new ItemModifier("Plated with Noblerite", 7, 0.45f, 0.15f, 0.5f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance, OnEquipOperation.addition, 0.66f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance, OnEquipOperation.addition, 0.66f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance, OnEquipOperation.addition, 0.66f));
		// Weight 0.15 is under a third of the 0.5 on "of Warding".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.15f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.15f);
		// Adds 1 to each resistance at integer 14.
		itemModifier = new ItemModifier("with Immunoboosters", 14, 0.95f, 0.2f, 0.8f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance, OnEquipOperation.addition, 1f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance, OnEquipOperation.addition, 1f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance, OnEquipOperation.addition, 1f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.03f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.03f);
		// The top resistance tier adds 1.33 to each element at integer 20.
		itemModifier = new ItemModifier("with High-Energy Fluxor", 20, 1.25f, 0.25f, 1.25f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.corrosionResistance, OnEquipOperation.addition, 1.33f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.fireResistance, OnEquipOperation.addition, 1.33f));
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.radiationResistance, OnEquipOperation.addition, 1.33f));
		// Weight 0.005 is a hundredth of the 0.5 given to "of Warding".
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.005f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.005f);
		// Adds 0.01 antiAirBonus at integer 8. The filter below chooses among tools, helmets and
		// ranged weapons.
		itemModifier = new ItemModifier("of Aerial Defense", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiAirBonus, OnEquipOperation.addition, 0.01f));
		// Without inner parentheses, && binds tighter than ||. The class check therefore applies
		// only to tools, and helmets or ranged weapons pass on their own.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}) || (i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee)));
		// In list 0 the weight is 0.8, while lists 3 and 2 use 1f. The same suffix is a little
		// rarer on weapons.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.8f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 0.02 antiAirBonus at integer 14, with the same filter as "of Aerial Defense".
		itemModifier = new ItemModifier("with Auto-Spotter", 14, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiAirBonus, OnEquipOperation.addition, 0.02f));
		// The filter text is repeated from the tier above, with the same operator grouping, so
		// helmets pass with no class check.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}) || (i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee)));
		// In the weapon list the weight is 0.1, half the 0.2 in the helmet and tool lists.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		// The top anti-air tier adds 0.03 at integer 20.
		itemModifier = new ItemModifier("with AA-Guiding System", 20, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiAirBonus, OnEquipOperation.addition, 0.03f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}) || (i.type == InventoryItem.Type.helmet || (i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee)));
		// Weight 0.02 in the weapon list against 0.05 in the helmet and tool lists.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.02f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.05f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.05f);
		// The blockAmount penalty and the first bonus both use 10, so "of Fragility" and "of
		// Solidity" are symmetric. Each has weight 1f in lists 1 and 2.
		itemModifier = new ItemModifier("of Fragility", 6, 0f, 0f, 0f);
		// Lowers blockAmount by 10 at integer 6.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockAmount, OnEquipOperation.reduction, 10f));
		// As in the anti-air filters, && binds tighter than ||. The vanguard check therefore
		// limits tools only, and heavy armour passes on its type.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		// This weight is higher than any other penalty's weight in this method; every other
		// penalty is registered below 1f.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Same filter text as "of Fragility", so any item that can take the penalty can take this
		// bonus, at equal weight.
		itemModifier = new ItemModifier("of Solidity", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockAmount, OnEquipOperation.addition, 10f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 20 at integer 6, with weight 0.25.
		itemModifier = new ItemModifier("of Barricading", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockAmount, OnEquipOperation.addition, 20f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.25f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.25f);
		// Adds 30 at integer 12, with weight 0.05.
		itemModifier = new ItemModifier("of Tungsten", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockAmount, OnEquipOperation.addition, 30f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.05f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.05f);
		// Only a class check and no type check. The template is added only to list 2.
		itemModifier = new ItemModifier("with Graphene Reinforcement", 18, 0f, 0f, 0f);
		// Adds 40 at integer 18. Block amounts rise by 10 per tier: 10, 20, 30 and 40.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.blockAmount, OnEquipOperation.addition, 40f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.015f);
		// Lowers carryCapacity by 1.5, half the baseline bonus below. None of the carry capacity
		// templates sets a filter.
		itemModifier = new ItemModifier("of Congestion", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.carryCapacity, OnEquipOperation.reduction, 1.5f));
		// Weight 0.1, a tenth of the baseline's 1f.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		// The baseline carry bonus adds 3 at integer 0.
		itemModifier = new ItemModifier("of Accomodation", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.carryCapacity, OnEquipOperation.addition, 3f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 6, twice the baseline, at weight 0.2.
		itemModifier = new ItemModifier("of Capacity", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.carryCapacity, OnEquipOperation.addition, 6f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		// Adds 9, three times the baseline, at weight 0.05.
		itemModifier = new ItemModifier("of Cargo", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.carryCapacity, OnEquipOperation.addition, 9f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.05f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.05f);
		// There is no filter, so these damage-reduction suffixes go to lists 1, 2 and 3. The two
		// highest tiers narrow to heavy armour in list 1.
		itemModifier = new ItemModifier("of Mitigation", 6, 0.75f, 0.2f, 0.75f);
		// Adds 0.018 dmgReductionBonus at integer 6. The floats 0.75, 0.2 and 0.75 are nonzero
		// here.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dmgReductionBonus, OnEquipOperation.addition, 0.018f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 1f);
		// Adds 0.024 at integer 12, weighted 0.2 in the same three lists.
		itemModifier = new ItemModifier("with Dampeners", 12, 1f, 0.25f, 1f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dmgReductionBonus, OnEquipOperation.addition, 0.024f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.2f);
		// Adds 0.0284 at integer 18, weighted 0.04 in the armour list.
		itemModifier = new ItemModifier("with Panlateral Densificator", 18, 1.25f, 0.3f, 1.25f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dmgReductionBonus, OnEquipOperation.addition, 0.0284f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.04f);
		// The top tier adds 0.0344 at integer 24, weighted 0.008 in the armour list, a fifth of
		// the 0.04 on the tier below.
		itemModifier = new ItemModifier("with Nanoshields", 24, 1.5f, 0.35f, 1.5f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.dmgReductionBonus, OnEquipOperation.addition, 0.0344f));
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.008f);
		// healingBonus tiers end in small decimals like .0444 and .0644. They are applied as
		// written.
		itemModifier = new ItemModifier("of Neglect", 6, 0f, 0f, 0f);
		// Lowers healingBonus by 5.0444 at integer 6.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healingBonus, OnEquipOperation.reduction, 5.0444f));
		// Tools need medic, and armour must be light. Helmets and weapons fail both clauses and
		// are left out of the lists.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		// Weight 0.5 in the armour and tool lists, half the baseline's 1f.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// The baseline healing bonus adds 10.0444 at integer 0.
		itemModifier = new ItemModifier("of Rejuvenation", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healingBonus, OnEquipOperation.addition, 10.0444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 15.0644 at integer 6. This tier has the nonzero floats 0.75, 0.2 and 0.75, while
		// the next tier has zeros.
		itemModifier = new ItemModifier("with Gel Dispensers", 6, 0.75f, 0.2f, 0.75f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healingBonus, OnEquipOperation.addition, 15.0644f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		// Adds 20.0844 at integer 12, with all three floats zero.
		itemModifier = new ItemModifier("with Stream Pressurizer", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healingBonus, OnEquipOperation.addition, 20.0844f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.05f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.05f);
		// The top healing tier adds 21.1244 at integer 18, weighted 0.01.
		itemModifier = new ItemModifier("of Saviors", 18, 1.25f, 0.3f, 1.25f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healingBonus, OnEquipOperation.addition, 21.1244f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// Lowers twoHandedWpnDmgMult by 0.0444 at integer 6. The baseline below adds the same
		// amount.
		itemModifier = new ItemModifier("of Limited Visions", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.twoHandedWpnDmgMult, OnEquipOperation.reduction, 0.0444f));
		// Tools need scout or engineer, and armour must be light. Weapons and helmets fail and are
		// not registered.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// The baseline adds 0.0444 at integer 0, with weight 1f, twice the penalty's 0.5.
		itemModifier = new ItemModifier("of the Cannoneer", 0, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.twoHandedWpnDmgMult, OnEquipOperation.addition, 0.0444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		// Adds 0.0644 at integer 6, with floats 0.45, 0.1 and 0.45.
		itemModifier = new ItemModifier("of Specialization", 6, 0.45f, 0.1f, 0.45f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.twoHandedWpnDmgMult, OnEquipOperation.addition, 0.0644f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		// Adds 0.0844 at integer 12, with floats 0.55, 0.15 and 0.55.
		itemModifier = new ItemModifier("with Dual-Grip Adjustors", 12, 0.55f, 0.15f, 0.55f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.twoHandedWpnDmgMult, OnEquipOperation.addition, 0.0844f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.05f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.05f);
		// The top tier adds 0.1244 at integer 18, with weight 0.01.
		itemModifier = new ItemModifier("of Mastery", 18, 0.75f, 0.2f, 0.75f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.twoHandedWpnDmgMult, OnEquipOperation.addition, 0.1244f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.01f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.01f);
		// Class-only filter. Any item type valid for marine or scout passes, in lists 0, 3 and 2.
		itemModifier = new ItemModifier("of Toxicity", 10, 0f, 0f, 0f);
		// Adds 0.0444 antiBioMult at integer 10.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiBioMult, OnEquipOperation.addition, 0.0444f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout
		}));
		// The armour list does not receive this template, although the class-only filter would not
		// reject armour.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// The top antiBioMult tier adds 0.0644 at integer 18, weighted 0.1, a fifth of the tier
		// below.
		itemModifier = new ItemModifier("of Pesticide", 18, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiBioMult, OnEquipOperation.addition, 0.0644f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		// Effect suffixes hold ItemModifierAction arrays. This one goes in
		// onEquipperBeingHitModifiers, so it runs when the wearer is struck rather than on equip.
		itemModifier = new ItemModifier("of Contagion", 12, 0.8f, 0.3f, 0.9f);
		// The action array holds a single new ModAction_ExoticRash instance, wrapped in an
		// ItemSubModifier.
		itemModifier.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ExoticRash()
		}));
		// A class-only filter for vanguard. The template joins the helmet and tool lists.
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		// Another effect at integer 8 placed in onEquipperBeingHitModifiers, like "of Contagion".
		itemModifier = new ItemModifier("of Retroballistics", 8, 0.8f, 0.3f, 0.9f);
		itemModifier.onEquipperBeingHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_BulletBackfire()
		}));
		// Heavy armour only, matching its single registration in the armour list.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.15f);
		// There is no filter, so any item drawn from list 0 can carry this on-hit effect.
		itemModifier = new ItemModifier("of Discharge", 10, 0.6f, 0.15f, 0.6f);
		// Registered in onWeaponHitModifiers, a different hook from the
		// onEquipperBeingHitModifiers used just above.
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ElecticBurst()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Same hook as "of Discharge", but with a scout class filter and a tool list entry as
		// well.
		itemModifier = new ItemModifier("of Detonation", 10, 1.6f, 0.25f, 1.6f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_Explosion1()
		}));
		// A class-only filter. In the weapon list it rejects weapons not accepted for scout, and
		// in the tool list it does the same for tools.
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.scout
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		// No filter is set, so any weapon-list item can take this effect.
		itemModifier = new ItemModifier("of Decay", 13, 1.2f, 0.2f, 1.2f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyDecay()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Another unfiltered on-hit effect, in the weapon list at 0.3.
		itemModifier = new ItemModifier("with Mine Translocator", 13, 1.6f, 0.25f, 1.6f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_SpawnMine()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		itemModifier = new ItemModifier("with Polonium Sprayer", 10, 1.1f, 0.2f, 1.1f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyRadiationPoisoning()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Integer 15 and floats 1.8, 0.35 and 1.8. It is registered with no filter in the weapon,
		// helmet and armour lists, so helmets and armour can carry an onWeaponHitModifiers entry.
		itemModifier = new ItemModifier("of Flurry", 15, 1.8f, 0.35f, 1.8f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyBurstAttack()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// The first and third floats differ here, 0.75 and 0.9.
		itemModifier = new ItemModifier("of Spinal Zap", 14, 0.75f, 0.3f, 0.9f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplySpinalSpasms()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// This and the next two effects share integer 10, floats 0.6, 0.1 and 0.6, and weight 0.3
		// in the weapon list.
		itemModifier = new ItemModifier("with Absorbant Spreader", 10, 0.6f, 0.1f, 0.6f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyAbsorbantPowder()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		itemModifier = new ItemModifier("of Kindling", 10, 0.6f, 0.1f, 0.6f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyKindled()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		itemModifier = new ItemModifier("of Catalyzing", 10, 0.6f, 0.1f, 0.6f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyCatalyzingPowder()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Integer 9 with floats 0.75, 0.25 and 0.9. Weapon list only, with no filter.
		itemModifier = new ItemModifier("of Disarray", 9, 0.75f, 0.25f, 0.9f);
		itemModifier.onWeaponHitModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyConfusion()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// This ItemSubModifier is added to onEquipModifiers, the same list that holds the
		// OnEquipModifier stat entries elsewhere. The list therefore accepts both kinds.
		itemModifier = new ItemModifier("of Horror", 9, 1.3f, 0.3f, 1.3f);
		// The action array holds one ModAction_ApplyTerrifyingAppearance instance. No filter is
		// set, and only the armour list receives it.
		itemModifier.onEquipModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ApplyTerrifyingAppearance()
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// onKillModifiers runs when the holder kills. The filter allows heavy armour or any
		// weapon, matching lists 1 and 0.
		itemModifier = new ItemModifier("of Schadenfreude", 11, 0f, 0f, 0f);
		// One ModAction_HealParentOnKill1 instance in an onKillModifiers entry, at integer 11 with
		// zero floats.
		itemModifier.onKillModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_HealParentOnKill1()
		}));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.weapon);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Another onKillModifiers entry, at integer 6.
		itemModifier = new ItemModifier("of Killing Flow", 6, 0f, 0f, 0f);
		itemModifier.onKillModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_ReloadOnKill1()
		}));
		// The reload-on-kill suffix needs a ranged weapon whose areaDamageEffectProperties is
		// null. Area-damage weapons are excluded by this check.
		itemModifier.itemFilter = ((InventoryItem i) => i.type == InventoryItem.Type.weapon && !((InventoryWeaponItem)i).baseStats.isMelee && ((InventoryWeaponItem)i).baseStats.areaDamageEffectProperties == null);
		// Because && short-circuits, the second cast runs only after the first two tests pass. A
		// melee weapon never reaches the areaDamageEffectProperties check.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// There is no filter, so all list 0 items can leech. The tiers step 10, 30, 50 with
		// weights 0.3, 0.06, 0.01.
		itemModifier = new ItemModifier("of Draining", 6, 0f, 0f, 0f);
		// Adds 10 healthLeech at integer 6, with zero floats.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healthLeech, OnEquipOperation.addition, 10f));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Adds 30 at integer 12, with weight 0.06, a fifth of "of Draining".
		itemModifier = new ItemModifier("of Hematophagy", 12, 0.7f, 0.15f, 0.8f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healthLeech, OnEquipOperation.addition, 30f));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.06f);
		// Adds 50 at integer 18. The name starts with neither "of" nor "with" and is used as
		// given.
		itemModifier = new ItemModifier("Soaked In Blood", 18, 1.3f, 0.25f, 1.3f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.healthLeech, OnEquipOperation.addition, 50f));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.01f);
		// ImmunityModifier takes an array of StatusEffectType. Each suffix here grants immunity to
		// exactly one effect.
		itemModifier = new ItemModifier("of Mnemonics", 13, 0f, 0f, 0f);
		// The ImmunityModifier goes into onEquipModifiers alongside the stat and action entries.
		// No filter is set, so any helmet-list item qualifies.
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.agnosia
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		// Immunity to fear at integer 8, filtered to items accepted for marine or vanguard.
		itemModifier = new ItemModifier("of Courage", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.fear
		}));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		// Immunity to solidifyingGoo, for vanguard items only, in the armour and tool lists.
		itemModifier = new ItemModifier("of Dry Fabric", 13, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.solidifyingGoo
		}));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		// Immunity to mindControl at integer 15, for items accepted for medic or vanguard.
		itemModifier = new ItemModifier("with Tinfoil Coating", 15, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.mindControl
		}));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		// Same class filter as "with Tinfoil Coating": immunity to sleep at integer 12.
		itemModifier = new ItemModifier("with Caffeine Injectors", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.sleep
		}));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		// Immunity to stunned at integer 10. This one joins the armour list as well as the helmet
		// and tool lists.
		itemModifier = new ItemModifier("with Shock Compensator", 10, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.stunned
		}));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// There is no filter. Any list 1 item can roll anti-viral immunity.
		itemModifier = new ItemModifier("with Anti-Viral Coating", 14, 0f, 0f, 0f);
		// Immunity to virulentDeformation at integer 14, in the armour list alone.
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.virulentDeformation
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Immunity to zombification, for vanguard items only, in the helmet, tool and armour
		// lists.
		itemModifier = new ItemModifier("with Anti-Fungal Coating", 14, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new ImmunityModifier(new StatusEffectType[]
		{
			StatusEffectType.zombification
		}));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Lowers threatMult by 0.01 at integer 16.
		itemModifier = new ItemModifier("of Emasculation", 16, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.threatMult, OnEquipOperation.reduction, 0.01f));
		// Helmets pass on type, armour only when light, and tools only for marine, scout or
		// engineer. Weapons fail and are not registered.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.light) || i.type == InventoryItem.Type.helmet);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Lowers threatMult by 0.005 at integer 8, half of "of Emasculation", with a class-only
		// filter.
		itemModifier = new ItemModifier("of Concealment", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.threatMult, OnEquipOperation.reduction, 0.005f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}));
		// Registered in all four lists at 0.3.
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Raises threatMult by 0.01 at integer 8, the same size that "of Emasculation" removes.
		itemModifier = new ItemModifier("of Annoyance", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.threatMult, OnEquipOperation.addition, 0.01f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.3f);
		// Raises threatMult by 0.02 at integer 16. Unlike "of Annoyance", it skips the weapon
		// list.
		itemModifier = new ItemModifier("of Terror", 16, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.threatMult, OnEquipOperation.addition, 0.02f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Loudspeakers has no filter and sits only in list 1.
		itemModifier = new ItemModifier("with Loudspeakers", 20, 0f, 0f, 0f);
		// Raises threatMult by 0.03 at integer 20, the largest threat amount in this method.
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.threatMult, OnEquipOperation.addition, 0.03f));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Adds 0.03 knockbackReduction at integer 5, for items accepted for vanguard or medic.
		itemModifier = new ItemModifier("of Balance", 5, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.knockbackReduction, OnEquipOperation.addition, 0.03f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard,
			CharacterClass.medic
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.3f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.3f);
		// Doubles the amount to 0.06 at integer 10. The filter adds type clauses: medic or
		// vanguard tools, and heavy armour.
		itemModifier = new ItemModifier("of Immovability", 10, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.knockbackReduction, OnEquipOperation.addition, 0.06f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.medic,
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		// Weight 0.07 is under a quarter of the 0.3 on "of Balance".
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.07f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.07f);
		// The axe, ranged and sword reduction lines below share one pattern. The amounts are
		// 0.0444, 0.0644 and 0.08444 at integers 4, 8 and 12, with weights 1f, 0.2 and 0.04 and
		// the vanguard-tool or heavy-armour filter.
		itemModifier = new ItemModifier("of Cleave Resistance", 4, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.axeDmgReduction, OnEquipOperation.addition, 0.0444f));
		// Light armour fails the armorType check, and weapons or helmets fail both clauses.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		itemModifier = new ItemModifier("with Cleave Redirector", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.axeDmgReduction, OnEquipOperation.addition, 0.0644f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		itemModifier = new ItemModifier("with Chop-Protectors", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.axeDmgReduction, OnEquipOperation.addition, 0.08444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.04f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.04f);
		// The ranged damage reduction line begins. The name "Reinforced with Ceramics" is used as
		// given.
		itemModifier = new ItemModifier("Reinforced with Ceramics", 4, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.rangedWeaponDmgReduction, OnEquipOperation.addition, 0.0444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		itemModifier = new ItemModifier("with Trajectory Redirector", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.rangedWeaponDmgReduction, OnEquipOperation.addition, 0.0644f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		itemModifier = new ItemModifier("Emitting a Deflection Field", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.rangedWeaponDmgReduction, OnEquipOperation.addition, 0.08444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.04f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.04f);
		// The sword damage reduction line, a third copy of the same pattern.
		itemModifier = new ItemModifier("of Cut Resistance", 4, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.swordDmgReduction, OnEquipOperation.addition, 0.0444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 1f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 1f);
		itemModifier = new ItemModifier("with Blade Redirector", 8, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.swordDmgReduction, OnEquipOperation.addition, 0.0644f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.2f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.2f);
		itemModifier = new ItemModifier("with Slash Compensation", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.swordDmgReduction, OnEquipOperation.addition, 0.08444f));
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.vanguard
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy));
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.04f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.04f);
		// Adds 0.02 antiMetalMult at integer 6, with a class-only filter for marine, scout or
		// engineer.
		itemModifier = new ItemModifier("of Perforation", 6, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiMetalMult, OnEquipOperation.addition, 0.02f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.5f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.5f);
		// Adds 0.04 at integer 12, with weight 0.1, a fifth of the tier below.
		itemModifier = new ItemModifier("of Kinetic Penetration", 12, 0f, 0f, 0f);
		itemModifier.onEquipModifiers.Add(new OnEquipModifier(ModifiableStats.antiMetalMult, OnEquipOperation.addition, 0.04f));
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		// onDeathModifiers fires on the holder's death.
		itemModifier = new ItemModifier("of Long Legs", 11, 0f, 0f, 0f);
		// One ModAction_SpawnSpiders instance in onDeathModifiers, at integer 11.
		itemModifier.onDeathModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_SpawnSpiders()
		}));
		// Tools need engineer, armour must be heavy, and helmets pass on type. Weapons fail and
		// are not registered.
		itemModifier.itemFilter = ((InventoryItem i) => (i.type == InventoryItem.Type.tool && ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.engineer
		})) || (i.type == InventoryItem.Type.armour && ((InventoryArmorItem)i).baseStats.armorType == ArmorType.heavy) || i.type == InventoryItem.Type.helmet);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].Add(itemModifier, 0.1f);
		// An action entry placed in onEquipModifiers, like "of Horror", at integer 18 with floats
		// 0.95, 0.3 and 0.6.
		itemModifier = new ItemModifier("of Shadows", 18, 0.95f, 0.3f, 0.6f);
		itemModifier.onEquipModifiers.Add(new ItemSubModifier(new ItemModifierAction[]
		{
			new ModAction_StealthOutOfCombat()
		}));
		// A class-only filter. The template joins the armour and tool lists at 0.1.
		itemModifier.itemFilter = ((InventoryItem i) => ItemModifier.IsValidForClasses(i, new CharacterClass[]
		{
			CharacterClass.marine,
			CharacterClass.scout,
			CharacterClass.engineer
		}));
		this.suffixTemplateList[(int)InventoryItem.Type.armour].Add(itemModifier, 0.1f);
		this.suffixTemplateList[(int)InventoryItem.Type.tool].Add(itemModifier, 0.1f);
		// This first pass sums lists 0 to 3 before list 4 has any entry.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].CalculateWeightSums();
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].CalculateWeightSums();
		this.suffixTemplateList[(int)InventoryItem.Type.tool].CalculateWeightSums();
		// When this call returns, every type list has been summed, and the misc list has received
		// no Add in this method.
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].CalculateWeightSums();
		// List 4 holds only emptyModifier at weight 1f, so drawing from it yields no suffix.
		this.suffixTemplateList[(int)InventoryItem.Type.misc].Add(this.emptyModifier, 1f);
		// The second pass covers all five lists, list 4 included, so every list's sums reflect its
		// final contents before rarities are computed. Repeating it for lists 0 to 3 changes
		// nothing, since those lists are unchanged since the first pass.
		this.suffixTemplateList[(int)InventoryItem.Type.armour].CalculateWeightSums();
		this.suffixTemplateList[(int)InventoryItem.Type.helmet].CalculateWeightSums();
		this.suffixTemplateList[(int)InventoryItem.Type.tool].CalculateWeightSums();
		this.suffixTemplateList[(int)InventoryItem.Type.weapon].CalculateWeightSums();
		// The misc list is summed only here, after emptyModifier has been added to it.
		this.suffixTemplateList[(int)InventoryItem.Type.misc].CalculateWeightSums();
		// Rarities are derived from the finished lists, so this call must stay after the final
		// weight-sum pass and after every Add.
		CalculateModifierRarities(this.suffixTemplateList);
	}
}
