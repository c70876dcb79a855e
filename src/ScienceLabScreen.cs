/*
 * Runs the science lab screen, where the player picks technologies, pays for them in research
 * points and confirms them into the local tech tree. Clicks and hovers come in from UITechnology
 * callbacks. Picks are held as pending state: SelectedTechs plus TempTechLevel, which runs ahead
 * of TechTree.local.NewTotalLevel. GetTotalRPCost prices that gap, and the labels, the buttons and
 * the affordability checks are all built from it. ConfirmChanges pays the cost, marks the picks
 * achieved and syncs the tree over the network, while reset or Hide throws the picks away. Most
 * methods read TechTree.local, so they depend on the startup coroutine having waited for it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

public class ScienceLabScreen : MetaGameScreen
{
    /// <summary>
    /// Set in Awake, so the static accessor returns null until this component has woken.
    /// </summary>
    private static ScienceLabScreen myInstance;
    public List<Sprite> TechTreeIcons = new List<Sprite>();
    /// <summary>
    /// Picks made since the last confirm or reset, in click order; ConfirmChanges achieves exactly
    /// these.
    /// </summary>
    public List<UITechnology> SelectedTechs = new List<UITechnology>();
    public UITechTree uiTechTree;
    public UIScrollView scrollView;
    public UILabel researchPoints;
    public UIButton confirmButton;
    public UIButton resetButton;
    public UILabel costPopupLabel;

    public UILabel totalTechLevelLabel;
    public UILabel rpCostLabel;

    public GameObject techPopupPrefab;
    public GameObject disintegrationEffectPrefab;

    private List<UITechnology> technologyList;
    /// <summary>
    /// Maps each Technology to its UITechnology; OnAchieveNewTechnology ignores any tech that is
    /// not in here.
    /// </summary>
    private Dictionary<Technology, UITechnology> technologies;

    /// <summary>
    /// The tech whose popup is being positioned in Update; null while no tech is hovered.
    /// </summary>
    private Technology displayedTechnology;
    public UITechnologyPopup techPopup;

    public float yOffset;
    public float xOffset;

    private int researchPointCount;
    private int tempUsedReseachPoints;
    /// <summary>
    /// Total tech level counting pending picks; it matches TechTree.local.NewTotalLevel when
    /// nothing is picked and gains one per accepted click.
    /// </summary>
    public int TempTechLevel;
    private int tempChemLevel;
    private int tempSocLevel;
    private int tempBioLevel;
    private int tempPhysLevel;
    private int tempItLevel;

    public Sprite ChemistryIcon;
    public Sprite SociologyIcon;
    public Sprite BiologyIcon;
    public Sprite PhysicsIcon;
    public Sprite InfoTechIcon;
    public Sprite UnavailableIcon;

    public Color textColour;
    public Color rpValueColour;
    public Color rpValueColourInvalid;
    public Color techLevelColour;
    public Color techCostColour;

    private int tempOverallLevel;

    private bool viewingAvailable = false;

    private IEnumerator addTechnologiesCoroutineInstance;
    /// <summary>
    /// Set when ResetBundles is called while the object is inactive, so that Display can run the
    /// reset later.
    /// </summary>
    private bool resetBundles;

    private List<IEnumerator> coroutineList;

    public static ScienceLabScreen instance
    {
        get
        {
            return myInstance;
        }
    }

    /// <summary>
    /// Linear search by sprite name; returns null when no sprite in TechTreeIcons has that name.
    /// </summary>
    public Sprite GetIcon(string iconName)
    {
        foreach (Sprite s in TechTreeIcons)
        {
            if (s.name == iconName)
                return s;
        }

        // Can't find it.
        return null;
    }

    /// <summary>
    /// A tech that is neither achieved nor available always shows UnavailableIcon. Otherwise a
    /// sprite named after the tech is preferred, then the default icon for its main category.
    /// </summary>
    public Sprite GetIcon(Technology tech)
    {
        if (tech.achieved || tech.IsAvailable(TechTree.local))
        {
            // Check search the list first
            foreach (Sprite s in TechTreeIcons)
            {
                if (s.name == tech.name)
                    return s;
            }

            // Otherwise just return the default icon associated with the tech's main category
            switch (tech.mainCategory)
            {
                case Technology.Science.chemistry:
                    return ChemistryIcon;
                case Technology.Science.sociology:
                    return SociologyIcon;
                case Technology.Science.biology:
                    return BiologyIcon;
                case Technology.Science.physics:
                    return PhysicsIcon;
                case Technology.Science.information:
                    return InfoTechIcon;
                default:
                    return UnavailableIcon;
            }
        }
        else
        {
            return UnavailableIcon;
        }
    }

    private void Awake()
    {
        // Runs before Start, so the collections exist before any callback or coroutine can use
        // them.
        myInstance = this;

        technologyList = new List<UITechnology>();
        technologies = new Dictionary<Technology, UITechnology>();
    }

    protected override void Start()
    {
        base.Start();
        screen = MetaGameScreen.Screen.scienceLab;

        Singleton<ResearchManager>.instance.OnResearchPointChange += OnResearchPointsChange;
        researchPointCount = Singleton<ResearchManager>.instance.researchPoints;

        // The tech tree UI cannot be built until TechTree.local exists, so the coroutine polls for
        // it.
        StartCoroutine(InitializeTechnologyTreeUIWhenAppropriate());

        // Hide only resets the picks once TechTree.local is set, so calling it here before the
        // tree exists is harmless.
        Hide();
    }

    public void ForceUpdate()
    {
        Update();
    }

    /// <summary>
    /// Moves both popups to follow the mouse. The ray hit on the 3D UI is turned into screen space,
    /// shifted by pixel offsets and turned back into world space, with z pinned at -0.05.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        Vector3 mouse = Input.mousePosition;
        bool anchored = mouse.y < UnityEngine.Screen.height / 2;
        anchored = false;

        if (displayedTechnology != null && techPopup != null && techPopup.visible)
        {
            // ForceUpdate calls this straight after the popup appears, so it is placed on its
            // first visible frame.
            Camera cam = NGUITools.FindCameraForLayer(techPopup.gameObject.layer);
            RaycastHit mousePos = MetaGame3DUIHandler.instance.GetMousePositionOn3DUI();
            Vector3 hitPos = cam.WorldToScreenPoint(mousePos.point);

            Vector3 worldSpace = hitPos;
            worldSpace.x -= 165;
            worldSpace.y -= (techPopup.sizeDefiningWidget.height / 2) * (anchored ? -0.5f : 1);
            worldSpace.y += 140;
            worldSpace = cam.ScreenToWorldPoint(worldSpace);
            worldSpace.z = -0.05f;

            techPopup.nguiSicksWidget.transform.position = worldSpace;
        }

        // The cost popup is placed left of the cursor by about half its own width (width / 1.85)
        // and shifted vertically by half its height.
        if (costPopupLabel.transform.parent.gameObject.activeSelf)
        {
            Camera cam = NGUITools.FindCameraForLayer(costPopupLabel.gameObject.layer);
            RaycastHit mousePos = MetaGame3DUIHandler.instance.GetMousePositionOn3DUI();
            Vector3 hitPos = cam.WorldToScreenPoint(mousePos.point);

            Vector3 worldSpace = hitPos;
            UIWidget w = costPopupLabel.transform.parent.gameObject.GetComponent<UIWidget>();
            worldSpace.x -= w.width / 1.85f;
            worldSpace.y -= (w.height / 2) * (anchored ? -0.5f : 1);
            worldSpace = cam.ScreenToWorldPoint(worldSpace);
            worldSpace.z = -0.05f;
            costPopupLabel.transform.parent.position = worldSpace;
        }
    }

    private void OnDestroy()
    {
        // When the GameManager is already gone the scene is being torn down, and the unsubscribes
        // are skipped.
        if (MonoSingletonMultiScene<GameManager>.instance == null)
            return;

        TechTree.OnAchieveNewTechnology -= OnAchieveNewTechnology;
        Singleton<ResearchManager>.instance.OnResearchPointChange -= OnResearchPointsChange;
    }

    public override void Display()
    {
        base.Display();

        scrollView.ResetPosition();

        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab1);
        }

        // Applies a bundle reset that was asked for while the screen was inactive.
        if (resetBundles)
        {
            ResetBundles();

            resetBundles = false;
        }
    }

    public override void Hide()
    {
        if (techPopup != null)
        {
            techPopup.gameObject.SetActive(false);
        }
        if (costPopupLabel != null)
        {
            costPopupLabel.transform.parent.gameObject.SetActive(false);
        }
        // Leaving the screen throws away unconfirmed picks; the guard is needed because the reset
        // path reads TechTree.local.
        if (TechTree.local != null)
        {
            OnResetButtonPressed();
        }

        base.Hide();
    }

    public void ResetBundles()
    {
        // Inactive objects can't drive the tree UI, so the reset is only flagged here and run by
        // Display.
        if (!gameObject.activeInHierarchy)
        {
            resetBundles = true;
            return;
        }

        uiTechTree.ResetBundles();
    }

    public void AddTechnologies()
    {
        addTechnologiesCoroutineInstance = InitializeTechnologyTreeUIWhenAppropriate();
        StartCoroutine(addTechnologiesCoroutineInstance);
    }

    private IEnumerator InitializeTechnologyTreeUIWhenAppropriate()
    {
        // Waits one frame per iteration until the local tech tree has been created.
        while (TechTree.local == null)
        {
            yield return null;
        }

        Debug.Log("TechTree.local has been initialized!");

        // Starts with no pending levels, so GetTotalRPCost returns 0 at this point.
        TempTechLevel = TechTree.local.NewTotalLevel;

        uiTechTree.Initialize();

        // The popup is created only once, even when AddTechnologies runs this coroutine again.
        if (techPopup == null)
        {
            GameObject go = NGUITools.AddChild(gameObject, techPopupPrefab);
            techPopup = go.GetComponent<UITechnologyPopup>();
            techPopup.transform.position = new Vector3(0, 0, -0.05f);
        }
        resetButton.isEnabled = false;
        confirmButton.isEnabled = false;

        rpCostLabel.text = string.Empty;

        RefreshTechTreeUI();
    }

    public void RefreshTechTreeUI()
    {
        uiTechTree.RefreshBundles();

        // NGUI colour markup: [hex] switches colour and the doubled brackets print literal
        // brackets around the level, for example "Total tech level: [12]".
        totalTechLevelLabel.text = string.Format("[{2}]{1}: [[{3}]{0}[{2}]]", TempTechLevel, Language.GetTranslationByOriginal("Total tech level"), textColour.ToHex(), techLevelColour.ToHex());
        RefreshPointsLabel();
    }

    public void OnEnable()
    {
        if (addTechnologiesCoroutineInstance != null)
        {
            StartCoroutine(addTechnologiesCoroutineInstance);
        }
    }

    void DoCoroutines()
    {
        if (coroutineList != null)
        {
            foreach (IEnumerator iter in coroutineList)
            {
                StartCoroutine(iter);
            }

            coroutineList.Clear();
        }
    }

    public Vector3 WorldToUVSpaceTransform(Vector3 worldSpaceVector, UIWidget widget)
    {
        // Normalises a world point against the widget's bottom-left (corner 0) and top-right
        // (corner 2). For x corners at 0 and 200, a point at x 50 gives 0.25; a widget with zero
        // width or height divides by zero.
        return new Vector3((worldSpaceVector.x - widget.worldCorners[0].x) / (widget.worldCorners[2].x - widget.worldCorners[0].x),
                            (worldSpaceVector.y - widget.worldCorners[0].y) / (widget.worldCorners[2].y - widget.worldCorners[0].y));
    }

    void OnAchieveNewTechnology(TechTree tree, Technology tech)
    {
        // Only techs that are registered in the technologies dictionary can trigger the tutorial
        // message.
        if (!technologies.ContainsKey(tech))
            return;

        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy
            && TutorialManager.instance.hasDevicesBeenTransported)
        {
            TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab8);
        }
    }

    void OnResearchPointsChange(int oldPoints, int newPoints)
    {
        // Caches the new total; the remaining points are always this value minus the cost of the
        // pending picks.
        researchPointCount = newPoints;

        int remainingResearchPoints = researchPointCount - GetTotalRPCost();
        RefreshPointsLabel();
        // Confirm is enabled only while at least one level is pending and the points left after
        // paying for it are above zero.
        confirmButton.isEnabled = (this.TempTechLevel > TechTree.local.NewTotalLevel && remainingResearchPoints > 0);
    }

    private void RefreshPointsLabel()
    {
        int remainingResearchPoints = researchPointCount - GetTotalRPCost();
        researchPoints.text = string.Format("[{2}]{0}: [[{3}]{1}[{2}]]", Language.GetTranslationByOriginal("RP LEFT"), remainingResearchPoints.ToString("N0"), textColour.ToHex(), rpValueColour.ToHex());

        // Prices the level after the pending ones. With 100 RP, 30 pending and a next level
        // costing 80, the remainder is 70, so 70 - 80 < 0 and the next-level cost is shown in
        // techCostColour.
        int levelRPCost = TechTree.local.GetTechCost(this.TempTechLevel + 1);
        string nextLevelString = string.Format(" {2}: [{0}]{1}", remainingResearchPoints - levelRPCost >= 0 ? rpValueColour.ToHex() : techCostColour.ToHex(), levelRPCost.ToString("N0"), Language.GetTranslationByOriginal("NEXT LEVEL"));
        researchPoints.text += nextLevelString;
    }

    public bool CanAffordNextLevel()
    {
        int remainingResearchPoints = researchPointCount - GetTotalRPCost();
        // Same arithmetic as the label; with the numbers above it returns false.
        return remainingResearchPoints - TechTree.local.GetTechCost(this.TempTechLevel + 1) >= 0;
    }

    public int GetTotalRPCost()
    {
        // No pending levels means no cost; when TempTechLevel is below NewTotalLevel the loop also
        // gives 0.
        if (this.TempTechLevel == TechTree.local.NewTotalLevel)
        {
            return 0;
        }

        int runningCost = 0;
        int loopStart = TechTree.local.NewTotalLevel;

        // Adds up the costs of levels NewTotalLevel+1 through TempTechLevel. With NewTotalLevel 4
        // and TempTechLevel 6 this is GetTechCost(5) + GetTechCost(6).
        for (int i = loopStart; i < this.TempTechLevel; ++i)
        {
            int levelRPCost = TechTree.local.GetTechCost(i + 1);
            runningCost += levelRPCost;
        }

        return runningCost;
    }

    public void ConfirmChanges()
    {
        int cost = GetTotalRPCost();
        // Checks against the ResearchManager's live balance and not the cached count; when it
        // falls short nothing happens at all.
        if (Singleton<ResearchManager>.instance.researchPoints >= cost)
        {
            QuestScreen.instance.CancelReadyStateIfNecessary();
            Singleton<ResearchManager>.instance.SetResearchPoints(Singleton<ResearchManager>.instance.researchPoints - cost);
            // Each pick is marked achieved before TempTechLevel is read back from NewTotalLevel
            // further down.
            foreach (UITechnology tech in SelectedTechs)
            {
                tech.Flash(false);
                tech.tech.SetAchieved(true);
                // The effect is spawned only for icons that the scroll panel currently shows.
                if (scrollView.GetComponent<UIPanel>().IsVisible(tech.Icon))
                {
                    GameObject explosion = (GameObject)GameObject.Instantiate(CrewScreen.instance.disintegrationEffectPrefab, tech.transform.position, CrewScreen.instance.disintegrationEffectPrefab.transform.rotation);
                    var layer = LayerMask.NameToLayer("MetagameParticles");
                    var t = explosion.transform;

                    explosion.layer = layer;
                    // The layer is set on the root and its direct children only, which puts the
                    // particles on the MetagameParticles layer; deeper descendants keep their own
                    // layer.
                    for (int i = 0; i < t.childCount; ++i)
                    {
                        t.GetChild(i).gameObject.layer = layer;
                    }
                    // The effect object is destroyed after four seconds.
                    GameObject.Destroy(explosion, 4.0f);
                }
            }
            AudioHandler.instance.PlayUISound(MetagameSound.techtree_confirm);

            SelectedTechs.Clear();

            confirmButton.isEnabled = false;
            resetButton.isEnabled = false;

            // Picks are now achieved, so the pending level falls back to the tree's level and the
            // cost becomes 0.
            this.TempTechLevel = TechTree.local.NewTotalLevel;
            RefreshTechTreeUI();

            rpCostLabel.text = string.Empty;

            if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy
                && TutorialManager.instance.hasDevicesBeenTransported)
            {
                TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab8);
            }

            // Sends the updated tree to the other side, through the client path or the host path.
            if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                ClientSend.GameState.TechnologyTree();
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.GameState.TechnologyTree(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
        }
    }

    public void OnMouseClickIncreaseButton(UIButton button, bool pressed)
    {
        // Any press or release on an increase button hides the cost popup.
        if (costPopupLabel.transform.parent.gameObject.activeSelf)
        {
            costPopupLabel.transform.parent.gameObject.SetActive(false);
        }
    }

    private void SetDisplayedTechnology(Technology tech, string message = null)
    {
        displayedTechnology = tech;

        // A null tech starts the popup's delayed hide in place of showing anything.
        if (tech == null)
        {
            techPopup.Hide();
            return;
        }
        techPopup.gameObject.SetActive(true);
        techPopup.Display();
        // A message selects the layout that puts the requirement text under the name; with no
        // message the popup lists the tech's science values.
        if (message != null)
            techPopup.ShowTechnology(displayedTechnology, message);
        else
            techPopup.ShowTechnology(displayedTechnology);

    }

    public void OnMouseHoverOverTechnology(UITechnology tech, bool hover)
    {
        // Because this starts empty and never becomes null, hovers always use the message overload
        // of ShowTechnology.
        string errorMsg = string.Empty;

        // An unavailable major tech either lacks the total tech level
        // or a minor tech from the blocking bundle;
        // a minor tech needs the major tech of its bundle
        if (tech.PrimaryTech)
        {
            if (tech.State == UITechnology.UIStates.Unavailable)
            {
                TechBundle blockingBundle = uiTechTree.GetBlockingBundle(tech.bundle);
                if (blockingBundle == null)
                {
                    // Tier 1 needs level 0, tier 3 needs 6 * 2 = 12.
                    int levelRequirement = (6 * (tech.bundle.Tier - 1));
                    errorMsg += string.Format("[ff0000]{0}[-]",
                        string.Format(Language.GetTranslationByOriginal("* Total tech level of {0} required\n"), levelRequirement));
                }
                else
                {
                    errorMsg += string.Format("[ff0000]{0}[-]",
                        string.Format(Language.GetTranslationByOriginal("* Research one minor tech for '{0}'\n"),
                        blockingBundle.PrimaryTech.tech.name));
                }
            }
        }
        else if (tech.bundle.PrimaryTech.State != UITechnology.UIStates.Selected)
        {
            errorMsg += string.Format("[ff0000]{0}[-]",
                Language.GetTranslationByOriginal("* Unlock major tech for this cluster\n"));
        }

        // The lack of points is reported only for available techs that are not yet achieved.
        if (tech.State == UITechnology.UIStates.Available && CanAffordNextLevel() == false && tech.tech != null && tech.tech.achieved == false)
        {
            errorMsg += string.Format("[ff0000]{0}[-]",
                Language.GetTranslationByOriginal("* Not enough research points\n"));
        }

        if (uiTechTree.BundleClassRequirementMet(tech.bundle) == false && tech.PrimaryTech)
        {
            int remainingClassRequirement = uiTechTree.RemainingBundleClassRequirement(tech.bundle);
            // Chooses between plural and singular: 2 remaining gives "Research 2 more major ...
            // techs", 1 gives the singular text.
            string multiple = string.Format("* Research {0} more major " + tech.bundle.BundleClass.ToString().ToLower() + " techs\n", remainingClassRequirement);
            string single = "* Research 1 more major " + tech.bundle.BundleClass.ToString().ToLower() + " tech\n";
            errorMsg += string.Format("[ff0000]{0}", (remainingClassRequirement > 1 ? multiple : single));
        }

        if (tech.techRequirement > 0 && !uiTechTree.IDSelected(tech.techRequirement))
        {
            errorMsg += "[ff0000]* " + TechTree.local.getTechByID[tech.techRequirement].name + " required.\n";
        }

        // An achieved tech replaces every earlier line with a single RESEARCHED line.
        if (tech.tech != null && tech.tech.achieved)
        {
            errorMsg = string.Format("[00ff00]{0}[-]", Language.GetTranslationByOriginal("RESEARCHED"));
        }

        if (hover)
        {
            SetDisplayedTechnology(hover ? tech.tech : null, errorMsg);
            SetDisplayedTechnology(hover ? tech.tech : null, errorMsg);
        }
        else
        {
            SetDisplayedTechnology(hover ? tech.tech : null, errorMsg);
        }
    }

    public void OnResetButtonPressed()
    {
        foreach(UITechnology tech in SelectedTechs)
        {
            if (tech.State == UITechnology.UIStates.Selected)
            {
                tech.SetState(UITechnology.UIStates.Available);
            }
        }

        // Only picks still in the Selected state are put back to Available before the list is
        // cleared.
        SelectedTechs.Clear();

        resetButton.isEnabled = false;
        confirmButton.isEnabled = false;
        // Hide can call this before the tree exists, so the level is only reset when there is one.
        if (TechTree.local != null)
        {
            this.TempTechLevel = TechTree.local.NewTotalLevel;
        }
        rpCostLabel.text = string.Empty;

        RefreshTechTreeUI();
    }

    public void OnMouseClickTechnology(UITechnology tech, bool down)
    {
        if (down)
        {
            return;
        }

        // Unavailable and already selected techs are refused with a sound.
        if (tech.State != UITechnology.UIStates.Available)
        {
            AudioHandler.instance.PlayUISound(MetagameSound.techtree_unable_to_select);
            return;
        }

        QuestScreen.instance.CancelReadyStateIfNecessary();

        // Raises the level first so that GetTotalRPCost includes this pick. If the total goes over
        // the balance, the increase is undone.
        this.TempTechLevel++;
        int cost = GetTotalRPCost();

        if (GetTotalRPCost() > researchPointCount)
        {
            AudioHandler.instance.PlayUISound(MetagameSound.techtree_unable_to_select);
            this.TempTechLevel--;
            return;
        }

        AudioHandler.instance.PlayUISound(MetagameSound.techtree_select);
        tech.SetState(UITechnology.UIStates.Selected);
        SelectedTechs.Add(tech);
        resetButton.isEnabled = true;
        confirmButton.isEnabled = true;
        RefreshTechTreeUI();
        

        // Shows the total cost of all pending levels, not only the level added by this click.
        string totalCost = string.Format("[[{1}]{0}[{2}]]", cost, techCostColour.ToHex(), textColour.ToHex());
        string rpCostString = string.Format("" + Language.GetTranslationByOriginal("Cost: {0} RP"), totalCost);
        rpCostLabel.text = string.Format("[{1}] {0}", rpCostString, textColour.ToHex());
    }

}
