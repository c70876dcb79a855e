/*
 * Runs the cloning lab screen: it keeps a grid of crew items in step with the crew manager's add,
 * remove and update events, lets the player select an item, shows that member's stats and clone
 * cost, and starts single or multi cloning through the cloning lab manager. The selection fields
 * and the copies count are shared by the selection, cost and clone paths, so the cost label and
 * clone button are worked out again whenever one of them or the ship's matter changes. Starting a
 * run sets cloningProcessRunning, which Update reads every frame to drive the progress shaders
 * until a finish event clears it and adds the results to the crew. Start subscribes to the manager
 * events and OnDestroy removes the same handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CloningLabScreen : MetaGameScreen
{
	/// <summary>
	/// Upper bound for copies; IncCopies stops here and the increment button is disabled once
	/// copies reaches it.
	/// </summary>
	private const int maxCopies = 10;

	/// <summary>
	/// Set in Awake, so instance returns null until this component has woken.
	/// </summary>
	private static CloningLabScreen myInstance;
	public static CloningLabScreen instance
	{
		get { return myInstance; }
	}


	public UILabel crewHeaderLabel;
	public UIGrid crewGrid;
	public UIGrid cloneGrid;
	public UIScrollView crewScrollView;
	public UIScrollView cloneScrollView;
	public UILabel matterLabel;
	public UIButton cloneButton;
	public UILabel cloneButtonLabel;
	public UIButton hireButton;
	public UISprite leftArrow;
	public UISprite rightArrow;
	public UISprite decoration;
	public UILabel errorLabel;

	// Stats
	public UIWidget statContainer;
	public CrewMemberPaperdoll paperDoll;
	public UILabel level;
	public UILabel health;
	public UILabel strength;
	public UILabel agility;
	public UILabel speed;
	public UILabel stamina;
	public UILabel willpower;
	public UILabel intelligence;

	// Cost
	public UILabel cloneCost;
	public UILabel cloneCostValue;


	public SpriteRenderer leftHand;
	public SpriteRenderer rightHand;

    public UILabel refundPointsTechLabel;

    public UIToggle autoCloneToggle;

	public UIButton resurrectAllButton;

	public UILabel multiModeLabel;

	public UISprite	multiModeProgressSprite;

	public UIButton incCopiesButton;

	public UIButton decCopiesButton;

	public UILabel	numCopies;

	public GameObject failEffectPrefab;

	public GameObject crewMemberGridPrefab;
	// Data
	List<UICharacterGridListItem> crewMembers;
	/// <summary>
	/// Items in the clone grid; DestroyCrewMember removes a member's item from here as well as from
	/// crewMembers.
	/// </summary>
	List<UICharacterGridListItem> clonedCharacters;
	/// <summary>
	/// Maps each member to its grid item and is the lookup for removal, updates and both finish
	/// handlers; Dictionary.Add throws if the same member is added twice.
	/// </summary>
	Dictionary<CrewMember, UICharacterGridListItem> characterItems;
	/// <summary>
	/// Members whose removal came while this object was inactive; Update destroys their items later
	/// and empties the list.
	/// </summary>
	List<CrewMember> membersToBeDestroyed;
	/// <summary>
	/// Primary selection, whose stats, paperdoll and clone cost are shown.
	/// </summary>
	UICharacterGridListItem selectedCharacter;
	/// <summary>
	/// Optional second selection; when set, the stat labels also show the first member's stats
	/// minus this one's.
	/// </summary>
	UICharacterGridListItem selectedCharacter2;
	/// <summary>
	/// True from a started run until a finish handler clears it; click selection and IncCopies are
	/// ignored while it is set, and Update animates only while it is set.
	/// </summary>
	bool cloningProcessRunning;

	/// <summary>
	/// Clones from the current run; emptied when a run starts and when it finishes.
	/// </summary>
	List<CrewMember> cloneResults = new List<CrewMember>();

	/// <summary>
	/// Copies made per single clone, kept between 1 and maxCopies; the cost is multiplied by it and
	/// OnCloningProcessFinish adds copies - 1 extra clones.
	/// </summary>
	int copies = 1;

	/// <summary>
	/// Kept so OnEnable can hand the same enumerator to StartCoroutine again.
	/// </summary>
	System.Collections.IEnumerator toggleCopiesCoroutineInstance;

	/// <summary>
	/// Creates the collections before Start subscribes to crew events, so AddCrewMemberToGrid never
	/// sees null lists.
	/// </summary>
	void Awake()
	{
		myInstance = this;

		crewMembers = new List<UICharacterGridListItem>();
		clonedCharacters = new List<UICharacterGridListItem>();
		characterItems = new Dictionary<CrewMember, UICharacterGridListItem>();

		membersToBeDestroyed = new List<CrewMember>();
	}

	protected override void Start ()
	{
		base.Start();
		

		screen = Screen.cloningLab;

		// The refund label starts hidden and is shown only if either of the two technologies is
		// achieved.
		refundPointsTechLabel.gameObject.SetActive(false);
		if ( TechTree.local != null)
		{
			if ( TechTree.local.psychopatternRepla.achieved ||
				 TechTree.local.chemContSCG.achieved)
			{
				refundPointsTechLabel.gameObject.SetActive(true);
			}
		}
		
		// Listen to Cloning Lab events
		GameManager.instance.ship.OnMatterChange += OnMatterChange;
		CrewManager.instance.OnAddCrewMember += AddCrewMemberToGrid;
		CrewManager.instance.OnRemoveCrewMember += RemoveCrewMemberFromGrid;
		CrewManager.instance.OnCrewMemberUpdate += UpdateCrewMember;
		CloningLabManager.instance.OnCloningProcessFinish += OnCloningProcessFinish;
		CloningLabManager.instance.OnMultiCloningProcessFinish += OnMultiCloningProcessFinish;
		TechTree.OnAchieveNewTechnology += OnAchieveNewTechnology;

		// Set matter label and buttons
		OnMatterChange(0, GameManager.instance.ship.credits);

		// Start cloning decorations
		ToggleCloningDecorations();

		// Hide decoration
		decoration.enabled = false;

		// Hide stats
		statContainer.gameObject.SetActive(false);

		// Hide error label
		errorLabel.enabled = false;

		//Disable clone button
		cloneButton.isEnabled = false;

		//Disable hire button
		hireButton.isEnabled = false;

		//Enable copies buttons
		toggleCopiesCoroutineInstance = ToggleCopiesButtonSometimeInTheFuture();
		// The coroutine waits for TechTree.local, so the copy buttons are set even if the tech
		// tree is not yet loaded.
		StartCoroutine(toggleCopiesCoroutineInstance);

		// A progress of 1 is the resting value; during a run Update drives the hands between 0.35
		// and 0.95.
		leftHand.material.SetFloat("_Progress", 1f);
		rightHand.material.SetFloat("_Progress", 1f);

		multiModeLabel.gameObject.SetActive(false);

		multiModeProgressSprite.gameObject.SetActive(false);

		// Hidden at the end, after all widgets and subscriptions are set up.
		Hide();
	}

	void OnEnable()
	{
		if ( toggleCopiesCoroutineInstance != null )
		{
			StartCoroutine(toggleCopiesCoroutineInstance);
		}
	}

	/// <summary>
	/// Polls once per frame until TechTree.local exists, then enables the copy buttons only if
	/// rnaSynth is achieved and copies is in range; with copies at 1 the increment is on and the
	/// decrement off.
	/// </summary>
	System.Collections.IEnumerator ToggleCopiesButtonSometimeInTheFuture()
	{
		while ( TechTree.local == null )
		{
			yield return null;
		}

		incCopiesButton.isEnabled = TechTree.local.rnaSynth.achieved && copies < maxCopies;
		decCopiesButton.isEnabled = TechTree.local.rnaSynth.achieved && copies > 1;

		yield break;
	}

	/// <summary>
	/// Writes "SHIP CREW (count / capacity)" using NGUI color tags, red when the crew is
	/// overburdened and cyan otherwise; 8 crew with capacity 10 reads "(8 / 10)".
	/// </summary>
	void UpdateCrewHeaderLabel()
	{
		if (crewHeaderLabel != null)
		{
			string countStr = null;
			if (CrewManager.instance.IsOverburdened)
			{
				countStr = string.Format("[ff0000]({0} / {1})[-]", CrewManager.instance.crew.Count,
					CrewManager.instance.CrewMaxCapacity);
						
			}
			else
			{
				countStr = string.Format("[00ffff]({0} / {1})[-]", CrewManager.instance.crew.Count,
					CrewManager.instance.CrewMaxCapacity);
			}

			crewHeaderLabel.text = string.Format("[00ffff]SHIP CREW[-] {0}", countStr);
		}
	}

	/// <summary>
	/// Shows the button only while dead members exist; the tooltip states the total cost only when
	/// it exceeds the ship's matter, and the click handler repeats that check itself.
	/// </summary>
	void UpdateResurrectAllButton()
	{
		if ( CrewManager.instance.CrewHasDeadMembers )
		{
			resurrectAllButton.gameObject.SetActive(true);
			float resurrectCost = GetResurrectAllCost();
			if ( resurrectCost > GameManager.instance.ship.matter )
			{
				resurrectAllButton.GetComponent<ShowTooltip>().enabled = true;
				resurrectAllButton.GetComponent<ShowTooltip>().TooltipText = 
					string.Format("Not enough matter, resurrect all costs {0} matter", resurrectCost);
			}
			else
			{
				resurrectAllButton.GetComponent<ShowTooltip>().enabled = false;
			}
		}
		else
		{
			resurrectAllButton.gameObject.SetActive(false);
		}
	}

	protected override void Update()
	{
		base.Update();
		
		// Update destroyed crew members
		if (membersToBeDestroyed.Count != 0)
		{
			// Destroys items whose removal was deferred while inactive; the list is cleared after
			// the loop, not inside it, so it is not changed while being enumerated.
			foreach (CrewMember member in membersToBeDestroyed)
			{
				DestroyCrewMember(member);
			}
			membersToBeDestroyed.Clear();
		}

		// Header and resurrect button are refreshed every frame, so crew count and matter changes
		// show without events.
		UpdateCrewHeaderLabel();
		UpdateResurrectAllButton();

		// Update cloning process
		if (cloningProcessRunning == false)
		{
			// With no run active, the multi mode widgets are hidden and no shader is touched.
			multiModeProgressSprite.gameObject.SetActive(false);
			multiModeLabel.gameObject.SetActive(false);
			return;
		}

		if(!CloningLabManager.instance.MultiMode)
		{			
			// Single mode maps progress p to 0.6p on the paperdoll and 0.35 + 0.6p on the hands; p
			// = 0.5 gives 0.3 and 0.65, p = 1 gives 0.6 and 0.95.
			paperDoll.paperdollRenderer.material.SetFloat("_Progress", 0.6f * CloningLabManager.instance.cloningProgress);

			leftHand.material.SetFloat("_Progress", 0.35f + 0.6f * CloningLabManager.instance.cloningProgress);
			rightHand.material.SetFloat("_Progress", 0.35f + 0.6f * CloningLabManager.instance.cloningProgress);			

			multiModeLabel.gameObject.SetActive(false);

			multiModeProgressSprite.gameObject.SetActive(false);
		}
		else
		{
			// Multi mode shows progress only as the sprite fill, clamped to 0..1.
			decoration.enabled = true;
			
			if ( !multiModeProgressSprite.gameObject.activeInHierarchy )
			{
				multiModeProgressSprite.gameObject.SetActive(true);
			}
			multiModeProgressSprite.fillAmount = Mathf.Clamp01(CloningLabManager.instance.cloningProgress);
		}
	}

	void OnDestroy()
	{
		// Skips unsubscribing when GameManager.instance is null.
		if ( GameManager.instance == null )
		{
			return;
		}

		// Removes exactly the handlers Start added, so the managers stop calling into a destroyed
		// screen.
		GameManager.instance.ship.OnMatterChange -= OnMatterChange;
		CrewManager.instance.OnAddCrewMember -= AddCrewMemberToGrid;
		CrewManager.instance.OnRemoveCrewMember -= RemoveCrewMemberFromGrid;
		CrewManager.instance.OnCrewMemberUpdate -= UpdateCrewMember;
		CloningLabManager.instance.OnCloningProcessFinish -= OnCloningProcessFinish;
		CloningLabManager.instance.OnMultiCloningProcessFinish -= OnMultiCloningProcessFinish;
		TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
	}

	public override void Display()
	{
		base.Display();

		// Grids and scroll views are laid out again each time the screen is shown.
		UpdateCrewHeaderLabel();		
		crewGrid.Reposition();
		crewScrollView.ResetPosition();
		
		cloneGrid.Reposition();
		cloneScrollView.ResetPosition();

		UpdateResurrectAllButton();

		// The toggle is synced from the stored setting each time, so changes made elsewhere show
		// here.
		autoCloneToggle.Set(SettingsManager.instance.AutomaticallyResurrectDeadCrewMembers);

		// Cost is recomputed only when a crew member is selected alone; a comparison selection
		// keeps its labels.
		if ( selectedCharacter != null && selectedCharacter.crewMember.partOfCrew &&
			 selectedCharacter2 == null )
		{
			CanWeAffordAllThisCrap();
		}

        if (TechTree.local != null)
        {
            // Here the label is only ever turned on, never off.
            if (TechTree.local.psychopatternRepla.achieved ||
                 TechTree.local.chemContSCG.achieved)
            {
                refundPointsTechLabel.gameObject.SetActive(true);
            }
        }
	}

	public void OnAutoCloneToggle( bool newValue )
	{
		// Stores the toggle value in the settings and applies them at once.
		SettingsManager.instance.AutomaticallyResurrectDeadCrewMembers = newValue;
		SettingsManager.instance.ApplySettings(true, false);
	}

	void OnMatterChange(float oldMatter, float newMatter)
	{
		// Both matter values are ignored; the cost colour and clone button are simply recomputed
		// against the ship's current matter.
		if ( selectedCharacter != null && selectedCharacter.crewMember.partOfCrew &&
			 selectedCharacter2 == null )
		{
			CanWeAffordAllThisCrap();
		}
	}

    private void OnAchieveNewTechnology(TechTree tree, Technology tech)
    {
        // Only rnaSynth unlocks the copy buttons, each then enabled by the copies range.
        if (TechTree.local != null && tech == TechTree.local.rnaSynth)
        {
            incCopiesButton.isEnabled = copies < maxCopies;
            decCopiesButton.isEnabled = copies > 1;
        }
    }

	void AddCrewMemberToGrid(CrewMember member)
	{
		// Builds a grid item from the prefab under crewGrid and wires its click and hover
		// callbacks to this screen.
		GameObject itemGo = NGUITools.AddChild(crewGrid.gameObject, crewMemberGridPrefab);
		UICharacterGridListItem item = itemGo.GetComponent<UICharacterGridListItem>();
		item.crewMember = member;
		item.OnMouseClick = OnClickCharacter;
		item.OnMouseHover = OnMouseHoverOverCharacter;

		// Hide character box
		item.Toggle(false);

		// Initialize paperdoll
		InitializeCharacterListItemPaperdoll(item, true);

		// The item goes into the ordered list and the lookup; a member already in characterItems
		// makes Add throw here.
		crewMembers.Add(item);

		// Add item to our list of items
		characterItems.Add(member, item);

		// Reposition items in grid
		crewGrid.Reposition();

		// Move scroll view panel bounds to its parent scroll view bounds
		crewScrollView.ResetPosition();

	}

	void RemoveCrewMemberFromGrid(CrewMember member)
	{
		// While the screen's object is inactive, destruction is deferred to Update.
		if (gameObject.activeSelf == false)
		{
			membersToBeDestroyed.Add(member);
			return;
		}
		DestroyCrewMember(member);
	}

	void DestroyCrewMember(CrewMember member)
	{
		// Members without an item are ignored, so a repeated removal does nothing.
		if (!characterItems.ContainsKey(member))
		{
			return;
		}

		// Get item
		UICharacterGridListItem item = characterItems[member];

		// Remove from our list
		characterItems.Remove(member);

		// If either selected item is going away, both selections are dropped and the stat panel
		// hidden.
		if (selectedCharacter == item || selectedCharacter2 == item)
		{
			statContainer.gameObject.SetActive(false);
			selectedCharacter = null;
			selectedCharacter2 = null;
		}

		// Remove from the ordered list
		if (crewMembers.Contains(item))
		{
			crewMembers.Remove(item);
		}

		// Remove from the ordered list
		if (clonedCharacters.Contains(item))
		{
			clonedCharacters.Remove(item);
		}

		// Destroy object
		NGUITools.Destroy(item.gameObject);

		// Reposition items in grid
		crewGrid.Reposition();

		// Move scroll view panel bounds to its parent scroll view bounds
		crewScrollView.ResetPosition();

		// Both grids are repositioned because the item could have been in either.
		cloneGrid.Reposition();

		cloneScrollView.ResetPosition();
	}

	void UpdateCrewMember(CrewMember member)
	{
		// Only members with an item are refreshed; others are ignored.
		if (characterItems.ContainsKey(member))
		{
			characterItems[member].UpdateData();
		}
	}

	/// <summary>
	/// Templates and clones are paired by index, so templates must hold at least clones.Count
	/// entries; a null clone marks a failed copy.
	/// </summary>
	void OnMultiCloningProcessFinish(List<CrewMember> templates, List<CrewMember> clones)
	{
		ReplicatorManager.instance.StopMaterializingSoundMember();

		for(int x = 0; x < clones.Count; ++x)
		{
			CrewMember template = templates[x];
			CrewMember clone = clones[x];


			if( clone != null )
			{
				// A template that lost its grid item is not removed or added here.
				UICharacterGridListItem item = template != null && characterItems.ContainsKey(template) ? characterItems[template] : null;
				if( item != null )
				{
					if( item.crewMember.dead )
					{
						// Remove dead character
						CrewManager.instance.RemoveMemberFromCrew(item.crewMember);
					}
					
					// Add new crew member to crew
					CrewManager.instance.AddMemberToCrew(clone);
					
					// Disable hire button
					hireButton.isEnabled = false;
					
					// Hide decoration
					decoration.enabled = false;
				}
				
				// Organize and reset scrolls
				cloneGrid.Reposition();
				// Grid and scroll are reset after every successful pair, not once at the end.
				cloneScrollView.ResetPosition();
			}
			else
			{
				// Show error label
				errorLabel.enabled = true;
				
				// Hide stats
				statContainer.gameObject.SetActive(false);
				
				// Spawn fail effect
				GameObject failEffect = (GameObject) Instantiate(failEffectPrefab, paperDoll.transform.position, Quaternion.identity);
				// Each failed pair spawns its own fail effect at a quarter of its scale and clears
				// the paperdoll.
				failEffect.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
				paperDoll.SetParentCrewMember(null);
			}
		}

		// Set done
		cloningProcessRunning = false;

		// The run ends after all pairs are handled, success or failure.
		cloneResults.Clear();

	}

	void OnCloningProcessFinish(CrewMember template, CrewMember clone)
	{
		ReplicatorManager.instance.StopMaterializingSoundMember();

		if (clone != null)
		{
			// The item is looked up by template; a template without an item still yields a clone
			// below but no crew swap.
			UICharacterGridListItem item = template != null && characterItems.ContainsKey(template) ? characterItems[template] : null;
			if (item != null)
			{
				// A dead template is removed before the clone is added, so resurrecting keeps the
				// crew count unchanged.
				if (item.crewMember.dead)
				{
					// Remove dead character
					CrewManager.instance.RemoveMemberFromCrew(item.crewMember);
				}

				// Add new crew member to crew
				CrewManager.instance.AddMemberToCrew(clone);

				// Disable hire button
				hireButton.isEnabled = false;

				// Hide decoration
				decoration.enabled = false;
			}

			// More than 1 copy?
			for (int i = 1; i < copies; ++i)
			{
				// Extra copies from the same template and first clone; with copies = 3 the loop
				// runs for i = 1 and 2, giving three clones in total.
				CrewMember newClone = CloningLabManager.instance.Copy(template, clone);
				CrewManager.instance.AddMemberToCrew(newClone);
			}

			// Organize and reset scrolls
			cloneGrid.Reposition();
			cloneScrollView.ResetPosition();
		}
		else
		{
			// Show error label
			errorLabel.enabled = true;
			
			// Hide stats
			statContainer.gameObject.SetActive(false);

			// Spawn fail effect
			GameObject failEffect = (GameObject) Instantiate(failEffectPrefab, paperDoll.transform.position, Quaternion.identity);
			// The fail effect spawns at the paperdoll at a quarter scale, and the paperdoll is
			// then cleared.
			failEffect.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
			paperDoll.SetParentCrewMember(null);
		}

		// Shader progress is reset for both success and failure.
		paperDoll.paperdollRenderer.material.SetFloat("_Progress", 1f);

		leftHand.material.SetFloat("_Progress", 1f);
		rightHand.material.SetFloat("_Progress", 1f);

		// Set done
		cloningProcessRunning = false;

		cloneResults.Clear();

		ToggleCloningDecorations();

		// Only the host refreshes lobby data after the crew changed.
		if (NetworkManager.instance.isHost)
		{
			NetworkManager.instance.UpdateMultiplayerLobbyData();
		}
	}

	/// <summary>
	/// The crew flag picks which scroll view clips the item's paperdoll.
	/// </summary>
	void InitializeCharacterListItemPaperdoll(UICharacterGridListItem item, bool crew)
	{
		// Set parent
		item.gridListItemPaperdoll.SetParentCrewMember(item.crewMember);
		
		// Apply textures
		item.gridListItemPaperdoll.ApplyTextures();
		
		// Set the cut rect
		SetPaperdollCutRect(item, crew ? crewScrollView : cloneScrollView);
	}

	void SetPaperdollCutRect(UICharacterGridListItem item, UIScrollView scrollView)
	{
		// Corners 0 and 2 are opposite corners of the panel; the swaps below make min at most max
		// on each axis, so cutRect is (xMin, yMin, xMax, yMax).
		Vector3 min = scrollView.GetComponent<UIPanel>().worldCorners[0];
		Vector3 max = scrollView.GetComponent<UIPanel>().worldCorners[2];
		
		if (min.x > max.x)
		{
			float aux = min.x;
			min.x = max.x;
			max.x = aux;
		}
		
		if (min.y > max.y)
		{
			float aux = min.y;
			min.y = max.y;
			max.y = aux;
		}
		
		Vector4 cutRect = new Vector4(min.x, min.y, max.x, max.y);
		
		item.gridListItemPaperdoll.SetCutRect(cutRect);
		item.gridListItemPaperdoll.transform.localScale = new Vector3(68.57563f, 68.57563f, 1);
		
		SetSpriteCutRect(item.leftHand, cutRect);
		SetSpriteCutRect(item.rightHand, cutRect);
	}

	void SetSpriteCutRect(SpriteRenderer sprite, Vector4 cutRect)
	{
		// _Size is a tenth of the texture size; a 256 by 128 texture gives (25.6, 12.8, 25.6,
		// 12.8).
		float w = 0.1f * sprite.sprite.texture.width;
		float h = 0.1f * sprite.sprite.texture.height;
		sprite.material.SetVector("_CutRect", cutRect);
		sprite.material.SetVector("_Size", new Vector4(w, h, w, h));
	}

	void OnMouseHoverOverCharacter(UICharacterGridListItem item, bool hover)
	{		
	}

	void OnClickCharacter(UICharacterGridListItem item, bool pressed)
	{
		// Acts on release only, and does nothing while a run is active.
		if (pressed)
		{
			return;
		}
		
		// Clone process is running
		if (cloningProcessRunning)
		{
			return;
		}
		
		SelectCharacter(item);
	}

	void HideCharacterInfo()
	{
		// Only the primary selection is cleared here; callers handle selectedCharacter2.
		selectedCharacter = null;
		
		// Hide stats
		statContainer.gameObject.SetActive(false);
		
		//Disable clone button
		cloneButton.isEnabled = false;

		//Disable hire button
		hireButton.isEnabled = false;

		// Stop cloning decorations
		decoration.enabled = false;
	}

	public void SelectCharacter()
	{
		// Selects whichever item the dictionary enumerates first; with no items nothing happens.
		foreach (var kvp in characterItems)
		{
			SelectCharacter(kvp.Value);
			break;
		}
	}

	/// <summary>
	/// The buttons are set before the reselect check, so clicking the selected item again turns
	/// them off through HideCharacterInfo.
	/// </summary>
	void SelectCharacter(UICharacterGridListItem char1, UICharacterGridListItem char2=null)
	{
		// Hide error label
		errorLabel.enabled = false;

		// Start cloning decorations
		decoration.enabled = true;

		//Enable clone button
		if ( char1.crewMember.partOfCrew )
		{
			// For crew members this follows the manager's isActive, but ShowCharacter then
			// overrides it with the affordability check.
			cloneButton.isEnabled = CloningLabManager.instance.isActive;			

			//Disable hire button
			hireButton.isEnabled = false;
		}
		else
		{
			cloneButton.isEnabled = false;

			//Enable hire button
			hireButton.isEnabled = true;
		}

		
		// Toggle and update scrolling
		if (selectedCharacter != null)
		{
			selectedCharacter.Toggle(false);
		}

		if (selectedCharacter2 != null)
		{
			selectedCharacter2.Toggle(false);
			selectedCharacter2 = null;
		}

		// Reselect
		if (selectedCharacter == char1)
		{
			// Deselect character
			HideCharacterInfo();
			return;
		}
		else
		{
			selectedCharacter = char1;
			selectedCharacter.Toggle(true);
			
			if ( char2 != null )
			{
				selectedCharacter2 = char2;
				selectedCharacter2.Toggle(true);
			}
		}

		// Show stats
		statContainer.gameObject.SetActive(true);
		// char2 is only a comparison; its stats are never shown on their own.
		ShowCharacter(char1.crewMember, char2 != null ? char2.crewMember : null);
	}

	void ShowCharacter(CrewMember member, CrewMember cmp)
	{
		// Make sure paperdoll parent is ON
		if (paperDoll.transform.parent.gameObject.activeSelf == false)
		{
			// The paperdoll's parent object is turned on if it was off, so the paperdoll becomes
			// visible.
			paperDoll.transform.parent.gameObject.SetActive(true);
		}

		paperDoll.SetParentCrewMember(member);
		paperDoll.ApplyTextures();

		level.text = member.stats.level.ToString();
		health.text = member.stats.unmodifiedMaxHealth.ToString("N0");
		strength.text = member.stats.strength.ToString("N0");
		agility.text = member.stats.agility.ToString("N0");
		speed.text = member.stats.speed.ToString("N0");
		stamina.text = member.stats.stamina.ToString("N0");
		willpower.text = member.stats.willpower.ToString("N0");
		intelligence.text = member.stats.intelligence.ToString("N0");

		if ( cmp != null )
		{
			// Each delta is member minus cmp, truncated to int; member strength 12 against 9 gives
			// "12 (+3)", and the format writes 0 for no change.
			int dLevel = (int) -(cmp.stats.level - member.stats.level);
			int dhealth = (int) -(cmp.stats.unmodifiedMaxHealth - member.stats.unmodifiedMaxHealth);
			int dstrength = (int) -(cmp.stats.strength - member.stats.strength);
			int dagility = (int) -(cmp.stats.agility - member.stats.agility);
			int dspeed =  (int) -(cmp.stats.speed - member.stats.speed);
			int dstamina =  (int) -(cmp.stats.stamina - member.stats.stamina);
			int dwillpower =  (int) -(cmp.stats.willpower - member.stats.willpower);
			int dintelligence =  (int) -(cmp.stats.intelligence - member.stats.intelligence);

			level.text += " (" + dLevel.ToString("+#;-#;0") + ")";
			health.text += " (" + dhealth.ToString("+#;-#;0") + ")";
			strength.text += " (" + dstrength.ToString("+#;-#;0") + ")";
			agility.text += " (" + dagility.ToString("+#;-#;0") + ")";
			speed.text += " (" + dspeed.ToString("+#;-#;0") + ")";
			stamina.text += " (" + dstamina.ToString("+#;-#;0") + ")";
			willpower.text += " (" + dwillpower.ToString("+#;-#;0") + ")";
			intelligence.text += " (" + dintelligence.ToString("+#;-#;0") + ")";
		}

		// Cost and clone button apply only to crew members; items not in the crew can only be
		// hired.
		if (member.partOfCrew)
		{
			cloneCost.enabled = true;
			cloneCostValue.enabled = true;
			CanWeAffordAllThisCrap();
		}
		else
		{
			cloneCost.enabled = false;
			cloneCostValue.enabled = false;
			cloneButton.isEnabled = false;
		}
	}

	public void OnClickCloneButton()
	{
		if (selectedCharacter == null)
		{
			return;
		}

		// Only a living member with unspent TP gets the warning; confirming calls CloneCrewMember
		// through the caution box.
		if ( selectedCharacter.crewMember.stats.freeTP > 0 && !selectedCharacter.crewMember.dead)
		{
			CautionBox.instance.Display(
				Language.GetTranslationByOriginal("CLONING AND TP"),
				Language.GetTranslationByOriginal("You are cloning a crew member with unallocated Training Points. These points will not be cloned, do you still want to proceed?"),
				CloneCrewMember, null, Language.GetTranslationByOriginal("CLONE"), Language.GetTranslationByOriginal("CANCEL"), false);
		}
		else
		{
			CloneCrewMember(false);
		}
	}

	/// <summary>
	/// Guards run in order: selection, capacity, crew membership, busy manager, then cost unless
	/// free; a dead member skips the capacity check because its clone replaces it.
	/// </summary>
	public void CloneCrewMember(bool free=false)
	{
		if ( selectedCharacter == null )
		{
			return;
		}

		// Cancel ready state before touching the crew manager.
		QuestScreen.instance.CancelReadyStateIfNecessary();

		if (CrewManager.instance.crew.Count >= CrewManager.instance.CrewMaxCapacity && !selectedCharacter.crewMember.dead)
		{
			CautionBox.instance.Display(
				"CREW CAPACITY FULL",
				"Your ship can't accommodate any more privateers. Install additional living quarters or disintegrate privateers to make more room.", null, Language.GetTranslationByOriginal("OK"));

			return;
		}
		
		if (selectedCharacter.crewMember.partOfCrew == false)
		{
			return;
		}

		// Process already running
		if (CloningLabManager.instance.processRunning)
		{
			return;
		}
		
		// Cost is copies times the per-clone cost; 3 copies at 40 gives 120 matter.
		float cost = copies * CloningLabManager.instance.GetCloneMatterCost(selectedCharacter.crewMember);
		
		// Check if we can afford it
		if (cost > GameManager.instance.ship.matter && !free)
		{
			return;
		}

		// Show stats
		statContainer.gameObject.SetActive(true);
		
		// Hide error label
		errorLabel.enabled = false;
		
		// Remove cost from matter
		if ( !free )
		{
			// Matter is taken before the run starts; a free run costs nothing.
			GameManager.instance.ship.RemoveMatter(cost);
		}

		//Clear results
		cloneResults.Clear();

		// Start cloning the crew member
		CrewMember clone = CloningLabManager.instance.StartCloningProcess(selectedCharacter.crewMember, free);

		// Cloning process started
		cloningProcessRunning = true;

		ReplicatorManager.instance.StartMaterializingSoundMember();

		// Enable cloning decorations
		ToggleCloningDecorations();
		
		// With no clone returned the paperdoll shows the template; otherwise it shows the clone,
		// which is recorded in cloneResults.
		if (clone == null)
		{
			paperDoll.SetParentCrewMember(selectedCharacter.crewMember);
			paperDoll.ApplyTextures();
		}
		else
		{
			paperDoll.SetParentCrewMember(clone);
			paperDoll.ApplyTextures();

			cloneResults.Add(clone);
		}
	}

	/// <summary>
	/// Sums the per-member clone cost of all dead members, not multiplied by copies; two dead at 30
	/// and 45 give 75, none give 0.
	/// </summary>
	public float GetResurrectAllCost()
	{
		List<CrewMember> deadCrew = CrewManager.instance.GetAllDeadCrewMembers();

		float realCost = 0f;

		foreach ( CrewMember member in deadCrew )
		{
			realCost += CloningLabManager.instance.GetCloneMatterCost(member);
		}

		return realCost;
	}

	public void OnClickResurrectAllButton()
	{
		// Process already running
		if (CloningLabManager.instance.processRunning)
		{
			return;
		}
		
		// Cancel ready state before touching the crew manager.
		QuestScreen.instance.CancelReadyStateIfNecessary();

		// Selection and paperdoll are cleared before the cost check, so an unaffordable click
		// still deselects.
		HideCharacterInfo();
		paperDoll.SetParentCrewMember(null);

		List<CrewMember> deadCrew = CrewManager.instance.GetAllDeadCrewMembers();
		
		float realCost = GetResurrectAllCost();

		// Check if we can afford it
		if (realCost > GameManager.instance.ship.matter)
		{
			return;
		}

		// The total is paid up front and the manager's returned list replaces cloneResults.
		GameManager.instance.ship.RemoveMatter(realCost);
		
		// Start cloning the crew member
		cloneResults = CloningLabManager.instance.StartMultiCloningProcess(deadCrew);

		// Cloning process started
		cloningProcessRunning = true;

		ReplicatorManager.instance.StartMaterializingSoundMember();
	}

	/// <summary>
	/// The arrows follow cloningProcessRunning; this is called at Start, after starting a single
	/// run and after it ends.
	/// </summary>
	void ToggleCloningDecorations()
	{	
		if ( cloningProcessRunning )
		{
			leftArrow.enabled = true;
			rightArrow.enabled = true;
		}
		else
		{
			leftArrow.enabled = false;
			rightArrow.enabled = false;
		}
	}

	public void HireClone()
	{
		// Only items outside the crew can be hired.
		if (selectedCharacter == null || selectedCharacter.crewMember.partOfCrew)
		{
			return;
		}

		if ( selectedCharacter2 != null )
		{
			selectedCharacter2.Toggle(false);
		}

		// Get crew member
		CrewMember hiredCrew = selectedCharacter.crewMember;
		
		// Remove from the clone list
		RemoveCrewMemberFromGrid(hiredCrew);
		
		// Add it to the ship
		CrewManager.instance.AddMemberToCrew(hiredCrew);

		if (NetworkManager.instance.isHost)
		{
			NetworkManager.instance.UpdateMultiplayerLobbyData();
		}
		
		// Disable hire button
		hireButton.isEnabled = false;

		// Hide decoration
		decoration.enabled = false;
	}

	public void IncCopies()
	{
		// Ignored while a run is active; copies stops at maxCopies, so at 10 it stays 10 and the
		// increment button is disabled.
		if ( cloningProcessRunning ) return;
		if ( copies < maxCopies )
		{
			copies++;
		}

		incCopiesButton.isEnabled = copies < maxCopies;
		decCopiesButton.isEnabled = copies > 1;

		numCopies.text = copies.ToString();

		CanWeAffordAllThisCrap();
	}

	public void DecCopies()
	{
		// Copies never drops below 1; at 1 the decrement button is disabled.
		if ( copies > 1 )
		{
			copies--;
		}		

		incCopiesButton.isEnabled = copies < maxCopies;
		decCopiesButton.isEnabled = copies > 1;

		numCopies.text = copies.ToString();

		CanWeAffordAllThisCrap();
	}

	private void CanWeAffordAllThisCrap()
	{
		// Cost is 0 with no selection; 2 copies at 12.5 shows "25.0 KG".
		float cost = selectedCharacter != null ? copies * CloningLabManager.instance.GetCloneMatterCost(selectedCharacter.crewMember) : 0f;

		cloneCostValue.text = string.Format(Language.GetTranslationByOriginal("{0} KG"), cost.ToString("N1"));

		// Red when the cost exceeds the ship's matter, orange otherwise.
		cloneCostValue.color = cost > GameManager.instance.ship.matter
							   ? Color.red
							   : new Color(0.945f, 0.353f, 0);

		// Enabled only when affordable and a crew member is selected.
		cloneButton.isEnabled = cost <= GameManager.instance.ship.matter &&
								selectedCharacter != null && selectedCharacter.crewMember.partOfCrew;

		if ( selectedCharacter != null && selectedCharacter.crewMember != null )
		{
			// A dead member shows "RESURRECT", any other case "CLONE".
			if ( selectedCharacter.crewMember.dead )
			{
				cloneButtonLabel.text = "RESURRECT";
			}
			else
			{
				cloneButtonLabel.text = "CLONE";
			}
		}
		else
		{
			cloneButtonLabel.text = "CLONE";
		}
	}
}
