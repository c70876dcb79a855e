/*
 * Drives the bottom combat HUD for the selected landing-party character, showing their bars,
 * equipment, stats and control buttons, plus details of that character's current target. Which
 * target sections appear depends on what has been researched in the tech tree. SetCharacter swaps
 * the character, fills the fields that rarely change, and then slides the panel in, or slides it
 * out when given null. While the object is active with a character, Update calls UpdateInfo every
 * frame. UpdateInfo refreshes the values, reacts to death, level-up and target changes, and
 * refreshes the target through SetTargetEntity and UpdateTargetInfo. On narrow screens,
 * OnMovePanelLeft and OnMovePanelRight switch between the character half and the enemy half.
 */
using System;
using UnityEngine;

public class CombatPanel : MonoBehaviour
{
	/// <summary>
	/// Distance the slide tween travels. Start uses this value as a literal 102, and uses 51 (half
	/// of it) for the hidden start position.
	/// </summary>
	public const float panelHeight = 102f;

	/// <summary>
	/// NGUI colour tags in [RRGGBB] form: text after a tag is drawn in that colour until the next
	/// tag.
	/// </summary>
	private const string blue = "[0090DA]";

	private const string green = "[56C25B]";

	private const string orange = "[FF7300]";

	private const string white = "[FFFFFF]";

	private const string mouseButton = "[22FF22]";

	/// <summary>
	/// Set in Awake, so instance is null until this component has woken, and the last instance to
	/// wake replaces any earlier one.
	/// </summary>
	private static CombatPanel myInstance;

	public StatusEffectIconPopup popup;

	public GameObject inventoryItemPrefab;

	public GameObject itemInfoPrefab;

	public GameObject statusEffectIconPrefab;

	public Shader spriteDefaultShader;

	public UIWidget characterPanel;

	public UIWidget enemyPanel;

	public UIWidget enemyAdditionalPanel;

	public SimpleTooltip tooltip;

	public CrewMemberPaperdoll paperDoll;

	public UILabel nameLabel;

	public UILabel levelValue;

	public UISprite armourBG;

	public UISprite weaponBG;

	public UISprite helmetBG;

	public UISprite toolBG;

	public UIProgressBar healthBar;

	public UIProgressBar xpBar;

	public UIProgressBar moraleBar;

	public UILabel healthValue;

	public UILabel xpValue;

	public UILabel moraleValue;

	public UIWidget statusEffectWidget;

	public UILabel dpsLabel;

	public UILabel damageLabel;

	public UILabel mitigationLabel;

	public UILabel aiTaskLabel;

	public UILabel hitChanceLabel;

	public UILabel critChanceLabel;

	public UILabel dodgeChanceLabel;

	public SpriteRenderer enemySprite;

	public UILabel enemyNameLabel;

	public UIProgressBar enemyHealthBar;

	public UILabel enemyHealthValue;

	public UILabel enemyAITaskLabel;

	public UILabel enemyAITaskParent;

	public UIWidget enemyStatsWidget;

	public UILabel enemyDPSLabel;

	public UILabel enemyHitChanceLabel;

	public UIWidget enemyBaseStatsWidget;

	public UIWidget enemyStatusEffectWidget;

	public UILabel enemyStrengthLabel;

	public UILabel enemyAgilityLabel;

	public UILabel enemySpeedLabel;

	public UILabel enemyStaminaLabel;

	public UILabel enemyWillpowerLabel;

	public UILabel enemyIntelligenceLabel;

	public UIButton movePanelLeftButton;

	public UIButton movePanelRightButton;

	public TweenPosition tweenPosition;

	public UIPlayTween tweenPlayer;

	public UICombatControlButton moveButton;

	public UICombatControlButton attackButton;

	public UICombatControlButton toolButton;

	public UICombatControlButton healButton;

	public UICombatControlButton holdPosButton;

	public UILabel healButtonCounter;

	public UILabel toolButtonCooldown;

	public UICooldownSector toolButtonSector;

	/// <summary>
	/// Changed only by OnMovePanelLeft and OnMovePanelRight, which do nothing outside legacy mode,
	/// so on wide screens this flag stays false.
	/// </summary>
	private bool panelIsToTheLeft;

