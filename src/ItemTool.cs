/*
 * Generates batches of random inventory items and reports how qualities and modifiers are
 * distributed. GenerateItems starts or stops the Generate coroutine. Generate picks templates from
 * the toggles, then runs nine passes, one per forced ItemQuality, creating amount items per pass
 * through CreateRandomFromModel. Actual qualities are tallied in Qualities and modifier names in
 * Modifiers. Armor items feed per-pass armor logs. At the end a summary label and one label per
 * modifier, most frequent first, are stacked in grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ItemTool : MonoBehaviour {

	public GameObject labelPrefab;
	public UILabel statusLabel;
	public UIItemInfoWindow itemInfoWindow;
	public UIGrid grid;
	public UIInput amountInput;
	public UIInput minLevelInput;
	public UIInput maxLevelInput;
	public UILabel generateButtonLabel;

	public UIToggle includeEmptyModifiersToggle;
	public UIToggle randomItemTemplateForEveryItemToggle;

	public UIToggle helmetToggle;
	public UIToggle lightArmorToggle;
	public UIToggle heavyArmorToggle;
	public UIToggle weaponsToggle;
	public UIToggle medicToolsToggle;
	public UIToggle vanguardToolsToggle;
	public UIToggle scoutToolsToggle;
	public UIToggle marineToolsToggle;
	public UIToggle engineerToolsToggle;

	/// <summary>
	/// True from the start of Generate until it completes or GenerateItems stops it; Update shows
	/// it as the button text.
	/// </summary>
	private bool generating;
	private Coroutine generate;

	private float totalValue;
	private int count;
	private List<InventoryItem> Items = new List<InventoryItem>();
	/// <summary>
	/// Count per modifier name; every known modifier is seeded with 0, so ones that never roll
	/// still get a (red) line.
	/// </summary>
	private Dictionary<string, int> Modifiers = new Dictionary<string,int>();
	/// <summary>
	/// First description seen for each non-empty modifier name, shown beside its count.
	/// </summary>
	private Dictionary<string, string> ModifierDescriptions = new Dictionary<string, string>();
	/// <summary>
	/// A list rather than a dictionary so it can be sorted by quality at the end.
	/// </summary>
	private List<KeyValuePair<ItemQuality, int>> Qualities = new List<KeyValuePair<ItemQuality, int>>();

	/// <summary>
	/// Per-pass armor extremes, reset before each pass; the first armor value below 100000 and
	/// above -1000000 replaces both.
	/// </summary>
	private float minValue = 100000;
	private float maxValue = -1000000;

	void Start() {
		// Runs once at start, before any Generate run creates items through quality tables.
		QualityTable.InitializeDefaultTables();
	}

	void Update() {
		generateButtonLabel.text = generating ? "Stop" : "Generate Items";
	}

	/// <summary>
	/// Returns null for a name LootHandler doesn't know. Otherwise it builds the Inventory subclass
	/// matching the template's type and misc subtype, rolls quality, scales base stats, adds
	/// modifiers and finalizes the name and stats. The bool flags each switch only their matching
	/// step.
	/// </summary>
	public InventoryItem CreateRandomFromModel(string modelName, int level, QualityTable quality = null, bool displayError = true, bool generateModifiers = true, bool limitQualityByLevel = true, bool allowNegativeModifiers = true) {
		if(!LootHandler.instance.IsValidItemName(modelName)) {
			// Empty names and 'none' return null silently, as does any name when displayError is
			// false.
			if(modelName.Length > 0 && (modelName != "none")  && displayError) {
				Debug.LogError("InventoryManager.CreateRandomFromModel: '" + modelName + "' is not a valid model name");
			}
			return null;
		}

		Loot lootTemplate = LootHandler.instance.GetItemTemplate(modelName);
		InventoryItem item = null;
		
		// A type with no case here leaves item null, and setting its quality below would then
		// throw.
		switch(lootTemplate.type) {
		case LootType.weapon:
			item = new InventoryWeaponItem(lootTemplate.lootName, (WeaponItem)lootTemplate, level);
			break;
		case LootType.armour:
			item = new InventoryArmorItem(lootTemplate.lootName, (ArmorItem)lootTemplate, level);
			break;
		case LootType.helmet:
			item = new InventoryHelmetItem(lootTemplate.lootName, (HelmetItem)lootTemplate, level);
			break;
		case LootType.tool:
			item = new InventoryToolItem(lootTemplate.lootName, (ToolItem)lootTemplate, level);
			break;
		case LootType.misc:
			// A misc subtype without its own case becomes a plain InventoryMiscItem.
			switch(((MiscItem)lootTemplate).miscType) {
			case MiscItemType.alienItem:
				item = new InventoryAlienMiscItem(lootTemplate.lootName, (AlienMiscItem)lootTemplate, level);
				break;
			case MiscItemType.fuelPacket:
				item = new InventoryFuelPacketMiscItem(lootTemplate.lootName, (FuelPacketMiscItem)lootTemplate, level);
				break;
			case MiscItemType.matterPacket:
				item = new InventoryMatterPacketMiscItem(lootTemplate.lootName, (MatterPacketMiscItem)lootTemplate, level);
				break;
			case MiscItemType.credits:
				item = new InventoryCreditsMiscItem((CreditsMiscItem)lootTemplate, level);
				break;
			case MiscItemType.questItem:
				item = new InventoryQuestMiscItem(lootTemplate.lootName, (QuestMiscItem)lootTemplate, level);
				break;
			case MiscItemType.shipModule:
				item = new InventoryShipModuleMiscItem(lootTemplate.lootName, (ShipModuleMiscItem)lootTemplate, level);
				break;
			case MiscItemType.consumable:
				item = new InventoryConsumableMiscItem(lootTemplate.lootName, (ConsumableMiscItem)lootTemplate, level);
				break;
			case MiscItemType.shipDefence:
				item = new InventoryShipDefenceMiscItem(lootTemplate.lootName, (ShipDefenceMiscItem)lootTemplate, level);
				break;
			case MiscItemType.shipConsumable:
				item = new InventoryShipConsumableMiscItem(lootTemplate.lootName, (ShipConsumableMiscItem)lootTemplate, level);
				break;
			case MiscItemType.abyssGem:
				item = new InventoryAbyssGemMiscItem(lootTemplate.lootName, (AbyssGemMiscItem)lootTemplate, level);
				break;
			default:
				item = new InventoryMiscItem(lootTemplate.lootName, (MiscItem)lootTemplate, level);
				break;
			}
			break;
		}
		
		// Priority is the template's own table, then the caller's, then QualityTable.defaultTable.
		// Only the template branch gives misc items GetRandomMiscQuality, which takes no level. So
		// Generate's forced table for pass q applies only to templates without a table of their
		// own.
		if(lootTemplate.quality != null) {
			if(item.type != InventoryItem.Type.misc) {
				item.quality = lootTemplate.quality.GetRandomQuality(level, limitQualityByLevel);
			} else {
				item.quality = lootTemplate.quality.GetRandomMiscQuality();
			}
		} else if(quality != null) {
			item.quality = quality.GetRandomQuality(level, limitQualityByLevel);
		} else {
			item.quality = QualityTable.defaultTable.GetRandomQuality(level, limitQualityByLevel);
		}
		
		// scale stats by rarity
		item.ScaleBaseStats();
		item.icon = lootTemplate.iconName;
		
		// modifiers
		if(generateModifiers) {
			ModifierHandler.instance.GetModifiers(item, level, allowNegativeModifiers);
		} else {
			ModifierHandler.instance.GetEmptyModifiers(item, level);
		}

		// The integer Range excludes its upper bound, so the seed lies in 0 to int.MaxValue - 1.
		item.SetRandomPropertySeed(UnityEngine.Random.Range(0, int.MaxValue));
		item.SetNameWithModifiers();
		item.ScaleModifiers();
		item.CalculateActualStats();


		return item;
	}

	/// <summary>
	/// KeyValuePair is immutable, so a found pair is replaced with its count plus one, e.g. (q, 4)
	/// becomes (q, 5). An unseen quality is appended with 1.
	/// </summary>
	void AddQuality(ItemQuality quality) {
		for(int i = 0; i < Qualities.Count; i++) {
			if(Qualities[i].Key == quality) {
				Qualities[i] = new KeyValuePair<ItemQuality, int>(quality, Qualities[i].Value + 1);
				return;
			}
		}
		Qualities.Add(new KeyValuePair<ItemQuality, int>(quality, 1));
	}

	/// <summary>
	/// Stopping mid-run leaves tallies and labels as they stood; the next start clears them.
	/// </summary>
	public void GenerateItems() {
		if(!generating) {
			generate = StartCoroutine(Generate());
		} else {
			StopCoroutine(generate);
			generating = false;
		}
	}


	/// <summary>
	/// Only the first item carrying a modifier supplies its description, so the text reflects that
	/// item's quality.
	/// </summary>
	void AddModifierDescription(ItemModifier modifier, ItemQuality itemActualQuality) {
		if(!ModifierDescriptions.ContainsKey(modifier.name) && modifier.name != string.Empty) {
			ModifierDescriptions.Add(modifier.name, itemInfoWindow.GetModifierDescription(modifier, itemActualQuality));
		}
	}

	System.Collections.IEnumerator Generate() {
		generating = true;
		float elapsedTime = Time.realtimeSinceStartup;
		// elapsedTime marks the start of the whole run; actualElapsedTime marks the last yield and
		// throttles yielding below.
		float actualElapsedTime = Time.realtimeSinceStartup;
		Items.Clear();
		Modifiers.Clear();
		ModifierDescriptions.Clear();
		Qualities.Clear();

		foreach (Transform childTransform  in grid.transform) {
			Destroy(childTransform.gameObject);
		}
		// Destroy takes effect at the end of the frame, so this yield lets old labels vanish
		// before new ones are added.
		yield return null;

		foreach (var kvp in ModifierHandler.instance.modifiers)
		{
			Modifiers.Add(kvp.Key, 0);
		}

		List<Loot> lootTemplates = null;

		// The first toggle found on wins, in this order; with none on, every template that can be
		// equipped is used.
		if(helmetToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.helmet);
		} else if(lightArmorToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.light);
		} else if(heavyArmorToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.heavy);
		} else if(weaponsToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.weapon);
		} else if(medicToolsToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.tool && ((ToolItem)x).characterClassToggle == CharacterClass.medic);
		} else if(vanguardToolsToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.tool && ((ToolItem)x).characterClassToggle == CharacterClass.vanguard);
		} else if(scoutToolsToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.tool && ((ToolItem)x).characterClassToggle == CharacterClass.scout);
		} else if(marineToolsToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.tool && ((ToolItem)x).characterClassToggle == CharacterClass.marine);
		} else if(engineerToolsToggle.value) {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.type == LootType.tool && ((ToolItem)x).characterClassToggle == CharacterClass.engineer);
		} else {
			lootTemplates = LootHandler.instance.GetTemplates(x => x.canBeEquipped);
		}

		var list = new WeightedList<Loot>();
		foreach (var loot in lootTemplates)
		{
			list.Add(loot, 1f);
		}

		// One template is picked up front, at equal weight 1 each, and reused for all items unless
		// the per-item toggle re-picks.
		var randomLoot = list.GetRandom();

		// amountInput must hold an integer; int.Parse throws otherwise.
		int amount = int.Parse(amountInput.value);

		int minLevel = 1;
		int maxlevel = 100;

		// TryParse writes 0 when the text doesn't parse, so the defaults of 1 and 100 survive only
		// successful parses.
		int.TryParse(minLevelInput.value, out minLevel);
		int.TryParse(maxLevelInput.value, out maxlevel);

		int modifierAmount = 0;
		int nonEmptyModifierAmount = 0;
		int level = 1;

		InventoryArmorItem minArmor = null;
		InventoryArmorItem maxArmor = null;


		// Passes q = 0 to 8 each force (ItemQuality)q and create amount items, 9 × amount in
		// total; Qualities and Modifiers accumulate across passes.
		for(int q = 0; q < 9; q++) {
			minValue = 100000;
			maxValue = -1000000;
			totalValue = 0f;
			count = 0;
			for(int i = 0; i < amount; i++) {
				// Integer Range excludes the maximum: with 1 and 100, levels run from 1 to 99.
				level = UnityEngine.Random.Range(minLevel, maxlevel);
				if(randomItemTemplateForEveryItemToggle.value) {
					randomLoot = list.GetRandom();
				}
				// Forced table for this pass, log invalid names, generate modifiers, no level
				// limit on quality, no negative modifiers.
				var item = CreateRandomFromModel(randomLoot.lootName, level, new QualityTable((ItemQuality)q), true, true, false, false);
				AddQuality(item.actualQuality);
				foreach (var modifier in item.modifiers)
				{
					// Seeded names are always counted; an unseeded name is added only if it is
					// non-empty or empty modifiers are included.
					if(Modifiers.ContainsKey(modifier.name)) {
						Modifiers[modifier.name]++;
					} else {
						if(includeEmptyModifiersToggle.value) {
							Modifiers.Add(modifier.name, 1);
						} else if(!string.IsNullOrEmpty(modifier.name)) {
							Modifiers.Add(modifier.name, 1);
						}
					}

					if(!string.IsNullOrEmpty(modifier.name)) {
						nonEmptyModifierAmount++;
					}

					// modifierAmount counts every modifier and nonEmptyModifierAmount only named
					// ones; they are the percentage denominators later.
					modifierAmount++;
					
					AddModifierDescription(modifier, item.actualQuality);
				}

				if(item is InventoryArmorItem) {
					var armor = (InventoryArmorItem)item;
					var value = armor.actualArmor;

					// Strict comparisons keep the first item on ties: values 12, 9, 12 give min 9
					// and max held by the first 12.
					if (minValue > value)
					{
						minValue = value;
						minArmor = armor;
					}

					if (maxValue < value)
					{
						maxValue = value;
						maxArmor = armor;
					}

					count++;
					totalValue += value;
				}


				statusLabel.text = string.Format("Generating item {0} / {1}", i, amount);

				// Yields at most about three times per real-time second, keeping the UI responsive
				// without yielding on every item.
				if(Time.realtimeSinceStartup - actualElapsedTime > 0.333333f) {
					actualElapsedTime = Time.realtimeSinceStartup;
					yield return null;
				}
			}

			

			// After each pass, logs average, minimum and maximum armor with the names and modifier
			// lists of the extreme items.
			if(minArmor != null && maxArmor != null) {
			string minArmorTxt = minArmor.name + " - " + minArmor.baseName + " [";
			
			foreach (var mod in minArmor.modifiers)
			{
				minArmorTxt += mod.name + ", ";
			}
			
			minArmorTxt +=	"]";
			
			string maxArmorTxt = maxArmor.name + " - " + maxArmor.baseName + " [";
			
			foreach (var mod in maxArmor.modifiers)
			{
				maxArmorTxt += mod.name + ", ";
			}
			
			maxArmorTxt +=	"]";

			Debug.Log((ItemQuality)q + " avg: " + (totalValue / count) + " min: " + minValue + " max: " + maxValue + " " + minArmorTxt + " maxArmor: " + maxArmorTxt);
			}
		}

		Qualities.Sort((x, y) => x.Key.CompareTo(y.Key));

		elapsedTime = Time.realtimeSinceStartup - elapsedTime;
		string templateString = string.Empty;

		if(!randomItemTemplateForEveryItemToggle.value) {
			templateString = string.Format("{0} items created from template '{1}'.", amount, randomLoot.lootName);
		} else {
			templateString = string.Format("{0} items created from randomized templates.", amount, randomLoot.lootName);
		}


		// Placeholders: {0} seconds, {1} template line, {2} total modifiers, {4} newline, {5}
		// non-empty count; argument {3} isn't referenced.
		string statsText = string.Format("Elapsed time: {0:0.####}s {4}{1}  {4}{5} non-empty modifiers. {4}{2} modifiers total.", elapsedTime, templateString, modifierAmount, randomLoot.lootName, Environment.NewLine, nonEmptyModifierAmount);
		Debug.Log(statsText);

		statsText += Environment.NewLine + Environment.NewLine;

		foreach (var kvp in Qualities)
		{
			// A count as a percentage of amount: 50 with amount 200 shows 25%.
			statsText += string.Format("{0} - {1} ({3:0.###}%){2}", kvp.Key.ToString(), kvp.Value, Environment.NewLine, ((float)kvp.Value / (float)amount * 100f));
		}

		string data = statsText + Environment.NewLine;


		var go = NGUITools.AddChild(grid.gameObject, labelPrefab);
		var goLabel = go.GetComponent<UILabel>();
		goLabel.text = data;

		var ModifierList = new List<KeyValuePair<string, int>>();

		foreach (var kvp in Modifiers)
		{
			ModifierList.Add(kvp);
		}

		// Most frequent modifiers first.
		ModifierList.Sort((x, y) => y.Value.CompareTo(x.Value));

		foreach (var kvp in ModifierList)
		{
			data = string.Empty;

			if(!includeEmptyModifiersToggle.value && kvp.Key == string.Empty) {
				continue;
			}

			// NGUI color markup shows modifiers that never appeared in red; the [-] added below
			// closes the color.
			if(kvp.Value == 0) {
				data += "[ff0000]";
			}

			// Share of all modifiers when empty ones are included, otherwise of named ones: 30 of
			// 600 gives 5%.
			float prcOfTotal = (float)kvp.Value / (float)(includeEmptyModifiersToggle.value ? modifierAmount : nonEmptyModifierAmount) * 100f;

			string modDescription = ModifierDescriptions.ContainsKey(kvp.Key) ? " ->  " + ModifierDescriptions[kvp.Key] : string.Empty;
			
			// The ' ->  ' prefix makes any found description longer than one character, so this
			// trims only when a description exists.
			if(modDescription.Length > 1) {
				modDescription = modDescription.Substring(0, modDescription.Length-1); // get rid of '\n';
			}


			// Empty names print as 'Empty'.
			data += string.Format("'{0}' - {1} ({2:0.###}%){4}", kvp.Key == string.Empty ? "Empty" : kvp.Key, kvp.Value, prcOfTotal, Environment.NewLine, modDescription);

			
			data += "[-]";

			var previousY = go.GetComponent<UILabel>().localSize.y;
			var previousPos = go.transform.localPosition;
			
			go = NGUITools.AddChild(grid.gameObject, labelPrefab);
			goLabel = go.GetComponent<UILabel>();
			goLabel.text = data;
			// Places each label one previous-label height below the last, stacking the list
			// downward.
			go.transform.localPosition = previousPos - new Vector3(0, previousY, 0);
		}
		
		// Reached only when a run completes; GenerateItems resets a stopped run instead.
		generating = false;
		statusLabel.text = "Ready";
		
	}
}
