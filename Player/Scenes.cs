// The scenes as the engine's player loads them: each builder creates the objects that the game's code
// finds in that scene (by name, tag, type or through an inspector field) with the inspector values the
// code needs, and blank placeholders for art. Nothing else of the scenes is written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Scenes {
  // Scene 0, testmainmenu: Steam, the network and loading screen, the new-game data, the data
  // handlers, the audio, the splash and the main menu with its panels.
  public static void MainMenu() {
    new GameObject("SteamManager").AddComponent(Type.GetType("SteamManager, Assembly-CSharp"));
    new GameObject("NetworkManager").AddComponent<NetworkManager>().networkStatsPrefab = Fill(Prefab<UINetworkStats>("Network Stats"), true).gameObject;
    new GameObject("AudioHandler").AddComponent<AudioHandler>();
    var dialogData = new GameObject("StartGameDialogData").AddComponent<StartGameDialogData>();

    var loading = new GameObject("LoadingScreenHandler").AddComponent<LoadingScreenHandler>();
    loading.LoadingScreenBG = Hidden(new GameObject("Loading Screen Background"));
    loading.LoadingScreenObjects = Hidden(new GameObject("Loading Screen Objects"));
    loading.loadingScreenUnityCamera = new GameObject("Loading Screen Camera").AddComponent<Camera>();
    loading.barRenderer = Add<SpriteRenderer>("Loading Bar", loading.LoadingScreenObjects.transform);
    Art(loading.barRenderer);

    // EnemyStatHandler lists each enemy under the groups of its model, of which there are none yet.
    new GameObject("EntityModelManager").AddComponent<EntityModelManager>().modelPrefabs = new GameObject[0];
    // ShipLayoutManager reads its layout sheets (the two templates, then the default ship) through
    // the loader, whose colour table makes white pixels a room.
    var nodes = new GameObject("MapNodeLoader");
    nodes.AddComponent<MapNodeLoader>();
    nodes.AddComponent<MapNodeColors>().colors = new[] { new TileMapRoomColor { type = TileMapRoomType.room, color = Color.white } };
    var data = new GameObject("GameDataManager");
    var ships = Data<ShipLayoutManager>(data, null, "shiptemplates");
    ships.shipLayoutTextures = new Texture[] { Layout(), Layout() };
    ships.defaultLayoutTexture = Layout();
    // MapQuestManager first: LootHandler adds its quest items.
    data.AddComponent<GameDataManager>().handlers = new MonoBehaviour[] {
      Data<MapQuestManager>(data, null, "questitems", "questtexts"), Data<LootHandler>(data, null, "lootlist"),
      Data<LootTableHandler>(data, null, "loottables"), Data<EventHandler>(data, null, "events"),
      Data<EventTableHandler>(data, "eventtables/"), Data<EnemyStatHandler>(data, null, "enemylist", "enemygroups"),
      Data<ShipEventHandler>(data, null, "shipevents"), ships };

    var ui = new GameObject("UI Root");
    ui.AddComponent<UIRoot>();
    var camera = Add<Camera>("Camera", ui.transform);
    camera.tag = "MainCamera";
    camera.gameObject.AddComponent<UICamera>();
    var menu = ui.AddComponent<MainMenuHandler>();
    var main = menu.mainPanelGO = Go("Main Panel", ui.transform);
    Button("New Game", main, menu, "OnClickStartNewGame");
    Button("Load Game", main, menu, "OnClickLoadGame");
    Button("Multiplayer", main, menu, "OnClickMultiplayer");
    Button("Options", main, menu, "OnClickOptions");
    Button("Credits", main, menu, "OnClickCredits");
    Button("Exit", main, menu, "OnClickExitGame");

    var splash = Add<SplashScreen>("Splash", ui.transform);
    splash.mainMenuBgAnimator = Off(Add<Animator>("Background", ui.transform));
    splash.mainMenuLogoAnimator = Off((menu.logoRoot = Go("Logo", ui.transform)).AddComponent<Animator>());
    splash.qdLogo = Add<UI2DSprite>("QD Logo", splash.transform);
    splash.qdLogoTweener = Off(splash.qdLogo.gameObject.AddComponent<TweenAlpha>());
    splash.rlLogo = Add<UI2DSprite>("RL Logo", splash.transform);
    splash.rlLogoTweener = Off(splash.rlLogo.gameObject.AddComponent<TweenAlpha>());
    splash.black = Add<UISprite>("Black", splash.transform);

    var box = Box<MainMenuMessageBox>("Message Box", ui.transform);
    Click(box.buttonYes, box, "OnPressYes");
    Click(box.buttonNo, box, "OnPressNo");
    Click(box.buttonOK, box, "OnPressOK");
    var password = Box<MainMenuPasswordBox>("Password Box", ui.transform);
    Click(password.buttonOK, password, "OnPressOK");

    var crew = Panel<NameCrewPanelHandler>("Name Crew Panel", main);
    crew.input = Add<UIInput>("Crew Name", crew.transform);
    crew.input.onSubmit.Add(new EventDelegate(crew, "OnSubmit"));
    crew.errorLabel = Hidden(Go("Error Label", crew.transform));
    crew.errorLabel.AddComponent<UILabel>();
    Button("OK", crew.gameObject, crew, "OnSubmit");
    Button("Back", crew.gameObject, crew, "OnClickBack");
    menu.nameInputPanelGO = crew.gameObject;

    var questions = Panel<QuestionPanelHandler>("Questions Panel", main);
    questions.isMainMenu = true;
    questions.nameCrewPanel = crew.gameObject;
    questions.dialogData = dialogData;
    questions.backButton = Button("Back", questions.gameObject, questions, "OnClickBack").gameObject.AddComponent<UI2DSprite>();
    questions.dialogBoxPrefab = EngineHost.NewPrefab("Dialog Box");
    questions.dialogBoxPrefab.AddComponent<UILabel>();
    var answer = EngineHost.NewPrefab("Button", questions.dialogBoxPrefab.transform);
    answer.AddComponent<UI2DSprite>();
    answer.AddComponent<UIButton>().onClick.Add(new EventDelegate(answer.AddComponent<QuestionButtonController>(), "OnChooseAnswer"));
    Fill(questions);
    crew.questionsPanelGO = questions.gameObject;

    var load = Panel<LoadGameListHandler>("Load Game Panel", main);
    load.gameSlotPrefab = Fill(Prefab<UISaveGameSlot>("Save Slot"), true).gameObject;
    load.messageBox = box;
    Fill(load);
    Click(load.loadGameButton, load, "OnClickLoad");
    Click(load.deleteGameButton, load, "OnClickDelete");
    Button("Back", load.gameObject, load, "OnClickBack");
    menu.loadGamePanelGO = load.gameObject;
    menu.loadGameScrollView = load.loadGameScrollView;

    var join = Panel<JoinGamePanelHandler>("Multiplayer Panel", main);
    join.crewSlotPrefab = Fill(Prefab<UICrewSlot>("Crew Slot"), true).gameObject;
    join.lobbySlotPrefab = Fill(Prefab<UILobbySlot>("Lobby Slot"), true).gameObject;
    join.messageBox = box;
    Fill(join);
    Click(join.joinGameButton, join, "OnClickJoinGame");
    Click(join.previousPageButton, join, "OnClickPreviousPage");
    Click(join.nextPageButton, join, "OnClickNextPage");
    Button("Back", join.gameObject, join, "OnClickBack");
    menu.multiplayerPanelGO = join.gameObject;

    var options = Panel<MainMenuOptionsHandler>("Options Panel", main);
    options.gameObject.AddComponent<UIPanel>();
    options.messageBox = Box<OptionsMessageBox>("Options Message Box", options.transform);
    options.messageBoxPanel = options.messageBox.panel;
    Click(options.messageBox.buttonYes, options.messageBox, "OnPressYes");
    Click(options.messageBox.buttonNo, options.messageBox, "OnPressNo");
    Click(options.messageBox.buttonOK, options.messageBox, "OnPressOK");
    options.multiplayerColorPicker = Fill(Add<UIColourPicker>("Team Color", options.transform));
    options.keyBindObjectPrefab = Fill(Prefab<UIKeyBindLabel>("Key Bind"), true).gameObject;
    Fill(options);
    Click(options.applyButton, options, "OnClickApply");
    Button("Back", options.gameObject, options, "OnClickBack");
    menu.optionsPanelGO = options.gameObject;

    var credits = menu.creditsHandler = Panel<MainMenuCreditsHandler>("Credits Panel", main);
    credits.ScrollViewObject = Add<UIScrollView>("Credits Scroll View", credits.transform).gameObject;
    credits.ScrollViewObject.AddComponent<UIPanel>();
    credits.CreditsHeaderPrefab = Prefab<UILabel>("Header").gameObject;
    credits.CreditsNamePrefab = Prefab<UILabel>("Name").gameObject;
    Button("Back", credits.gameObject, credits, "OnClickBack");
    menu.CreditsPanelGO = credits.gameObject;
  }

  // Scene 1, testmetagame: the game manager with the player's ship and the managers beside it,
  // and under "UI Root" the meta game's screens, the galaxy map and the panels they reach.
  public static void MetaGame() {
    var game = new GameObject("GameManager");
    var ship = game.AddComponent<Ship>();
    game.AddComponent<ModifierHandler>();
    Fill(game.AddComponent<ProgressManager>());
    // One entry for each boss (BossType 0 to 9), none of them unique.
    game.AddComponent<BossData>().data = Enumerable.Range(0, 10).Select(i => new BossDataContainer { type = (BossType)i }).ToArray();
    Fill(game.AddComponent<GameManager>());
    new GameObject("LandingPartyInstantiator").AddComponent(Type.GetType("LandingPartyInstantiator, Assembly-CSharp"));
    new GameObject("CursorManager").AddComponent<CursorManager>();
    new GameObject("NameGenerator").AddComponent<NameGenerator>();
    new GameObject("PaperdollManager").AddComponent<PaperdollManager>();
    // The tutorial's icons go under "UI Tutorial", found by name.
    var tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
    (tutorial.uiTutorial = new GameObject("UI Tutorial")).AddComponent<UIPanel>();
    var icon = Prefab<TutorialIconController>("Tutorial Icon");
    icon.tutorialWindowPrefab = Fill(Prefab<TutorialWindowController>("Tutorial Window"), true).gameObject;
    tutorial.tutorialIconPrefab = Fill(icon, true).gameObject;
    Fill(tutorial);

    // The prefabs: an item's popup, a crew member in a list (its paperdoll drawn by its own
    // renderer, not into a texture), an inventory grid's slot and an item button.
    var popup = Fill(Prefab<UIItemInfoWindow>("Item Popup"), true).gameObject;
    var member = Prefab<UICharacterGridListItem>("Crew Member");
    member.gridListItemPaperdoll = Go("Paperdoll", member.transform, true).AddComponent<CrewMemberPaperdoll>();
    Art(member.gridListItemPaperdoll.gameObject.AddComponent<MeshRenderer>());
    Fill(member, true);
    var slot = Prefab<UIInventoryGridSlot>("Slot");
    slot.gameObject.AddComponent<UIWidget>();
    Fill(slot, true);
    var item = Prefab<UIInventoryItem>("Item");
    item.gameObject.AddComponent<UIWidget>();
    Fill(item, true, "parentGrid");

    // The screens. The UI root, on the meta game's UI layer, receives the pointer's events that
    // hit no widget.
    var ui = new GameObject("UI Root");
    ui.layer = LayerMask.NameToLayer("UIMetagame");
    ui.AddComponent<InputHandler>();
    var meta = ui.AddComponent<MetaGameHandler>();
    meta.uiRoot = ui;
    var main = Add<MainScreenHandler>("Main Screen", ui.transform);
    meta.mainScreenPanel = Fill(main);
    main.matterLabel.gameObject.AddComponent<TweenScale>();
    var quest = Add<QuestScreen>("Quest Screen", ui.transform);
    quest.gridItemPrefab = member.gameObject;
    meta.questScreenPanel = Fill(quest);
    quest.distreassButton.gameObject.AddComponent<TweenScale>();
    Fill(Add<FuelConverter>("Fuel Converter", quest.transform));
    Fill(Add<LandingPartyClassUI>("Landing Party Classes", quest.transform));
    var cube = Add<CraftingCube>("Crafting Cube", ui.transform);
    cube.itemInfoPrefab = popup;
    Fill(cube);
    var crew = Add<CrewScreen>("Crew Screen", ui.transform);
    crew.itemPopupPrefab = popup;
    crew.gridItemPrefab = member.gameObject;
    crew.itemButtonPrefab = item.gameObject;
    meta.crewScreenPanel = Fill(crew);
    meta.scienceLabScreenPanel = Fill(Add<ScienceLabScreen>("Science Lab Screen", ui.transform));
    var research = Add<ItemResearchScreen>("Item Research Screen", ui.transform);
    research.itemPopupPrefab = popup;
    research.itemButtonPrefab = item.gameObject;
    research.root = ui.AddComponent<UIRoot>();
    meta.itemResearchScreenPanel = Fill(research);
    var market = Add<MarketScreen>("Market Screen", ui.transform);
    market.popupPrefab = popup;
    market.characterItemPrefab = member.gameObject;
    meta.marketScreenPanel = Fill(market);
    var cloning = Add<CloningLabScreen>("Cloning Lab Screen", ui.transform);
    cloning.crewMemberGridPrefab = member.gameObject;
    meta.cloningLabScreenPanel = Fill(cloning);
    var replicator = Add<ReplicatorScreen>("Replicator Screen", ui.transform);
    replicator.itemPopupPrefab = popup;
    replicator.itemButtonPrefab = item.gameObject;
    meta.replicatorScreenPanel = Fill(replicator);
    meta.shipyardScreenPanel = Fill(Add<ShipyardScreen>("Shipyard Screen", ui.transform));
    Fill(meta);
    foreach (var grid in ui.GetComponentsInChildren<UIInventoryItemContainerGrid>(true)) {
      grid.itemSlotPrefab = slot.gameObject;
      grid.itemButtonPrefab = item.gameObject;
      Fill(grid);
    }
    Fill(Add<DistressHandler>("Distress Handler", ui.transform)).uiCamera = Add<UICamera>("Camera", ui.transform);
    Fill(Add<SalvageManager>("Salvage", ui.transform));
    var chat = new GameObject("Chat Window").AddComponent<ChatWindow>();
    chat.uiRoot = ui;
    chat.itemPopupPrefab = popup;
    Fill(chat);

    // The galaxy map: its path line (with the child it hides), a target on it (planet, ship,
    // stronghold, or a market that bobs, with a sprite for each market level and quest status; a
    // wormhole is a sliced sprite), the overlays that the targets find by name, the minimap, and the
    // player's ship with its distress signal.
    var galaxy = Add<GalaxyMap>("Galaxy Map", ui.transform);
    var line = Prefab<LineRenderer>("Line");
    Go("End", line.transform, true);
    galaxy.lineRendererPrefab = line.gameObject;
    GameObject Target<T>(string name) where T : UIWidget {
      var target = Prefab<GalaxyMapItemController>(name);
      target.gameObject.AddComponent<T>();
      Off(target.gameObject.AddComponent<TweenPosition>());
      target.lineRendererPrefab = galaxy.lineRendererPrefab;
      target.marketSprites = new[] { Blank(), Blank(), Blank() };
      target.questSprites = new[] { Blank(), Blank() };
      return Fill(target, true, "onHoveredSprite", "onSelectedSpriteBottom", "onSelectedSpriteTop", "galaxyMapTargeInfo").gameObject;
    }
    galaxy.planetPrefab = galaxy.abyssPrefab = galaxy.marketStationPrefab = Target<UI2DSprite>("Map Target");
    galaxy.enemyShipPrefabs = Enumerable.Repeat(galaxy.planetPrefab, 14).ToArray();
    galaxy.strongholdPrefabs = new[] { galaxy.planetPrefab };
    galaxy.wormholePrefabs = new[] { Target<UISprite>("Wormhole") };
    Go("GalaxyMapHoverSelection", galaxy.transform);
    galaxy.onSelectedSpriteBottom = Go("GalaxyMapSelectedBottom", galaxy.transform);
    galaxy.onSelectedSpriteTop = Go("GalaxyMapSelectedTop", galaxy.transform);
    var info = Add<GalaxyMapTargetInfo>("GalaxyMapTargetInfo", galaxy.transform);
    info.popupBackground = Add<UISprite>("Background", info.transform);
    Add<UILabel>("Text", info.transform);
    galaxy.galaxyMapTargeInfo = Fill(info).gameObject;
    Fill(galaxy);
    galaxy.shipCenterer = galaxy.scrollView.gameObject.AddComponent<GalaxyMapUICenterOnChild>();
    Fill(Add<GalaxyMapMinimapHandler>("Minimap", galaxy.transform)).scanLabel.AddComponent<UILabel>();
    var mark = Prefab<GalaxyMapPlayerShip>("Player Ship");
    mark.gameObject.AddComponent<UI2DSprite>();
    Go("Distress", mark.transform, true).AddComponent<ParticleSystem>();
    ship.shipPrefab = Fill(mark, true).gameObject;
    // The map's camera renders the map grid; a camera that follows the 3D view camera's panning
    // tells what of the map is in view.
    var render = galaxy.galaxyMapCamera.gameObject.AddComponent<GalaxyMapRenderCameraController>();
    render.mapGrid = galaxy.mapSprite.gameObject;
    var view = Add<GalaxyMapCameraController>("Map View", meta.viewCamera3D.transform);
    view.parentCamera = meta.viewCamera3D;
    view.parentPanner = meta.viewCamera3D.gameObject.AddComponent<MouseCameraPan>();
    view.mapGrid = view.grid = render.mapGrid;
    view.renderCamera = render;
    view.renderCameraCam = galaxy.galaxyMapCamera;
  }

  // Scenes 2 to 4 are filled by the jobs that play in them; until then they load empty.
  public static void Mission() { }
  public static void EndCredits() { }
  public static void Empty() { }

  // The prefabs and art that the code loads with Resources.Load and LoadAll: each paperdoll folder
  // holds one blank sprite sheet with one sprite.
  public static void RegisterPrefabs() {
    foreach (string part in new[] { "Body", "Faces", "Armors", "Armors2", "Actual_Light Armors", "Accessory", "Hair", "Helmets", "Helmets2", "SpaceHats", "Shields" }) {
      var sheet = new Texture2D(1, 1);
      EngineHost.RegisterPrefab("Paperdolls/Crew/" + part + "/Sheet", sheet);
      EngineHost.RegisterPrefab("Paperdolls/Crew/" + part + "/Sheet_0", Sprite.Create(sheet, new Rect(0, 0, 1, 1), Vector2.zero));
    }
    var arrows = Prefab<PointyArrowSystem>("PointyArrowSystem");
    arrows.PointyArrows = new List<GameObject>();
    EngineHost.RegisterPrefab("PointyArrowSystem", arrows.gameObject);
  }

  // A ship layout sheet of the loader's size (368x356): its only tile is the first horizontal one
  // (40x20 at 3,175, above the four rows of vertical tiles), holding one room that lies clear of
  // the loader's connection probes (tile x 0, 9, 29 and 40), mirrored too.
  static Texture2D Layout() {
    var sheet = new Texture2D(368, 356);
    for (int x = 15; x < 31; x++) for (int y = 175; y < 195; y++) sheet.SetPixel(x, y, Color.white);
    return sheet;
  }

  // A renderer's blank placeholder art: the default sprite material and, for a sprite renderer, a
  // blank sprite.
  static T Art<T>(T renderer) where T : Renderer {
    renderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
    if (renderer is SpriteRenderer sprite) sprite.sprite = Blank();
    return renderer;
  }

  static Sprite Blank() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));

  static GameObject Go(string name, Transform parent = null, bool prefab = false) {
    GameObject go = prefab ? EngineHost.NewPrefab(name, parent) : new GameObject(name);
    go.transform.SetParent(parent, false);
    return go;
  }

  static T Add<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();

  static T Prefab<T>(string name) where T : Component => EngineHost.NewPrefab(name).AddComponent<T>();

  static GameObject Hidden(GameObject go) { go.SetActive(false); return go; }

  static T Off<T>(T behaviour) where T : Behaviour { behaviour.enabled = false; return behaviour; }

  // A button whose onClick list (its inspector) calls method on target.
  static UIButton Button(string name, GameObject parent, MonoBehaviour target, string method) {
    var button = Add<UIButton>(name, parent.transform);
    Click(button, target, method);
    return button;
  }

  static void Click(UIButton button, MonoBehaviour target, string method) => button.onClick.Add(new EventDelegate(target, method));

  // A menu panel, hidden until its button opens it, that leads back to the main panel.
  static T Panel<T>(string name, GameObject main) where T : MonoBehaviour {
    var panel = Add<T>(name, main.transform.parent);
    typeof(T).GetField("mainPanelGO")?.SetValue(panel, main);
    panel.gameObject.SetActive(false);
    return panel;
  }

  // A message box that shows and hides its own object (its panel) and has its widgets.
  static T Box<T>(string name, Transform parent) where T : MonoBehaviour {
    var box = Add<T>(name, parent);
    typeof(T).GetField("panel").SetValue(box, box.gameObject.AddComponent<UIPanel>());
    return Fill(box);
  }

  // DataHandler<T>'s inspector: the data files, the data folder and no files left out of the checksum.
  static T Data<T>(GameObject go, string path, params string[] files) where T : DataHandler<T> {
    var handler = go.AddComponent<T>();
    handler.dataFiles = files;
    handler.dataPath = path;
    handler.ignoreFromChecksum = new string[0];
    return handler;
  }

  static readonly Type[] widgets = { typeof(UIRect), typeof(UIWidgetContainer), typeof(UIScrollView), typeof(UIInput), typeof(UITweener), typeof(UIPlayTween), typeof(UICenterOnChild), typeof(UIDragScrollView), typeof(UIDragObject), typeof(ShowTooltip) };
  // The game's own widgets, filled in turn.
  static readonly Type[] parts = { typeof(Tooltip), typeof(UICharacterInfoPanel) };

  // The rest of a component's inspector as the editor leaves it: an array or list field not set is
  // empty, and a GameObject, engine component or widget field not set points at a child named
  // after the field (a scroll view with its panel, a button or popup list with its label, a
  // renderer with blank art).
  static T Fill<T>(T component, bool prefab = false, params string[] unset) where T : Component {
    foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
      Type type = field.FieldType;
      if (field.GetValue(component) != null || unset.Contains(field.Name)) continue;
      if (type.IsSZArray) field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
      else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(component, Activator.CreateInstance(type));
      else if (type == typeof(GameObject)) field.SetValue(component, Go(field.Name, component.transform, prefab));
      else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && (type.Assembly == typeof(GameObject).Assembly || widgets.Concat(parts).Any(w => w.IsAssignableFrom(type)))) {
        GameObject child = Go(field.Name, component.transform, prefab);
        var part = child.AddComponent(type);
        field.SetValue(component, part);
        if (type == typeof(UIScrollView)) child.AddComponent<UIPanel>();
        if (part is Renderer renderer) Art(renderer);
        if (typeof(UIButton).IsAssignableFrom(type) || type == typeof(UIPopupList)) Go("Label", child.transform, prefab).AddComponent<UILabel>();
        if (parts.Any(w => w.IsAssignableFrom(type))) Fill(part, prefab);
      }
    }
    return component;
  }
}
