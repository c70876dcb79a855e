/*
 * Runs a crafting panel: the player fills a grid container with items, activation checks them
 * against three recipes, and after a delay a coroutine removes the consumed items and puts one new
 * item back in the grid. A single processing flag guards the whole craft. The coroutine sets it
 * and OnRecipeProcessed clears it, and while it is set drag-drop is off, Hide does nothing and
 * item popups stay closed. GetRequiredItemsForRecipe is shared by the pre-check and the coroutine.
 * For the four-equipment recipe, the AllItems* predicates choose which loot templates the result
 * is drawn from and how its quality is rolled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class CraftingCube : MonoBehaviour
{
	public enum Recipes
	{
		Connect4,
		TemporalScrambler,
		QualityResearchPaper
	}

	/// <summary>
	/// Set in Start, so it stays null until this component's object has been active once.
	/// </summary>
	public static CraftingCube instance;

	private UIItemInfoWindow itemInfo;

	public GameObject itemInfoPrefab;

	public UIInventoryItemContainerGrid itemGrid;

	public ParticleSystem activationEffect;

	/// <summary>
	/// True from the start of ProcessCube until OnRecipeProcessed.
	/// </summary>
	private bool processing;

	private float lastHoverSoundTrigger;

	public float ItemTransformDelayInSeconds = 1f;

	public bool isVisible
	{
		get
		{
			// Uses activeInHierarchy, so this is also false when a parent object is inactive.
			return base.gameObject.activeInHierarchy;
		}
	}

	private void Start()
	{
		instance = this;
		// Hide only deactivates while processing is false, which always holds here, so the panel
		// starts hidden.
		Hide();
		// The popup is created under the object named "UI Root" rather than under this panel, so
		// it still exists while the panel is deactivated.
		GameObject itemInfoObject = NGUITools.AddChild(GameObject.Find("UI Root"), itemInfoPrefab);
		itemInfoObject.transform.position = new Vector3(0f, 0f, -5f);
		itemInfo = itemInfoObject.GetComponent<UIItemInfoWindow>();
		activationEffect.Stop(true);
		itemInfo.Hide();
		itemGrid.OnHoverItem = ShowInventoryItem;
	}

	private void Update()
	{
		// Polled every frame so the grid locks as soon as a craft starts and unlocks after it
		// ends, with no explicit calls at either point.
		itemGrid.AllowDragDrop = !processing;
	}

	public void Show()
	{
		base.gameObject.SetActive(true);
		// Re-displaying the container also refreshes the grid after a craft, which is why
		// OnRecipeProcessed calls Show.
		itemGrid.Display(Singleton<InventoryManager>.instance.CraftingCube);
	}

	public void Hide()
	{
		if (!processing)
		{
			base.gameObject.SetActive(false);
		}
	}

	public void HideItemPopup()
	{
		itemInfo.Hide();
	}

	private void ShowInventoryItem(UIItem item, bool over)
	{
		// Other screens' popups are closed first, so at most this popup is visible.
		CrewScreen.instance.HideItemPopups();
		// The processing check comes before the null check, so hovering during a craft always
		// hides the popup.
		if (processing)
		{
			itemInfo.Hide();
			return;
		}
		if (itemInfo == null)
		{
			return;
		}
		if (item.item.IsInAContainer || item.item.IsEquipped())
		{
			if (over)
			{
				itemInfo.gameObject.SetActive(true);
				itemInfo.Display();
				itemInfo.SetItem(item.item);
			}
			else
			{
				itemInfo.gameObject.SetActive(false);
				itemInfo.Hide();
			}
		}
		else
		{
			itemInfo.Hide();
		}
	}

	public void OnActivateCube()
	{
		// Failing either condition plays a rejection sound instead, so pressing again mid-craft
		// cannot start a second coroutine.
		if (HasRecipeIngredients() && !processing)
		{
			AudioHandler.instance.PlayUISound(MetagameSound.QDT_activation);
			activationEffect.Play(true);
			StartCoroutine(ProcessCube());
		}
		else
		{
			SoundContainer.instance.PlaySound(GenericSound.sfx_gui_downer5);
		}
	}

	private bool HasRecipeIngredients()
	{
		List<InventoryItem> allItems = itemGrid.Container.GetAllItems();
		if (allItems.Count == 0)
		{
			return false;
		}
		// Order does not matter for this yes/no check, but ProcessCube uses its own priority
		// order.
		if (GetRequiredItemsForRecipe(allItems, Recipes.TemporalScrambler) != null)
		{
			return true;
		}
		if (GetRequiredItemsForRecipe(allItems, Recipes.Connect4) != null)
		{
			return true;
		}
		if (GetRequiredItemsForRecipe(allItems, Recipes.QualityResearchPaper) != null)
		{
			return true;
		}
		return false;
	}

	private void OnRecipeProcessed()
	{
		processing = false;
		Show();
	}

	/// <summary>
	/// An empty list returns true.
	/// </summary>
	private bool ContainsOnly(string itemName, List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (item.baseName != itemName)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the items a recipe would consume, or null when the cube's contents do not fit it.
	/// </summary>
	private List<InventoryItem> GetRequiredItemsForRecipe(List<InventoryItem> allItemsInCube, Recipes recipe)
	{
		List<InventoryItem> requiredItems = new List<InventoryItem>();
		switch (recipe)
		{
		case Recipes.QualityResearchPaper:
			// Any item that is not one of the four reports makes the whole recipe fail. The count
			// checks items, not distinct names, so four copies of one report also match.
			foreach (InventoryItem item in allItemsInCube)
			{
				if (item.baseName == "QDT Research Report #1" || item.baseName == "QDT Research Report #2" || item.baseName == "QDT Research Report #3" || item.baseName == "QDT Research Report #4")
				{
					requiredItems.Add(item);
					continue;
				}
				return null;
			}
			if (requiredItems.Count == 4)
			{
				return requiredItems;
			}
			return null;
		case Recipes.Connect4:
		{
			// Non-equipment items are ignored here. Only the first four equipment items are
			// returned, and anything else stays in the cube after crafting.
			List<InventoryItem> allEquipment = GetAllEquipment(allItemsInCube);
			if (allEquipment.Count >= 4)
			{
				for (int i = 0; i < 4; i++)
				{
					requiredItems.Add(allEquipment[i]);
				}
				return requiredItems;
			}
			break;
		}
		case Recipes.TemporalScrambler:
			// Exactly nine items are needed, each a single unstacked "Pan-Temporal Skipget". A
			// stack of two fails the stack check.
			if (allItemsInCube.Count == 9)
			{
				foreach (InventoryItem item in allItemsInCube)
				{
					if (item.baseName == "Pan-Temporal Skipget" && item.stack == 1)
					{
						requiredItems.Add(item);
						continue;
					}
					return null;
				}
				return requiredItems;
			}
			break;
		}
		return null;
	}

	private IEnumerator ProcessCube()
	{
		processing = true;
		itemInfo.Hide();
		// The container is read again after the delay rather than reusing the list checked in
		// OnActivateCube.
		yield return new WaitForSeconds(ItemTransformDelayInSeconds);
		List<InventoryItem> allItemsInCube = itemGrid.Container.GetAllItems();
		if (allItemsInCube.Count == 0)
		{
			OnRecipeProcessed();
		}
		else
		{
			List<InventoryItem> requiredItemsForRecipe = GetRequiredItemsForRecipe(allItemsInCube, Recipes.QualityResearchPaper);
			if (requiredItemsForRecipe != null)
			{
				InventoryItem inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel("Ultra-fine quality research paper", Singleton<CrewManager>.instance.GetCrewLevel());
				itemGrid.Container.RemoveAll(requiredItemsForRecipe);
				// The result goes to slot index 4 when it is empty; otherwise AddInventoryItem
				// picks a slot.
				if (itemGrid.Container[4] == null)
				{
					itemGrid.Container.AddInventoryItem(inventoryItem, 4);
				}
				else
				{
					itemGrid.Container.AddInventoryItem(inventoryItem);
				}
				OnRecipeProcessed();
			}
			else
			{
				requiredItemsForRecipe = GetRequiredItemsForRecipe(allItemsInCube, Recipes.TemporalScrambler);
				if (requiredItemsForRecipe != null)
				{
					InventoryItem inventoryItem2 = Singleton<InventoryManager>.instance.CreateRandomFromModel("Temporal Scrambler", Singleton<CrewManager>.instance.GetCrewLevel());
					itemGrid.Container.RemoveAll(requiredItemsForRecipe);
					if (itemGrid.Container[4] == null)
					{
						itemGrid.Container.AddInventoryItem(inventoryItem2, 4);
					}
					else
					{
						itemGrid.Container.AddInventoryItem(inventoryItem2);
					}
					OnRecipeProcessed();
				}
				else
				{
					requiredItemsForRecipe = GetRequiredItemsForRecipe(allItemsInCube, Recipes.Connect4);
					if (requiredItemsForRecipe != null)
					{
						int crewLevel = Singleton<CrewManager>.instance.GetCrewLevel();
						List<Loot> templates;
						// The result pool narrows with how much the ingredients have in common.
						// Mixed types allow any equippable template up to the crew level. A shared
						// type then tries, in order, the same model, all melee, all ranged, all
						// light armour, all non-light armour, and finally just the same type.
						if (!AllItemsShareType(requiredItemsForRecipe))
						{
							templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && !x.QDTExclude);
						}
						else
						{
							LootType type = (LootType)requiredItemsForRecipe[0].type;
							if (AllItemsShareModel(requiredItemsForRecipe))
							{
								templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && x.type == type && x.lootName == requiredItemsForRecipe[0].baseName && !x.QDTExclude);
							}
							else if (AllItemsAreMeleeWeapons(requiredItemsForRecipe))
							{
								// The cast to WeaponItem only runs after x.type == LootType.weapon
								// passes, because && stops at the first false test.
								templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && x.type == type && x.type == LootType.weapon && ((WeaponItem)x).isMelee && !x.QDTExclude);
							}
							else if (AllItemsAreRangedWeapons(requiredItemsForRecipe))
							{
								templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && x.type == type && x.type == LootType.weapon && !((WeaponItem)x).isMelee && !x.QDTExclude);
							}
							else if (AllItemsAreLightArmor(requiredItemsForRecipe))
							{
								templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && x.type == type && x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.light && !x.QDTExclude);
							}
							else if (AllItemsAreHeavyArmor(requiredItemsForRecipe))
							{
								templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && x.type == type && x.type == LootType.armour && ((ArmorItem)x).armorType == ArmorType.heavy && !x.QDTExclude);
							}
							else
							{
								templates = MonoSingletonMultiScene<LootHandler>.instance.GetTemplates((Loot x) => x.canBeEquipped && x.minILvl <= crewLevel && x.type == type && !x.QDTExclude);
							}
						}
						// If no template qualifies, nothing is removed and the code falls through
						// to OnRecipeProcessed at the end, so the ingredients stay in the cube.
						if (templates.Count > 0)
						{
							Loot template = templates.GetRandom();
							InventoryItem modifiedItem;
							// Matching qualities may bump the result to the next enum value. For
							// example, four common items give a 50% chance of the next quality up,
							// and a 50% chance of staying common.
							if (AllItemsShareQuality(requiredItemsForRecipe))
							{
								ItemQuality itemQuality = requiredItemsForRecipe[0].quality;
								switch (itemQuality)
								{
								case ItemQuality.poor:
									if (Utils.FlipCoin(0.75f))
									{
										itemQuality++;
									}
									break;
								case ItemQuality.common:
									if (Utils.FlipCoin(0.5f))
									{
										itemQuality++;
									}
									break;
								case ItemQuality.uncommon:
									if (Utils.FlipCoin(0.25f))
									{
										itemQuality++;
									}
									break;
								case ItemQuality.exceptional:
								case ItemQuality.rare:
								case ItemQuality.epic:
								case ItemQuality.artifact:
								case ItemQuality.legendary:
									if (Utils.FlipCoin(0.1f))
									{
										itemQuality++;
									}
									break;
								}
								modifiedItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(template.lootName, crewLevel, new QualityTable(itemQuality), true, true, false, false);
							}
							else
							{
								List<ItemQuality> qualities = GetQualities(requiredItemsForRecipe);
								// Each item's quality is added once, so if three of four items are
								// common, common is entered three times with its defaultTable
								// weight.
								WeightedList<ItemQuality> weightedList = new WeightedList<ItemQuality>();
								foreach (ItemQuality quality in qualities)
								{
									float weight = QualityTable.defaultTable[quality];
									weightedList.Add(quality, weight);
								}
								ItemQuality rolledQuality = weightedList.GetRandom();
								modifiedItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(template.lootName, crewLevel, new QualityTable(rolledQuality), true, true, false, false);
							}
							itemGrid.Container.RemoveAll(requiredItemsForRecipe);
							if (itemGrid.Container[4] == null)
							{
								itemGrid.Container.AddInventoryItem(modifiedItem, 4);
							}
							else
							{
								itemGrid.Container.AddInventoryItem(modifiedItem);
							}
							OnRecipeProcessed();
							yield break;
						}
					}
					// This is reached when no recipe matches or no template qualifies, so
					// processing is always cleared.
					OnRecipeProcessed();
				}
			}
		}
	}

	private List<InventoryItem> GetAllEquipment(List<InventoryItem> items)
	{
		return items.FindAll((InventoryItem x) => IsEquipment(x));
	}

	private bool IsEquipment(InventoryItem item)
	{
		// Only the misc type and numTypes count as non-equipment.
		if (item.type == InventoryItem.Type.numTypes || item.type == InventoryItem.Type.numTypes || item.type == InventoryItem.Type.misc || item.type == InventoryItem.Type.numTypes)
		{
			return false;
		}
		return true;
	}

	private bool HasOnlyEquipment(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (!IsEquipment(item))
			{
				return false;
			}
		}
		return true;
	}

	private bool AllItemsShareType(List<InventoryItem> items)
	{
		// The first item is always accepted, and later items must match a type already seen. An
		// empty list returns true.
		List<InventoryItem.Type> types = new List<InventoryItem.Type>();
		foreach (InventoryItem item in items)
		{
			if (!types.Contains(item.type) && types.Count > 0)
			{
				return false;
			}
			types.Add(item.type);
		}
		return true;
	}

	private bool AllItemsAreMeleeWeapons(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (item is InventoryWeaponItem)
			{
				if (!((InventoryWeaponItem)item).baseStats.isMelee)
				{
					return false;
				}
				continue;
			}
			return false;
		}
		return true;
	}

	private bool AllItemsAreRangedWeapons(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (item is InventoryWeaponItem)
			{
				if (((InventoryWeaponItem)item).baseStats.isMelee)
				{
					return false;
				}
				continue;
			}
			return false;
		}
		return true;
	}

	private bool AllItemsAreLightArmor(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (item is InventoryArmorItem)
			{
				if (((InventoryArmorItem)item).baseStats.armorType != ArmorType.light)
				{
					return false;
				}
				continue;
			}
			return false;
		}
		return true;
	}

	private bool AllItemsAreHeavyArmor(List<InventoryItem> items)
	{
		foreach (InventoryItem item in items)
		{
			if (item is InventoryArmorItem)
			{
				// Any armour whose armorType is not light counts as heavy here.
				if (((InventoryArmorItem)item).baseStats.armorType == ArmorType.light)
				{
					return false;
				}
				continue;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Compares baseName, so items with the same name but different rolled stats still count as one
	/// model.
	/// </summary>
	private bool AllItemsShareModel(List<InventoryItem> items)
	{
		List<string> names = new List<string>();
		foreach (InventoryItem item in items)
		{
			if (names.Count > 0 && !names.Contains(item.baseName))
			{
				return false;
			}
			names.Add(item.baseName);
		}
		return true;
	}

	/// <summary>
	/// Compares actualQuality. An empty list returns true.
	/// </summary>
	private bool AllItemsShareQuality(List<InventoryItem> items)
	{
		List<ItemQuality> qualities = new List<ItemQuality>();
		foreach (InventoryItem item in items)
		{
			if (qualities.Count > 0 && !qualities.Contains(item.actualQuality))
			{
				return false;
			}
			qualities.Add(item.actualQuality);
		}
		return true;
	}

	/// <summary>
	/// Keeps duplicates in item order, which gives the weighted roll its per-item counts.
	/// </summary>
	private List<ItemQuality> GetQualities(List<InventoryItem> items)
	{
		List<ItemQuality> qualities = new List<ItemQuality>();
		foreach (InventoryItem item in items)
		{
			qualities.Add(item.actualQuality);
		}
		return qualities;
	}
}
