/*
 * Drives one draggable cell in the landing party grid for a single character. SetCharacter fills
 * the fixed parts, and Update then polls the character every frame to refresh borders, health bar,
 * resurrect marker and task icon. Clicks and hovers go to the combat UI, the active targeting tool
 * or the resurrection popup. Drag-drop moves the cell between UILandingPartyGridSlot objects and
 * keeps the slot's button link and the cell's parent in step. A click on a dead character within
 * 0.5 seconds of the previous click or tap triggers a combat resurrect.
 */
using System;
using UnityEngine;

public class UILandingPartyGridButton : UIDragDropItem
{
	public UISprite background;

	public UIButton backgroundButton;

	public UISprite healthBar;

	public UISprite selectedBorder;

	public UISprite leaderBorder;

	public UISprite aggroBorder;

	public UISprite debuffBorder1;

	public UISprite debuffBorder2;

	public UISprite debuffBorder3;

	public UISprite skullSprite;

	public UILabel nameLabel;

	public UIButton button;

	public GameObject resSprite;

	public UILabel resCountLabel;

	public UIPlayTween resCountTweenPlayer;

	public UISprite actionIcon;

	public GameObject actionIconBG;

	public TweenColor healthBarBlinkTweener;

	/// <summary>
	/// Null until SetCharacter is called; Update skips all work while it is null, while Refresh,
	/// OnClick and OnHover expect it to be set.
	/// </summary>
	private Character character;

	/// <summary>
	/// Set by the position setter and consumed once by Update, which copies myPosition into the
	/// local position.
	/// </summary>
	private bool updatePosition;

	private bool isSetToLeader;

	private bool isDead;

	/// <summary>
	/// Last shown states; Refresh touches the matching sprite only when the live value differs from
	/// these.
	/// </summary>
	private bool hasAggroedEnemies;

	private bool hasHealingBuffs;

	private bool hasAbsorbBuffs;

	private bool hasNegativeDebuffs;

	private Vector3 myPosition;

	private float oldHealth;

	private UILandingPartyGridSlot mySlot;

	private float previousActionTime;

	public Character myCharacter
	{
		get
		{
			return this.character;
		}
	}

	public CrewMember member
	{
		get
		{
			return (!this.character) ? null : this.character.crewMember;
		}
	}

	public Vector3 position
	{
		get
		{
			return this.myPosition;
		}
		set
		{
			this.myPosition = value;
			this.updatePosition = true;
		}
	}

	public UILandingPartyGridSlot slot
	{
		get
		{
			return this.mySlot;
		}
	}

	protected override void Update()
	{
		base.Update();
		if (this.character == null)
		{
			return;
		}
		// The resurrect marker shows only while dead with resurrect possible; the
		// activeInHierarchy checks avoid calling SetActive every frame.
		if (this.character.dead && this.character.IsCombatResurrectPossible())
		{
			if (!this.resSprite.activeInHierarchy)
			{
				NGUITools.SetActive(this.resSprite, true);
			}
		}
		else if (this.resSprite.activeInHierarchy)
		{
			NGUITools.SetActive(this.resSprite, false);
		}
		if (this.updatePosition)
		{
			base.transform.localPosition = this.myPosition;
			this.updatePosition = false;
		}
		this.Refresh();
		this.RefreshActionIcon();
	}

	public void SetCharacter(Character c)
	{
		this.character = c;
		// Names longer than four characters are cut to four, and a trailing space is dropped:
		// "Rookie" becomes "ROOK", and "Jet Ace" becomes "Jet " and then "JET".
		string shortName = this.character.crewMember.name;
		if (shortName.Length > 4)
		{
			shortName = shortName.Substring(0, 4);
			if (shortName[3] == ' ')
			{
				shortName = shortName.Remove(3);
			}
		}
		this.nameLabel.text = shortName.ToUpper();
		this.nameLabel.color = Color.gray;
		this.leaderBorder.enabled = false;
		this.selectedBorder.enabled = false;
		this.skullSprite.enabled = false;
		this.backgroundButton.normalSprite = this.GetClassBackgroundName(this.character.stats.characterClass);
		this.aggroBorder.enabled = false;
		this.debuffBorder1.enabled = false;
		this.debuffBorder2.enabled = false;
		this.debuffBorder3.enabled = false;
		this.Refresh();
		this.RefreshActionIcon();
	}