	/// <summary>
	/// Set in Start when the DPI-adjusted screen width is below 1500; this enables the left and
	/// right panel switching.
	/// </summary>
	private bool legacyResolutionMode;

	/// <summary>
	/// True only in the 1150–1499 width band, where the basic enemy panel fits next to the
	/// character panel.
	/// </summary>
	private bool canShowBasicEnemyInfo;

	private UIInventoryItem armorItem;

	private UIInventoryItem weaponItem;

	private UIInventoryItem helmetItem;

	private UIInventoryItem toolItem;

	private Character currentCharacter;

	/// <summary>
	/// Cached copies of the level, death state and active-tool state, so UpdateInfo can detect
	/// changes and rewrite labels and button states only when they differ.
	/// </summary>
	private int currentLevel;

	private bool currentCharacterDead;

	private bool currentCharacterHasActiveTool;

	/// <summary>
	/// Mirrors currentCharacter.target, cast to GameEntity by SetTargetEntity.
	/// </summary>
	private GameEntity targetEntity;

	private UIItemInfoWindow itemInfo;

	/// <summary>
	/// isVisible and isMoving are updated around the slide tween: SetCharacter sets isMoving when
	/// it plays the tween, and OnPanelMovementEnd clears it and recomputes isVisible.
	/// </summary>
	private bool isVisible;

	private bool isMoving;

	public Camera uiCamera;

	public static CombatPanel instance
	{
		get
		{
			return myInstance;
		}
	}

	public Character character
	{
		get
		{
			return currentCharacter;
		}
	}

	public GameEntity target
	{
		get
		{
			return targetEntity;
		}
	}

	public bool visible
	{
		get
		{
			return isVisible;
		}
	}

	public bool moving
	{
		get
		{
			return isMoving;
		}
	}

	private void Awake()
	{
		myInstance = this;
	}

	private void Start()
	{
		// The panel starts inactive and is only activated by SetCharacter.
		base.gameObject.SetActive(false);
		// Each equipment slot gets an item button parented under its background sprite;
		// SetCharacter later assigns the items to these buttons.
		armorItem = InstantiateItemButton(armourBG.gameObject);
		weaponItem = InstantiateItemButton(weaponBG.gameObject);
		helmetItem = InstantiateItemButton(helmetBG.gameObject);
		toolItem = InstantiateItemButton(toolBG.gameObject);
		moveButton.SetTooltipText("[22FF22]LEFT CLICK[FFFFFF] - Toggle movement in formation (affects selected character)", tooltip);
		attackButton.SetTooltipText("[22FF22]LEFT CLICK[FFFFFF] - The entire landing party attacks the target of the selected character", tooltip);
		toolButton.SetTooltipText("[22FF22]LEFT CLICK[FFFFFF] - Toggle automatic tool usage (affects selected character)", tooltip);
		healButton.SetTooltipText("[22FF22]LEFT CLICK[FFFFFF] - Heals the landing party to full health in 10s. Only usable out of combat.", tooltip);
		holdPosButton.SetTooltipText("[22FF22]LEFT CLICK[FFFFFF] - Hold current position", tooltip);
		healButton.isEnabled = false;
		// These research checks run once here, so research completed later does not show these
		// enemy sections until the panel starts again.
		NGUITools.SetActive(enemyAITaskParent.gameObject, TechTree.local.cultBehavModel.achieved);
		NGUITools.SetActive(enemyBaseStatsWidget.gameObject, TechTree.local.astrobioanatomy.achieved);
		NGUITools.SetActive(enemyStatsWidget.gameObject, TechTree.local.evoGameTheory.achieved);
		// Screen.height / 2 is integer division. For example, a height of 1080 gives y = -540 - 51
		// = -591, and the tween below ends 102 higher, at -489.
		base.gameObject.transform.localPosition = new Vector3(0f, -UnityEngine.Screen.height / 2 - 51f);
		tweenPosition.from = base.gameObject.transform.localPosition;
		tweenPosition.to = new Vector3(tweenPosition.from.x, tweenPosition.from.y + 102f);
		// The item info window is placed under the object named "UI Root" instead of this panel,
		// stays hidden, and is shown only on hover by ShowInventoryItem.
		GameObject itemInfoObject = NGUITools.AddChild(GameObject.Find("UI Root"), itemInfoPrefab);
		itemInfoObject.transform.position = new Vector3(0f, 0f, -5f);
		itemInfo = itemInfoObject.GetComponent<UIItemInfoWindow>();
		itemInfo.Hide();
		itemInfo.is2D = true;
		itemInfo.SetIconLayer("UICombat");
		itemInfo.gameObject.SetActive(false);
		OnLandingPartyUseMedkit();
		// Example: a width of 1600 hides both switch buttons; 1280 gives legacy mode with basic
		// enemy info; 1000 gives legacy mode with the enemy panel hidden while the character half
		// is shown.
		if (NGUIMath.AdjustByDPI(UnityEngine.Screen.width) >= 1500)
		{
			NGUITools.SetActive(movePanelLeftButton.gameObject, false);
			NGUITools.SetActive(movePanelRightButton.gameObject, false);
		}
		else
		{
			legacyResolutionMode = true;
			if (NGUIMath.AdjustByDPI(UnityEngine.Screen.width) >= 1150)
			{
				canShowBasicEnemyInfo = true;
				// In this width band, the right-switch sprite is re-anchored to fixed pixel
				// offsets.
				UISprite component = movePanelRightButton.GetComponent<UISprite>();
				if (component != null)
				{
					component.leftAnchor.absolute = -145;
					component.rightAnchor.absolute = -91;
				}
			}
			// Legacy layouts start on the character half.
			OnMovePanelLeft();
		}
	}

