// The main menu's parts that the menu and the meta game share or that stand beside its panels: the
// options panel with its tab pages, the news panel, the logo and the bug report button; and the
// multiplayer parts: the lobby list's filters, and the meta game's player list, popup menu and
// trade window.
using System.Linq;
using UnityEngine;

public static partial class Scenes {
  // The options' widgets by tab page, each with the handler's method that its onChange (or, for a
  // button, onClick) calls; a method that takes a value gets the widget's value.
  static readonly (string page, string field, string method)[] optionWidgets = {
    ("GeneralTab", "musicSlider", "OnMusicVolumeChange"), ("GeneralTab", "soundSlider", "OnSoundVolumeChange"),
    ("GeneralTab", "cloudCheckbox", "OnCloudSaveChanged"), ("GeneralTab", "rtsCameraCheckbox", "OnRTSCameraChanged"),
    ("GeneralTab", "mouseScrollCameraCheckbox", "OnMouseScrollCameraChanged"), ("GeneralTab", "itemTagMode", "OnItemTagModeChange"),
    ("GeneralTab", "LowHPWarningSlider", "OnLowHPWarningLimitChange"), ("GeneralTab", "damageCheckbox", "OnShowDamageNumbersChanged"),
    ("GeneralTab", "healCheckbox", "OnShowHealingNumbersChanged"), ("GeneralTab", "specialDmgFormattingCheckbox", "OnShowSpecialDamageTextChanged"),
    ("GeneralTab", "autoPauseCheckbox", "OnAutoPauseInCombatChanged"), ("GeneralTab", "autoRunCheckbox", "OnAutorunChanged"),
    ("GeneralTab", "showRemainingCooldownLabelsCheckbox", "OnCooldownNumbersChanged"), ("GeneralTab", "screenShakeIntensitySlider", "OnScreenShakeIntensityChange"),
    ("GeneralTab", "screenShakeCheckbox", null), ("GeneralTab", "showCrewHealthWhenFullCheckbox", "OnShowCrewHealthBarsWhenFullChanged"),
    ("GeneralTab", "showTaskIconsCheckbox", "OnShowCrewTaskIconsChanged"),
    ("VideoTab", "resolutionDropDownList", "OnResolutionChange"), ("VideoTab", "windowMode", "OnWindowModeChange"),
    ("VideoTab", "UseImageEffectsCheckbox", "OnUseImageEffectsChanged"), ("VideoTab", "BackgroundStarsCheckbox", "OnUseBackgroundStarsChanged"),
    ("VideoTab", "useBloodAndGoreCheckbox", "OnUseBloodAndGoreChanged"), ("VideoTab", "atmosphericEffectsCheckbox", "OnUseAtmosphericEffectsChanged"),
    ("KeyBindsTab", "keybindScrollView", null), ("KeyBindsTab", "keyBindPromptLabel", null),
    ("KeyBindsTab", "scrollKeyBindsUpButton", "OnScrollKeybindsUp"), ("KeyBindsTab", "scrollKeyBindsDownButton", "OnScrollKeybindsDown"),
    ("MultiplayerTab", "networkOptions", "OnNetworkVisibilityChange"), ("MultiplayerTab", "multiplayerDialogueMode", "OnDialogueModeChange"),
    ("MultiplayerTab", "passwordCheckbox", "OnRequireMultiplayerPasswordChanged"), ("MultiplayerTab", "passwordInput", "OnMultiplayerPasswordChanged"),
    ("MultiplayerTab", "netStatsCheckbox", "OnShowNetworkStatsChanged"), ("MultiplayerTab", "multiplayerColorPicker", null),
    (null, "applyButton", "OnClickApply") };

  // The options panel, hidden under main's parent, leading back to main: its message box, its tab
  // pages with their buttons (General first), its widgets wired, a reset button on each page and
  // one for all, and the key binds' rows.
  static MainMenuOptionsHandler Options(GameObject main) => OptionsWindow(Panel<MainMenuOptionsHandler>("Options Panel", main));

