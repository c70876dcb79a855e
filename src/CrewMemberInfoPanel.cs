/*
 * Shows one crew member's level, health, XP and morale, plus an item button for each equipment
 * slot. Start creates the four slot buttons and a shared item info window, then hides the panel.
 * SetInfo binds a character's crew member and fills the slots, and Update redraws the numbers and
 * bars every frame from that member's stats. Hovering a slot button shows or hides the info window
 * through ShowInventoryItem.
 */
using System;
using UnityEngine;

public class CrewMemberInfoPanel : MonoBehaviour
{
	/// <summary>
	/// Null until SetInfo runs; Update does nothing while it is null.
	/// </summary>
	private CrewMember member;

	private UIInventoryItem armorItem;

	private UIInventoryItem weaponItem;

	private UIInventoryItem helmetItem;

	private UIInventoryItem toolItem;

	private UIItemInfoWindow itemInfo;

	public CrewMemberPaperdoll paperDoll;

	public UILabel nameLabel;

	public UISprite statusIcon;

	public UILabel levelValue;

	public UILabel healthValue;

	public UILabel xpValue;

	public UILabel moraleValue;

	public UIProgressBar healthBar;

	public UIProgressBar xpBar;

	public UIProgressBar moraleBar;

	public UISprite armourBG;

	public UISprite weaponBG;

	public UISprite helmetBG;

	public UISprite toolBG;

	public GameObject uiRoot;

	public GameObject inventoryItemPrefab;

	public GameObject itemInfoPrefab;

	public CrewMember crewMember
	{
		get
		{
			return this.member;
		}
	}

	private void Start()
	{
		this.armorItem = this.InstantiateItemButton(this.armourBG.gameObject);
		this.weaponItem = this.InstantiateItemButton(this.weaponBG.gameObject);
		this.helmetItem = this.InstantiateItemButton(this.helmetBG.gameObject);
		this.toolItem = this.InstantiateItemButton(this.toolBG.gameObject);
		GameObject itemInfoObject = NGUITools.AddChild(this.uiRoot, this.itemInfoPrefab);
		itemInfoObject.transform.position = new Vector3(0f, 0f, -5f);
		this.itemInfo = itemInfoObject.GetComponent<UIItemInfoWindow>();
		this.itemInfo.is2D = true;
		this.itemInfo.SetIconLayer("UICombat");
		this.itemInfo.Hide();
		this.itemInfo.gameObject.SetActive(false);
		// The panel starts hidden after its slot buttons and info window are built.
		base.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (this.member == null)
		{
			return;
		}
		this.levelValue.text = this.member.stats.level.ToString();
		// N0 rounds to whole numbers with group separators. For example, health 0 of max 120 reads
		// "0/120 (DEAD)".
		this.healthValue.text = string.Concat(new string[]
		{
			this.member.actualStats.health.ToString("N0"),
			"/",
			this.member.actualStats.TotalMaxHealth(false).ToString("N0"),
			(this.member.actualStats.health != 0f) ? string.Empty : " (DEAD)"
		});
		this.healthBar.value = this.member.actualStats.health / this.member.actualStats.TotalMaxHealth(false);
		this.xpValue.text = this.member.stats.experience.ToString() + " / " + this.member.stats.experienceToNextLvl.ToString();
		this.xpBar.value = this.member.stats.experience / this.member.stats.experienceToNextLvl;
		// For example, morale 30 of max 40 reads "75% - (30 / 40)".
		this.moraleValue.text = string.Concat(new object[]
		{
			(100f * this.member.actualStats.morale / this.member.actualStats.TotalMaxMorale()).ToString("N0"),
			"% - (",
			this.member.actualStats.morale,
			" / ",
			this.member.actualStats.TotalMaxMorale(),
			")"
		});
		this.moraleBar.value = this.member.actualStats.morale / this.member.actualStats.TotalMaxMorale();
	}

	public void SetInfo(Character character)
	{
		if (character == null)
		{
			return;
		}
		// A null character is ignored above; the character's crew member is not checked here.
		CrewMember crewMember = character.crewMember;
		this.member = crewMember;
		this.nameLabel.text = "<< " + this.member.name.ToUpper() + " >>";
		this.paperDoll.SetParentCrewMember(this.member);
		// A slot is shown only when its item is non-null and is not that type's empty placeholder.
		// A hidden slot keeps its previously assigned item.
		bool hasArmor = this.member.armor != null && this.member.armor != InventoryArmorItem.empty;
		bool hasWeapon = this.member.weapon != null && this.member.weapon != InventoryWeaponItem.empty;
		bool hasHelmet = this.member.helmet != null && this.member.helmet != InventoryHelmetItem.empty;
		bool hasTool = this.member.tool != null && this.member.tool != InventoryToolItem.empty;
		this.armorItem.gameObject.SetActive(hasArmor);
		this.weaponItem.gameObject.SetActive(hasWeapon);
		this.helmetItem.gameObject.SetActive(hasHelmet);
		this.toolItem.gameObject.SetActive(hasTool);
		if (hasArmor)
		{
			this.armorItem.item = this.member.armor;
		}
		if (hasWeapon)
		{
			this.weaponItem.item = this.member.weapon;
		}
		if (hasHelmet)
		{
			this.helmetItem.item = this.member.helmet;
		}
		if (hasTool)
		{
			this.toolItem.item = this.member.tool;
		}
		// Only the landing party leader shows the star status icon.
		if (character == MonoSingleton<LandingPartyHandler>.instance.leader)
		{
			this.statusIcon.enabled = true;
			this.statusIcon.spriteName = "ACTUAL star";
		}
		else
		{
			this.statusIcon.enabled = false;
		}
	}

	/// <summary>
	/// Creates a slot button under the given background with drag and drop turned off, and routes
	/// its hover to ShowInventoryItem.
	/// </summary>
	private UIInventoryItem InstantiateItemButton(GameObject parent)
	{
		GameObject buttonObject = NGUITools.AddChild(parent, this.inventoryItemPrefab);
		UIInventoryItem itemButton = buttonObject.GetComponent<UIInventoryItem>();
		itemButton.dragDropActivated = false;
		itemButton.ReparentTo(parent.gameObject, true);
		itemButton.OnMouseHover = new UIItem.OnHoverCB(this.ShowInventoryItem);
		return itemButton;
	}

	private void ShowInventoryItem(UIItem item, bool hover)
	{
		// Nothing happens if Start has not yet created the info window.
		if (this.itemInfo == null)
		{
			return;
		}
		if (hover)
		{
			this.itemInfo.gameObject.SetActive(true);
			this.itemInfo.Display();
			this.itemInfo.SetItem(item.item, null);
		}
		else
		{
			this.itemInfo.gameObject.SetActive(false);
			this.itemInfo.Hide();
		}
	}
}