	private void Update()
	{
		// Skips work while the panel is hidden or has no character; UpdateInfo dereferences
		// currentCharacter without a null check.
		if (base.gameObject.activeSelf && currentCharacter != null)
		{
			UpdateInfo();
		}
	}

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Selecting the same character again does nothing, so the buttons and labels are not reset.
	/// </summary>
	public void SetCharacter(Character character)
	{
		if (!(currentCharacter == character))
		{
			LandingPartyControlUI.instance.ResetControlMode();
			if (currentCharacter != null)
			{
				// Only the shown character's and target's status icons are kept on, so the old
				// ones are switched off before the swap.
				currentCharacter.ToggleStatusEffectIcons(false);
			}
			if (targetEntity != null)
			{
				targetEntity.ToggleStatusEffectIcons(false);
			}
			// Every switch starts from the character half of a legacy layout.
			if (!panelIsToTheLeft)
			{
				OnMovePanelLeft();
			}
			// Deselecting plays the tween in reverse. The object stays active until
			// OnPanelMovementEnd sees no character and deactivates it.
			if (character == null)
			{
				if (targetEntity != null)
				{
					NGUITools.SetActive(enemyPanel.gameObject, false);
				}
				currentCharacter = null;
				targetEntity = null;
				tweenPlayer.Play(false);
				isMoving = true;
				return;
			}
			currentCharacter = character;
			currentCharacter.ToggleStatusEffectIcons(true);
			nameLabel.text = "[0090DA]" + character.characterName.ToUpper() + " - LEVEL [56C25B]" + character.stats.level;
			paperDoll.SetParentCrewMember(character.crewMember);
			paperDoll.ApplyTextures();
			CrewMember crewMember = character.crewMember;
			// A slot counts as filled only when it is neither null nor its type's shared empty
			// item; empty slots are given that empty item so the button still has an item to show.
			bool hasArmor = crewMember.armor != null && crewMember.armor != InventoryArmorItem.empty;
			bool hasWeapon = crewMember.weapon != null && crewMember.weapon != InventoryWeaponItem.empty;
			bool hasHelmet = crewMember.helmet != null && crewMember.helmet != InventoryHelmetItem.empty;
			bool hasTool = crewMember.tool != null && crewMember.tool != InventoryToolItem.empty;
			bool hasSecondaryWeapon = crewMember.secondaryWeapon != null && crewMember.secondaryWeapon != InventoryWeaponItem.empty;
			armorItem.item = (hasArmor ? crewMember.armor : InventoryArmorItem.empty);
			weaponItem.item = (hasWeapon ? crewMember.weapon : InventoryWeaponItem.empty);
			helmetItem.item = (hasHelmet ? crewMember.helmet : InventoryHelmetItem.empty);
			// The fourth slot shows the tool first, then the secondary weapon, and otherwise an
			// empty tool.
			if (hasTool)
			{
				toolItem.item = crewMember.tool;
			}
			else if (hasSecondaryWeapon)
			{
				toolItem.item = crewMember.secondaryWeapon;
			}
			else
			{
				toolItem.item = InventoryToolItem.empty;
			}
			currentCharacterDead = character.dead;
			// Only a non-passive tool counts as active; passive tools leave the tool button and
			// its cooldown label off.
			currentCharacterHasActiveTool = (character.tool != null && !character.tool.passive);
			currentLevel = character.stats.level;
			moveButton.isEnabled = !currentCharacterDead;
			attackButton.isEnabled = !currentCharacterDead;
			toolButton.isEnabled = (!currentCharacterDead && currentCharacterHasActiveTool);
			toolButtonCooldown.enabled = (!currentCharacterDead && currentCharacterHasActiveTool);
			moveButton.toggled = !character.formation.broken;
			attackButton.toggled = currentCharacter.attackingOtherTarget;
			// The tool button is shown toggled only when the tool is active, the character is set
			// to use it automatically, and the tool itself allows automatic use.
			toolButton.toggled = (currentCharacterHasActiveTool && character.usingToolAutomatically && character.tool.useAutomatically);
			holdPosButton.toggled = !currentCharacterDead && currentCharacter.GetState(Entity.State.holdPosition);
			UpdateInfo();
			// UpdateInfo runs first, and then the target is set and refreshed, so both halves are
			// filled before the panel is shown.
			SetTargetEntity(character.target);
			UpdateTargetInfo();
			NGUITools.SetActive(base.gameObject, true);
			// The slide-in plays only when the panel is not already visible; switching between two
			// characters leaves it in place.
			if (!isVisible)
			{
				tweenPlayer.Play(true);
				isMoving = true;
			}
		}
	}

