/*
 * Runs the combat-screen HUD. Each frame it reads hotkeys and the scroll wheel to change crew
 * selection and formation, then picks the mouse cursor and hover outlines from whatever is
 * hovered. It also drives the pause label, the game-over text and the area visualizer.
 * OnCursorEnter and OnCursorLeave are the public entry points for hover state, and they cache the
 * hovered object's components so that UpdateCursors and the hovered* properties can read them each
 * frame. While an entity is hovered, a new enter is queued instead of applied, and leaving that
 * entity replays it. Selection goes through SelectCrewMember, which keeps one grid button toggled
 * and syncs the skill bar, camera and outlines. F8 toggles screenshot mode, which is announced
 * through OnScreenshotModeToggle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatUI : MonoSingleton<CombatUI>
{
	/// <summary>
	/// Listeners receive the effective screenshotMode value, which also counts a conversation
	/// awaiting confirmation, not just the F8 flag.
	/// </summary>
	public delegate void OnScreenshotModeToggleCB(bool enabled);

	public UILabel gameOverLabel;

	public UILabel pauseLabel;

	public UIPlayTween pauseTweener;

	public SkillBar skillBar;

	public Font gameOverFont;

	public GameObject crewSelectionGO;

	public GameObject targetSelectionGO;

	public GameObject hoverCircleGO;

	public GameObject targetMarkerPrefab;

	public Color friendlyHoverColor;

	public Color hostileHoverColor;

	/// <summary>
	/// Grid button of the character shown in the skill bar; SelectCrewMember and UnselectCrewMember
	/// keep at most one such button toggled.
	/// </summary>
	private UILandingPartyGridButton selectedMember;

	private bool screenshotModeEnabled;

	/// <summary>
	/// Set only for world objects; UI hovers leave it unchanged.
	/// </summary>
	private HoveredObjectType hoveredObjectType;

	private GameObject hoveredObject;

	private GameEntity previousHoverEntity;

	private GameEntity currentHoverEntity;

	/// <summary>
	/// OnCursorEnter stores only non-NPC characters here, while SetHoveredEntity stores any
	/// Character.
	/// </summary>
	private Character currentHoverCharacter;

	private IHackable currentHoverHackable;

	private RoomControl currentHoverRoomControl;

	private DestroyableObject currentHoverDestroyable;

	private DoorOpenAutomatic currentHoverDoor;

	private LootItem currentHoveredLoot;

	private ItemTag currentHoveredItemTag;

	private GameObject hoveredUIObject;

	/// <summary>
	/// The object whose enter arrived while an entity was hovered, or the object just left to make
	/// room for a new hover. OnCursorLeave replays it once the hovered entity is gone.
	/// </summary>
	private GameObject queuedHoveredObject;

	private HoveredObjectType queuedHoveredObjectType;

	private bool queued_isIUObject;

	/// <summary>
	/// Null when no grid button is selected.
	/// </summary>
	public Character selectedCharacter
	{
		get
		{
			return (!(this.selectedMember != null)) ? null : this.selectedMember.myCharacter;
		}
	}

	/// <summary>
	/// True in F8 mode and also while the ConversationManager has a conversation that needs
	/// confirmation; actualScreenshotMode reports only the F8 flag.
	/// </summary>
	public bool screenshotMode
	{
		get
		{
			return this.screenshotModeEnabled || (MonoSingleton<ConversationManager>.instance != null && MonoSingleton<ConversationManager>.instance.HasConversation && MonoSingleton<ConversationManager>.instance.confirmationRequired);
		}
	}

	public bool actualScreenshotMode
	{
		get
		{
			return this.screenshotModeEnabled;
		}
	}

	public HoveredObjectType hoveredType
	{
		get
		{
			return this.hoveredObjectType;
		}
	}

	public GameObject hovered
	{
		get
		{
			return this.hoveredObject;
		}
	}

	public GameEntity hoveredEntity
	{
		get
		{
			return this.currentHoverEntity;
		}
	}

	public Character hoveredCharacter
	{
		get
		{
			return this.currentHoverCharacter;
		}
	}

	public IHackable hoveredHackable
	{
		get
		{
			return this.currentHoverHackable;
		}
	}

	public RoomControl hoveredRoomControl
	{
		get
		{
			return this.currentHoverRoomControl;
		}
	}

	public DestroyableObject hoveredDestroyable
	{
		get
		{
			return this.currentHoverDestroyable;
		}
	}

	public DoorOpenAutomatic hoveredDoor
	{
		get
		{
			return this.currentHoverDoor;
		}
	}

	public LootItem hoveredLoot
	{
		get
		{
			return this.currentHoveredLoot;
		}
	}

	public ItemTag hoveredItemTag
	{
		get
		{
			return this.currentHoveredItemTag;
		}
	}

	public GameObject hoveredUI
	{
		get
		{
			return this.hoveredUIObject;
		}
	}

	public Vector3 hoveredPosition
	{
		get
		{
			// Input.mousePosition has a z of 0, so the converted point lies on the main camera's
			// own plane.
			Vector3 mousePosition = Input.mousePosition;
			return Camera.main.ScreenToWorldPoint(mousePosition);
		}
	}

	public event CombatUI.OnScreenshotModeToggleCB OnScreenshotModeToggle;

	/// <summary>
	/// Subscribes to pause changes, then resets the pause label and tweener to the unpaused state
	/// and hides the selection, target and hover markers.
	/// </summary>
	private void Start()
	{
		MonoSingletonMultiScene<GameManager>.instance.OnPause += new GameManager.OnPauseCB(this.OnGamePause);
		this.pauseLabel.enabled = false;
		this.pauseTweener.Play(false);
		this.crewSelectionGO.SetActive(false);
		this.targetSelectionGO.SetActive(false);
		this.hoverCircleGO.SetActive(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The GameManager instance can already be null during teardown, so the unsubscribe is
		// skipped in that case.
		if (MonoSingletonMultiScene<GameManager>.instance != null)
		{
			MonoSingletonMultiScene<GameManager>.instance.OnPause -= new GameManager.OnPauseCB(this.OnGamePause);
		}
	}

	private void Update()
	{
		// F8 is read before the map-view check, so screenshot mode can be toggled in map view too.
		if (Input.GetKeyUp(KeyCode.F8))
		{
			this.SetScreenshotMode(!this.screenshotModeEnabled);
		}
		// Cursors are refreshed before the early return below, so the cursor is still updated in
		// map view.
		this.UpdateCursors();
		if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.mapViewMode)
		{
			return;
		}
		// A value of -1 means no crew-member hotkey was pressed this frame.
		int crewMemberIndex = -1;
		// This cycles to the next selected character and ends the frame, so no other hotkey is
		// handled at the same time.
		if (Singleton<InputManager>.instance.GetButton(InputAction.toggleCombatPanel))
		{
			Character nextSelectedCharacter = MonoSingleton<LandingPartyHandler>.instance.party.GetNextSelectedCharacter();
			this.SelectCrewMember(nextSelectedCharacter, false);
			return;
		}
		// Scrolling down selects the next character and scrolling up the previous one. Both apply
		// only while the mouse is over the game area, and each ends the frame.
		if (LandingPartyControlUI.instance.IsMouseOverGameArea)
		{
			if (Input.GetAxis("Mouse ScrollWheel") < 0f)
			{
				Character nextSelectedCharacter2 = MonoSingleton<LandingPartyHandler>.instance.party.GetNextSelectedCharacter();
				this.SelectCrewMember(nextSelectedCharacter2, false);
				return;
			}
			if (Input.GetAxis("Mouse ScrollWheel") > 0f)
			{
				Character previousSelectedCharacter = MonoSingleton<LandingPartyHandler>.instance.party.GetPreviousSelectedCharacter();
				this.SelectCrewMember(previousSelectedCharacter, false);
				return;
			}
		}
		// Because this is an else-if chain, only the first pressed action counts. For example,
		// holding selectWholeCrew and selectCrewMember1 together only selects all.
		if (Singleton<InputManager>.instance.GetButton(InputAction.selectWholeCrew))
		{
			MonoSingleton<LandingPartyHandler>.instance.party.SelectAll();
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectFormation1))
		{
			FormationPanel.instance.SetFormationLine1();
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectFormation2))
		{
			FormationPanel.instance.SetFormationLine2();
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectFormation3))
		{
			FormationPanel.instance.SetFormationLine3();
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectFormation4))
		{
			FormationPanel.instance.SetFormationDart();
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectFormation5))
		{
			FormationPanel.instance.SetFormationTriangle();
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember1))
		{
			crewMemberIndex = 0;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember2))
		{
			crewMemberIndex = 1;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember3))
		{
			crewMemberIndex = 2;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember4))
		{
			crewMemberIndex = 3;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember5))
		{
			crewMemberIndex = 4;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember6))
		{
			crewMemberIndex = 5;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember7))
		{
			crewMemberIndex = 6;
		}
		else if (Singleton<InputManager>.instance.GetButton(InputAction.selectCrewMember8))
		{
			crewMemberIndex = 7;
		}
		// The index picks a grid button of the current party; for example, selectCrewMember3 gives
		// index 2, the third button. If no button is returned, the key is ignored.
		if (crewMemberIndex >= 0)
		{
			UILandingPartyGridButton characterButton = MonoSingleton<LandingPartyGrid>.instance.GetCharacterButton(MonoSingleton<LandingPartyHandler>.instance.party, crewMemberIndex);
			if (characterButton != null)
			{
				// This goes through the click handler, so Shift and Ctrl modifiers act the same as
				// when clicking the button.
				this.OnClickCrewMemberButton(characterButton);
			}
		}
		// The visualizer shows only while paused and only for a selected character that has a
		// current room and a weapon. In every other case it is switched off each frame.
		if (MonoSingletonMultiScene<GameManager>.instance.paused && AreaVisualizer.instance != null && this.selectedCharacter != null && this.selectedCharacter.currentRoom != null && this.selectedCharacter.weapon != null)
		{
			AreaVisualizer.instance.ToggleVisualizer(true);
			AreaVisualizer.instance.TryUpdateVisualizer(this.selectedCharacter.currentRoom, this.selectedCharacter);
		}
		else if (AreaVisualizer.instance != null)
		{
			AreaVisualizer.instance.ToggleVisualizer(false);
		}
	}

	/// <summary>
	/// Sets the cursor in priority order. A disabled hovered entity is dropped first, then
	/// screen-edge pan cursors are checked, then a hovered UI element, then hovered world objects
	/// by kind. Otherwise the blue cursor is used.
	/// </summary>
	private void UpdateCursors()
	{
		// A hovered entity that became disabled is treated as left, so its highlight and cached
		// components are cleared.
		if (this.currentHoverEntity != null && this.currentHoverEntity.disabled)
		{
			this.OnCursorLeave(this.currentHoverEntity.gameObject, false);
		}
		// While the item grid's special click mode is active, the edge pan cursors are skipped and
		// the checks below run instead.
		if (!InGameInventoryHandler.instance.itemGrid.IsSpecialClickModeActive())
		{
			if (LandingPartyCamera.instance.MouseOverRightEdge)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.PanRight);
				return;
			}
			if (LandingPartyCamera.instance.MouseOverLeftEdge)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.panLeft);
				return;
			}
			if (LandingPartyCamera.instance.MouseOverTopEdge)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.panUp);
				return;
			}
			if (LandingPartyCamera.instance.MouseOverBottomEdge)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.panDown);
				return;
			}
		}
		// A hovered UI element takes precedence over any world hover, and the method ends here.
		if (this.hoveredUIObject != null)
		{
			if (this.currentHoveredItemTag != null)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverNeutral);
				if (this.currentHoveredItemTag.parentItem != null)
				{
					MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(this.currentHoveredItemTag.parentItem.outline);
					if (!this.currentHoveredItemTag.parentItem.credits)
					{
						// Dividing by 255f scales the quality table entry into Unity's 0–1 colour
						// range. Alpha is then forced to 1 so the outline is opaque. Credit items
						// keep their existing outline colour.
						Color color = ItemQualityColors.Colors[(int)this.currentHoveredItemTag.parentItem.item.actualQuality] / 255f;
						color.a = 1f;
						this.currentHoveredItemTag.parentItem.outline.color = color;
					}
				}
			}
			else
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
			}
			return;
		}
		// While the targeting tool is active, this method leaves the cursor as it is.
		if (LandingPartyControlUI.instance.IsMouseOverGameArea && !LandingPartyControlUI.instance.targetingTool)
		{
			if (this.hoveredObject == null && this.hoveredUIObject == null)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
			}
			else if (this.currentHoverCharacter != null)
			{
				// A character inside a goo statue gets the hostile cursor even though it is a
				// non-NPC character.
				if (this.currentHoverCharacter.isInsideGooStatue)
				{
					MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverHostile);
				}
				else
				{
					MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverFriendly);
				}
				this.currentHoverCharacter.SetOutlineValues(GameEntity.OutlineValuesType.Hovered);
				this.currentHoverCharacter.ToggleOutline(true);
				if (this.currentHoverCharacter.HealthBar != null)
				{
					this.currentHoverCharacter.HealthBar.SetHovered(true);
				}
			}
			else if (this.currentHoverRoomControl != null)
			{
				// The room control highlights only if it is usable and its room is lit; otherwise
				// no cursor is set here.
				if (this.currentHoverRoomControl.canBeUsed && !this.currentHoverRoomControl.room.IsDark)
				{
					MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverNeutral);
					this.currentHoverRoomControl.ToggleHover(true);
				}
			}
			else if (this.currentHoverDestroyable != null)
			{
				// A destroyed destroyable has its highlight cleared, through the outline manager
				// when it has an outline or through ToggleHover(false) when it does not.
				if (!this.currentHoverDestroyable.destroyed)
				{
					MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverHostile);
					if (this.currentHoverDestroyable.outline != null)
					{
						MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(this.currentHoverDestroyable.outline);
					}
					else
					{
						this.currentHoverDestroyable.ToggleHover(true);
					}
				}
				else if (this.currentHoverDestroyable.outline != null)
				{
					MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(null);
				}
				else
				{
					this.currentHoverDestroyable.ToggleHover(false);
				}
			}
			else if (this.currentHoverEntity != null && MonoSingletonMultiScene<CursorManager>.instance.ObjectCursor != this.currentHoverEntity.gameObject && !this.currentHoverEntity.dead && !this.currentHoverEntity.IsFriendlyTowardsPlayer() && !this.currentHoverEntity.cloaked && !this.currentHoverEntity.currentRoom.IsDark && this.currentHoverEntity.canbeAttacked)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverHostile);
				// The red outline is applied only when the entity is not in a hatch, and the
				// colour is written only when it differs.
				if (!this.currentHoverEntity.IsFriendlyTowardsPlayer() && !this.currentHoverEntity.currentRoom.IsDark && !this.currentHoverEntity.dead && this.currentHoverEntity.occupiedHatch == null)
				{
					if (this.currentHoverEntity.outline.color != Color.red)
					{
						this.currentHoverEntity.outline.color = Color.red;
					}
					MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(this.currentHoverEntity.outline);
				}
			}
			else if (this.currentHoverEntity != null && this.currentHoverEntity.IsEventInteractable)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverNeutral);
				if (this.currentHoverEntity.IsEventInteractable && !this.currentHoverEntity.currentRoom.IsDark && !this.currentHoverEntity.dead && this.currentHoverEntity.occupiedHatch == null)
				{
					this.currentHoverEntity.outline.color = Color.green;
					MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(this.currentHoverEntity.outline);
				}
			}
			else if (this.currentHoveredLoot != null && !this.currentHoveredLoot.destroyed)
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.hoverNeutral);
				MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(this.currentHoveredLoot.outline);
				if (!this.currentHoveredLoot.credits)
				{
					Color color2 = ItemQualityColors.Colors[(int)this.currentHoveredLoot.item.actualQuality] / 255f;
					color2.a = 1f;
					this.currentHoveredLoot.outline.color = color2;
				}
			}
			else
			{
				MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
			}
		}
		else if (!LandingPartyControlUI.instance.targetingTool)
		{
			MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
		}
	}

	/// <summary>
	/// Replaces the label text with two translated lines. It switches the label to the TrueType
	/// game-over font at size 26 by clearing the bitmap font, and makes the return-to-ship button
	/// pulse.
	/// </summary>
	public void DisplayGameOverText()
	{
		this.gameOverLabel.enabled = true;
		this.gameOverLabel.text = string.Format("{0}\n{1}", Language.GetTranslationByOriginal("All crew members dead."), Language.GetTranslationByOriginal("Please return to ship to recuperate."));
		this.gameOverLabel.trueTypeFont = this.gameOverFont;
		this.gameOverLabel.bitmapFont = null;
		this.gameOverLabel.fontSize = 26;
		this.gameOverLabel.trueTypeFont = this.gameOverFont;
		SkillBar.instance.returnToShipButton.pulsating = true;
	}

	public void SelectCrewMember(Character crewMember, bool changeCameraTarget)
	{
		// A null character is ignored, leaving the current selection unchanged.
		if (crewMember == null)
		{
			return;
		}
		// In the tutorial galaxy, switching to a different character while paused sets the
		// tutorial's hasSelectedDifferentCharacter flag.
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && this.selectedCharacter != crewMember && MonoSingletonMultiScene<GameManager>.instance.paused)
		{
			TutorialManager.instance.hasSelectedDifferentCharacter = true;
		}
		// The old selection is downgraded to the plain Selected outline before the new one gets
		// SelectedSkillbar.
		if (this.selectedCharacter != null)
		{
			this.selectedCharacter.SetOutlineValues(GameEntity.OutlineValuesType.Selected);
		}
		this.skillBar.SetCharacter(crewMember, false);
		// The third argument is true only when the RTS camera setting is off.
		LandingPartyCamera.instance.SetTargetEntity(crewMember, changeCameraTarget, (!Singleton<SettingsManager>.instance.RTSCamera) ? true : false);
		if (this.selectedMember != null)
		{
			this.selectedMember.SetToggled(false);
		}
		// The new character's grid button becomes selectedMember, then it is toggled and tapped.
		UILandingPartyGridButton characterButton = MonoSingleton<LandingPartyGrid>.instance.GetCharacterButton(crewMember);
		this.selectedMember = characterButton;
		characterButton.SetToggled(true);
		characterButton.OnTap();
		crewMember.SetOutlineValues(GameEntity.OutlineValuesType.SelectedSkillbar);
	}

	/// <summary>
	/// With Shift or Ctrl held, the click adds or removes the character in the party selection
	/// without changing the skill bar. A plain click selects only this character and focuses the
	/// skill bar and grid on it.
	/// </summary>
	public void OnClickCrewMemberButton(UILandingPartyGridButton button)
	{
		LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(button.myCharacter);
		if (party != null && button.myCharacter != null)
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftControl))
			{
				if (party.selected.Contains(button.myCharacter))
				{
					// The selection is copied into a new list, so party.selected is not edited
					// directly before SelectMembers receives it.
					List<Character> selection = new List<Character>(party.selected);
					selection.Remove(button.myCharacter);
					party.SelectMembers(selection, false);
				}
				else
				{
					List<Character> selection = new List<Character>(party.selected);
					selection.Add(button.myCharacter);
					party.SelectMembers(selection, false);
				}
			}
			else
			{
				List<Character> selection = new List<Character>();
				selection.Add(button.myCharacter);
				party.SelectMembers(selection, true);
				this.SelectCrewMember(button.myCharacter, false);
			}
		}
	}

	/// <summary>
	/// Selects the whole party unless the double-clicked character is dead.
	/// </summary>
	public void OnDoubleClickCrewMemberButton(UILandingPartyGridButton button)
	{
		if (button != null && !button.myCharacter.dead)
		{
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(button.myCharacter);
			if (party != null)
			{
				party.SelectAll();
			}
		}
	}

	public void OnRightClickCrewMemberButton(UILandingPartyGridButton button)
	{
		// Moves the camera to the character without changing the selection.
		LandingPartyCamera.instance.SetTargetEntity(button.myCharacter, true, false);
	}

	/// <summary>
	/// Only clears the button toggle; the skill bar and outlines keep their last state.
	/// </summary>
	public void UnselectCrewMember()
	{
		if (this.selectedMember != null)
		{
			this.selectedMember.SetToggled(false);
			this.selectedMember = null;
		}
	}

	private void OnGamePause(bool paused)
	{
		// The label is enabled only when the game is actually paused, not when it is merely
		// paused. The tween plays forward on pause and in reverse on unpause.
		if (MonoSingletonMultiScene<GameManager>.instance.actuallyPaused)
		{
			this.pauseLabel.enabled = true;
		}
		this.pauseTweener.Play(paused);
	}

	/// <summary>
	/// At the end of the reverse tween, the label is hidden if the game is no longer paused.
	/// </summary>
	public void OnPauseLabelTweenEnd()
	{
		if (!MonoSingletonMultiScene<GameManager>.instance.paused)
		{
			this.pauseLabel.enabled = false;
		}
	}

	public void SetScreenshotMode(bool enabled)
	{
		this.screenshotModeEnabled = enabled;
		if (MonoSingletonMultiScene<GameManager>.instance.actuallyPaused)
		{
			// While the game is actually paused, the pause label is hidden in screenshot mode and
			// shown otherwise.
			this.pauseLabel.enabled = !enabled;
		}
		if (this.OnScreenshotModeToggle != null)
		{
			// The event sends screenshotMode, so turning F8 mode off during a conversation that
			// needs confirmation still reports true.
			this.OnScreenshotModeToggle(this.screenshotMode);
		}
	}

	public void OnCursorEnter(GameObject hovered, HoveredObjectType type = HoveredObjectType.none, bool isUIObject = false)
	{
		// Entering the object that is already hovered does nothing.
		if (this.hoveredObject == hovered || this.hoveredUIObject == hovered)
		{
			return;
		}
		// While an entity is hovered, the new target is only queued, overwriting any earlier
		// queued one. It is applied when that entity is left.
		if (this.currentHoverEntity != null)
		{
			this.queuedHoveredObject = hovered;
			this.queuedHoveredObjectType = type;
			this.queued_isIUObject = isUIObject;
			return;
		}
		// A hovered non-entity object is left first and then queued, so a later leave of an entity
		// hover can re-enter it.
		if (this.hoveredObject != null)
		{
			GameObject previousObject = this.hoveredObject;
			HoveredObjectType previousType = this.hoveredObjectType;
			this.OnCursorLeave(this.hoveredObject, false);
			this.queuedHoveredObject = previousObject;
			this.queuedHoveredObjectType = previousType;
			this.queued_isIUObject = false;
		}
		else if (this.hoveredUIObject != null)
		{
			GameObject previousObject = this.hoveredUIObject;
			HoveredObjectType previousType = this.hoveredObjectType;
			this.OnCursorLeave(this.hoveredUIObject, true);
			this.queuedHoveredObject = previousObject;
			this.queuedHoveredObjectType = previousType;
			this.queued_isIUObject = true;
		}
		// For UI objects only the ItemTag is cached. For world objects every relevant component is
		// looked up once here, so per-frame code reads the fields instead.
		if (isUIObject)
		{
			this.hoveredUIObject = hovered;
			this.currentHoveredItemTag = hovered.GetComponent<ItemTag>();
		}
		else
		{
			this.hoveredObject = hovered;
			this.hoveredObjectType = type;
			if (hovered != null)
			{
				this.currentHoverEntity = hovered.GetComponent<GameEntity>();
				Character character = this.currentHoverEntity as Character;
				// NPC characters are not stored as the hovered character, so UpdateCursors handles
				// them through the entity branches.
				if (character != null && !character.isNPC)
				{
					this.currentHoverCharacter = character;
				}
				this.currentHoverHackable = (hovered.GetComponent(typeof(IHackable)) as IHackable);
				this.currentHoverRoomControl = hovered.GetComponent<RoomControl>();
				this.currentHoverDestroyable = hovered.GetComponent<DestroyableObject>();
				this.currentHoverDoor = hovered.GetComponent<DoorOpenAutomatic>();
				this.currentHoveredLoot = hovered.GetComponent<LootItem>();
			}
		}
	}

	public void OnCursorLeave(GameObject hovered, bool isUIObject = false)
	{
		// Leaving the queued object only drops it from the queue.
		if (hovered == this.queuedHoveredObject)
		{
			this.queuedHoveredObject = null;
			return;
		}
		// A UI leave clears the item tag and the outline target set for it in UpdateCursors.
		if (isUIObject && hovered == this.hoveredUIObject)
		{
			this.hoveredUIObject = null;
			this.currentHoveredItemTag = null;
			MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(null);
		}
		else
		{
			// Read before the fields are reset, so the queued enter below is replayed only when an
			// entity was hovered.
			bool wasHoveringEntity = this.hoveredEntity != null;
			if (this.hoveredObject == hovered)
			{
				if (this.hoveredEntity != null && this.hoveredEntity.HealthBar != null)
				{
					this.hoveredEntity.HealthBar.SetHovered(false);
				}
				if (this.hoveredEntity != null)
				{
					// Only hostile or event-interactable entities become outline targets in
					// UpdateCursors, so only they clear the target here.
					if (!this.hoveredEntity.IsFriendlyTowardsPlayer() || this.hoveredEntity.IsEventInteractable)
					{
						MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(null);
					}
				}
				if (this.hoveredCharacter != null)
				{
					// A selected character owned by the local player gets its selection outline
					// back, using the skill-bar variant if it is the selected character; any other
					// character's outline is turned off.
					if (this.hoveredCharacter.selected && this.hoveredCharacter.IsOwnedByLocalPlayer())
					{
						if (this.selectedCharacter == this.hoveredCharacter)
						{
							this.hoveredCharacter.SetOutlineValues(GameEntity.OutlineValuesType.SelectedSkillbar);
						}
						else
						{
							this.hoveredCharacter.SetOutlineValues(GameEntity.OutlineValuesType.Selected);
						}
					}
					else
					{
						this.hoveredCharacter.ToggleOutline(false);
					}
				}
				if (this.currentHoverRoomControl != null)
				{
					this.currentHoverRoomControl.ToggleHover(false);
				}
				if (this.currentHoverDestroyable != null)
				{
					if (this.currentHoverDestroyable.outline != null)
					{
						MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(null);
					}
					else
					{
						this.currentHoverDestroyable.ToggleHover(false);
					}
				}
				if (this.currentHoveredLoot != null)
				{
					MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(null);
				}
				// Clears every cached hover component, resets the enemy-stats override and hides
				// the detached hover circle.
				this.hoveredObject = null;
				this.hoveredObjectType = HoveredObjectType.none;
				this.currentHoverEntity = null;
				this.currentHoverCharacter = null;
				this.currentHoverHackable = null;
				this.currentHoverDestroyable = null;
				this.currentHoverRoomControl = null;
				this.currentHoverDoor = null;
				this.currentHoveredLoot = null;
				SkillBar.instance.enemyStats.ResetOverrideTarget();
				this.hoverCircleGO.transform.parent = null;
				this.hoverCircleGO.SetActive(false);
			}
			// Replays the queued enter, then clears the queue.
			if (wasHoveringEntity && this.queuedHoveredObject != null && this.hoveredObject == null)
			{
				this.OnCursorEnter(this.queuedHoveredObject, this.queuedHoveredObjectType, this.queued_isIUObject);
				this.queuedHoveredObject = null;
			}
		}
	}

	/// <summary>
	/// Sets the entity and character directly without touching hoveredObject or the other cached
	/// components. Unlike OnCursorEnter, it also stores NPC characters. Later OnCursorEnter calls
	/// are queued while this entity is set.
	/// </summary>
	public void SetHoveredEntity(GameEntity entity)
	{
		this.currentHoverEntity = entity;
		this.currentHoverCharacter = (entity as Character);
	}
}