	private void RefreshActionIcon()
	{
		// The first matching state wins, so a character with a target shows the attack icon even
		// while walking; with no listed state the icon is hidden.
		if (!Singleton<SettingsManager>.instance.ShowTaskIcons || this.character == null || this.character.dead || this.character.incapacitated)
		{
			this.actionIconBG.SetActive(false);
			return;
		}
		this.actionIconBG.SetActive(true);
		if (this.character.target != null)
		{
			this.actionIcon.spriteName = "Action_Symbol attack";
		}
		else if (this.character.usingTool)
		{
			this.actionIcon.spriteName = "Action_Symbol tool";
		}
		else if (this.character.walking)
		{
			this.actionIcon.spriteName = "Action_Symbol move";
		}
		else if (this.character.HoldingPosition())
		{
			this.actionIcon.spriteName = "Action_Symbol hold";
		}
		else
		{
			this.actionIconBG.SetActive(false);
		}
	}

	public void Refresh()
	{
		// Does nothing until the character has actualStatics, so borders and health bar keep their
		// previous state.
		if (this.character.actualStatics == null)
		{
			return;
		}
		bool isLeader = this.character == MonoSingleton<LandingPartyHandler>.instance.leader;
		bool dead = this.character.dead;
		bool aggroed = this.character.aggroedEntities != 0;
		bool healingBuffs = this.character.actualStatics.HasHealingBuffs();
		bool absorbBuffs = this.character.actualStatics.HasShieldBuffs();
		bool negativeDebuffs = this.character.actualStatics.HasNegativeDebuffs();
		float health = this.character.actualStatics.health;
		this.leaderBorder.enabled = false;
		this.selectedBorder.enabled = MonoSingleton<LandingPartyHandler>.instance.party.IsSelected(this.character);
		if (MonoSingleton<CombatUI>.instance.selectedCharacter == this.character)
		{
			this.selectedBorder.spriteName = "Selected_Active";
		}
		else
		{
			this.selectedBorder.spriteName = "Selected";
		}
		if (aggroed != this.hasAggroedEnemies)
		{
			this.aggroBorder.enabled = aggroed;
			this.hasAggroedEnemies = aggroed;
		}
		if (healingBuffs != this.hasHealingBuffs)
		{
			this.debuffBorder1.enabled = healingBuffs;
			this.hasHealingBuffs = healingBuffs;
		}
		if (absorbBuffs != this.hasAbsorbBuffs)
		{
			this.debuffBorder3.enabled = absorbBuffs;
			this.hasAbsorbBuffs = absorbBuffs;
		}
		if (negativeDebuffs != this.hasNegativeDebuffs)
		{
			this.debuffBorder2.enabled = negativeDebuffs;
			this.hasNegativeDebuffs = negativeDebuffs;
		}
		if (dead != this.isDead)
		{
			this.skullSprite.enabled = dead;
			this.isDead = dead;
		}
		// The bar shows the missing part: 30 of 120 health gives ratio 0.25 and fillAmount 0.75.
		// At full health the bar is hidden.
		float healthRatio = health / this.character.actualStatics.TotalMaxHealth(false);
		if (health != this.oldHealth)
		{
			bool belowFull = healthRatio < 1f;
			if (belowFull != this.healthBar.enabled)
			{
				this.healthBar.enabled = belowFull;
			}
			if (belowFull)
			{
				this.healthBar.fillAmount = 1f - healthRatio;
				this.oldHealth = health;
			}
		}
		// Blinks while alive and under the warning ratio; otherwise the tween is put back to its
		// starting value before being stopped.
		if (!dead && healthRatio < Singleton<SettingsManager>.instance.LowHPWarningLimit)
		{
			this.healthBarBlinkTweener.enabled = true;
		}
		else
		{
			this.healthBarBlinkTweener.ResetToBeginning();
			this.healthBarBlinkTweener.enabled = false;
		}
	}