	private void UpdateInfo()
	{
		// Each bar takes the current value over its maximum. For example, health 45 of 60 sets the
		// bar to 0.75.
		healthBar.value = currentCharacter.actualStatics.health / currentCharacter.actualStatics.TotalMaxHealth(false);
		moraleBar.value = currentCharacter.actualStatics.morale / currentCharacter.actualStatics.TotalMaxMorale();
		xpBar.value = currentCharacter.stats.experience / currentCharacter.stats.experienceToNextLvl;
		healthValue.text = ((!currentCharacter.dead) ? ("[56C25B]" + currentCharacter.actualStatics.health.ToString("N0") + "[0090DA] / [56C25B]" + currentCharacter.actualStatics.TotalMaxHealth(false).ToString("N0")) : "[56C25B]DEAD");
		moraleValue.text = "[56C25B]" + currentCharacter.actualStatics.morale.ToString("N0") + "[0090DA] / [56C25B]" + currentCharacter.actualStatics.TotalMaxMorale().ToString("N0");
		xpValue.text = "[56C25B]" + currentCharacter.stats.experience.ToString("N0") + "[0090DA] / [56C25B]" + currentCharacter.stats.experienceToNextLvl.ToString("N0");
		int level = currentCharacter.stats.level;
		InventoryWeaponItem inventoryWeaponItem = currentCharacter.weapon.actualStats;
		InventoryWeaponItem inventoryWeaponItem2 = (currentCharacter.secondaryWeapon != null) ? currentCharacter.secondaryWeapon.actualStats : null;
		// Adds the minimum and maximum of each weapon. For example, a primary weapon at 10–20 and
		// a secondary at 5–8 shows 10 + 20 + 5 + 8 = 43.
		float damage = currentCharacter.actualStatics.TotalMinDmg(inventoryWeaponItem) + currentCharacter.actualStatics.TotalMaxDmg(inventoryWeaponItem) + ((inventoryWeaponItem2 != null) ? (currentCharacter.actualStatics.TotalMinDmg(inventoryWeaponItem2) + currentCharacter.actualStatics.TotalMaxDmg(inventoryWeaponItem2)) : 0f);
		float fireDamage = currentCharacter.actualStatics.TotalFireDmg(inventoryWeaponItem) + ((inventoryWeaponItem2 != null) ? currentCharacter.actualStatics.TotalFireDmg(inventoryWeaponItem2) : 0f);
		float corrosionDamage = currentCharacter.actualStatics.TotalCorrDmg(inventoryWeaponItem) + ((inventoryWeaponItem2 != null) ? currentCharacter.actualStatics.TotalCorrDmg(inventoryWeaponItem2) : 0f);
		float radiationDamage = currentCharacter.actualStatics.TotalRadDmg(inventoryWeaponItem) + ((inventoryWeaponItem2 != null) ? currentCharacter.actualStatics.TotalRadDmg(inventoryWeaponItem2) : 0f);
		// The mitigation methods return fractions, which are scaled to percent; 0.25 shows as 25.
		float armorMitigation = 100f * currentCharacter.actualStatics.ArmorDamageMitigation(level);
		float fireMitigation = 100f * currentCharacter.actualStatics.FireResistanceDamageMitigation(level);
		float corrosionMitigation = 100f * currentCharacter.actualStatics.CorrosionResistanceDamageMitigation(level);
		float radiationMitigation = 100f * currentCharacter.actualStatics.RadiationResistanceDamageMitigation(level);
		dpsLabel.text = "[56C25B]" + character.damagePerSecond.ToString("N1");
		damageLabel.text = "[56C25B]" + damage.ToString("N0") + "[0090DA] / [ffa000]" + fireDamage.ToString("N0") + "[0090DA] / [40d000]" + corrosionDamage.ToString("N0") + "[0090DA] / [0090ff]" + radiationDamage.ToString("N0");
		mitigationLabel.text = "[56C25B]" + armorMitigation.ToString("N0") + "[0090DA] / [ffa000]" + fireMitigation.ToString("N0") + "[0090DA] / [40d000]" + corrosionMitigation.ToString("N0") + "[0090DA] / [0090ff]" + radiationMitigation.ToString("N0");
		// Shows IDLE when the AI has no active task; otherwise it shows the description of the
		// previously executed task.
		aiTaskLabel.text = "[56C25B]" + ((!currentCharacter.ai.activeTask) ? "IDLE" : currentCharacter.ai.previouslyExecutedTask.GetDescription().ToUpper());
		// The second value after the slash appears only when there is a secondary weapon.
		hitChanceLabel.text = "[56C25B]" + (100f * currentCharacter.actualStatics.ChanceToHit(level, inventoryWeaponItem)).ToString("N1") + "%" + ((inventoryWeaponItem2 != null) ? ("[0090DA] / [56C25B]" + (100f * currentCharacter.actualStatics.ChanceToHit(level, inventoryWeaponItem2)).ToString("N1") + "%") : string.Empty);
		critChanceLabel.text = "[56C25B]" + (100f * currentCharacter.actualStatics.TotalCritChance(inventoryWeaponItem)).ToString("N1") + "%" + ((inventoryWeaponItem2 != null) ? ("[0090DA] / [56C25B]" + (100f * currentCharacter.actualStatics.TotalCritChance(inventoryWeaponItem2)).ToString("N1") + "%") : string.Empty);
		dodgeChanceLabel.text = "[56C25B]" + (100f * currentCharacter.actualStatics.DodgeChance()).ToString("N1") + "%" + ((inventoryWeaponItem2 != null) ? ("[0090DA] / [56C25B]" + (100f * currentCharacter.actualStatics.DodgeChance()).ToString("N1") + "%") : string.Empty);
		ToolUsageHandler toolUsageHandler = currentCharacter.tool;
		if (toolUsageHandler != null)
		{
			bool inCooldown = toolUsageHandler.IsInCooldown();
			// The cooldown label is switched on only while the tool is cooling down, and its
			// enabled flag is written only when it changes.
			if (toolButtonCooldown.enabled != inCooldown)
			{
				toolButtonCooldown.enabled = inCooldown;
			}
			if (inCooldown)
			{
				toolButtonCooldown.text = Utils.FormatDuration(toolUsageHandler.cooldownLeft);
			}
		}
		// A change in death state between frames re-enables or disables the control buttons. The
		// cooldown label is left to the tool branch above.
		if (currentCharacter.dead != currentCharacterDead)
		{
			currentCharacterDead = currentCharacter.dead;
			moveButton.isEnabled = !currentCharacterDead;
			attackButton.isEnabled = !currentCharacterDead;
			toolButton.isEnabled = (!currentCharacterDead && currentCharacterHasActiveTool);
		}
		if (currentLevel != character.stats.level)
		{
			currentLevel = character.stats.level;
			nameLabel.text = "[0090DA]" + currentCharacter.characterName.ToUpper() + " - LEVEL [56C25B]" + currentCharacter.stats.level;
		}
		if (attackButton.toggled != currentCharacter.attackingOtherTarget)
		{
			attackButton.toggled = currentCharacter.attackingOtherTarget;
		}
		// The target is compared every frame, so a target change made elsewhere shows up on the
		// next update.
		if (targetEntity != currentCharacter.target)
		{
			SetTargetEntity(currentCharacter.target);
		}
		if (targetEntity != null)
		{
			UpdateTargetInfo();
		}
	}

