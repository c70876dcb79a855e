/*
 * Lays out up to four party panels of formation slots and moves one button per character into
 * them. Awake builds the four panels from the editor arrays. InstantiateSlots then creates eight
 * hidden slots per panel, and it must run before any layout, which indexes those slots directly.
 * AddCharacter creates a button per character and maps it to that character. SetGridFormation
 * clears a panel, activates and places some of its slots in the formation's shape, and then
 * MoveCrewMemberButtonsToSlots binds buttons to those slots in order. The lookup, ordering and
 * selection helpers read instantiatedSlots (every slot ever created) or slotList (the slots active
 * in the current layout).
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Extensions;

/// <summary>
/// Groups one panel's widgets with the size last computed for it.
/// </summary>
public class LandingPartyGridContainer
{
	// target by names attached to the LandingPartyGrid object
	public UIWidget containingWidget;
	public UILabel nameLabel;
	public UISprite icon;

	// runtime calc widths/heights
	public int width;
	public int height;

	public LandingPartyGridContainer(UIWidget widget, UILabel label, UISprite formationIcon)
	{
		this.containingWidget = widget;
		this.nameLabel = label;
		this.icon = formationIcon;
	}
}

// glue class between things. serves to instantiate the grid slot objects
public class LandingPartyGrid : MonoSingleton<LandingPartyGrid>
{
	public GameObject gridButtonPrefab; // game object that represents the buttons
	public GameObject gridBackgroundPrefab; // game object that represents the grid spaces where buttons can go
	public GameObject uiRoot; // gameobject to parent the buttons to

	// things that we will parent our backgrounds to
	public UIWidget[] containingWidgets; // make sure these in editor are pivoted upper left
	/// <summary>
	/// Indexed by party the same way as containingWidgets; Awake reads entries 0 to 3 of each of
	/// the three arrays, so each needs at least four entries.
	/// </summary>
	public UILabel[] nameLabels; // HACK
	public UISprite[] formationIcons; // HACK

	// runtime calc
	private List<UILandingPartyGridButton> buttons;
	/// <summary>
	/// One button per character; adding the same character again makes Dictionary.Add throw an
	/// ArgumentException.
	/// </summary>
	private Dictionary<Character, UILandingPartyGridButton> buttonMap;
	/// <summary>
	/// Per panel, the slots InstantiateSlots created, in id order; they are hidden but never
	/// removed.
	/// </summary>
	private List<UILandingPartyGridSlot>[] instantiatedSlots;
	/// <summary>
	/// Per panel, the slots activated by the latest layout, in the order they were placed; buttons
	/// are bound in this order.
	/// </summary>
	private List<UILandingPartyGridSlot>[] slotList;
	private LandingPartyGridContainer[] containers;
	public GameObject SelectAllButtonObject;
	/// <summary>
	/// Makes the Select All anchor shift happen once, since the += adjustments would otherwise add
	/// up on every multiplayer layout.
	/// </summary>
	bool anchorsSet;

	// accessible
	public List<UILandingPartyGridSlot>[] slots { get { return slotList; } }

	/// <summary>
	/// Four slot lists and containers, one per party index; name labels and formation icons stay
	/// hidden until a multiplayer layout shows them.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		buttons = new List<UILandingPartyGridButton>();
		buttonMap = new Dictionary<Character, UILandingPartyGridButton>();

		instantiatedSlots = new List<UILandingPartyGridSlot>[4];
		slotList = new List<UILandingPartyGridSlot>[4];
		containers = new LandingPartyGridContainer[4];

		for (int i = 0; i < 4; ++i)
		{
			instantiatedSlots[i] = new List<UILandingPartyGridSlot>();
			slotList[i] = new List<UILandingPartyGridSlot>();
			containers[i] = new LandingPartyGridContainer(containingWidgets[i], nameLabels[i], formationIcons[i]);
			containers[i].nameLabel.enabled = false;
			containers[i].icon.enabled = false;
		}
	}


	void Start()
	{
		// Needs the CombatUI singleton to exist by Start.
		MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;
		if (GameManager.instance.mapViewMode && SelectAllButtonObject != null)
			SelectAllButtonObject.SetActive(false);
	}


	/// <summary>
	/// Each call adds eight more slots to every panel, so it is meant to run once.
	/// </summary>
	public void InstantiateSlots()
	{
		// create a grid backgrounds prefab in each one
		for (int j = 0; j < 4; ++j)
		{
			// Eight slots per party is the hard cap: a formation layout with more positions only
			// uses the first eight.
			for (int i = 0; i < 8; ++i)
			{
				// The background becomes a child of the panel's widget and stays hidden until a
				// layout activates it.
				GameObject sprite = NGUITools.AddChild(containers[j].containingWidget.gameObject, gridBackgroundPrefab);
				sprite.SetActive(false);
				UILandingPartyGridSlot slot = sprite.GetComponent<UILandingPartyGridSlot>();
				// A prefab copy without UILandingPartyGridSlot is left hidden and untracked, so
				// such a panel ends up with fewer than eight usable slots.
				if (slot != null)
				{
					slot.id = i;
					slot.parentID = j;

					instantiatedSlots[j].Add (slot);
				}
			}
		}
	}


	/// <summary>
	/// Hides every slot of one panel and empties its active list. With removeCharacterButtons set,
	/// it also destroys the buttons bound to those slots and drops them from buttons and buttonMap,
	/// so later lookups for those characters return null. Without it, buttons stay attached to
	/// their old slot objects until they are bound again.
	/// </summary>
	private void DisableAllSlots(int index, bool removeCharacterButtons)
	{
		foreach (UILandingPartyGridSlot slot in instantiatedSlots[index])
		{
			if (slot.gameObject.activeSelf)
				slot.gameObject.SetActive(false);

			if (removeCharacterButtons && slot.button != null && slot.button.myCharacter != null)
			{
				buttonMap.Remove(slot.button.myCharacter);
				buttons.Remove(slot.button);
				NGUITools.Destroy(slot.button.gameObject);
				slot.button = null;
			}
		}
		// Emptying the list makes the next layout's Add calls start again at index 0, which
		// MoveCrewMemberButtonsToSlots relies on.
		slotList[index].Clear();
	}


	// used in generic IO road. this is called from the core IO road path
	public void Remove(LandingParty party, bool destroyCharacterButtons)
	{
		// party.index picks the panel; labels are hidden so an empty panel shows nothing.
		DisableAllSlots((int)party.index, destroyCharacterButtons);
		containers[(int)party.index].nameLabel.enabled = false;
		containers[(int)party.index].icon.enabled = false;
	}

	// used in gui code when buttons are initialized and setup (can happen at any time)
	// also called when some entities change modes (i.e. one of them council)
	public void AddCharacter (Character character)
	{
		// The button is parked at 2000,2000 until SetSlot moves it to a slot.
		GameObject gridSpace = NGUITools.AddChild(uiRoot, gridButtonPrefab);
		gridSpace.transform.localPosition = new Vector3(2000, 2000, 0);
		gridSpace.layer = 11;

		UILandingPartyGridButton button = gridSpace.GetComponent<UILandingPartyGridButton>();
		if (button != null)
		{
			button.SetCharacter(character);

			buttons.Add(button);
			buttonMap.Add(character, button);
		}
	}

    /// <summary>
    /// Writes the text one frame after the coroutine starts: the team colour as an NGUI colour tag
    /// from teamColor.ToHex(), then the player name and the team name in parentheses.
    /// </summary>
    IEnumerator SetLabelText(UILabel label, NetPlayer player)
    {
        yield return null;
  		label.text = "[" + player.teamColor.ToHex() + "]" + player.name + " (" + player.teamName + ")";

    }




	/// <summary>
	/// Multiplayer layout: a single row with one slot per entity, so the entity count must not
	/// exceed the panel's slot count. The panel size is then stored through
	/// UpdateContainerBoundaries.
	/// </summary>
	private void SetGridFormationForMP(List<Character> entities, FormationGroup formation)
	{
		int slotWidth = 1;
		int width = gridBackgroundPrefab.GetComponent<UISprite>().width;
		int height = gridBackgroundPrefab.GetComponent<UISprite>().height;
		int xBuffer = -18;
		int yBuffer = -9;
		int rightBuffer, bottomBuffer;

		int numMembers = entities.Count;
		int characterCount = 0;

		containers[formation.id].nameLabel.enabled = true;
		containers[formation.id].icon.enabled = true;
        // With no player on the formation group, the local player from the network peer is named
        // instead.
        StartCoroutine(SetLabelText(containers[formation.id].nameLabel, formation.player != null ? formation.player : MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer));

		// line2, line3, dart and triangle have their own icons; any other formation shows panel_1.
		switch(formation.formation)
		{
		case Formation.line2:
			containers[formation.id].icon.spriteName = "Formations panel_2";
			break;
		case Formation.line3:
			containers[formation.id].icon.spriteName = "Formations panel_3";
			break;
		case Formation.dart:
			containers[formation.id].icon.spriteName = "Formations panel_4";
			break;
		case Formation.triangle:
			containers[formation.id].icon.spriteName = "Formations panel_5";
			break;
		default:
			containers[formation.id].icon.spriteName = "Formations panel_1";
			break;
		}

		// Only the local player's row is pushed right, by 15 for the name and 20 for the icon.
		bool isLocalPlayer = (formation.player != null && formation.player.local);
		int nameLabelBuffer = isLocalPlayer ? 15 : 0; // not really needed, the origin x and y of our container is just offset to account for the name height
		int iconBuffer = isLocalPlayer ? 20 : 0; 
 
		if (isLocalPlayer)
		{
			// Moves the Select All anchors once by yBuffer - 12 = -21 vertically and 10
			// horizontally; in map view the button is hidden instead.
			if (SelectAllButtonObject != null && !GameManager.instance.mapViewMode)
			{
				if (!anchorsSet)
				{

					UISprite sprite = SelectAllButtonObject.GetComponent<UISprite>();
					sprite.topAnchor.absolute += (yBuffer - 12);
					sprite.bottomAnchor.absolute += (yBuffer - 12);
					sprite.leftAnchor.absolute += 10;
					sprite.rightAnchor.absolute += 10;

					anchorsSet = true;
				}
			}
			else if (SelectAllButtonObject != null) SelectAllButtonObject.SetActive(false);
		}
		// Worked example for a non-local player: rightBuffer 0 and bottomBuffer 9 give a stored
		// panel size of 36 by 9 + height + 10. A local player's panel is 35 + 36 = 71 wide. These
		// widths come from the buffers alone and not from the member count.
		slotWidth = numMembers;
		rightBuffer = nameLabelBuffer + iconBuffer;
		bottomBuffer = -yBuffer;
		characterCount = slotWidth;
		UpdateContainerBoundaries (containers[formation.id], rightBuffer + 2*-xBuffer, -yBuffer + height + 10);
		// The first slot's centre is half a slot in; each next slot is width - 18 further right,
		// so neighbours overlap by 18 pixels.
		rightBuffer += width/2;
		bottomBuffer -= 10;

		for (int i = 0; i < characterCount; ++i)
		{
			UILandingPartyGridSlot slot = instantiatedSlots[formation.id][i];
			slot.gameObject.SetActive(true);
			slot.position = new Vector3(rightBuffer, bottomBuffer, 0);
			
			
			slotList[formation.id].Add (slot);
			rightBuffer += width + xBuffer;
		}
		MoveCrewMemberButtonsToSlots (entities, formation);
	}




	// could make this a lot cleaner . . . oh well
	// remember we're using true "spaces" here instead of actually calculating the position of the slot center
	public void SetGridFormation(List<Character> entities, FormationGroup formation, Formation overrideFormation=Formation.none)
	{
		// In map view nothing is laid out, and slots and buttons keep their current state.
		if (GameManager.instance.mapViewMode)
			return;

		// A party index outside the four panels is ignored.
		if ((int)formation.id >= containers.Length)
		{return;}

		// first disable all slots for this index to clean up stale data
		DisableAllSlots((int)formation.id, false);

		// HACK
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			SetGridFormationForMP(entities, formation);
			return;
		}

		// Single-player layout. Positions take away container.width/2 and add container.height/2,
		// which places the first slot at the panel's left and top edges when the panel's local
		// origin is its centre. Each formation below decides how many slots to activate and where,
		// and then buttons are bound in that order.
		int slotWidth = 1; // in spaces
		int slotCounter = 0;
		bool lastPositionIsEmpty = false;
		int width = gridBackgroundPrefab.GetComponent<UISprite>().width;
		int height = gridBackgroundPrefab.GetComponent<UISprite>().height;
		int xBuffer = -18;
		int yBuffer = -9;
		int rightBuffer, bottomBuffer;
		int collapseHeight = 0;

		int numMembers = entities.Count;
		int characterCount = 0;

		UIWidget container = containers[(int)formation.id].containingWidget;

		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			containers[(int)formation.id].nameLabel.enabled = true;
			containers[(int)formation.id].nameLabel.text = formation.player.name;
		}

		int nameLabelBuffer = 15; // not really needed, the origin x and y of our container is just offset to account for the name height


		// An override other than none replaces the group's own formation for this layout only.
		Formation form = (overrideFormation != Formation.none) ? overrideFormation : formation.formation;

		switch (form)
		{
		case Formation.none:	// HACK
		case Formation.line1:
			int selectAllBuffer = 0;
			
			if (SelectAllButtonObject != null && !GameManager.instance.mapViewMode)
			{
				selectAllBuffer = 30;
			}
			else if (SelectAllButtonObject != null) SelectAllButtonObject.SetActive(false);

			// Example with slot width 60 and panel width 400: rightBuffer = 30 + 15 + 42 - 30 -
			// 200 = -143, and each next slot is 42 further right.
			slotWidth = numMembers;
			rightBuffer = selectAllBuffer + nameLabelBuffer + (width + xBuffer) - width/2 - container.width/2;
			bottomBuffer = container.height/2 - yBuffer - height/2;
			characterCount = slotWidth;
			
			
			for (int i = 0; i < characterCount; ++i)
			{
				UILandingPartyGridSlot slot = instantiatedSlots[(int)formation.id][i];
				slot.gameObject.SetActive(true);
				slot.position = new Vector3(rightBuffer, bottomBuffer, 0);


				slotList[(int)formation.id].Add (slot);
				rightBuffer += width + xBuffer;
			}
			break;
		case Formation.line2:
			// Two rows, with columns rounded up: 5 members give 3 columns and 6 slots, one of them
			// empty, and 8 members fill all eight slots. Placement starts at the rightmost column
			// and moves left.
			slotWidth = (numMembers + 1) / 2;
			rightBuffer = nameLabelBuffer + (slotWidth * (width + xBuffer)) - width/2 - container.width/2;
			bottomBuffer = container.height/2 - yBuffer - height/2;
			characterCount = 2*slotWidth;
			
			for (int i = 0; i < characterCount; ++i)
			{
				// Even counters go on the top row, and odd counters go one row lower (height - 9);
				// after each lower slot the next column starts one step left.
				lastPositionIsEmpty = (slotCounter++ & 0x01) == 0x01;
				UILandingPartyGridSlot slot = instantiatedSlots[(int)formation.id][i];
				slot.gameObject.SetActive(true);
				slot.position = new Vector3(rightBuffer, (lastPositionIsEmpty) ? bottomBuffer-(height+yBuffer) : bottomBuffer, 0);
				slotList[(int)formation.id].Add (slot);
				if (lastPositionIsEmpty)
					rightBuffer -= (width + xBuffer);
				
			}
			break;
		case Formation.line3:
			// Three rows, columns rounded up: 7 members give 3 columns and 9 places, of which the
			// eight slots fill the first eight.
			slotWidth = (numMembers + 2) / 3;
			slotCounter = 0;
			rightBuffer = nameLabelBuffer + (slotWidth * (width + xBuffer)) - width/2 - container.width/2;
			bottomBuffer = container.height/2 - yBuffer - height/2;
			characterCount = Mathf.Min(3*slotWidth, instantiatedSlots[(int)formation.id].Count);
			for (int i = 0; i < characterCount; ++i)
			{
				// Every third slot is in the bottom row, so it ends its column.
				lastPositionIsEmpty = ((slotCounter+1) % 3 == 0);
				UILandingPartyGridSlot slot = instantiatedSlots[(int)formation.id][i];
				slot.gameObject.SetActive(true);
				// The row is slotCounter % 3, and each row sits height - 9 below the one above.
				slot.position = new Vector3(rightBuffer, bottomBuffer-(slotCounter++%3)*(height+yBuffer), 0);
				slotList[(int)formation.id].Add (slot);
				if (lastPositionIsEmpty)
					rightBuffer -= (width + xBuffer); // move the next column over
			}
			break;
		case Formation.dart:
			yBuffer = 8; // tighter
			// 5 members give slotWidth 3 and characterCount 5; an even member count leaves one
			// empty slot, but 8 members fill all eight slots.
			slotWidth = numMembers/2 + 1;
			slotCounter = 1;

			// With 6 or 7 members slotWidth is 4, which adds 4 * 2 * 8 = 64 pixels to the height
			// used for vertical centring.
			int doubleSlotWidth = slotWidth > 3 ? slotWidth*2*yBuffer : 0; // if slotwidth  == 4, we start adding double slots. so let's calculate.
			collapseHeight = 2*height + 2 + doubleSlotWidth + 2*yBuffer; // space for 3 slots at least for alignment
			rightBuffer = nameLabelBuffer + (slotWidth * (width + xBuffer)) - width/2 - container.width/2;
			
			
			// Shifts the block by a fraction of a slot height: 0.8 for one column, 0.2 for two or
			// three, and 0.5 otherwise.
			float percent = 0.5f;
			if (slotWidth == 1)
				percent = 0.8f;
			else if (slotWidth == 2 || slotWidth == 3)
				percent = 0.2f;
			
			bottomBuffer =  container.height/2 - collapseHeight/2 - yBuffer + (int)(percent * height);
			
			characterCount = Mathf.Min(2 * slotWidth - 1, instantiatedSlots[(int)formation.id].Count); // an extra empty space, within the eight slots
			
			for (int i = 0; i < characterCount; ++i)
			{
				// Odd counters end a column. The result: slot 1 is the tip, 2 and 3 sit half a
				// height plus one below and above it, and later pairs fan out by a further 8 per
				// column (4 above and 5 below by height/2 + 8, 6 and 7 by height/2 + 16).
				lastPositionIsEmpty = (slotCounter & 0x01) == 0x01;
				
				UILandingPartyGridSlot slot = instantiatedSlots[(int)formation.id][i];
				slot.gameObject.SetActive(true);
				slotList[(int)formation.id].Add (slot);
				switch (slotCounter)
				{
				case 1:
					slot.position = new Vector3(rightBuffer, bottomBuffer, 0);
					break;
				case 2:
					slot.position = new Vector3(rightBuffer, bottomBuffer-(height/2+1), 0);
					break;
				case 3:
					slot.position = new Vector3(rightBuffer, bottomBuffer+(height/2+1), 0);
					break;
				default:
					slot.position = new Vector3(rightBuffer, bottomBuffer + ((lastPositionIsEmpty) ? -height/2 - ((slotCounter-2)/2)*yBuffer : height/2 + ((slotCounter-2)/2)*yBuffer), 0);
					break;
				}
				
				if (lastPositionIsEmpty)
					rightBuffer -= width + xBuffer;
				slotCounter++;
			}
			break;
			
		case Formation.triangle:
			// slotWidth starts at 1 and grows until the triangular number 1 + 2 + ... + slotWidth
			// reaches the member count. For 5 members that gives 1, 3, 6, so 3 columns and 6
			// slots. Zero members still activate one slot.
			int triangleCount = slotWidth;
			while (numMembers > triangleCount)
			{
				triangleCount += ++slotWidth;
			}
			
			int collapseWidth = 0;
			slotCounter = 1;
			// A tighter horizontal overlap of 22 pixels for this shape.
			xBuffer = -22;
			collapseHeight = (slotWidth+1)*(height+yBuffer) + yBuffer;
			rightBuffer = nameLabelBuffer + slotWidth*(width+xBuffer) - container.width/2 - width/2;
			bottomBuffer = container.height/2 - collapseHeight/2;
			for (int i = 1; i <= slotWidth; ++i)
				characterCount += i;
			characterCount = Mathf.Min(characterCount, instantiatedSlots[(int)formation.id].Count);
			
			for (int i = 0; i < characterCount; ++i)
			{
				UILandingPartyGridSlot slot = instantiatedSlots[(int)formation.id][i];
				slot.gameObject.SetActive(true);
				// Column k holds k slots, spaced height - 9 apart around the same middle line; for
				// k = 3 the offsets are 1.5, 0.5 and -0.5 steps.
				slot.position = new Vector3(rightBuffer, bottomBuffer + ((float)slotCounter/2 - collapseWidth)*(height+yBuffer), 0);
				slotList[(int)formation.id].Add (slot);
				// When a column is full, the next one is one slot longer and one step left.
				if (++collapseWidth >= slotCounter)
				{
					slotCounter++;
					collapseWidth = 0;
					rightBuffer -= width + xBuffer;
				}
			}
			break;
			
		}
		MoveCrewMemberButtonsToSlots (entities, formation);


	}

	/// <summary>
	/// Stores this panel's size and then sizes all four panels to the largest stored width and
	/// height, with a minimum of 75 each. Only panel 0's right anchor is changed. Panel 0's bottom
	/// anchor takes its own top offset into account, so its height is maxHeight. UpdateAnchors
	/// applies the new anchors at once on every panel.
	/// </summary>
	private void UpdateContainerBoundaries(LandingPartyGridContainer container, int w, int h)
	{
		container.width = w;
		container.height = h;

		container.containingWidget.pivot = UIWidget.Pivot.Left;
		int maxWidth = Mathf.Max(new int[]{containers[0].width, containers[1].width, containers[2].width, containers[3].width, 75});
		int maxHeight = Mathf.Max(new int[]{containers[0].height, containers[1].height, containers[2].height, containers[3].height, 75});

		int topY = containers[0].containingWidget.topAnchor.absolute;
		containers[0].containingWidget.rightAnchor.absolute = maxWidth;
		containers[0].containingWidget.bottomAnchor.absolute = -(maxHeight - topY);

		containers[1].containingWidget.bottomAnchor.absolute = -maxHeight;
		containers[2].containingWidget.bottomAnchor.absolute = -maxHeight;
		containers[3].containingWidget.bottomAnchor.absolute = -maxHeight;

		for (int i = 0; i < containers.Length; ++i)
		{
			containers[i].containingWidget.UpdateAnchors();
		}
	}


	/// <summary>
	/// Two passes: members still in formation first, then members marked actuallyBrokenFormation,
	/// so broken-formation members take the trailing slots. The index moves only for entities that
	/// have a button, so slotList must hold at least that many slots.
	/// </summary>
	private void MoveCrewMemberButtonsToSlots(List<Character> entities, FormationGroup formation)
	{
		int i = 0;
		for (int j = 0, n = 2; j < n; ++j)
		{
			foreach (GameEntity entity in entities)
			{
				if ((j == 0 && !entity.formation.actuallyBrokenFormation) || (j == 1 && entity.formation.actuallyBrokenFormation))
				{
					UILandingPartyGridButton button = (buttonMap.ContainsKey((Character) entity)) ? buttonMap[(Character)entity] : null;
					if (button != null)
						button.SetSlot(slotList[(int)formation.id][i++]);
				}
			}
		}
	}


	// call everytime a character dies, regardless of which landing party it belongs to
	public void UpdateButtons ()
	{
		foreach (UILandingPartyGridButton button in buttons)
		{
			button.Refresh();
		}
	}

	// call when a character is hit
	public void UpdateButton (Character character)
	{
		if (buttonMap.ContainsKey((Character)character))
		{
			UILandingPartyGridButton button = buttonMap[(Character)character];
			button.Refresh();
		}
	}

	/// <summary>
	/// Returns null for an index past the active slots, and also when that slot has no button.
	/// </summary>
	public UILandingPartyGridButton GetCharacterButton(LandingParty party, int slot)
	{
		return (slot >= slotList[(int)party.index].Count) ? null : slotList[(int)party.index][slot].button;
	}

	// needed when we change modes and things get swapped around
	public UILandingPartyGridButton GetCharacterButton(Character character)
	{
		if (buttonMap.ContainsKey(character))
			return buttonMap[character];
		else return null;
	}

	/// <summary>
	/// Walks the active slots in layout order and returns the first button after previous. It wraps
	/// to the first button when previous is the last one, isn't found or is null. If previous is
	/// the only button, it is returned; with no buttons the result is null.
	/// </summary>
	public UILandingPartyGridButton GetNextCharacterButton(FormationGroup formation, UILandingPartyGridButton previous)
	{
		bool gotPrevious = false;
		foreach (UILandingPartyGridSlot slot in slotList[(int)formation.id])
		{
			if (slot.button == null)
				continue;
			if (slot.button == previous)
			{
				gotPrevious = true;
				continue;
			}
			if (gotPrevious)
			{
				return slot.button;
			}
		}
		foreach (UILandingPartyGridSlot slot in slotList[(int)formation.id])
		{
			if (slot.button != null)
				return slot.button;
		}
		return null;
	}


	private void OnScreenshotModeToggle(bool enabled)
	{
		if (GameManager.instance.mapViewMode)
			return;

		// Hides the parent object of panel 0's widget while screenshot mode is on, except in map
		// view.
		containers[0].containingWidget.transform.parent.gameObject.SetActive(!enabled);
	}

	public void UpdateCrewSelection()
	{
		// Only panel 0 is read. The party leader is set to the party's first character in line
		// before the selected members are selected again in slot order.
		List<Character> entities = GetCharactersInOrder(true);
		
		Character first = MonoSingleton<LandingPartyHandler>.instance.party.GetFirstCharacterInLine();
		MonoSingleton<LandingPartyHandler>.instance.party.SetLeader(first);
		MonoSingleton<LandingPartyHandler>.instance.party.SelectMembers(entities, true);
	}

	/// <summary>
	/// Walks panel 0's slots in id order, including slots not active in the current layout, and
	/// skips slots without a button.
	/// </summary>
	public List<Character> GetCharactersInOrder(bool onlySelected = false)
	{
		List<Character> characters = new List<Character>();
		foreach (UILandingPartyGridSlot slot in instantiatedSlots[0])
		{
			if (slot.button == null)
				continue;
			if (!onlySelected || (onlySelected && MonoSingleton<LandingPartyHandler>.instance.party.selected.Contains(slot.button.myCharacter)))
				characters.Add(slot.button.myCharacter);
		}
		return characters;
	}
	
	public void SaveLandingPartyOrderToCrewManager()
	{
		// Every crew member is reset to 255 first, so characters without a slot in panel 0 keep
		// 255, and slotted ones are numbered 0, 1, 2 in slot-id order.
		CrewManager.instance.crew.ForEach(c => c.order = 255);
		byte order = 0;
		foreach (UILandingPartyGridSlot slot in instantiatedSlots[0])
		{
			if (slot.button == null)
				continue;
			slot.button.myCharacter.crewMember.order = order++;
		}
	}

	public void OnSelectAllButtonClicked()
	{
		MonoSingleton<LandingPartyHandler>.instance.party.SelectAll();
	}

	public void OnFocusCameraButtonClicked()
	{
		LandingPartyCamera.instance.SetTargetEntity(CombatUI.instance.selectedCharacter, true, false);
	}
}