	private void OnClick()
	{
		// In targeting mode the click uses the active tool or ability on this character's room and
		// position, whoever owns the character. The character is the hovered entity only during
		// that call.
		if (LandingPartyControlUI.instance.targetingTool)
		{
			MonoSingleton<CombatUI>.instance.SetHoveredEntity(this.character);
			LandingPartyControlUI.instance.OnUseToolOrAbility(this.character.currentRoom, this.character.transform.position);
			MonoSingleton<CombatUI>.instance.SetHoveredEntity(null);
			return;
		}
		if (!this.character.IsOwnedByLocalPlayer())
		{
			return;
		}
		// Example: a click at 10.0 s stores previousActionTime, and a second click at 10.3 s gives
		// 0.3 < 0.5, so the resurrect fires. Living characters that are not cloning go to the
		// combat UI, and a right mouse release goes to the right-click handler.
		if (this.character.dead && this.character.IsCombatResurrectPossible() && this.WasDoubleTapped())
		{
			this.character.ActivateCombatResurrect();
		}
		else if (!this.character.processingCloning && !this.character.dead)
		{
			if (Input.GetMouseButtonUp(1))
			{
				MonoSingleton<CombatUI>.instance.OnRightClickCrewMemberButton(this);
			}
			else
			{
				MonoSingleton<CombatUI>.instance.OnClickCrewMemberButton(this);
			}
		}
		this.previousActionTime = Time.time;
	}

	public void OnHover(bool hovered)
	{
		if (this.character.HealthBar != null)
		{
			this.character.HealthBar.SetHovered(hovered);
		}
		if (hovered)
		{
			this.character.SetOutlineValues(GameEntity.OutlineValuesType.Hovered);
			this.character.ToggleOutline(true);
		}
		else if (this.character.selected)
		{
			if (MonoSingleton<CombatUI>.instance.selectedCharacter == this.character)
			{
				this.character.SetOutlineValues(GameEntity.OutlineValuesType.SelectedSkillbar);
			}
			else
			{
				this.character.SetOutlineValues(GameEntity.OutlineValuesType.Selected);
			}
			this.character.ToggleOutline(true);
		}
		else
		{
			this.character.ToggleOutline(false);
		}
		if (LandingPartyControlUI.instance.targetingTool)
		{
			ToolUsageHandler usage = LandingPartyControlUI.instance.usage;
			CursorType type;
			// The hover cursor shows when the usage needs no target and is not a character
			// ability, or when this cell is hovered and its character is a valid target for the
			// usage's parent.
			if ((!usage.targetNeeded && !(usage is CharacterAbilityHandler)) || (hovered && usage.targetNeeded && usage.CanBeUsedOn(usage.parent, this.character)))
			{
				type = usage.hoverCursor;
			}
			else
			{
				type = usage.defaultCursor;
			}
			MonoSingletonMultiScene<CursorManager>.instance.SetCursor(type);
			return;
		}
		if (!this.character.IsOwnedByLocalPlayer())
		{
			return;
		}
		// Only characters owned by the local player show the resurrection popup; any other hover
		// change hides it.
		if (hovered && this.character.dead && this.character.IsCombatResurrectPossible())
		{
			MessageDisplay.instance.ShowResurrectionPopup(this);
		}
		else
		{
			MessageDisplay.instance.HideResurrectionPopup();
		}
	}

	public void SetToggled(bool toggle)
	{
		if (toggle)
		{
			this.selectedBorder.spriteName = ((!this.isSetToLeader) ? "Selected" : "Selected leader");
			this.nameLabel.color = Color.white;
		}
		else
		{
			this.nameLabel.color = Color.gray;
		}
		this.selectedBorder.enabled = toggle;
	}