	/// <summary>
	/// The target is read from currentCharacter.target, so currentCharacter must be set, and the
	/// target must be a GameEntity or null for the cast to succeed.
	/// </summary>
	private void SetTargetEntity(Entity entity)
	{
		if (targetEntity != currentCharacter.target)
		{
			if (targetEntity != null)
			{
				targetEntity.ToggleStatusEffectIcons(false);
			}
			targetEntity = (GameEntity)currentCharacter.target;
		}
		if (targetEntity != null)
		{
			if (targetEntity != null)
			{
				targetEntity.ToggleStatusEffectIcons(true);
			}
			NGUITools.SetActive(enemyPanel.gameObject, true);
			enemySprite.sprite = targetEntity.sprite;
			// Name, modifier list and level. For example: "GRUB (ARMORED) - LEVEL 4".
			enemyNameLabel.text = "[FF7300]" + targetEntity.stats.entityName.ToUpper() + GetEnemyModifierString(targetEntity as Enemy) + " - LEVEL [56C25B]" + targetEntity.stats.level;
			// The six base attributes are written only when their research is done; otherwise the
			// labels keep their old text.
			if (TechTree.local.astrobioanatomy.achieved)
			{
				enemyStrengthLabel.text = targetEntity.actualStatics.ActualStrength().ToString("N0");
				enemyAgilityLabel.text = targetEntity.actualStatics.ActualAgility().ToString("N0");
				enemySpeedLabel.text = targetEntity.actualStatics.ActualSpeed().ToString("N0");
				enemyStaminaLabel.text = targetEntity.actualStatics.ActualStamina().ToString("N0");
				enemyWillpowerLabel.text = targetEntity.actualStatics.ActualWillpower().ToString("N0");
				enemyIntelligenceLabel.text = targetEntity.actualStatics.ActualIntelligence().ToString("N0");
			}
			// Reapplies the current layout so that the right-switch button reflects that a target
			// now exists.
			if (panelIsToTheLeft)
			{
				OnMovePanelLeft();
			}
			else
			{
				OnMovePanelRight();
			}
		}
		else
		{
			// Without a target, the panel returns to the left layout and then hides the enemy
			// panel, which overrides OnMovePanelLeft showing it in the middle width band.
			OnMovePanelLeft();
			NGUITools.SetActive(enemyPanel.gameObject, false);
		}
	}