  // The options' window, the main menu's panel or the combat menu's window: its parts and widgets.
  static MainMenuOptionsHandler OptionsWindow(MainMenuOptionsHandler options) {
    options.gameObject.AddComponent<UIPanel>();
    options.messageBox = Box<OptionsMessageBox>("Options Message Box", options.transform);
    options.messageBoxPanel = options.messageBox.panel;
    Click(options.messageBox.buttonYes, options.messageBox, "OnPressYes");
    Click(options.messageBox.buttonNo, options.messageBox, "OnPressNo");
    Click(options.messageBox.buttonOK, options.messageBox, "OnPressOK");
    options.multiplayerColorPicker = Fill(Add<UIColourPicker>("Team Color", options.transform));
    var bind = Prefab<UIKeyBindLabel>("Key Bind");
    Click(Fill(bind, true).bindButton, bind, "OnClickBind");
    options.keyBindObjectPrefab = bind.gameObject;
    foreach (string page in new[] { "GeneralTab", "VideoTab", "KeyBindsTab", "MultiplayerTab" }) {
      options.AllTabPages.Add(Go(page, options.transform));
      var tab = Add<UIButton>(page + "Button", options.transform);
      tab.gameObject.AddComponent<BoxCollider>();
      var onClick = new EventDelegate(options, "OnClickTabButton");
      onClick.parameters[0] = new EventDelegate.Parameter(tab.gameObject);
      tab.onClick.Add(onClick);
      options.AllTabButtons.Add(tab);
      string reset = page == "KeyBindsTab" ? "Keybinds" : page.Replace("Tab", "Settings");
      Button("Reset " + page.Replace("Tab", ""), options.AllTabPages.Last(), options, "OnClickReset" + reset + "Button");
    }
    options.DefaultTab = options.AllTabPages[0];
    options.DefaultTabButton = options.AllTabButtons[0];
    Button("Reset All", options.gameObject, options, "OnClickResetAllSettingsButton");
    Button("Back", options.gameObject, options, "OnClickBack");
    Fill(options);
    options.keyBindPromptLabel.enabled = false;
    options.keyBindObjectsGrid.transform.SetParent(options.keybindScrollView.transform, false);
    foreach (var (page, field, method) in optionWidgets) {
      var widget = (Component)typeof(MainMenuOptionsHandler).GetField(field).GetValue(options);
      if (page != null) widget.transform.SetParent(options.AllTabPages.Single(p => p.name == page).transform, false);
      if (method == null) continue;
      if (widget is UIButton button) { Click(button, options, method); continue; }
      var change = new EventDelegate(options, method);
      if (change.parameters.Length > 0) change.parameters[0] = new EventDelegate.Parameter(widget, "value");
      ((System.Collections.Generic.List<EventDelegate>)widget.GetType().GetField("onChange").GetValue(widget)).Add(change);
    }
    return options;
  }

  // The news panel on the main panel: the three news items (a label that scales in, its date and
  // its link) and the patch notes that show while the pointer is over "patch", paged by next and
  // previous; it reads the news site that the news server stand-in serves on this machine.
  static void News(GameObject main) {
    var news = Add<UINews>("News", main.transform);
    string site = NewsServer.Serve();
    news.url = site + "news.html";
    news.url2 = site + "patchnotes.txt";
    for (int i = 0; i < 3; i++) {
      var item = Add<UILabel>(i.ToString(), news.transform);
      item.gameObject.AddComponent<TweenScale>();
      item.gameObject.AddComponent<CreditsLink>();
      Add<UILabel>("DATE", item.transform);
    }
    var patch = Add<UILabel>("patch", news.transform);
    var hover = patch.gameObject.AddComponent<UIEventTrigger>();
    hover.onHoverOver.Add(new EventDelegate(news, "hoveroverpatch"));
    hover.onHoverOut.Add(new EventDelegate(news, "leavepathchover"));
    news.patchbuttonscale = patch.gameObject.AddComponent<TweenScale>();
    news.patchnotesobject = Add<UISprite>("patchnotes", news.transform);
    var scroll = Add<UIScrollView>("scroll", news.patchnotesobject.transform);
    scroll.gameObject.AddComponent<UIPanel>();
    Add<UILabel>("notes", scroll.transform);
    news.next = Button("next", news.patchnotesobject.gameObject, news, "Next").gameObject;
    news.previous = Button("previous", news.patchnotesobject.gameObject, news, "Prev").gameObject;
    news.fetchingnews = Add<TweenAlpha>("fetchingnews", news.transform);
  }

  // On the main panel: the logo handler, which shows the logo whenever the main panel shows, and the
  // bug report button with its label.
  static void MainPanelParts(MainMenuHandler menu) {
    var logo = menu.mainPanelGO.AddComponent<MainMenuLogoHandler>();
    logo.logoRoot = menu.logoRoot;
    logo.logo = Go("Logo Image", menu.logoRoot.transform);
    logo.logoAnimator = logo.logo.AddComponent<Animator>();
    Add<UILabel>("Report Bug Label", Button("Report Bug", menu.mainPanelGO, menu, "OnClickReportBug").transform);
    News(menu.mainPanelGO);
  }

  // The multiplayer panel's filters: the visibility (friends only or public games), the
  // difficulty, the level range and the checkbox that hides passworded games, with its label.
  static void LobbyFilters(JoinGamePanelHandler join) {
    join.visibilityList.items.AddRange(new[] { "Friends only", "Public" });
    join.visibilityList.onChange.Add(new EventDelegate(join, "OnSetGameVisibility"));
    join.difficultyList.onChange.Add(new EventDelegate(join, "OnSetDifficulty"));
    join.levelRangeList.onChange.Add(new EventDelegate(join, "OnSetLevelRange"));
    join.noPasswordCheckbox.onChange.Add(new EventDelegate(join, "OnSetShowPassworded"));
    Add<UILabel>("Label", join.noPasswordCheckbox.transform);
  }

