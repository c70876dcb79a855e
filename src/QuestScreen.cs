/*
 * Runs the meta-game screen where the player picks a galaxy-map target, builds a landing party by
 * dragging crew list items between a crew grid and a team grid, and picks a difficulty level from
 * a dropdown before teleporting into combat. Awake sets a singleton instance, and Start subscribes
 * to crew, network and galaxy-map events whose handlers keep the grid items and the crewMembers
 * dictionary in step with the roster and the landing party. Grid layout is deferred through
 * Reposition coroutines, and an item that is inactive when its member is removed waits in
 * membersToBeDestroyed until Update finds it active. StartQuest checks ship state, team, target
 * and matter, then loads combat directly in single player. In multiplayer, OnClickReady,
 * WaitForAllPlayersIncludingHostToBeReady and OnPlayersReadyToTeleport step every player through
 * ready states before the host loads the map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class QuestScreen : MetaGameScreen
{
    /// <summary>
    /// Assigned in Awake so other components can reach the screen through instance; nothing in this
    /// class resets it.
    /// </summary>
    private static QuestScreen myInstance;
	public static QuestScreen instance { get { return myInstance; } }
	
	public enum Tab { map, crew }
    /// <summary>
    /// Starts as crew, so the first ProcessMapTab call from Start passes the tab == map early
    /// return and switches the panels to the map view, unless a ship event is set.
    /// </summary>
    private Tab tab = Tab.crew;
	public Tab curTab { get { return tab; } }

	/// <summary>
	/// Read-only view of the local multiplayer ready flag, which OnClickReady sets and
	/// CancelReadyStateIfNecessary clears.
	/// </summary>
	public bool readyToTeleport { get { return isReadyToTeleport; } }
	
	public delegate void DelegateOnInvestigate();
	/// <summary>
	/// Raised from ActuallyProcessTeamTab each time the screen switches over to the team panel.
	/// </summary>
	public event DelegateOnInvestigate OnInvestigate;

	public UIScrollView crewScrollView;
	public UIScrollView landingPartyScrollView;

	public UISortableGrid crewGrid;
	public UISortableGrid teamGrid;
	
	public GameObject gridItemPrefab;

	public UIWidget mapPanel;
	public UIWidget teamPanel;

	public UIToolTipButton tabMap;
	public UIToolTipButton tabTeam;

	public GameObject loadingLabel1;
	public GameObject loadingLabel2;

	public GameObject mainWindow;
	
	public UIButton selectLocButton;
	public UIButton startButton;
	public UIButton actualStartButton;
	public UIButton distreassButton;
	public string startButtonDefaultSprite = "Button_Blue";
	public Color startButtonDefaultColor = new Color(0.6f, 0.6f, 0.6f, 1f);
	/// <summary>
	/// Multiplying a Color scales alpha as well, so these dimmed gradient colours end up with alpha
	/// 1 × 0.6 = 0.6.
	/// </summary>
	public Color startButtonTextDefaultColorTop = new Color(0f, 0.83137255f, 0.99607843f) * 0.6f;
	public Color startButtonTextDefaultColorBottom = new Color(0f, 0.3764706f, 0.99215686f) * 0.6f;
	public string startButtonReadySprite = "Button_Green";
	public Color startButtonReadyColor = new Color(1f, 1f, 1f, 1f);
	public Color startButtonTextReadyColorTop = new Color(0.85098039f, 0.99607843f, 0.85098039f);
	public Color startButtonTextReadyColorBottom = new Color(0.66666667f, 0.99215686f, 0.62745098f);
	public UIButton selectAllPartyMembersButton;
	
	/// <summary>
	/// Style the select-location button takes when the inspected target is a market station or is
	/// not a valid transport location.
	/// </summary>
	public string chooseTeamSprite = "Button_Green";
	public Color chooseTeamColor = new Color(0.6f, 0.6f, 0.6f);
	public Color chooseTeamTextColorTop = new Color(0.85098039f, 0.99607843f, 0.85098039f);
	public Color chooseTeamTextColorBottom = new Color(0.66666667f, 0.99215686f, 0.62745098f);

	public UILabel teleportCostLabel;
	public UILabel actualStartButtonLabel;
	public UILabel selectLocationButtonText;
	
	public UILabel ASSLabel;

	public UIButton ASSButton;

	public GameObject eventReceiverCamera;
	
	public GameObject mapBorder;
	
	public GameObject ClickToStopMovingThing;
	
	public GameObject RequestMissionsButtonObject;
	public GameObject QuestGiversButtonObject;

	public GameObject QuestGiversActualButtonObjectBecauseSomeoneDecidedToTrollWithTheOtherObject;

	/// <summary>
	/// Maps each shown crew member to its list item in either grid. AddCrewMemberToGrid uses
	/// Dictionary.Add, which throws if the member already has an item, so RefreshLists checks
	/// ContainsKey before adding.
	/// </summary>
	private Dictionary<CrewMember, UICharacterGridListItem> crewMembers;
	/// <summary>
	/// Members whose list item was inactive in the hierarchy when removal was requested; Update
	/// destroys each one once its item becomes active.
	/// </summary>
	private List<CrewMember> membersToBeDestroyed;

	public UIPopupList assLevelDropdownList;

	/// <summary>
	/// Frame number of the last StartQuest call, used to ignore a second call made in the same
	/// frame.
	/// </summary>
	private int startQuestPressed;
	/// <summary>
	/// Matter cost the host captures once every player is ready, removed from the ship later in
	/// OnPlayersReadyToTeleport.
	/// </summary>
	private float fuelRequiredForTeleporting;
	private bool isReadyToTeleport;

	public UITweener distressTweener;
	public UITweener requestMissionsTweener;

	private bool teamSelectButtonPressed;
	
	void Awake()
	{
		// Awake runs before Start, so the dictionary and list exist before any handler subscribed
		// in Start can fire.
		myInstance = this;
		screen = Screen.worldMap;
		crewMembers = new Dictionary<CrewMember, UICharacterGridListItem>();
		membersToBeDestroyed = new List<CrewMember>();
	}

	/// <summary>
	/// Rebuilds the dropdown with nine entries in level order, each carrying its ASSLevel as item
	/// data. The final selection indexes items by the level's integer value, so it relies on each
	/// level's value equalling its entry position: for example, radioSilence is the fourth entry,
	/// index 3.
	/// </summary>
	public void RefreshAssLevelDropdown()
	{
		assLevelDropdownList.Clear();
		// Without a crew manager, the level additions shown in the labels are computed for crew
		// level 1.
		var curLevel = CrewManager.instance == null ? 1 : CrewManager.instance.GetCrewLevel();
		assLevelDropdownList.AddItem("Soothing (" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.omChant, curLevel) + " elvl, loot quality -0.2)", ASSLevel.omChant);
		assLevelDropdownList.AddItem("Comforting (" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.whalesong, curLevel) + " elvl, loot quality -0.15)", ASSLevel.whalesong);
		assLevelDropdownList.AddItem("Mild (" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.smoothJazz, curLevel) + " elvl, loot quality -0.1)", ASSLevel.smoothJazz);
		assLevelDropdownList.AddItem("The Usual (no change)", ASSLevel.radioSilence);
		assLevelDropdownList.AddItem("Concerning (+10% enemy HP, loot quality +1)", ASSLevel.yourMamaJokes);
		assLevelDropdownList.AddItem("Alarming (+" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.profanities, curLevel) + " elvl, loot quality +2)", ASSLevel.profanities);
		assLevelDropdownList.AddItem("Disturbing (+" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.racialInsults, curLevel) + " elvl, loot quality +3)", ASSLevel.racialInsults);
		assLevelDropdownList.AddItem("Tormenting (+" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.blasphemy, curLevel) + " elvl, loot quality +4)", ASSLevel.blasphemy);
		assLevelDropdownList.AddItem("Tribulating (+" + SettingsManager.instance.GetContentLevelDifficulyAddition(ASSLevel.vuvuzelaOrchestra, curLevel) + " elvl, loot quality +5)", ASSLevel.vuvuzelaOrchestra);
		assLevelDropdownList.value = assLevelDropdownList.items[(int)SettingsManager.instance.actualASSLevel];
	}

	protected override void Start()
	{
		base.Start();

		// Both grids start out sorting by position. Display turns this off, and the Reposition
		// coroutine turns it back on after layout.
		crewGrid.sortByPosition = true;
		teamGrid.sortByPosition = true;
		
		// Each subscription here is undone in OnDestroy.
		CrewManager.instance.OnAddCrewMember += OnAddCrewMember;
		CrewManager.instance.OnRemoveCrewMember += RemoveCrewMemberFromGrid;
		CrewManager.instance.OnCrewMemberUpdate += UpdateCrewMember;
		
		NetworkManager.instance.OnPlayerJoin += OnPlayerJoin;
		NetworkManager.instance.OnPlayerDisconnect += OnPlayerDisconnect;
		
		GalaxyMap.instance.OnShipLocationChange += OnShipLocationChange;
		GalaxyMap.instance.OnShipMove += OnShipMove;
		
		// Clients cannot click the difficulty dropdown. Its value still follows the host through
		// ChangeASSLevel, which sets it by index on clients.
		if (NetworkManager.instance.isClient)
		{
			assLevelDropdownList.GetComponent<BoxCollider>().enabled = false;
		}
		
		// ProcessMapTab and the button updates read GameManager and GalaxyMap state, so they run
		// after the subscriptions. Hide then leaves the screen closed until Display is called.
		ProcessMapTab();
		RefreshAssLevelDropdown();
		UpdateSelectLocationButton();
		UpdateReadyButtonText();
		Hide();
	}

	/// <summary>
	/// Warns when the landing party already holds 8 or more members in total, meaning the joining
	/// player has no slot left.
	/// </summary>
	void OnPlayerJoin(NetPlayer player)
	{
		UpdateReadyButtonText();
		int totalSize = LandingPartyInstantiator.instance.GetTotalLandingPartySize();
		
		if (totalSize >= 8)
			SystemMessageDisplay.instance.ShowMessage(string.Format("Player {0} does not have any free slots on the landing party!", player.name), false);
	}

	void OnPlayerDisconnect(NetPlayer player)
	{
		UpdateReadyButtonText();
	}

	/// <summary>
	/// In multiplayer the label names the action the button will take: while the player is ready it
	/// offers to cancel, and otherwise it offers READY. Single player always shows START GAME.
	/// </summary>
	void UpdateReadyButtonText()
	{
		if (NetworkManager.instance.isInMultiplayer)
		{
			if (isReadyToTeleport)
				actualStartButtonLabel.text = "NOT READY!";
			else
				actualStartButtonLabel.text = Language.GetTranslationByOriginal("READY");
		}
		else
		{
			actualStartButtonLabel.text = "START GAME";
		}
	}

	protected override void Update()
	{
		base.Update();
		
		// An item is only destroyed once it is active in the hierarchy. Finished members are
		// collected first and removed after the loop, because a List cannot be modified while
		// foreach enumerates it.
		if (membersToBeDestroyed.Count > 0)
		{
			List<CrewMember> finishedDestroying = new List<CrewMember>();
			foreach (CrewMember member in membersToBeDestroyed)
			{
				bool isLandingPartyMemberThing;
				UICharacterGridListItem lu = FindCrewMemberItem(member, out isLandingPartyMemberThing);

				if (lu != null && lu.gameObject.activeInHierarchy)
				{
					DestroyCrewMember(member);
					finishedDestroying.Add(member);
				}
			}

			foreach(CrewMember member in finishedDestroying)
			{
				membersToBeDestroyed.Remove(member);
			}
		}

		UpdateClickToStopMovingIndicator();
		UpdateButtonTweeners();
	}

	/// <summary>
	/// Each tweener's enabled state is assigned only when it differs from the wanted state.
	/// </summary>
	void UpdateButtonTweeners()
	{
		// As in UpdateClickToStopMovingIndicator: the game manager goes first when the game is left.
		if (GameManager.instance == null)
			return;
		// The request-missions tweener runs while any quest giver has missions available.
		var anyQuestGiversHaveMissions = GalaxyMap.instance.AnyQuestGiverHasAvailableMissions;
	
		if (requestMissionsTweener != null && anyQuestGiversHaveMissions != requestMissionsTweener.enabled)
			requestMissionsTweener.enabled = anyQuestGiversHaveMissions;
			
		// The distress button only pulses on Normal difficulty, when fuel or matter is low.
		bool isDistressed = GameManager.instance.difficulty == Difficulty.normal && (GameManager.instance.ship.lowFuel || GameManager.instance.ship.lowMatter);

		if (distressTweener != null && isDistressed != distressTweener.enabled)
			distressTweener.enabled = isDistressed;
	}

	/// <summary>
	/// Shows the click-to-stop indicator only while the ship is moving, the map tab is open, and
	/// the local player is in single player or is the host, so clients never see it.
	/// </summary>
	void UpdateClickToStopMovingIndicator()
	{
		if (GameManager.instance == null || GameManager.instance.ship == null || NetworkManager.instance == null || ClickToStopMovingThing == null)
			return;
		
		if (!GameManager.instance.ship.shipStationary && tab == Tab.map && (!NetworkManager.instance.isInMultiplayer || NetworkManager.instance.isHost))
			ClickToStopMovingThing.SetActive(true);
		else
			ClickToStopMovingThing.SetActive(false);
	}
	
	void OnDestroy()
	{
		// Each singleton may already be gone when this screen is destroyed, so every
		// unsubscription is behind a null check. The crew manager events are guarded by the game
		// manager's presence.
		if (GameManager.instance != null)
		{
			CrewManager.instance.OnAddCrewMember -= OnAddCrewMember;
			CrewManager.instance.OnRemoveCrewMember -= RemoveCrewMemberFromGrid;
			CrewManager.instance.OnCrewMemberUpdate -= UpdateCrewMember;
		}

		if (NetworkManager.instance != null)
		{
			NetworkManager.instance.OnPlayerJoin -= OnPlayerJoin;
			NetworkManager.instance.OnPlayerDisconnect -= OnPlayerDisconnect;
		}
		
		if (GalaxyMap.instance != null)
		{
			GalaxyMap.instance.OnShipLocationChange -= OnShipLocationChange;
			GalaxyMap.instance.OnShipMove -= OnShipMove;
		}
    }
	
	public override void Hide()
	{
		// Hide and Display switch eventReceiverCamera on and off together with the screen.
		eventReceiverCamera.SetActive(false);
		base.Hide();
	}

	/// <summary>
	/// Refreshes the cost label and start button, reapplies the stored difficulty level, queues
	/// tutorial messages, and then forces both grids to lay out again.
	/// </summary>
	public override void Display()
	{
		eventReceiverCamera.SetActive(true);
		
		base.Display();
		
		UpdateTeleportCostLabel();
		UpdateStartMissionButton();
		ChangeASSLevel(SettingsManager.instance.actualASSLevel);
		
		// Each tutorial condition is checked on its own, so one Display call can queue several
		// messages.
		if (GameManager.instance.currentlyInTutorialGalaxy)
		{
            if (!TutorialManager.instance.shipManagementTutorial.isGalaxyMapIntroduced)
                TutorialManager.instance.AddTutorialMessage(TutorialMessage.galaxyMap);
        
            if (TutorialManager.instance.hasTeleportedWithCapacitor && !TutorialManager.instance.hasIdentifiedCapacitor)
                TutorialManager.instance.AddTutorialMessage(TutorialMessage.gotoItemResearch);
		
			if (TutorialManager.instance.hasTeleportedWithDevice && !TutorialManager.instance.hasRunOutOfMatter)
				TutorialManager.instance.AddTutorialMessage(TutorialMessage.gotoReplicator);
                
			if (TutorialManager.instance.hasRunOutOfMatter && TutorialManager.instance.numMatterPacketsPurchased > 0)
				TutorialManager.instance.AddTutorialMessage(TutorialMessage.gotoCrewScreen);
			
			if (TutorialManager.instance.hasBeenToldToCallKent)
			{
                TutorialManager.instance.AddTutorialMessage(TutorialMessage.distressSignal);
                NGUITools.SetActive(instance.distreassButton.gameObject, true);
            }
			
			if (TutorialManager.instance.hasDevicesBeenTransported)
				TutorialManager.instance.AddTutorialMessage(TutorialMessage.gotoScienceLab);
        }
		
		// Sorting by position is turned off and repositionNow cleared, so the coming layout keeps
		// the current child order. Because repositionNow starts false,
		// RepositionStuffSometimeInTheFuture also calls OrderCrew and then turns sortByPosition
		// back on.
		crewGrid.sortByPosition = false;
		teamGrid.sortByPosition = false;
		
		crewGrid.repositionNow = false;
		teamGrid.repositionNow = false;
		
		Reposition(crewGrid, crewScrollView);
		Reposition(teamGrid, landingPartyScrollView);

		// Clients can neither send a distress signal nor pick the location, so both buttons are
		// hidden for them.
		if (NetworkManager.instance.isClient)
		{
            NGUITools.SetActive(distreassButton.gameObject, false);
            NGUITools.SetActive(selectLocButton.gameObject, false);
        }
		
		if (NetworkManager.instance.isInMultiplayer)
		{
			actualStartButtonLabel.text = Language.GetTranslationByOriginal("READY");
		}

        FuelConverter.instance.RefreshButtons();
        LandingPartyClassUI.instance.Refresh();

        UpdateClickToStopMovingIndicator();
	}

	/// <summary>
	/// Dead members get no list item; RefreshLists skips dead members in the same way.
	/// </summary>
	void OnAddCrewMember(CrewMember member)
	{
		if (member.dead)
			return;

		AddCrewMemberToGrid(member);
	}

	/// <summary>
	/// Instantiates gridItemPrefab under the chosen grid, fills in the item and its paperdoll,
	/// schedules a layout, and records the item in crewMembers. The paperdoll is first clipped
	/// against crewScrollView even when the item goes to the team grid; RefreshLists later applies
	/// the team view's rect through SetCutRect.
	/// </summary>
	UICharacterGridListItem AddCrewMemberToGrid(CrewMember member, bool addToLandingParty = false)
	{
		GameObject item = NGUITools.AddChild(addToLandingParty ? teamGrid.gameObject : crewGrid.gameObject, gridItemPrefab);
		
		UICharacterGridListItem charItem = item.GetComponent<UICharacterGridListItem>();
		charItem.draggable = true;
		charItem.landingPartyLabel = true;
		charItem.crewMember = member;
		charItem.Toggle(false);
		
		InitializeCharacterListItemPaperdoll(charItem);
		
		if (addToLandingParty)
			Reposition(teamGrid, landingPartyScrollView);
		else
			Reposition(crewGrid, crewScrollView);
		
		crewMembers.Add(member, charItem);
		
		return charItem;
	}
	
	/// <summary>
	/// Handler for crew removal. The member leaves the landing party at once, but if the item is
	/// inactive, destroying it is deferred to Update through membersToBeDestroyed.
	/// </summary>
	void RemoveCrewMemberFromGrid(CrewMember member)
	{
		bool isLandingPartyMemberThing;
		UICharacterGridListItem item = FindCrewMemberItem(member, out isLandingPartyMemberThing);
		
		if (item == null)
			return;
		
		LandingPartyInstantiator.instance.RemoveMember(member);
		
		if (!item.gameObject.activeInHierarchy)
		{
			membersToBeDestroyed.Add(member);
			return;
		}
		
		DestroyCrewMember(member);
	}
	
	/// <summary>
	/// Destroys the inventory item objects held by the list item first, then the list item itself.
	/// It drops the dictionary entry and lays out the grid the item was found in.
	/// </summary>
	void DestroyCrewMember(CrewMember member)
	{
		bool isLandingPartyMemberThing;
		UICharacterGridListItem item = FindCrewMemberItem(member, out isLandingPartyMemberThing);

		if (item == null)
			return;

		foreach (UIInventoryItem invItem in item.itemList)
		{
			NGUITools.Destroy(invItem.gameObject);
		}

		if (crewMembers.ContainsKey(member))
			crewMembers.Remove(member);
		
		NGUITools.Destroy(item.gameObject);
		
		// FindCrewMemberItem sets this flag to true when the item sat under teamGrid.
		if (isLandingPartyMemberThing)
			Reposition(teamGrid, landingPartyScrollView);
		else
			Reposition(crewGrid, crewScrollView);
	}
	
	/// <summary>
	/// Members without a list item, such as dead ones, are ignored.
	/// </summary>
	public void UpdateCrewMember(CrewMember member)
	{
		if (!crewMembers.ContainsKey(member))
			return;
		
		UICharacterGridListItem item = crewMembers[member];
		item.UpdateData();
	}

	/// <summary>
	/// Searches the children of the crew grid, then those of the team grid. The out flag becomes
	/// true as soon as the crew grid search fails, so it is also true when null is returned.
	/// </summary>
	UICharacterGridListItem FindCrewMemberItem(CrewMember member, out bool landingParty)
	{
		landingParty = false;
		
		for (int i = 0; i < crewGrid.transform.childCount; i++)
		{
			UICharacterGridListItem item = crewGrid.transform.GetChild(i).gameObject.GetComponent<UICharacterGridListItem>();
			
			if (item != null && item.crewMember == member)
				return item;
		}
		
		landingParty = true;
		
		for (int i = 0; i < teamGrid.transform.childCount; i++)
		{
			UICharacterGridListItem item = teamGrid.transform.GetChild(i).gameObject.GetComponent<UICharacterGridListItem>();
			
			if (item != null && item.crewMember == member)
				return item;
		}
		
		return null;
	}

	void InitializeCharacterListItemPaperdoll(UICharacterGridListItem item)
	{
		item.gridListItemPaperdoll.SetParentCrewMember(item.crewMember);
		item.gridListItemPaperdoll.ApplyTextures();
		
		SetPaperdollCutRect(item, crewScrollView);
	}
	
	/// <summary>
	/// Takes the panel's world corners 0 and 2 and swaps components so the minimum comes first in
	/// each axis. For example, x values 5 and -3 become min -3 and max 5. The result is packed as
	/// (minX, minY, maxX, maxY), which clips the paperdoll and both hand sprites to the scroll
	/// view.
	/// </summary>
	void SetPaperdollCutRect(UICharacterGridListItem item, UIScrollView view)
	{
		Vector3 bottomLeft = view.GetComponent<UIPanel>().worldCorners[0];
		Vector3 topRightt = view.GetComponent<UIPanel>().worldCorners[2];
		
		if (bottomLeft.x > topRightt.x)
		{
			float swap = bottomLeft.x;
			bottomLeft.x = topRightt.x;
			topRightt.x = swap;
		}
		
		if (bottomLeft.y > topRightt.y)
		{
			float swap = bottomLeft.y;
			bottomLeft.y = topRightt.y;
			topRightt.y = swap;
		}
		
		Vector4 cutRect = new Vector4(bottomLeft.x, bottomLeft.y, topRightt.x, topRightt.y);
		item.gridListItemPaperdoll.SetCutRect(cutRect);
		item.gridListItemPaperdoll.transform.localScale = new Vector3(68.57563f, 68.57563f, 1f);
		
		SetSpriteCutRect(item.leftHand, cutRect);
		SetSpriteCutRect(item.rightHand, cutRect);
	}
	
	/// <summary>
	/// _Size is a tenth of the texture size in each axis; a 256×128 texture gives (25.6, 12.8,
	/// 25.6, 12.8). Reading Unity's material property gives this renderer its own material
	/// instance, so other sprites are not affected.
	/// </summary>
	void SetSpriteCutRect(SpriteRenderer sprite, Vector4 cutRect)
	{
		float szX = 0.1f * sprite.sprite.texture.width;
		float szY = 0.1f * sprite.sprite.texture.height;
		
		sprite.material.SetVector("_CutRect", cutRect);
		sprite.material.SetVector("_Size", new Vector4(szX, szY, szX, szY));
	}
	
	/// <summary>
	/// Waits two frames before reading the parent chain. It then clips against the scroll view that
	/// is the grid's parent, and changes nothing if the grandparent has no UIScrollView.
	/// </summary>
	IEnumerator SetCutRect(UICharacterGridListItem charItem)
	{
		yield return null;
		yield return null;
		
		if (charItem.transform.parent != null && charItem.transform.parent.parent != null && charItem.transform.parent.parent.GetComponent<UIScrollView>() != null)
			SetPaperdollCutRect(charItem, charItem.transform.parent.parent.GetComponent<UIScrollView>());
	}
	
	public void ProcessCrewMemberDrag(UICharacterGridListItem charItem)
	{

		// While an item is dragged, its paperdoll's cut rect is widened to ±50000 so it stays
		// visible outside the scroll view.
		Vector4 cutRect = new Vector4(-50000f, -50000f, 50000f, 50000f);
		
		
		if (charItem.transform.parent == teamGrid)
			Reposition(teamGrid, landingPartyScrollView);
		else if (charItem.transform.parent == crewGrid)
			Reposition(crewGrid, crewScrollView);
		
		charItem.gridListItemPaperdoll.SetCutRect(cutRect);
	}

	/// <summary>
	/// Returns false only when a drop onto the team grid is refused for a member not already in the
	/// party; the item is then sent back to the crew list. A drop on another list item uses that
	/// item's parent grid and grandparent view, while a drop on a panel looks up the path "Scroll
	/// View/Grid". If any piece is missing, the method returns true with party membership
	/// unchanged.
	/// </summary>
	public bool ProcessCrewMemberDrop(UICharacterGridListItem charItem, GameObject list)
	{
		charItem.UpdateData();
		StartCoroutine(SetCutRect(charItem));
		
		if (list == null)
			return true;
		
		Transform grid = null;
		Transform scrollView = null;
		
		UICharacterGridListItem charItemScript = list.GetComponent<UICharacterGridListItem>();

		if (charItemScript != null)
		{
			grid = charItemScript.transform.parent;
			scrollView = grid.parent;
		}
		else
		{
			grid = list.transform.Find("Scroll View/Grid");
			scrollView = list.transform.Find("Scroll View");
		}
		
		if (grid == null || scrollView == null)
			return true;
		
		UIGrid gridScript = grid.gameObject.GetComponent<UIGrid>();
		UIScrollView scrollViewScript = scrollView.gameObject.GetComponent<UIScrollView>();
		
		if (gridScript == null || scrollViewScript == null)
			return true;

		Reposition(crewGrid, crewScrollView);
		Reposition(teamGrid, landingPartyScrollView);

		AudioHandler.instance.PlayUISound(MetagameSound.INV_medium3);
		
		if (gridScript == teamGrid)
		{
			// A failed add for a member who is already in the party is accepted, so reordering
			// inside the team grid is not rejected.
			if (!LandingPartyInstantiator.instance.AddMember(charItem.crewMember))
			{
				if (!LandingPartyInstantiator.instance.IsInLandingParty(charItem.crewMember))
				{
					// Releases the item onto the crew scroll view's parent, which returns it to
					// the crew list.
					charItem.OnDragDropReleaseForAutists(crewScrollView.transform.parent.gameObject);
					
					return false;
				}
			}
        }
        else if (gridScript == crewGrid)
		{
			// Dropping into the crew grid always takes the member out of the landing party.
			LandingPartyInstantiator.instance.RemoveMember(charItem.crewMember);
		}


		return true;
	}
	
	/// <summary>
	/// Moves the item into the grid and schedules its cut-rect update on MetaGameHandler, so the
	/// coroutine does not depend on this screen's GameObject. Every widget is marked changed and
	/// both panels are refreshed so NGUI redraws the item under its new parent. Both grids are then
	/// laid out without a scroll view, so neither a view reset nor OrderCrew follows.
	/// </summary>
	public void ReparentListItem(UICharacterGridListItem item, UISortableGrid grid, UISortableGrid previous = null)
    {
		grid.AddChild(item.transform);
		MetaGameHandler.instance.StartCoroutine(SetCutRect(item));

		var widget = item.GetComponentsInChildren<UIWidget>();
		foreach (var w in widget)
		{
			w.MarkAsChanged();
			w.ParentHasChanged();
		}

		NGUITools.MarkParentAsChanged(item.gameObject);
		crewScrollView.panel.Refresh();
		landingPartyScrollView.panel.Refresh();
		
		Reposition(grid);
		
		if (previous != null)
			Reposition(previous);
	}

	/// <summary>
	/// Always hides the dropdown and the stop indicator and refreshes the select button. While a
	/// ship event is set it stops there and leaves the panels as they are; otherwise it shows the
	/// border and switches to the map panel if it is not already showing.
	/// </summary>
	public void ProcessMapTab()
	{
		if (assLevelDropdownList.gameObject.activeInHierarchy)
			NGUITools.SetActive(assLevelDropdownList.gameObject, false);
		ClickToStopMovingThing.SetActive(false);
		UpdateSelectLocationButton();
		
		if (GameManager.instance.shipEventSet)
			return;

		if (!mapBorder.activeInHierarchy)
			NGUITools.SetActive(mapBorder, true);

        if (tab == Tab.map)
			return;
			
		tabMap.isSelected = true;
        tabTeam.isSelected = false;
		mapPanel.gameObject.SetActive(true);
		teamPanel.gameObject.SetActive(false);
		
		tab = Tab.map;
	}

	public void FocusGalaxyMapOnPlayerShip()
	{
		GalaxyMap.instance.FocusMapOnShip();
	}

	public void FocusGalaxyMapOnBossPlanet()
	{
		GalaxyMap.instance.FocusMapOnBossPlanet();
	}

	/// <summary>
	/// With no inspected target, wormholeIsValid is false, so the button is disabled and the team
	/// tab made inactive. A ship event takes precedence and enables INSPECT SHIP even when
	/// validation fails. A wormhole is always enabled in the tutorial; elsewhere an unstable one is
	/// disabled for the host and single player, while clients keep it enabled.
	/// </summary>
	public void UpdateSelectLocationButton()
	{
		var wormholeIsValid = GalaxyMap.instance.inspected != null && GalaxyMap.instance.ValidateTransportLocation();
		selectLocButton.isEnabled = wormholeIsValid;
		if (GalaxyMap.instance.inspected != null)
        {
			var target = GalaxyMap.instance.inspected;
			if (GameManager.instance.shipEvent != null)
			{
				selectLocationButtonText.text = Language.GetTranslationByOriginal("INSPECT SHIP");
				selectLocButton.isEnabled = true;
				tabTeam.isEnabled = true;
			}
			else if (target.targetType == MapTargetType.wormhole)
			{
				AudioHandler.instance.PlayUISound(MetagameSound.click_short04);
				
				var wormhole = (WormholeTarget)target;
				selectLocationButtonText.text = Language.GetTranslationByOriginal("USE WORMHOLE");

				var didPythonic = false;
				if (GameManager.instance.currentlyInTutorialGalaxy)
				{
					selectLocButton.isEnabled = true;
					tabTeam.isEnabled = true;
				}
				else if (!wormhole.stable && !NetworkManager.instance.isClient)
				{
					selectLocButton.isEnabled = false;
					tabTeam.isEnabled = false;
				}
				else
				{
                    selectLocButton.isEnabled = true;
                    tabTeam.isEnabled = true;
                }
				if (didPythonic)
				{
					selectLocButton.isEnabled = true;
					tabTeam.isEnabled = true;
				}
			}
			else if (target.targetType == MapTargetType.marketStation || !wormholeIsValid)
			{
				AudioHandler.instance.PlayUISound(MetagameSound.click_short04);
				selectLocButton.normalSprite = chooseTeamSprite;
				selectLocButton.defaultColor = chooseTeamColor;
				selectLocationButtonText.text = Language.GetTranslationByOriginal("CHOOSE TEAM");
				selectLocationButtonText.gradientTop = chooseTeamTextColorTop;
				selectLocationButtonText.gradientBottom = chooseTeamTextColorBottom;
				selectLocButton.isEnabled = false;
				tabTeam.isEnabled = false;
			}
			else
			{
				AudioHandler.instance.PlayUISound(MetagameSound.click_short04);
				selectLocationButtonText.text = Language.GetTranslationByOriginal("CHOOSE TEAM");
				selectLocButton.isEnabled = true;
				tabTeam.isEnabled = true;
			}
		}
		// The text gradients and the team tab's active state follow wormholeIsValid alone,
		// overriding the gradients set by the branches above.
		if (!wormholeIsValid)
		{
			startButton.normalSprite = startButtonDefaultSprite;
			selectLocationButtonText.gradientTop = startButtonTextDefaultColorTop;
			selectLocationButtonText.gradientBottom = startButtonTextDefaultColorBottom;
			tabTeam.isActive = false;
		}
		else
		{
			startButton.normalSprite = startButtonReadySprite;
			selectLocationButtonText.gradientTop = startButtonTextReadyColorTop;
			selectLocationButtonText.gradientBottom = startButtonTextReadyColorBottom;
			tabTeam.isActive = true;
		}
	}

	/// <summary>
	/// The button looks ready only when matter covers the cost (zero while a ship event is set),
	/// the ship is stationary, a target or ship event exists, and a landing party is selected. For
	/// example, 40 kg of matter against a cost of 50 gives the default style. The not-ready branch
	/// only restyles the button; StartQuest repeats every check when it is clicked.
	/// </summary>
	public void UpdateStartMissionButton()
	{
		if (GameManager.instance == null || GameManager.instance.ship == null || LandingPartyInstantiator.instance == null)
			return;
		
		float teleportCost = GameManager.instance.shipEventSet ? 0 : LandingPartyInstantiator.instance.GetTeleportCost();
		bool enable = false;

		enable = GameManager.instance.ship.matter >= teleportCost &&
			GameManager.instance.ship.shipStationary &&
			(GalaxyMap.instance.inspected != null || GameManager.instance.shipEventSet);
		
		if (!LandingPartyInstantiator.instance.HasSelectedLandingParty(null))
		{
			enable = false;
		}

		if (!enable)
		{
			actualStartButton.normalSprite = startButtonDefaultSprite;
			actualStartButton.defaultColor = startButtonDefaultColor;
			actualStartButtonLabel.gradientTop = startButtonTextDefaultColorTop;
			actualStartButtonLabel.gradientBottom = startButtonTextDefaultColorBottom;
		}
		else
		{
			actualStartButton.normalSprite = startButtonReadySprite;
			actualStartButton.defaultColor = startButtonReadyColor;
			actualStartButton.GetComponent<BoxCollider>().enabled = true;
			actualStartButtonLabel.gradientTop = startButtonTextReadyColorTop;
			actualStartButtonLabel.gradientBottom = startButtonTextReadyColorBottom;
		}
	}
	
	public void ProcessTeamTab()
	{
		ActuallyProcessTeamTab(DistressHandler.instance.distress);
	}
	/// <summary>
	/// In distress the target checks are skipped. isPythonicWormhole is true when there is no ship
	/// event and the inspected target is a wormhole. Such a target never switches to the team
	/// panel: after the range check, the tutorial galaxy is left, or a non-client shows the end
	/// credits, while clients do nothing.
	/// </summary>
	public void ActuallyProcessTeamTab(bool inDistress)
	{
		var isPythonicWormhole = GameManager.instance.shipEvent == null && GalaxyMap.instance.inspected != null && GalaxyMap.instance.inspected.targetType == MapTargetType.wormhole;

		if (!inDistress)
		{
			if (GalaxyMap.instance.inspected == null)
				return;
			
			if (GalaxyMap.instance.inspected.targetType == MapTargetType.marketStation)
				return;
			
			if (!GalaxyMap.instance.ValidateTransportLocation())
				return;
			
			// For an ordinary target, the map border is hidden and the difficulty dropdown shown
			// before the panel switch below.
			if (!isPythonicWormhole)
			{
				if (mapBorder.activeInHierarchy)
					NGUITools.SetActive(mapBorder, false);
				if (!assLevelDropdownList.gameObject.activeInHierarchy)
					NGUITools.SetActive(assLevelDropdownList.gameObject, true);
			}
		}
		
		UpdateTeleportCostLabel();
		UpdateStartMissionButton();
		RefreshAssLevelDropdown();
		
		if (isPythonicWormhole)
		{
			Debug.Log("wormholeSelected");
			if (!GalaxyMap.instance.ValidateTransportLocation())
			{
				CautionBox.instance.Display(
					Language.GetTranslationByOriginal("TARGET TOO FAR"),
					Language.GetTranslationByOriginal("The selected wormhole is too far"),
					() => { },
					Language.GetTranslationByOriginal("OK"));
				
				return;
			}
			

				if (GameManager.instance.currentlyInTutorialGalaxy)
					GameManager.instance.LeaveTutorialGalaxy();
				else if (!NetworkManager.instance.isClient)
					GameManager.instance.DisplayEndCredits();
			
			return;
		}
		
		
		// The crew tab value stands for the team panel already being shown, so nothing more is
		// needed.
		if (tab == Tab.crew)
			return;

		if (GameManager.instance.currentlyInTutorialGalaxy)
		{
			if (!TutorialManager.instance.shipManagementTutorial.hasSeenTeamTab)
			{
				TutorialManager.instance.AddTutorialMessage(TutorialMessage.teamTab);
				TutorialManager.instance.shipManagementTutorial.hasSeenTeamTab = true;
			}
				
			// In the tutorial, the start button stays disabled until SelectAllMembers sets
			// hasSelectedAllTeamMembers.
			if (!TutorialManager.instance.shipManagementTutorial.hasSelectedAllTeamMembers)
			{
				Debug.Log("Disabled actualStartButton");
				actualStartButton.isEnabled = false;
			}
		}

		tabMap.isSelected = false;
        tabTeam.isSelected = true;
		mapPanel.gameObject.SetActive(false);
		teamPanel.gameObject.SetActive(true);
		
		if (OnInvestigate != null)
			OnInvestigate();
			
		Reposition(crewGrid, crewScrollView);
		
		tab = Tab.crew;
		
AudioHandler.instance.PlayUISound(MetagameSound.click_short04);
		
		LandingPartyClassUI.instance.Refresh();
	}

	/// <summary>
	/// Any ready state is withdrawn before the landing party changes.
	/// </summary>
	public void SelectAllMembers()
	{
		CancelReadyStateIfNecessary();

		LandingPartyInstantiator.instance.SelectAll();
		if (GameManager.instance.currentlyInTutorialGalaxy)
		{
			TutorialManager.instance.shipManagementTutorial.hasSelectedAllTeamMembers = true;
		}
		
		LandingPartyClassUI.instance.Refresh();
		AudioHandler.instance.PlayUISound(MetagameSound.INV_medium3);
	}

	/// <summary>
	/// Host-only coroutine, started by name from OnClickReady so that CancelReadyStateIfNecessary
	/// can stop it by name. It polls each frame until all players reach readyForTeleport, captures
	/// the cost (0 for a ship event), and blocks the UI. It then announces readiness for combat and
	/// registers OnPlayersReadyToTeleport to run once everyone reaches readyForCombat.
	/// </summary>
	IEnumerator WaitForAllPlayersIncludingHostToBeReady()
	{
		while (!NetworkManager.instance.host.HasEveryoneReachedState(NetPlayer.State.readyForTeleport))
			yield return null;

		fuelRequiredForTeleporting = LandingPartyInstantiator.instance.GetTeleportCost();

		if (GameManager.instance.shipEventSet)
			fuelRequiredForTeleporting = 0;

		NGUITools.SetActive(DistressHandler.instance.uiBlocker, true);

		HostSend.GameState.ReadyForCombat();
		NetworkManager.instance.host.localPlayer.SetState(NetPlayer.State.readyForCombat, true);
		NetworkManager.instance.host.WaitForPlayersToReachState(NetPlayer.State.readyForCombat, OnPlayersReadyToTeleport);
	}

	/// <summary>
	/// A second click while ready cancels. Otherwise the player is refused while a replication,
	/// cloning or trade is in progress, while matter is short (ignored for a ship event), or while
	/// no party is selected. The host then marks itself ready and starts waiting; a client only
	/// reports readiness to the host.
	/// </summary>
	void OnClickReady()
	{
		if (isReadyToTeleport)
		{
			CancelReadyStateIfNecessary();
			return;
		}
			
		if (ReplicatorManager.instance.IsProcessing)
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("NOT READY"),
				Language.GetTranslationByOriginal("Unable to teleport while a replication is in progress."),
				() => { },
				Language.GetTranslationByOriginal("OK"));
			return;
		}

		if (CloningLabManager.instance.processRunning)
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("NOT READY"),
				Language.GetTranslationByOriginal("Unable to teleport while a cloning is in progress."),
				() => { },
				Language.GetTranslationByOriginal("OK"));
			return;
		}

		if (TradeWindow.instance.visible)
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("NOT READY"),
				Language.GetTranslationByOriginal("Unable to teleport while a trade is in progress."),
				() => { },
				Language.GetTranslationByOriginal("OK"));
			return;
		}

		float teleportCost = LandingPartyInstantiator.instance.GetTeleportCost();
		float matter = GameManager.instance.ship.matter;
	
		// The cost is shown in red when it exceeds the available matter and in green otherwise.
		teleportCostLabel.text = ((teleportCost > matter) ? "[ff0000]" : "[00ff00]") + String.Format("{0}: ", Language.GetTranslationByOriginal("Teleport Cost")) + teleportCost.ToString("N0") + " " + Language.GetTranslationByOriginal("kg matter");
		
		if (!GameManager.instance.shipEventSet)
		{
			if (matter < teleportCost)
			{
				CautionBox.instance.Display(
					Language.GetTranslationByOriginal("NOT ENOUGH MATTER"),
					Language.GetTranslationByOriginal("You do not have enough matter to teleport your entire landing party!"),
					() => { },
					Language.GetTranslationByOriginal("OK"));
				return;
			}
		}
		else
		{
			teleportCost = 0;
		}
		
		if (!LandingPartyInstantiator.instance.HasSelectedLandingParty(null))
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("NO TEAM SELECTED"),
				Language.GetTranslationByOriginal("You must have at least one crew member in the landing party"),
				() => { },
				Language.GetTranslationByOriginal("OK"));
			return;
		}

		if (NetworkManager.instance.isHost)
		{
			HostSend.GameState.ReadyToBeTeleported(NetworkManager.instance.host.localPlayer, true);
			NetworkManager.instance.host.localPlayer.SetState(NetPlayer.State.readyForTeleport, true);
			HostSend.Misc.SystemMessage(NetworkManager.instance.host.localPlayer, true, SystemMessageDisplay.Message.PlayerIsReady, false);

			StartCoroutine("WaitForAllPlayersIncludingHostToBeReady");
		}
		else
		{
			ClientSend.GameState.ReadyToBeTeleported(true);
		}

		isReadyToTeleport = true;
		UpdateReadyButtonText();
	}
	
	/// <summary>
	/// Clients go straight to OnClickReady without the host-side checks. The host and single player
	/// check, in order: ship stationary, party selected, target chosen and in range (skipped for a
	/// ship event), and all players joined and loaded, before setting the map and checking matter.
	/// </summary>
	public void StartQuest()
	{
		if (startQuestPressed == Time.frameCount)
			return;
	
		startQuestPressed = Time.frameCount;
		
		if (NetworkManager.instance.isClient)
		{
			OnClickReady();
			return;
		}
		
		if (!GameManager.instance.ship.shipStationary)
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("SHIP MOVING"),
				Language.GetTranslationByOriginal("The ship must be on a stable orbit around the target before teleporting"),
				() => { },
				Language.GetTranslationByOriginal("OK"));

			return;
		}
		
		if (!LandingPartyInstantiator.instance.HasSelectedLandingParty(null))
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("NO TEAM SELECTED"),
				Language.GetTranslationByOriginal("You must have at least one crew member in the landing party"),
				() => { },
				Language.GetTranslationByOriginal("OK"));

			return;
		}
		
		if (!GameManager.instance.shipEventSet)
		{
			if (GalaxyMap.instance.inspected == null)
			{
				CautionBox.instance.Display(
					Language.GetTranslationByOriginal("NO TARGET SELECTED"),
					Language.GetTranslationByOriginal("Select a location to teleport to"),
					() => { },
					Language.GetTranslationByOriginal("OK"));
	
				return;
			}
			
			if (!GalaxyMap.instance.ValidateTransportLocation())
			{
				CautionBox.instance.Display(
					Language.GetTranslationByOriginal("TARGET TOO FAR"),
					Language.GetTranslationByOriginal("Currently selected location is not within teleporter range"),
					() => { },
					Language.GetTranslationByOriginal("OK"));
				
				return;
			}
		}

        if (NetworkManager.instance.isInMultiplayer)
        {
            if (!NetworkManager.instance.host.HasEveryoneJoinedGame() || !NetworkManager.instance.host.HasEveryoneLoadedMetaGame())
            {
                CautionBox.instance.Display(
                    Language.GetTranslationByOriginal("UNABLE TO TELEPORT"),
                    Language.GetTranslationByOriginal("Can't teleport while someone is joining the session."),
                    () => { },
                    Language.GetTranslationByOriginal("OK"));

                return;
            }
        }

		// With a ship event set, the current map stays whatever MapManager already holds.
		if (!GameManager.instance.shipEventSet)
		{
			MapManager.instance.SetCurrentMap(GalaxyMap.instance.inspected);
		}
		
		if (MapManager.instance.map == null)
			return;
		
		float teleportCost = LandingPartyInstantiator.instance.GetTeleportCost();
		float matter = GameManager.instance.ship.matter;
		
		if (!GameManager.instance.shipEventSet)
		{
			if (matter < teleportCost)
			{
				CautionBox.instance.Display(
					Language.GetTranslationByOriginal("NOT ENOUGH MATTER"),
					Language.GetTranslationByOriginal("You do not have enough matter to teleport your entire landing party!"),
					() => { },
					Language.GetTranslationByOriginal("OK"));
				return;
			}
		}
		else
		{
			teleportCost = 0;
		}
		
		if (GameManager.instance.currentlyInTutorialGalaxy)
			TutorialManager.instance.tutorialState = TutorialManager.TutorialStates.None;
		
		if (!GameManager.instance.shipEventSet && GalaxyMap.instance.inspected != null)
			GalaxyMap.instance.inspected.SetAsVisited();

		// The ship mode switches to combat before the branch. In host multiplayer, matter removal
		// and the scene load wait for the ready handshake in OnPlayersReadyToTeleport.
		GameManager.instance.SetShipMode(GameManager.ShipMode.combat);

		if (NetworkManager.instance.isInMultiplayer && NetworkManager.instance.isHost)
		{
			OnClickReady();
			return;
		}
		else
		{
			// Single player spends the matter before autosaving, then stores the crew level before
			// the target level is refreshed or the distress type resolved, matching the order of
			// the multiplayer path.
			GameManager.instance.ship.RemoveMatter(teleportCost);
			GameManager.instance.AutoSave();
			
			SettingsManager.instance.StoreCrewLevel();
			if (!GameManager.instance.shipEventSet)
				GalaxyMap.instance.inspected.RefreshMapTargetLevel();
			else
				GameManager.instance.ResolveDistressType();
			
			GameManager.instance.LoadScene(GameManager.Scene.combatMode);

			return;
		}
	}
	
	/// <summary>
	/// Runs on the host once every player has reached readyForCombat. It spends the captured
	/// matter, autosaves, sends the resolved distress type, and resets readyForCombat and
	/// loadedMetaGame for all players. It then sends each player's party list and the map target
	/// with the crew level. Finally it resets loadedMap and waits for everyone to load the map
	/// before starting the game, while the host loads combat at once.
	/// </summary>
	void OnPlayersReadyToTeleport()
	{
		GameManager.instance.ship.RemoveMatter(fuelRequiredForTeleporting);
		GameManager.instance.AutoSave();
	
		if (GameManager.instance.shipEventSet)
		{
			GameManager.instance.ResolveDistressType();
			HostSend.GameState.SetDistressType(GameManager.instance.distressType);
		}

		NetworkManager.instance.host.SetStateForAll(NetPlayer.State.readyForCombat, false);
		NetworkManager.instance.host.SetStateForAll(NetPlayer.State.loadedMetaGame, false);

		HostSend.GameState.PerPlayerLandingPartyLists();
		SettingsManager.instance.StoreCrewLevel();
		MapManager.instance.map.RefreshMapTargetLevel();
		HostSend.GameState.LoadMapTarget(MapManager.instance.map, SettingsManager.instance.crewLevel, GameManager.instance.currentShip);

		NetworkManager.instance.host.SetStateForAll(NetPlayer.State.loadedMap, false);

		NetworkManager.instance.host.WaitForPlayersToReachState(NetPlayer.State.loadedMap, () => {
			HostSend.GameState.StartGame();
			HostSend.GameState.DialogueModeChanged();
		});

		GameManager.instance.LoadScene(GameManager.Scene.combatMode);

	}

	/// <summary>
	/// Hidden while a ship event is set. Otherwise the colour tag is red when matter is below the
	/// cost: a cost of 1200 against 1000 matter gives "[ff0000]Teleport Cost: 1,200 kg matter",
	/// where N0 adds group separators for the current culture.
	/// </summary>
	public void UpdateTeleportCostLabel()
	{
		if (GameManager.instance.shipEventSet)
		{
			if (teleportCostLabel.enabled)
				teleportCostLabel.enabled = false;
			
			return;
		}
		
		if (!teleportCostLabel.enabled)
			teleportCostLabel.enabled = true;
		
		float teleportCost = LandingPartyInstantiator.instance.GetTeleportCost();
		teleportCostLabel.text = ((GameManager.instance.ship.matter < teleportCost) ? "[ff0000]" : "[00ff00]") + String.Format("{0}: ", Language.GetTranslationByOriginal("Teleport Cost")) + teleportCost.ToString("N0") + " " + Language.GetTranslationByOriginal("kg matter");
	}
	
	/// <summary>
	/// The nine handlers map one to one onto levels, in the same order as the dropdown entries.
	/// </summary>
	public void OnChangeASSLevel0()
	{
		ChangeASSLevel(ASSLevel.omChant);
	}
	
	public void OnChangeASSLevel1()
	{
		ChangeASSLevel(ASSLevel.whalesong);
	}
	
	public void OnChangeASSLevel2()
	{
		ChangeASSLevel(ASSLevel.smoothJazz);
	}
	
	public void OnChangeASSLevel3()
	{
		ChangeASSLevel(ASSLevel.radioSilence);
	}
	
	public void OnChangeASSLevel4()
	{
		ChangeASSLevel(ASSLevel.yourMamaJokes);
	}
	
	public void OnChangeASSLevel5()
	{
		ChangeASSLevel(ASSLevel.profanities);
	}
	
	public void OnChangeASSLevel6()
	{
		ChangeASSLevel(ASSLevel.racialInsults);
	}
	
	public void OnChangeASSLevel7()
	{
		ChangeASSLevel(ASSLevel.blasphemy);
	}
	
	public void OnChangeASSLevel8()
	{
		ChangeASSLevel(ASSLevel.vuvuzelaOrchestra);
	}

	public void OnAssLevelDropdownValueChange(string newValue)
	{
		ChangeASSLevel(GetAssLevel(newValue));
	}

	/// <summary>
	/// Finds the entry whose text equals the popup value and casts its item data to a level. It
	/// falls back to radioSilence, the no-change entry, when the text is not found or the item and
	/// data lists differ in length.
	/// </summary>
	ASSLevel GetAssLevel(string popupValue)
	{
		if (assLevelDropdownList.itemData.Count != assLevelDropdownList.items.Count)
			return ASSLevel.radioSilence;
			
		for (int i = 0; i < assLevelDropdownList.items.Count; i++)
		{
			if (assLevelDropdownList.items[i] == popupValue)
			{
				ASSLevel level = (ASSLevel)(int)assLevelDropdownList.itemData[i];
				
				return level;
			}
		}
		
		return ASSLevel.radioSilence;
	}
	
	/// <summary>
	/// Rebuilds the dropdown if it is empty. A client stores the value as its multiplayer level and
	/// shows it by index. The host or a single player stores it as the game level, and the host
	/// also broadcasts it.
	/// </summary>
	public void ChangeASSLevel(ASSLevel level)
	{
		if (assLevelDropdownList.itemData.Count == 0)
			RefreshAssLevelDropdown();
	
		if (NetworkManager.instance.isClient)
		{
			SettingsManager.instance.multiplayerASSLevel = level;
			assLevelDropdownList.value = assLevelDropdownList.items[(int)level];
		}
		else
		{
			SettingsManager.instance.ASSLevel = level;
			if (NetworkManager.instance.isHost)
				HostSend.GameState.GameASSLevel(null);
		}
	}
	
	void OnShipLocationChange(MapTarget newLocation)
	{
		// Ignored during distress. For a null location or one with a shipyard, the screen returns
		// to the map tab, and the landing party is cleared only while in the meta-game scene and
		// not already loading combat. The lists are then refreshed in their current order.
		if (!DistressHandler.instance.distress)
		{
			if (newLocation == null || newLocation.ShipyardAvailable())
			{
				ProcessMapTab();
				
				if (newLocation == null || newLocation.ShipyardAvailable())
				{
					if (GameManager.instance.scene == GameManager.Scene.metaGame && !GameManager.instance.IsLoadingScene(GameManager.Scene.combatMode))
						LandingPartyInstantiator.instance.Clear();
					
					RefreshLists(true);
				}
			}
		}
	}

	/// <summary>
	/// When the ship starts moving, the screen goes back to the map tab.
	/// </summary>
	void OnShipMove(bool move)
	{
		if (move)
			ProcessMapTab();
	}

	/// <summary>
	/// The coroutine is hosted on the game manager, so it does not depend on this screen's
	/// GameObject being active.
	/// </summary>
	void Reposition(UISortableGrid grid, UIScrollView view = null)
	{
		GameManager.instance.StartCoroutine(RepositionStuffSometimeInTheFuture(grid, view));
	}
	
	IEnumerator RepositionStuffSometimeInTheFuture(UISortableGrid grid, UIScrollView view)
	{
		// orderCrew is true only when no layout was already pending, so overlapping calls order
		// the crew once. Without a view, the coroutine only raises the flag. With a view, it waits
		// until the flag is false again, then resets the scroll position, orders the crew, and
		// turns sortByPosition back on.
		bool orderCrew = !grid.repositionNow;

		grid.repositionNow = true;
		
		if (view == null)
			yield break;
		
		while (grid.repositionNow)
			yield return null;
		
		view.ResetPosition();
		
		if (orderCrew)
			OrderCrew();

		grid.sortByPosition = true;
		
		yield break;
	}

	/// <summary>
	/// Moves each living member's item into the grid that matches its party membership and logs any
	/// member that has no item. It then removes items for remote members who are not in the party
	/// and updates the cost and start button. In multiplayer it also adds non-draggable team-grid
	/// items for other joined players' party members. useCurrentOrder switches off position sorting
	/// during the moves and restores it at the end.
	/// </summary>
	public void RefreshLists(bool useCurrentOrder)
	{
		if (useCurrentOrder)
		{
			teamGrid.sortByPosition = false;
			crewGrid.sortByPosition = false;
		}
		
		foreach (CrewMember member in CrewManager.instance.crew)
		{
			if (member.dead)
				continue;
			
			UICharacterGridListItem listItem = crewMembers.ContainsKey(member) ? crewMembers[member] : null;
			
			if (listItem == null)
			{
				Debug.LogError("UI desync in QuestScreen - character '" + member.name + "' does not exist in lists!");
				
				continue;
			}
			
			bool isInLandingParty = LandingPartyInstantiator.instance.IsInLandingParty(member);
			
			if (isInLandingParty && listItem.transform.parent == teamGrid)
			{
				continue;
			}
			
			if (!isInLandingParty && listItem.transform.parent == crewGrid)
			{
				continue;
			}
			
			UISortableGrid assignedGrid = isInLandingParty ? teamGrid : crewGrid;
			UISortableGrid previousGrid = isInLandingParty ? crewGrid : teamGrid;
			
			ReparentListItem(listItem, assignedGrid, previousGrid);
			// Reposition without a view only sets repositionNow, so repeated calls here just
			// request one more layout.
			Reposition(crewGrid);
			Reposition(teamGrid);
		}
		
		RemoveNonExistentListitems();
		
		UpdateTeleportCostLabel();
		UpdateStartMissionButton();
		
		if (!NetworkManager.instance.isInMultiplayer)
		{
			if (useCurrentOrder)
			{
				crewGrid.sortByPosition = true;
				teamGrid.sortByPosition = true;
			}
			
			return;
		}
		
		foreach (NetPlayer player in NetworkManager.instance.peer.playerList)
		{
			if (player.local || !player.joined)
				continue;
		
			List<CrewMember> playersCrew = LandingPartyInstantiator.instance.GetLandingPartyList(player);
			
			foreach (CrewMember member in playersCrew)
			{
				UICharacterGridListItem listItem = crewMembers.ContainsKey(member) ? crewMembers[member] : null;
				
				if (listItem != null)
					continue;

				listItem = AddCrewMemberToGrid(member, true);
				listItem.draggable = false;
				MetaGameHandler.instance.StartCoroutine(SetCutRect(listItem));
				
				Reposition(teamGrid);
			}
		}
		
		if (useCurrentOrder)
		{
			crewGrid.sortByPosition = true;
			teamGrid.sortByPosition = true;
		}

	}

	public void RepositionEverything()
	{		
		Reposition(crewGrid, crewScrollView);
		Reposition(teamGrid, landingPartyScrollView);
	}
	
	void RemoveNonExistentListitems()
	{
		// Items are collected first because DestroyCrewMember removes entries from crewMembers,
		// which cannot change while it is being enumerated.
		var itemsToRemove = new List<UICharacterGridListItem>();
		
		foreach (var pair in crewMembers)
		{
			if (!pair.Key.IsOwnedByLocalPlayer() && !LandingPartyInstantiator.instance.IsInLandingParty(pair.Key))
			{
				itemsToRemove.Add(pair.Value);
			}
		}
		
		foreach (var item in itemsToRemove)
		{
			if (!item.gameObject.activeInHierarchy)
				membersToBeDestroyed.Add(item.crewMember);
			else
				DestroyCrewMember(item.crewMember);
		}
	}
	
	/// <summary>
	/// Keeps only the local player's items and sorts them top first by descending world y; items at
	/// y 2.0, -1.0 and 0.5 come back in the order 2.0, 0.5, -1.0.
	/// </summary>
	List<UICharacterGridListItem> GetSortedListFromGrid(UISortableGrid grid)
	{
		List<UICharacterGridListItem> returnList = new List<UICharacterGridListItem>();
		
		for (int i = 0; i < grid.transform.childCount; i++)
		{
			UICharacterGridListItem item = grid.transform.GetChild(i).GetComponent<UICharacterGridListItem>();
			
			if (item != null && item.crewMember.IsOwnedByLocalPlayer())
				returnList.Add(item);
		}
		
		returnList.Sort( (UICharacterGridListItem x, UICharacterGridListItem y) => { return -x.transform.position.y.CompareTo(y.transform.position.y); } );
		
		return returnList;
	}
	
	public void OrderCrew()
	{
		// The index carries on from the team into the crew list: a team of 3 gets orders 0–2, and
		// the crew list starts at 3. Because order values are bytes, the scheme holds up to 256
		// listed members.
		byte index = 0;
		
		List<UICharacterGridListItem> teamList = GetSortedListFromGrid(teamGrid);
		teamList.ForEach((UICharacterGridListItem c) => { c.crewMember.order = index++; });
		
		List<UICharacterGridListItem> crewList = GetSortedListFromGrid(crewGrid);
		crewList.ForEach((UICharacterGridListItem c) => { c.crewMember.order = index++; });
					
		CrewManager.instance.SortCrew();
    }

	/// <summary>
	/// Recolours the items of every crew member owned by the given player, then refreshes the
	/// landing party class view.
	/// </summary>
	public void UpdatePlayerColor(NetPlayer player)
	{
		foreach (KeyValuePair<CrewMember, UICharacterGridListItem> pair in crewMembers)
		{
			if (pair.Key.IsOwnedByPlayer(player))
			{
				pair.Value.RefreshTeamColor();
			}
		}
		
		LandingPartyClassUI.instance.Refresh();
	}

	/// <summary>
	/// Only logs the selected value.
	/// </summary>
	public void OnQuestGiverValueChanged(string newValue)
	{
		Debug.Log(newValue);
	}

	/// <summary>
	/// Does nothing in single player or when not ready. The host broadcasts not-ready, resets its
	/// own state and stops the wait coroutine; stopping by name works because OnClickReady started
	/// it by name. A client only notifies the host.
	/// </summary>
	public void CancelReadyStateIfNecessary()
	{
		if (!NetworkManager.instance.isInMultiplayer || !isReadyToTeleport)
		{
			return;
		}

		if (NetworkManager.instance.isHost)
		{
			HostSend.GameState.ReadyToBeTeleported(NetworkManager.instance.host.localPlayer, false);
			NetworkManager.instance.host.localPlayer.SetState(NetPlayer.State.readyForTeleport, false);
			StopCoroutine("WaitForAllPlayersIncludingHostToBeReady");
			HostSend.Misc.SystemMessage(NetworkManager.instance.host.localPlayer, true, SystemMessageDisplay.Message.PlayerIsNotReady, false);
		}
		else
		{
			ClientSend.GameState.ReadyToBeTeleported(false);
		}

		isReadyToTeleport = false;
		UpdateReadyButtonText();
		Debug.Log("Ready state cancelled!");
	}
}