	/// <summary>
	/// Returns an empty string for a null enemy, a GameEntity that is not an Enemy, or an enemy
	/// with no modifiers. Two modifiers "fast" and "big" give " (FAST, BIG) ".
	/// </summary>
	private string GetEnemyModifierString(Enemy enemy)
	{
		if (enemy == null || enemy.modifiers.Count == 0)
		{
			return string.Empty;
		}
		string modifierText = " (";
		bool isFirst = true;
		foreach (EnemyModifier modifier in enemy.modifiers)
		{
			if (!isFirst)
			{
				modifierText += ", ";
			}
			modifierText += modifier.name.ToUpper();
			isFirst = false;
		}
		modifierText += ") ";
		return modifierText;
	}

	private void UpdateTargetInfo()
	{
		// Skips the refresh when there is no target or the target has no stats yet.
		if (targetEntity == null || targetEntity.actualStatics == null)
		{
			return;
		}
		// For example, health 30 of 120 gives 0.25. Without xenotaxo research the label shows
		// "25%"; with it, the label shows "30 / 120".
		float healthFraction = targetEntity.actualStatics.health / targetEntity.actualStatics.TotalMaxHealth(false);
		enemyHealthBar.value = healthFraction;
		if (TechTree.local.xenotaxo.achieved)
		{
			enemyHealthValue.text = (targetEntity.dead ? "DEAD" : (targetEntity.actualStatics.health.ToString("N0") + " / " + targetEntity.actualStatics.TotalMaxHealth(false).ToString("N0")));
		}
		else
		{
			enemyHealthValue.text = (targetEntity.dead ? "DEAD" : (100f * healthFraction).ToString("N0") + "%");
		}
		// Each block below runs only when its research is done, so locked labels keep their last
		// text.
		if (TechTree.local.evoGameTheory.achieved)
		{
			enemyDPSLabel.text = targetEntity.damagePerSecond.ToString("N1");
			enemyHitChanceLabel.text = (100f * targetEntity.actualStatics.ChanceToHit(targetEntity.stats.level, targetEntity.weapon.actualStats)).ToString("N1") + "%";
		}
		if (TechTree.local.cultBehavModel.achieved)
		{
			enemyAITaskLabel.text = ((!targetEntity.ai.idle) ? targetEntity.ai.previouslyExecutedTask.GetDescription().ToUpper() : "IDLE");
		}
	}

