/*
 * Shows one market entry for an inventory item. Setting item fills the icon and a preview sized to
 * its aspect, the quality-coloured border, the name and level labels, and the class icon for
 * tools. Unidentified items show partial details that depend on two technologies. OnPurchase marks
 * the entry sold and reveals the item. The add-to-inventory button then moves the item into
 * inventory and has MarketScreen rebuild its entry.
 */
using UnityEngine;
using System;

public class UIMarketItem : UIItem {
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel costLabel;
	public UISprite toolIcon;
	public UISprite toolIconBackground;
	public UI2DSprite newIcon;
	public bool forSale { get; set; }
	public GameObject AddToInventoryButton;
	public GameObject identifyEffectPrefab;

	public override InventoryItem item {
		get { return inventoryItem; }
		set {
			inventoryItem = value;
			if (IconManager.instance != null) {
                icon.sprite = IconManager.instance.GetSprite(inventoryItem.icon);
                if (newIcon != null) {
                    newIcon.sprite2D = IconManager.instance.GetSprite(inventoryItem.icon);
                }
            }

            if (newIcon != null && newIcon.sprite2D != null) {
                // The preview's longer side is scaled to max, 36 or 42 for weapons, which are also
                // rotated 45 degrees. For example, a 64x32 sprite has ratio 2, giving 36 by 18,
                // and a 32x64 sprite gives 18 by 36.
                int max = 36;
                if (item.type == InventoryItem.Type.weapon) {
                    newIcon.transform.rotation = Quaternion.Euler(0, 0, 45);
                    max = 42;
                } else {
                    newIcon.transform.rotation = Quaternion.identity;
                }

                float ratio = newIcon.sprite2D.rect.width / newIcon.sprite2D.rect.height;
                if (newIcon.sprite2D.rect.width > newIcon.sprite2D.rect.height) {
                    newIcon.width = max;
                    newIcon.height = (int)((float) max / ratio);
                }
                else {
                    newIcon.height = max;
                    newIcon.width = (int)((float)max * ratio);
                }

            }

			border.spriteName = GetBorderSprite();
			
			// Colour entries in the quality table are on a 0–255 scale, so they are divided down
			// to Unity's 0–1 range, and alpha is forced to fully opaque.
			Color col = ItemQualityColors.Colors[(int)value.actualQuality] / 255;
			col.a = 1f;
			border.color = col;
			// Unidentified items get a white name and a black border; ShowExtraInfo may then
			// restore the quality colour or change the name.
			if (value.unidentified) {
				nameLabel.text = string.Format(Language.GetTranslationByOriginal("Unidentified {0}"), value.baseName);
				nameLabel.gradientTop = Color.white;
				nameLabel.gradientBottom = Color.white;
				levelLabel.text = string.Format(Language.GetTranslationByOriginal("Level: {0}"), value.itemLevel);
				border.color = Color.black;
				ShowExtraInfo();
			}
			else {
				nameLabel.text = value.name;
				nameLabel.gradientTop = col;
				nameLabel.gradientBottom = col;
				// Fuel packets, matter packets, ship modules and consumables show no level line.
				if(value.type == InventoryItem.Type.misc &&
				   (((InventoryMiscItem)value).stats.miscType == MiscItemType.fuelPacket ||
				   ((InventoryMiscItem)value).stats.miscType == MiscItemType.matterPacket ||
				   ((InventoryMiscItem)value).stats.miscType == MiscItemType.shipModule ||
				   ((InventoryMiscItem)value).stats.miscType == MiscItemType.consumable)) {
					levelLabel.text = string.Empty;
				} else {
					levelLabel.text = string.Format(Language.GetTranslationByOriginal("Level: {0}"), value.itemLevel.ToString());
				}
			}
			
			if (toolIcon != null) {
				if (inventoryItem.type == InventoryItem.Type.tool) {
					CharacterClass charClass = ((InventoryToolItem)inventoryItem).baseStats.characterClassToggle;
					string iconName = GetClassIconName(charClass);
					// Classes without a mapped icon fall back to the medic icon.
					if (iconName == string.Empty) {
						iconName = "Medic2"; // fallback
					}
					toolIcon.spriteName = iconName;
					toolIcon.enabled = true;
					toolIconBackground.enabled = true;
				} else {
					toolIcon.enabled = false;
					toolIconBackground.enabled = false;
				}
			}
		}
	}

	private string GetClassIconName(CharacterClass charClass) {
		switch (charClass) {
			case CharacterClass.engineer:
				return "Engineer2";
			case CharacterClass.marine:
				return "Marine2";
			case CharacterClass.medic:
				return "Medic2";
			case CharacterClass.scout:
				return "Scout2";
			case CharacterClass.vanguard:
				return "Vanguard2";
			default:
				return string.Empty;
		}
	}
	
	public int price {
		get {
			return itemPrice;
		}
		// The label is built when the price is set, so forSale must already hold its final value.
		// For example, 12500 while for sale shows "Cost: 12,500$", with group separators following
		// the current culture.
		set {
			itemPrice = value;
			string cost = "Cost";
			string val = "Value";
			costLabel.text = (forSale ? cost + ": " : val + ": ") + value.ToString("N0") + "$";
		}
	}