	private string GetClassBackgroundName(CharacterClass charClass)
	{
		CharacterClass characterClass = charClass;
		switch (characterClass)
		{
		case CharacterClass.engineer:
			return "Engineer";
		case CharacterClass.marine:
			return "Marine";
		case CharacterClass.medic:
			return "Medic";
		case CharacterClass.scout:
			return "Scout";
		case CharacterClass.vanguard:
			return "Vanguard";
		default:
			return "No Class";
		}
	}

	public void SetSlot(UILandingPartyGridSlot slot)
	{
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && TutorialManager.instance.hasHeardAboutCrewPosition)
		{
			TutorialManager.instance.hasChangedCrewPosition = true;
		}
		// Reparents the cell into the slot, snaps it to the slot's origin and links the slot back
		// to this cell. The previous slot's link is left alone, so callers must clear or overwrite
		// it.
		base.transform.parent = slot.transform;
		base.transform.localPosition = Vector3.zero;
		this.myPosition = Vector3.zero;
		this.mySlot = slot;
		this.mySlot.button = this;
	}

	protected override void OnDragStart()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && !this.myCharacter.IsOwnedByLocalPlayer())
		{
			return;
		}
		base.OnDragStart();
	}

	protected override void OnDragDropStart()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && !this.myCharacter.IsOwnedByLocalPlayer())
		{
			return;
		}
		// Cells can't be dragged while the formation is broken, nor in multiplayer when another
		// player owns the character.
		if (this.character.formation.actuallyBrokenFormation)
		{
			return;
		}
		base.OnDragDropStart();
		// Stores the current local position through the setter, which also flags Update to apply
		// it.
		this.position = base.transform.localPosition;
	}

	protected override void OnDragDropRelease(GameObject surfObj)
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && !this.myCharacter.IsOwnedByLocalPlayer())
		{
			return;
		}
		if (this.myCharacter.formation.actuallyBrokenFormation)
		{
			return;
		}
		base.OnDragDropRelease(surfObj);
		if (surfObj != null)
		{
			UILandingPartyGridButton targetButton = surfObj.GetComponent<UILandingPartyGridButton>();
			UILandingPartyGridSlot targetSlot = surfObj.GetComponent<UILandingPartyGridSlot>();
			if (targetButton != null && targetButton.character.IsOwnedByLocalPlayer())
			{
				// The target's slot is read before the swap because SetSlot changes
				// targetButton.slot. Both SetSlot calls overwrite the links, so each slot ends up
				// pointing at its new cell.
				UILandingPartyGridSlot buttonSlot = targetButton.slot;
				if (buttonSlot.button != null)
				{
					targetButton.SetSlot(this.mySlot);
					this.SetSlot(buttonSlot);
				}
				else
				{
					this.SetSlot(this.mySlot);
				}
				MonoSingleton<LandingPartyGrid>.instance.UpdateCrewSelection();
				return;
			}
			// A drop on an empty slot of the local player clears the old slot's link first; any
			// other drop returns the cell to its own slot. Every path ends with
			// UpdateCrewSelection.
			if (targetSlot != null && targetSlot.localPlayer)
			{
				this.mySlot.button = null;
				this.SetSlot(targetSlot);
				MonoSingleton<LandingPartyGrid>.instance.UpdateCrewSelection();
				return;
			}
		}
		this.SetSlot(this.mySlot);
		MonoSingleton<LandingPartyGrid>.instance.UpdateCrewSelection();
	}

	public void OnTap()
	{
		this.previousActionTime = Time.time;
	}

	/// <summary>
	/// Compares against the last click or OnTap, so a second press within 0.5 seconds counts.
	/// </summary>
	public bool WasDoubleTapped()
	{
		return Time.time - this.previousActionTime < 0.5f;
	}
}