	private UIInventoryItem InstantiateItemButton(GameObject parent)
	{
		GameObject buttonObject = NGUITools.AddChild(parent, inventoryItemPrefab);
		// The button and its icon are put on the "UICombat" layer, and the icon uses the shared
		// sprite shader and the Foreground sorting layer, so it draws with the combat UI.
		buttonObject.layer = LayerMask.NameToLayer("UICombat");
		UIInventoryItem itemButton = buttonObject.GetComponent<UIInventoryItem>();
		// Drag and drop is turned off, so the slots here only show items; hovering triggers
		// ShowInventoryItem.
		itemButton.dragDropActivated = false;
		itemButton.ReparentTo(parent.gameObject, true);
		itemButton.OnMouseHover = new UIItem.OnHoverCB(ShowInventoryItem);
		itemButton.icon.sortingLayerName = "Foreground";
		itemButton.icon.material.shader = spriteDefaultShader;
		itemButton.icon.gameObject.layer = LayerMask.NameToLayer("UICombat");
		return itemButton;
	}

	private void ShowInventoryItem(UIItem item, bool over)
	{
		// Hover over a slot shows the info window for its item, and leaving the slot hides it; if
		// the window was never created, nothing happens.
		if (!(itemInfo == null))
		{
			if (over)
			{
				itemInfo.gameObject.SetActive(true);
				itemInfo.Display();
				itemInfo.SetItem(item.item, null);
			}
			else
			{
				itemInfo.gameObject.SetActive(false);
				itemInfo.Hide();
			}
		}
	}