	private int itemPrice;
	public bool Sold;

	/// <summary>
	/// Matches the item setter except for the level line: this one shows "-" for every misc item
	/// instead of blanking specific types.
	/// </summary>
	public void SetIdentified(bool value) {
		border.spriteName = GetBorderSprite();

		Color col = ItemQualityColors.Colors[(int)item.actualQuality] / 255;
		col.a = 1f;
		border.color = col;
		if (!value) {
			nameLabel.text = string.Format(Language.GetTranslationByOriginal("Unidentified {0}"), item.baseName);
			nameLabel.gradientTop = Color.white;
			nameLabel.gradientBottom = Color.white;
			levelLabel.text = Language.GetTranslationByOriginal("Level") + ": " + item.itemLevel;
			border.color = Color.black;
			ShowExtraInfo();
		}
		else {
			nameLabel.text = item.name;
			nameLabel.gradientTop = col;
			nameLabel.gradientBottom = col;
			levelLabel.text = Language.GetTranslationByOriginal("Level") + ": " + (item.type == InventoryItem.Type.misc ? "-" : item.itemLevel.ToString());
		}
	}

	/// <summary>
	/// Resets a reused entry to the unsold state, with the price showing and the add button hidden.
	/// </summary>
	public void Init() {
		NGUITools.SetActive(costLabel.gameObject, true);
		NGUITools.SetActive(AddToInventoryButton, false);
		Sold = false;
	}

	public void OnPurchase() {
		NGUITools.SetActive(costLabel.gameObject, false);
		NGUITools.SetActive(AddToInventoryButton, true);
		GetComponent<UIButton>().enabled = false;
		// Sold is set before SetIdentified so that GetBorderSprite returns the sold border.
		Sold = true;
		SetIdentified(true);
		GameObject particleEffect = (GameObject)Instantiate(identifyEffectPrefab, this.transform.position, identifyEffectPrefab.transform.rotation);

		int marketParticlesLayer = LayerMask.NameToLayer("MetagameParticles");
		Transform particleTransform = particleEffect.transform;
		particleEffect.layer = marketParticlesLayer;
		for (int i = 0; i < particleTransform.childCount; i++) {
			particleTransform.GetChild(i).gameObject.layer = marketParticlesLayer;
		}

		Destroy(particleEffect, 4f);
	}

	public void OnClickAddToInventoryButton() {
		// With a full ship storage, nothing is added, bought or removed; only a chat warning is
		// shown.
		if (Singleton<InventoryManager>.instance.IsShipStorageFull) {
			MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, Language.GetTranslationByOriginal("Crew storage is full!"));
			return;
		}

		if (inventoryItem != null) {
			AudioHandler.instance.PlayUISound(MetagameSound.transferItem);
			Singleton<InventoryManager>.instance.AddToInventory(inventoryItem);
		}

		// Records the purchase with the market as a black-market buy after the item has gone into
		// inventory.
		MarketScreen.instance.Market.BuyItem(item, MapTargetMarket.Type.blackMarket);

		// This entry is removed from the lists and destroyed, then a fresh entry is created for
		// the same item and the grid is re-laid out.
		MarketScreen.instance.RemoveItemFromLists(this);
		NGUITools.Destroy(gameObject);
		MarketScreen.instance.CreateMarketItem(inventoryItem);
		MarketScreen.instance.RepositionGrid();
	}

	public void ShowExtraInfo() {
		// The quality colour is shown only when the parahistoricEval technology is achieved and
		// the item allows its quality to be revealed.
		if (TechTree.local.parahistoricEval.achieved && item.isQualityRevealedInBM) {
			border.spriteName = GetBorderSprite();
			Color col = ItemQualityColors.Colors[(int)inventoryItem.actualQuality] / 255;
			col.a = 1f;
			border.color = col;
			nameLabel.gradientTop = col;
			nameLabel.gradientBottom = col;
		}

		if (TechTree.local.galaIteAr.achieved) {
			// A coin seeded from the item's hash picks which half of the name stays hidden: heads
			// gives "modifier0 baseName of ???", tails gives "??? baseName modifier1". An empty
			// modifier name is left out.
			int iter = item.CalculateLolHash();
			bool b = Utils.FlipCoin(iter, 0.5f);
			string name = string.Empty;
			if (b) {
				if (inventoryItem.modifiers[0].name.Length > 0) {
					name += inventoryItem.modifiers[0].name + " ";
				}
				name += inventoryItem.baseName;
				name += " of ???";
			} else {
				name += "??? ";
				name += inventoryItem.baseName;
				if (inventoryItem.modifiers[1].name.Length > 0) {
					name += " " + inventoryItem.modifiers[1].name;
				}
			}
			nameLabel.text = name;
		}
	}

    /// <summary>
    /// Sold items always get the border; common, poor, or unidentified-without-research items
    /// get none.
    /// </summary>
    protected override string GetBorderSprite() {
	    if (Sold) {
		    return "border10";
	    }

	    if (inventoryItem.actualQuality == ItemQuality.common || inventoryItem.actualQuality == ItemQuality.poor || (inventoryItem.unidentified && !TechTree.local.parahistoricEval.achieved)) {
			return string.Empty;
		}

		return "border10";
	}
}