  // Scene 1's multiplayer parts. The player list, kept across scenes and hidden until the player
  // list key shows it: a row for each of four players (its avatar, name and team), whose click
  // opens the popup menu to trade with or kick that player, and the invite button. The popup menu,
  // kept across scenes on a layer and camera of its own, whose items are buttons. The trade window
  // (its code centres it by its size): six slots for each side's items, in two rows above the crew
  // screen's inventory, where the pointer drops an item, the amounts offered, ready and close. The
  // main camera, which the popup menu places itself by, is tagged as such; the quest screen's ASS
  // level drop-down has its collider.
  static void Multiplayer(GameObject ui, GameObject itemPopup, GameObject item, QuestScreen quest, Camera main) {
    var list = new GameObject("Player List").AddComponent<UIPlayerListPanel>();
    list.widget = list.gameObject.AddComponent<UIWidget>();
    list.avatars = Enumerable.Range(1, 4).Select(i => Add<UITexture>("Player " + i, list.transform)).ToArray();
    list.nameLabels = list.avatars.Select(row => Add<UILabel>("Name", row.transform)).ToArray();
    list.teamLabels = list.avatars.Select(row => Add<UILabel>("Team", row.transform)).ToArray();
    list.popupActivators = list.avatars.Select(row => row.gameObject.AddComponent<ActivatePopupMenu>()).ToArray();
    for (int i = 0; i < 4; i++) {
      list.popupActivators[i].AddMenuItem("Trade", new EventDelegate(list, "OnClickPlayer" + (i + 1)), true);
      list.popupActivators[i].AddMenuItem("Kick", new EventDelegate(list, "OnKickPlayer" + (i + 1)), true);
    }
    list.inviteButton = Button("Invite", list.gameObject, list, "OnPressInvite");
    Fill(list, false, "PlayerListButton");

    var menu = new GameObject("Popup Menu").AddComponent<PopupMenu>();
    menu.PopupMenuRoot = Go("Menu", menu.transform);
    menu.PopupMenuRoot.layer = LayerMask.NameToLayer("UI");
    Add<Camera>("Camera", menu.transform).cullingMask = 1 << menu.PopupMenuRoot.layer;
    menu.transform.Find("Camera").gameObject.AddComponent<UICamera>();
    menu.grid = Add<UIGrid>("Grid", menu.PopupMenuRoot.transform);
    var menuItem = Prefab<UIButton>("Menu Item");
    menuItem.gameObject.AddComponent<UIWidget>();
    Go("Label", menuItem.transform, true).AddComponent<UILabel>();
    menu.MenuItemPrefab = menuItem.gameObject;
    main.tag = "MainCamera";

    var trade = Add<TradeWindow>("Trade Window", ui.transform);
    var window = trade.mainGameObject = Go("Window", trade.transform);
    (trade.mainWidget = window.AddComponent<UIWidget>()).SetDimensions(400, 300);
    UIInventoryDragDropSurface Slot(string name, int x, int y) {
      var slot = Add<UIInventoryDragDropSurface>(name, window.transform);
      slot.transform.localPosition = new Vector3(x, y);
      slot.isTradeSlot = true;
      // Drawn (and pointed at) above the galaxy map's targets behind the window.
      Pointed(slot.gameObject.AddComponent<UISprite>(), 50).depth = 10;
      return slot;
    }
    trade.player1Items = Enumerable.Range(0, 6).Select(i => Slot("Offer Slot " + (i + 1), 50 + 60 * i, 400)).ToArray();
    trade.player2Items = Enumerable.Range(0, 6).Select(i => Slot("Their Slot " + (i + 1), 50 + 60 * i, 300)).ToArray();
    trade.acceptTradeButton = Button("Accept Trade", window, trade, "OnClickAcceptButton");
    trade.acceptTradeButtonLabel = Add<UILabel>("Label", trade.acceptTradeButton.transform);
    Button("Close", window, trade, "OnClickCloseButton");
    trade.inventoryItemPrefab = item;
    trade.itemPopupPrefab = itemPopup;
    Fill(trade);
    foreach (Transform part in trade.transform.Cast<Transform>().Where(t => t != window.transform).ToList()) part.SetParent(window.transform, false);
    foreach (var (input, method) in new[] { (trade.player1MoneyInput, "OnMoneyInputValueChange"), (trade.player1MatterInput, "OnMatterInputValueChange"), (trade.player1FuelInput, "OnFuelInputValueChange") }) {
      input.gameObject.AddComponent<BoxCollider>();
      input.onChange.Add(new EventDelegate(trade, method));
    }

    if (quest.assLevelDropdownList.GetComponent<BoxCollider>() == null) quest.assLevelDropdownList.gameObject.AddComponent<BoxCollider>();
  }
}
