// Scene 1's screens behind the main screen's tabs, as the editor set them: the tabs and buttons
// with their onClick lists, and what each screen's code finds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes {
  // The main screen: each tab shows its screen, the tab itself the handler's parameter; the galaxy
  // map's tab is the button the ship button falls back on; the ship, main menu and options buttons.
  static MainScreenHandler MainScreenTabs(MainScreenHandler main) {
    main.galaxyMapButton = main.galaxyMapTab.gameObject;
    foreach (var (tab, method) in new[] { (main.galaxyMapTab, "DisplayQuestScreen"), (main.crewScreenButton, "DisplayCrewScreen"),
        (main.marketButton, "DisplayMarketScreen"), (main.shipyardButton, "DisplayShipyardScreen"), (main.itemResearchButton, "DisplayItemResearchScreen"),
        (main.scienceLabButton, "DisplayScienceLabScreen"), (main.cloningLabButton, "DisplayCloningLabScreen"), (main.replicatorButton, "DisplayReplicatorScreen") })
      Click(tab, main, method, tab.gameObject);
    Click(main.shipButton, main, "OnPressShipButton");
    Button("Main Menu", main.gameObject, main, "OnPressMainMenuButton");
    Button("Options", main.gameObject, main, "OnPressOptionsButton");
    return main;
  }

  // The meta game's sounds (one asset for each) and the generic ones (an asset named after each), and the trails that fly from an
  // item to the label of what it gave (fuel, matter, research).
  static void MetaGameEffects(GameObject ui) {
    Add<MetagameSoundContainer>("Metagame Sounds", ui.transform).soundAssets = Enumerable.Range(0, (int)MetagameSound.numSounds).Select(i => new FMODAsset()).ToArray();
    Add<NotifyParticleSystem>("Notify Particles", ui.transform).trailPrefabs = Enum.GetNames(typeof(NotifyParticleSystem.Effects)).Select(n => EngineHost.NewPrefab(n + " Trail")).ToArray();
    var sounds = Add<SoundContainer>("Sounds", ui.transform);
    sounds.soundAssets = new List<GenericSoundDefinition>();
    sounds.FMODAssets = Enum.GetNames(typeof(GenericSound)).Select(n => new FMODAsset { name = n }).ToList();
    // The item icons: a blank sprite under each icon name that the item data gives.
    Add<IconManager>("Icons").icons = LootHandler.instance.GetTemplates(l => true).Select(l => l.iconName).Distinct().Select(n => { var icon = Blank(); icon.name = n; return icon; }).ToList();
  }

  // An item's popup: a blank icon until the item's own, and the replica mark's sprite.
  static GameObject ItemPopup(UIItemInfoWindow popup) {
    popup.actualIcon.sprite2D = Blank();
    popup.ReplicatedIndicator.AddComponent<UISprite>();
    return popup.gameObject;
  }

  // The crew screen: its crew grid sorts its members, the inventory grid is its item grid, whose
  // disintegration button is the screen's and whose sort popup sorts it by the value picked; the character panel with its tabs, paperdoll, gear slots
  // and stat training, the ability tab, the rename box and the stack split window (its slider
  // steps with the arrow keys once clicked).
  static CrewScreen Crew(CrewScreen crew) {
    crew.crewGrid = Add<UISortableGrid>("crewGrid", crew.transform);
    crew.crewGrid.sorting = UIGrid.Sorting.Custom;
    // Its cards in a column down the left of the screen, 90 pixels apart: the game orders the crew
    // by their cards' heights.
    crew.crewGrid.arrangement = UIGrid.Arrangement.Vertical;
    crew.crewGrid.cellHeight = 90;
    crew.crewGrid.transform.localPosition = new Vector3(-880, 440);
    crew.inventoryPanel = Go("inventoryPanel", crew.transform);
    crew.inventoryPanel.AddComponent<UISprite>();
    crew.itemGrid = crew.inventoryGrid = Add<UIInventoryItemContainerGrid>("inventoryGrid", crew.inventoryPanel.transform);
    // Its 30 slots in a line across the bottom of the screen, 60 pixels apart, after the grid's six
    // parts, which the grid lays out first (off the screen).
    crew.inventoryGrid.transform.localPosition = new Vector3(-870 - 6 * 60, -400);
    crew.inventoryGrid.cellWidth = 60;
    var sorter = crew.inventoryGrid.sortPopupList = Add<UIPopupList>("sortPopupList", crew.inventoryPanel.transform);
    Add<UILabel>("Label", sorter.transform);
    var sortBy = new EventDelegate(crew.inventoryGrid, "OnSortDropdownValueChanged");
    sortBy.parameters[0] = new EventDelegate.Parameter(sorter, "value");
    sorter.onChange.Add(sortBy);
    crew.renameBoxWidget = Add<UIWidget>("Rename Box", crew.transform);
    crew.renameLabel = Add<UILabel>("Rename Label", crew.renameBoxWidget.transform);
    crew.renameInput = Add<UIInput>("Rename Input", crew.renameBoxWidget.transform);
    crew.renameInputLabel = Add<UILabel>("Label", crew.renameInput.transform);
    crew.renameDudeButton = Button("Rename OK", crew.renameBoxWidget.gameObject, crew, "OnRenameCrewMember");
    crew.cancelRenameButton = Button("Rename Cancel", crew.renameBoxWidget.gameObject, crew, "OnCancelRename");
    crew.renameInput.onSubmit.Add(new EventDelegate(crew, "OnRenameCrewMember"));
    crew.charInfoPanel = InfoPanel(Add<UICharacterInfoPanel>("charInfoPanel", crew.transform));
    Fill(crew);
    crew.inventoryGrid.disintegrationButton = crew.disintegrationButton;
    foreach (var (button, method) in new[] { (crew.dismissButton, "DismissCharacter"), (crew.hireButton, "HireCharacter"), (crew.tabInventory, "PressInventoryTab"),
        (crew.tabHire, "PressHireWindowTab"), (crew.sortButton, "OnClickSortButton"), (crew.disintegrationButton, "OnClickDisintegrateButton"),
        (crew.fuelConversionButton, "OnClickFuelToMatterButton"), (crew.renameButton, "OnClickRenameButton") })
      Click(button, crew, method);
    foreach (var sort in new[] { crew.sortArmor, crew.sortWeapon, crew.sortHelmet, crew.sortTool })
      Click(sort, crew, "OnClickSortTypeButton", sort);
    foreach (var sort in new[] { crew.sortName, crew.sortQuality, crew.sortLevel, crew.sortPrimaryStat, crew.sortPrice })
      Click(sort, crew, "OnClickSortByButton", sort);
    var split = Add<StackSplitWindow>("Stack Split Window", crew.transform);
    Fill(split);
    Button("OK", split.gameObject, split, "OnOKButtonPressed");
    Button("Cancel", split.gameObject, split, "OnCancelButtonPressed");
    return crew;
  }

  // The character panel: a gear slot's background is its drop surface, alone under its own parent,
  // where the item's button goes; the slots in a row above the inventory, the selected member's
  // left of the middle and the compared member's (which take no drops) right of it. Its tabs, stat pages,
  // training buttons, the paperdoll in its avatar and the ability tab.
  static UICharacterInfoPanel InfoPanel(UICharacterInfoPanel panel) {
    UISprite Slot(string name, InventoryItem.Type type, bool active, float x) {
      var at = Go(name + " Slot", panel.transform);
      at.transform.localPosition = new Vector3(x, -100);
      var bg = Pointed(Add<UISprite>(name, at.transform), 50);
      var surface = bg.gameObject.AddComponent<UIInventoryDragDropSurface>();
      surface.slotType = type;
      surface.isActive = active;
      return bg;
    }
    panel.armourSurface = (panel.armourBG = Slot("armourBG", InventoryItem.Type.armour, true, -300)).GetComponent<UIInventoryDragDropSurface>();
    panel.weaponSurface = (panel.weaponBG = Slot("weaponBG", InventoryItem.Type.weapon, true, -240)).GetComponent<UIInventoryDragDropSurface>();
    panel.toolSurface = (panel.toolBG = Slot("toolBG", InventoryItem.Type.tool, true, -180)).GetComponent<UIInventoryDragDropSurface>();
    panel.helmetSurface = (panel.helmetBG = Slot("helmetBG", InventoryItem.Type.helmet, true, -120)).GetComponent<UIInventoryDragDropSurface>();
    panel.armourBG2 = Slot("armourBG2", InventoryItem.Type.armour, false, 120);
    panel.weaponBG2 = Slot("weaponBG2", InventoryItem.Type.weapon, false, 180);
    panel.toolBG2 = Slot("toolBG2", InventoryItem.Type.tool, false, 240);
    panel.helmetBG2 = Slot("helmetBG2", InventoryItem.Type.helmet, false, 300);
    panel.avatar = Go("avatar", panel.transform);
    panel.infoPanelPaperdoll = Go("Paperdoll", panel.avatar.transform).AddComponent<CrewMemberPaperdoll>();
    Art(panel.infoPanelPaperdoll.gameObject.AddComponent<MeshRenderer>());
    panel.mechanoArm = Blank();
    Fill(panel);
    panel.classIcon.gameObject.AddComponent<UIToolTipper>();
    foreach (var (button, method) in new[] { (panel.characterTab, "ShowCharacterTab"), (panel.upgradesTab, "ShowTpAllocTab"),
        (panel.previousStatScreen, "ShowPreviousStatScreen"), (panel.nextStatScreen, "ShowNextStatScreen"), (panel.confirmButton, "ConfirmChanges"),
        (panel.incStrengthButton, "IncreaseStrengthLevel"), (panel.decStrengthButton, "DecreaseStrengthLevel"), (panel.incAgilityButton, "IncreaseAgilityLevel"),
        (panel.decAgilityButton, "DecreaseAgilityLevel"), (panel.incSpeedButton, "IncreaseSpeedLevel"), (panel.decSpeedButton, "DecreaseSpeedLevel"),
        (panel.incStaminaButton, "IncreaseStaminaLevel"), (panel.decStaminaButton, "DecreaseStaminaLevel"), (panel.incWillpowerButton, "IncreaseWillpowerLevel"),
        (panel.decWillpowerButton, "DecreaseWillpowerLevel"), (panel.incIntelligenceButton, "IncreaseIntelligenceLevel"), (panel.decIntelligenceButton, "DecreaseIntelligenceLevel") })
      Click(button, panel, method);
    var abilities = Add<AbilityTab>("Ability Tab", panel.transform);
    abilities.TabButton = panel.abilitiesTab;
    abilities.AbilityTabObject = Go("Abilities", abilities.transform);
    abilities.abilityButtons = Enumerable.Range(1, 3).Select(i => Fill(Add<AbilityTabButton>("Ability " + i, abilities.AbilityTabObject.transform))).ToList();
    Click(panel.abilitiesTab, abilities, "OnAbilityTabButtonClicked");
    return panel;
  }

  // The cloning lab: its paperdoll under its own parent, the refund tech's toggle, the auto-clone
  // toggle that passes its value, and its buttons.
  static CloningLabScreen CloningLab(CloningLabScreen cloning) {
    cloning.paperDoll = Go("Paperdoll", Go("Clone", cloning.transform).transform).AddComponent<CrewMemberPaperdoll>();
    Art(cloning.paperDoll.gameObject.AddComponent<MeshRenderer>());
    Fill(cloning);
    Add<UIToggle>("Refund Toggle", cloning.refundPointsTechLabel.transform);
    cloning.resurrectAllButton.gameObject.AddComponent<ShowTooltip>();
    var toggle = new EventDelegate(cloning, "OnAutoCloneToggle");
    toggle.parameters[0] = new EventDelegate.Parameter(cloning.autoCloneToggle, "value");
    cloning.autoCloneToggle.onChange.Add(toggle);
    foreach (var (button, method) in new[] { (cloning.cloneButton, "OnClickCloneButton"), (cloning.hireButton, "HireClone"),
        (cloning.resurrectAllButton, "OnClickResurrectAllButton"), (cloning.incCopiesButton, "IncCopies"), (cloning.decCopiesButton, "DecCopies") })
      Click(button, cloning, method);
    return cloning;
  }

  // The market: its item rows (for sale and to sell), a row's add-to-storage button after a black
  // market purchase; its category, buy/sell and market/black market tabs and buttons.
  static MarketScreen Market(MarketScreen market) {
    GameObject Row(string name) {
      var row = Prefab<UIMarketItem>(name);
      row.gameObject.AddComponent<UISprite>();
      row.gameObject.AddComponent<UIButton>();
      row.gameObject.AddComponent<BoxCollider>();
      row.AddToInventoryButton = Go("AddToInventoryButton", row.transform, true);
      Click(row.AddToInventoryButton.AddComponent<UIButton>(), row, "OnClickAddToInventoryButton");
      return Fill(row, true).gameObject;
    }
    market.marketItemPrefab = Row("Market Item");
    market.marketSellItemPrefab = Row("Sell Item");
    Fill(market);
    foreach (var (button, method) in new[] { (market.buyButton, "OnBuyItem"), (market.sellButton, "OnSellItem"), (market.sellAllButton, "OnSellAllItems"),
        (market.buyTab, "SelectBuyTab"), (market.sellTab, "SelectSellTab"), (market.marketTab, "SelectMarketTab"), (market.blackMarketTab, "SelectBlackMarketTab") })
      Click(button, market, method);
    foreach (var (button, method) in new[] { (market.categoryWeapon, "SelectWeaponCategory"), (market.categoryArmor, "SelectArmorCategory"),
        (market.categoryHelmet, "SelectHelmetCategory"), (market.categoryTool, "SelectToolCategory"), (market.categoryMisc, "SelectMiscCategory") })
      Click(button, market, method, button);
    return market;
  }

  // The shipyard: a ship's entry (the current ship's too, which the list shows first; its old
  // container stays hidden) and the purchase button.
  static ShipyardScreen Shipyard(ShipyardScreen shipyard) {
    shipyard.CurrentShipContainer = Hidden(Go("CurrentShipContainer", shipyard.transform));
    var entry = Prefab<UIShipItem>("Ship Item");
    entry.gameObject.AddComponent<BoxCollider>();
    shipyard.shipButtonPrefab = shipyard.currentShipItemPrefab = Fill(entry, true).gameObject;
    Fill(shipyard);
    Click(shipyard.ShipDisplayPurchaseButton, shipyard, "OnShipPurchaseButtonClick");
    return shipyard;
  }

  // Item research: the unidentified items' grid shows the research storage and, as the archive's
  // grid, lies two levels below the screen; a research row with its pause and add-to-cargo buttons;
  // the tabs and the pause, resume, identify all and disintegrate buttons.
  static ItemResearchScreen ItemResearch(ItemResearchScreen research) {
    research.itemGrid = Add<UIInventoryItemContainerGrid>("itemGrid", Go("Items", research.transform).transform);
    research.itemGrid.DisplayStorageType = UIInventoryItemContainerGrid.StorageTypes.Research;
    research.archivesInventory = Go("archivesInventory", research.transform);
    research.archivesGrid = Add<UIInventoryItemContainerGrid>("archivesGrid", research.archivesInventory.transform);
    var row = Prefab<UIResearchItem>("Research Item");
    row.gameObject.AddComponent<UISprite>();
    row.gameObject.AddComponent<BoxCollider>();
    Fill(row, true);
    Click(row.pauseButton, row, "OnPausePlayButtonPressed");
    Click(row.addToCargoButton, row, "OnAddToCargoButtonPressed");
    research.researchButtonPrefab = row.gameObject;
    Fill(research);
    research.itemGrid.disintegrationButton = research.disintegrationButton;
    foreach (var (button, method) in new[] { (research.unidentifiedTab, "SelectUnidentifiedTab"), (research.artifactTab, "SelectArtifactTab"), (research.archivesTab, "SelectArchiveTab"),
        (research.disintegrationButton, "OnClickDisintegrateButton"), (research.pauseResearchAllButton, "OnClickPauseAllButton"),
        (research.resumeResearchAllButton, "OnClickResumeAllButton"), (research.identifyAllButton, "OnClickIdentifyAllButton") })
      Click(button, research, method);
    return research;
  }

  // The science lab: the tech tree's one cluster of generic tier one bundles, each a major tech that
  // opens its minor ones, each a node named after its tech: science, technology and society (improved
  // quantum coherence, quasi-empiricism), and the fuel converter's high-energy molecule rearrangement
  // (matter conversion injectors, fuel consumption optimization); the cost popup (hidden), the tech
  // popup and the confirm and reset buttons.
  static ScienceLabScreen ScienceLab(ScienceLabScreen lab) {
    var tree = lab.uiTechTree = Add<UITechTree>("uiTechTree", lab.transform);
    void Bundle((string name, int id) major, params (string name, int id)[] minors) {
      var bundle = Add<TechBundle>("Bundle", tree.transform);
      UITechnology Node(string name, int id, bool primary) {
        var node = Add<UITechnology>(name, bundle.transform);
        node.button = node.gameObject.AddComponent<UIButton>();
        node.TechIndex = id;
        node.bundle = bundle;
        node.PrimaryTech = primary;
        return Fill(node);
      }
      bundle.PrimaryTech = Node(major.name, major.id, true);
      bundle.SecondaryTechs = minors.Select(m => Node(m.name, m.id, false)).ToList();
      tree.TechBundles.Add(Fill(bundle));
    }
    Bundle(("Science, Technology and Society", 63), ("Improved Quantum Coherence", 21), ("Quasi-empiricism", 2));
    Bundle(("High-energy Molecule Rearrangement", 47), ("Matter Conversion Injectors", 126), ("Fuel Consumption Optimization", 150));
    lab.costPopupLabel = Add<UILabel>("costPopupLabel", Hidden(Go("Cost Popup", lab.transform)).transform);
    lab.costPopupLabel.transform.parent.gameObject.AddComponent<UIWidget>();
    lab.techPopupPrefab = Fill(Prefab<UITechnologyPopup>("Tech Popup"), true).gameObject;
    Fill(lab);
    Click(lab.confirmButton, lab, "ConfirmChanges");
    Click(lab.resetButton, lab, "OnResetButtonPressed");
    return lab;
  }

  // The replicator: its inventory grid two levels below the screen; the replicate and copies
  // buttons; the words of a failed run on its error label.
  static ReplicatorScreen Replicator(ReplicatorScreen replicator) {
    replicator.inventoryGrid = Add<UIInventoryItemContainerGrid>("inventoryGrid", Go("Items", replicator.transform).transform);
    Fill(replicator);
    replicator.errorLabel.text = "Replication failed!";
    foreach (var (button, method) in new[] { (replicator.replicateButton, "OnPressReplicateButton"), (replicator.incCopiesButton, "IncCopies"), (replicator.decCopiesButton, "DecCopies") })
      Click(button, replicator, method);
    return replicator;
  }

  // The crafting cube: its item grid's 9 slots in a line above the middle of the screen, 60 pixels
  // apart, after the grid's eight parts, which the grid lays out first (left of them), drawn (and
  // pointed at) above the galaxy map's targets behind the crew screen; its activate and close buttons.
  static CraftingCube Cube(CraftingCube cube) {
    Fill(cube);
    cube.itemGrid.transform.localPosition = new Vector3(-(8 + 4) * 60, 200);
    cube.itemGrid.cellWidth = 60;
    (cube.itemGrid.InventoryPanelWidget = Add<UIWidget>("InventoryPanelWidget", cube.itemGrid.transform)).depth = 10;
    Button("Activate", cube.gameObject, cube, "OnActivateCube");
    Button("Close", cube.gameObject, cube, "Hide");
    return cube;
  }

  // A widget of size x size pixels with its collider, as large, that takes the pointer.
  static T Pointed<T>(T widget, int size) where T : UIWidget {
    widget.SetDimensions(size, size);
    widget.gameObject.AddComponent<BoxCollider>().size = new Vector3(size, size, 0);
    return widget;
  }

  // A button's onClick calls method on target with the given parameter (the editor's argument).
  static void Click(UIButton button, MonoBehaviour target, string method, object parameter) {
    var call = new EventDelegate(target, method);
    call.parameters[0].value = parameter;
    button.onClick.Add(call);
  }
}