	/// <summary>
	/// Reports the animator state hash and normalized time of the first control button whose
	/// particle object is active, checking move, then tool, then attack. It reports 0 and 0 when
	/// none is active.
	/// </summary>
	public void GetControlButtonAnimationState(out int state, out float time)
	{
		state = 0;
		time = 0f;
		if (moveButton.animator.buttonParticleSystem.activeSelf)
		{
			AnimatorStateInfo currentAnimatorStateInfo = moveButton.animator.buttonAnimator.GetCurrentAnimatorStateInfo(0);
			state = currentAnimatorStateInfo.nameHash;
			time = currentAnimatorStateInfo.normalizedTime;
		}
		else if (toolButton.animator.buttonParticleSystem.activeSelf)
		{
			AnimatorStateInfo currentAnimatorStateInfo2 = toolButton.animator.buttonAnimator.GetCurrentAnimatorStateInfo(0);
			state = currentAnimatorStateInfo2.nameHash;
			time = currentAnimatorStateInfo2.normalizedTime;
		}
		else if (attackButton.animator.buttonParticleSystem.activeSelf)
		{
			AnimatorStateInfo currentAnimatorStateInfo3 = attackButton.animator.buttonAnimator.GetCurrentAnimatorStateInfo(0);
			state = currentAnimatorStateInfo3.nameHash;
			time = currentAnimatorStateInfo3.normalizedTime;
		}
	}

	public void OnMovePanelLeft()
	{
		// Only legacy layouts switch halves; on wide screens both halves stay as they are.
		if (legacyResolutionMode)
		{
			panelIsToTheLeft = true;
			NGUITools.SetActive(movePanelLeftButton.gameObject, false);
			// The right-switch button is offered only when there is a target to switch to.
			NGUITools.SetActive(movePanelRightButton.gameObject, targetEntity != null);
			NGUITools.SetActive(characterPanel.gameObject, true);
			if (canShowBasicEnemyInfo)
			{
				NGUITools.SetActive(enemyPanel.gameObject, true);
				NGUITools.SetActive(enemyAdditionalPanel.gameObject, false);
			}
			else
			{
				NGUITools.SetActive(enemyPanel.gameObject, false);
			}
		}
	}

	public void OnMovePanelRight()
	{
		if (legacyResolutionMode)
		{
			panelIsToTheLeft = false;
			NGUITools.SetActive(characterPanel.gameObject, false);
			NGUITools.SetActive(enemyPanel.gameObject, true);
			NGUITools.SetActive(enemyAdditionalPanel.gameObject, true);
			NGUITools.SetActive(movePanelLeftButton.gameObject, true);
			NGUITools.SetActive(movePanelRightButton.gameObject, false);
		}
	}

	/// <summary>
	/// Finishes a slide: after a slide-out with no character, the object is deactivated, and
	/// visibility follows whether a character is now set.
	/// </summary>
	public void OnPanelMovementEnd()
	{
		if (currentCharacter == null)
		{
			NGUITools.SetActive(base.gameObject, false);
		}
		isMoving = false;
		isVisible = (currentCharacter != null);
	}

	public void OnClickMoveButton()
	{
		if (currentCharacter == null)
		{
			return;
		}
	}

	public void OnClickAttackButton()
	{
	}

	public void OnClickToolButton()
	{
		if (!(currentCharacter == null))
		{
			int currentTouchID = UICamera.currentTouchID;
			// NGUI reports the left mouse button as touch ID -1. The toggle works only when the
			// tool allows automatic use, and it writes the new state back to the character.
			if (currentTouchID == -1 && character.tool.useAutomatically)
			{
				toolButton.toggled = !toolButton.toggled;
				currentCharacter.usingToolAutomatically = toolButton.toggled;
			}
		}
	}

	public void OnClickHealButton()
	{
	}

	public void OnClickHoldPositionButton()
	{
		// Left click flips the hold-position state on the character and mirrors it on the button.
		if (UICamera.currentTouchID == -1 && currentCharacter != null)
		{
			bool holdPosition = !currentCharacter.GetState(Entity.State.holdPosition);
			currentCharacter.SetState(Entity.State.holdPosition, holdPosition);
			holdPosButton.toggled = holdPosition;
		}
	}

	private void OnLandingPartyUseMedkit()
	{
	}

	public void OnLandingPartyCombatStateChange(bool enter)
	{
	}
}
