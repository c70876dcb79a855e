// The scenes as the engine's player loads them: each builder creates the objects that the game's code
// finds in that scene (by name, tag, type or through an inspector field) with the inspector values the
// code needs, and blank placeholders for art. Nothing else of the scenes is written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Scenes {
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

    // EnemyStatHandler lists each enemy under the groups of its model: the mission's enemies.
    new GameObject("EntityModelManager").AddComponent<EntityModelManager>().modelPrefabs = Enemies();
    // ShipLayoutManager reads its layout sheets (the two templates, then the default ship) through
    // the loader, whose colour table makes white pixels a room and the ship's rooms coloured (see
    // Scenes.Ships.cs).
    var nodes = new GameObject("MapNodeLoader");
    nodes.AddComponent<MapNodeLoader>();
    nodes.AddComponent<MapNodeColors>().colors = layoutColors;
    var data = new GameObject("GameDataManager");
    var ships = Data<ShipLayoutManager>(data, null, "shiptemplates");
    ships.shipLayoutTextures = new Texture[] { ShipLayout(), ShipLayout() };
    ships.defaultLayoutTexture = ShipLayout();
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
    MainPanelParts(menu);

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
    crew.questionsPanelGO = Questions(questions).gameObject;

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
    LobbyFilters(join);
    Click(join.joinGameButton, join, "OnClickJoinGame");
    Click(join.previousPageButton, join, "OnClickPreviousPage");
    Click(join.nextPageButton, join, "OnClickNextPage");
    Button("Back", join.gameObject, join, "OnClickBack");
    menu.multiplayerPanelGO = join.gameObject;

    var options = Options(main);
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
    // The game manager wakes first: back in the meta game, its copy removes this whole object
    // before the other copies wake and take the singletons from those kept across scenes.
    game.AddComponent<GameManager>();
    var ship = game.AddComponent<Ship>();
    game.AddComponent<ModifierHandler>();
    // The story: once the crew has reached level 5, a signal aboard (its ship event) points the
    // crew at the abyss, whose final boss, once beaten, stabilizes the wormhole.
    game.AddComponent<ProgressManager>().storyEvents = new[] { new ProgressManager.Event { eventType = StoryLineEvent.finalBossActive, minLevel = 5, shipEvent = "story_abyss_signal" } };
    // One entry for each boss (BossType 0 to 9), none of them unique (Scenes.Zones.cs).
    game.AddComponent<BossData>().data = Bosses();
    // One first encounter for each enemy group, in their order, on no zone or room yet.
    game.AddComponent<FirstEncounterHandler>().encounters = Enumerable.Range(0, (int)EnemyEncounterGroup.numGroups)
      .Select(i => new FirstEncounter { encounteredGroup = (EnemyEncounterGroup)i, zoneType = new OutsideZoneType[0], roomType = new InsideRoomType[0] }).ToArray();
    // The tutorial's target is a starting zone: the training facility.
    game.GetComponent<GameManager>().mapPrefabs = new GameObject[(int)MapType.numTypes];
    game.GetComponent<GameManager>().mapPrefabs[(int)MapType.startingZone] = TrainingFacility(game);
    // The outdoor planets' maps, with what this scene's map prefab manager (the last made; one kept from
    // an earlier visit comes first) holds for them.
    Zones(game.GetComponent<GameManager>(), UnityEngine.Object.FindObjectsOfType<MapPrefabManager>().Last());
    RewardBots(UnityEngine.Object.FindObjectsOfType<MapPrefabManager>().Last());
    Ships(game.GetComponent<GameManager>());
    Fill(game.GetComponent<GameManager>());
    var party = new GameObject("LandingPartyInstantiator").AddComponent(Type.GetType("LandingPartyInstantiator, Assembly-CSharp"));
    // A crew member: its paperdoll drawn by its own renderer, its arms, and its cold breath's particles.
    var character = Body<Character>("Character");
    character.paperDoll = Go("Paperdoll", Go("Body", character.transform, true).transform, true).AddComponent<CrewMemberPaperdoll>();
    character.paperDoll.theRealActualRenderer = Art(character.paperDoll.gameObject.AddComponent<MeshRenderer>());
    character.paperDoll.outlineRenderer = Art(Go("Outline", character.paperDoll.transform, true).AddComponent<MeshRenderer>());
    // Its arms, blank sprites: the left one holds the second weapon grip, for a weapon held beside
    // a shield.
    character.rightArm = Art(Go("Right Arm", character.transform, true).AddComponent<SpriteRenderer>()).gameObject;
    character.leftArm = Art(Go("Left Arm", character.transform, true).AddComponent<SpriteRenderer>()).gameObject;
    Go("Weapon Grip", character.leftArm.transform, true);
    Go("Particles", character.coldBreath.transform, true).AddComponent<ParticleSystem>();
    // Its level-up's ding, an effect that follows it for a moment.
    character.dingPrefab = Prefab<FollowParent>("Ding").gameObject;
    character.dingPrefab.AddComponent<TimedDestroy>();
    party.GetType().GetField("characterPrefab").SetValue(party, character.gameObject);
    new GameObject("CursorManager").AddComponent<CursorManager>();
    // The name generator stays with the game manager across scenes: New Game+ names its new
    // galaxy's planets as the meta game loads, before the scene's Start.
    game.AddComponent<NameGenerator>();
    new GameObject("PaperdollManager").AddComponent<PaperdollManager>();
    // The tutorial goes on into the mission with the game manager; its icons go under "UI
    // Tutorial", found by name.
    Tutorial(game.AddComponent<TutorialManager>());

    // The prefabs: an item's popup, a crew member in a list (its paperdoll drawn by its own
    // renderer, not into a texture), an inventory grid's slot (its background its one child, as
    // the code counts them) and an item button above it.
    var popup = ItemPopup(Fill(Prefab<UIItemInfoWindow>("Item Popup"), true));
    var member = Prefab<UICharacterGridListItem>("Crew Member");
    Pointed(member.gameObject.AddComponent<UIWidget>(), 80);
    member.gridListItemPaperdoll = Go("Paperdoll", member.transform, true).AddComponent<CrewMemberPaperdoll>();
    Art(member.gridListItemPaperdoll.gameObject.AddComponent<MeshRenderer>());
    Fill(member, true);
    var slot = Prefab<UIInventoryGridSlot>("Slot");
    Pointed(slot.gameObject.AddComponent<UIWidget>(), 50);
    Fill(slot, true, "reparentTarget");
    var item = Prefab<UIInventoryItem>("Item");
    Pointed(item.gameObject.AddComponent<UISprite>(), 50).depth = 2;
    Fill(item, true, "parentGrid", "previousParent");
    item.firstTimeViewingIndicator.AddComponent<TweenAlpha>();

    // The space behind the screens: the main camera, whose image effects warp while the ship flies.
    var space = ship.cameraMovement = Add<MenuMoveCameraInSpace>("Main Camera");
    space.gameObject.AddComponent<Camera>();
    space.gameObject.AddComponent<Rigidbody>().useGravity = false;
    space.motionBlur = Off(space.gameObject.AddComponent<MotionBlur>());
    space.BCG = Off(space.gameObject.AddComponent<CC_BrightnessContrastGamma>());
    space.radialBlur = Off(space.gameObject.AddComponent<CC_RadialBlur>());
    space.distortion = Off(space.gameObject.AddComponent<CC_AnalogTV>());

    // The screens. The UI root, on the meta game's UI layer, receives the pointer's events that
    // hit no widget.
    var ui = new GameObject("UI Root");
    ui.layer = LayerMask.NameToLayer("UIMetagame");
    ui.AddComponent<InputHandler>();
    var meta = ui.AddComponent<MetaGameHandler>();
    meta.uiRoot = ui;
    var main = Add<MainScreenHandler>("Main Screen", ui.transform);
    main.OptionsPanel = Options(main.gameObject).gameObject;
    meta.mainScreenPanel = MainScreenTabs(Fill(main, false, "galaxyMapButton"));
    main.matterLabel.gameObject.AddComponent<TweenScale>();
    var quest = Add<QuestScreen>("Quest Screen", ui.transform);
    quest.gridItemPrefab = member.gameObject;
    meta.questScreenPanel = Fill(Quest(quest));
    quest.distreassButton.gameObject.AddComponent<TweenScale>();
    FuelConverterButtons(Add<FuelConverter>("Fuel Converter", quest.transform));
    Fill(Add<LandingPartyClassUI>("Landing Party Classes", quest.transform));
    var cube = Add<CraftingCube>("Crafting Cube", ui.transform);
    cube.itemInfoPrefab = popup;
    Cube(cube);
    var crew = Add<CrewScreen>("Crew Screen", ui.transform);
    crew.itemPopupPrefab = popup;
    crew.gridItemPrefab = member.gameObject;
    crew.itemButtonPrefab = item.gameObject;
    meta.crewScreenPanel = Crew(crew);
    meta.scienceLabScreenPanel = ScienceLab(Add<ScienceLabScreen>("Science Lab Screen", ui.transform));
    var research = Add<ItemResearchScreen>("Item Research Screen", ui.transform);
    research.itemPopupPrefab = popup;
    research.itemButtonPrefab = item.gameObject;
    research.root = ui.AddComponent<UIRoot>();
    meta.itemResearchScreenPanel = ItemResearch(research);
    var market = Add<MarketScreen>("Market Screen", ui.transform);
    market.popupPrefab = popup;
    market.characterItemPrefab = member.gameObject;
    meta.marketScreenPanel = Market(market);
    var cloning = Add<CloningLabScreen>("Cloning Lab Screen", ui.transform);
    cloning.crewMemberGridPrefab = member.gameObject;
    meta.cloningLabScreenPanel = CloningLab(cloning);
    var replicator = Add<ReplicatorScreen>("Replicator Screen", ui.transform);
    replicator.itemPopupPrefab = popup;
    replicator.itemButtonPrefab = item.gameObject;
    meta.replicatorScreenPanel = Replicator(replicator);
    meta.shipyardScreenPanel = Shipyard(Add<ShipyardScreen>("Shipyard Screen", ui.transform));
    // A new game's start questions (its crew's perks), hidden until the meta game asks them.
    meta.startGameQuestions = Hidden(Questions(Add<QuestionPanelHandler>("Start Questions", ui.transform)).gameObject);
    Fill(meta);
    foreach (var grid in ui.GetComponentsInChildren<UIInventoryItemContainerGrid>(true)) {
      grid.itemSlotPrefab = slot.gameObject;
      grid.itemButtonPrefab = item.gameObject;
      Fill(grid);
    }
    Fill(Distress(Add<DistressHandler>("Distress Handler", ui.transform), quest)).uiCamera = MetaGameUICamera(ui, main.tooltip);
    MetaGameEffects(ui);
    Salvage(Add<SalvageManager>("Salvage", ui.transform));
    // The caution box, under a root of its own that it keeps across scenes; each answer is a
    // button with its label.
    var caution = Add<CautionBox>("Caution Box", Go("Caution Box Root").transform);
    caution.boxGameObject = Go("Box", caution.transform);
    caution.acceptButton = Add<UILabel>("Label", Button("Accept", caution.boxGameObject, caution, "OnPressDoItButton").transform);
    caution.cancelButton = Add<UILabel>("Label", Button("Cancel", caution.boxGameObject, caution, "OnPressDontDoItButton").transform);
    caution.okButton = Add<UILabel>("Label", Button("OK", caution.boxGameObject, caution, "OnPressOKButton").transform);
    Fill(caution).playAlphaTween.gameObject.AddComponent<BoxCollider>();
    Click(caution.checkbox, caution, "OnPressCheckbox");
    // The chat window: its lines' scroll view, a line's prefab (a label that fades, with its
    // collider), and its input, which sends the typed line.
    var chat = new GameObject("Chat Window").AddComponent<ChatWindow>();
    chat.uiRoot = ui;
    chat.itemPopupPrefab = popup;
    chat.ScrollViewRect = Add<UIPanel>("Chat Scroll View", chat.transform);
    chat.ScrollViewRect.gameObject.AddComponent<UIScrollView>();
    var chatLine = Prefab<ChatMessage>("Chat Line");
    chatLine.label = chatLine.gameObject.AddComponent<UILabel>();
    chatLine.alphaTweener = chatLine.gameObject.AddComponent<TweenAlpha>();
    chatLine.gameObject.AddComponent<BoxCollider>();
    chat.chatLabelPrefab = chatLine.gameObject;
    Fill(chat);
    chat.chatInput.onSubmit.Add(new EventDelegate(chat, "OnChatMessageSubmit"));
    // The system messages beside it, kept across scenes too: a banner label that pops in by its scale
    // and fades out, its fade's end hiding it.
    var notice = new GameObject("System Message Display").AddComponent<SystemMessageDisplay>();
    notice.messageLabel = Add<UILabel>("Message", notice.transform);
    (notice.scaleTweener = Off(notice.messageLabel.gameObject.AddComponent<TweenScale>())).from = new Vector3(1.5f, 1.5f, 1f);
    notice.scaleTweener.duration = 0.3f;
    (notice.alphaTweener = Off(notice.messageLabel.gameObject.AddComponent<TweenAlpha>())).to = 0f;
    notice.alphaTweener.duration = 4f;
    notice.alphaTweener.onFinished.Add(new EventDelegate(notice, "OnFadeOut"));
    Multiplayer(ui, popup, item.gameObject, quest, space.GetComponent<Camera>());

    // The galaxy map: its path line (with the child it hides), a target on it (planet, ship,
    // stronghold, or a market that bobs, with a sprite for each market level and quest status; a
    // wormhole is a sliced sprite), the overlays that the targets find by name, the minimap, and the
    // player's ship with its distress signal and an icon for each client's ship.
    var galaxy = GalaxyMapIn(ui, main);
    var line = Prefab<LineRenderer>("Line");
    line.gameObject.AddComponent<MeltaRa.Effects.Trails.SmoothTrail>();
    Go("End", line.transform, true);
    galaxy.lineRendererPrefab = line.gameObject;
    GameObject Target<T>(string name) where T : UIWidget {
      var target = Prefab<GalaxyMapItemController>(name);
      // Its sprite above the map's, with the collider that the pointer clicks, a tile wide, and
      // that drags the map as the map's sprite does.
      target.gameObject.AddComponent<T>().depth = 2;
      target.gameObject.AddComponent<BoxCollider>().size = new Vector3(GalaxyMap.mapNodeSize, GalaxyMap.mapNodeSize, 0);
      target.gameObject.AddComponent<UIDragScrollView>();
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
    (galaxy.onSelectedSpriteBottom = Go("GalaxyMapSelectedBottom", galaxy.transform)).AddComponent<UI2DSprite>();
    galaxy.onSelectedSpriteTop = Go("GalaxyMapSelectedTop", galaxy.transform);
    TargetInfo(galaxy);
    LocationIndicators(quest);
    // The seeker that searches the ship's route over the game manager's A* grid.
    galaxy.pathSeeker = galaxy.gameObject.AddComponent<Pathfinding.Seeker>();
    Fill(QuestGivers(galaxy, quest));
    galaxy.shipCenterer = galaxy.scrollView.gameObject.AddComponent<GalaxyMapUICenterOnChild>();
    Fill(Add<GalaxyMapMinimapHandler>("Minimap", galaxy.transform)).scanLabel.AddComponent<UILabel>();
    var mark = Prefab<GalaxyMapPlayerShip>("Player Ship");
    mark.gameObject.AddComponent<UI2DSprite>();
    Go("Distress", mark.transform, true).AddComponent<ParticleSystem>();
    mark.clientShips = Enumerable.Range(0, 3).Select(i => Go("Client Ship", mark.transform, true).AddComponent<UI2DSprite>()).ToList();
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
    // The widgets under the UI root are on its layer (the widgets of an NGUI root are made on it),
    // where the UI camera sees them; those given a layer of their own keep it.
    foreach (Transform t in ui.GetComponentsInChildren<Transform>(true)) if (t.gameObject.layer == 0) t.gameObject.layer = ui.layer;
  }

  // Scene 2, testscene: a mission, started by InitGame from the game manager's map prefab.
  public static void Mission() {
    var init = new GameObject("InitGame").AddComponent<InitGame>();
    init.inspectorMapContainer = new GameObject("Map Container");
    init.paperdollCamera = Add<Camera>("Paperdoll Camera");
    var camera = Add<Camera>("Main Camera");
    camera.tag = "MainCamera";
    // The arrow at the screen's edge that points at a fighter out of view, under "UI Root".
    var arrow = Prefab<UIAggroArrow>("Aggro Arrow");
    camera.gameObject.AddComponent<LandingPartyCamera>().aggroArrowPrefab = Fill(arrow, true).gameObject;
    camera.gameObject.AddComponent<PixelPerfectCam>();
    var managers = new GameObject("Managers");
    var ui = new GameObject("UI Root");
    ui.AddComponent<UIRoot>();
    ui.AddComponent<UIPanel>();
    ui.AddComponent<InputHandler>();
    var combat = Add<CombatUI>("Combat UI", ui.transform);
    var skills = combat.skillBar = Add<SkillBar>("Skill Bar", ui.transform);
    // The character's stats panel, which hides itself at its start.
    skills.characterStats = Add<SkillBarCharacterStats>("characterStats", skills.transform);
    Fill(skills.characterStats);
    Fill(skills);
    Fill(Markers(combat));
    Fill(Controls(ui.AddComponent<LandingPartyControlUI>())).mainCamera = camera;
    // The landing party's buttons in a grid of slots, one grid for each of four players.
    var grid = Add<LandingPartyGrid>("Landing Party Grid", ui.transform);
    grid.uiRoot = ui;
    grid.containingWidgets = Enumerable.Range(0, 4).Select(i => Add<UIWidget>("Party", grid.transform)).ToArray();
    grid.nameLabels = grid.containingWidgets.Select(w => Add<UILabel>("Name", w.transform)).ToArray();
    grid.formationIcons = grid.containingWidgets.Select(w => Add<UISprite>("Formation", w.transform)).ToArray();
    grid.gridButtonPrefab = Fill(Prefab<UILandingPartyGridButton>("Party Button"), true).gameObject;
    grid.gridBackgroundPrefab = Fill(Prefab<UILandingPartyGridSlot>("Party Slot"), true).gameObject;
    grid.gridBackgroundPrefab.AddComponent<UISprite>();
    Fill(grid);
    // The dialogue's answers, labels in a grid.
    var talk = Add<ConversationManager>("Conversation", ui.transform);
    talk.uiRoot = ui.GetComponent<UIRoot>();
    talk.conversationLabelParent = Go("Answers", talk.transform);
    talk.conversationLabelParent.AddComponent<UIGrid>();
    var answer = Prefab<UIConversationLabel>("Answer");
    Click(answer.button = answer.gameObject.AddComponent<UIButton>(), answer, "OnClickOption");
    talk.conversationLabelPrefab = Fill(answer, true).gameObject;
    Fill(talk);
    // The box of a line to confirm, with the speaker's face in view of the avatar camera.
    Fill(Add<DialogBox>("Dialog Box", ui.transform));
    Fill(Add<AvatarCameraManager>("Avatar Camera", ui.transform));
    var messages = Add<MessageDisplay>("Messages", ui.transform);
    messages.uiRoot = ui;
    // A line's speech bubble, which removes itself once read.
    var bubble = Prefab<SpeechBubble>("Speech Bubble");
    bubble.timedDestroy = bubble.gameObject.AddComponent<TimedDestroy>();
    messages.bubblePrefab = Fill(bubble, true).gameObject;
    Fill(messages, false, "objectivePrefab", "dropletLabelPrefab");
    Objectives(messages);
    var location = Add<CombatLocationLabel>("Location", ui.transform);
    location.locationTweener = Add<UILabel>("Location Label", location.transform).gameObject.AddComponent<UIPlayTween>();
    Fill(location);
    // The minimap draws each room as a quad.
    var minimap = Add<CombatMiniMap>("Minimap", ui.transform);
    minimap.roomPrefab = minimap.roomCompletedPrefab = minimap.outsideRoomPrefab = minimap.outsideRoomCompletedPrefab = Art(Prefab<MeshRenderer>("Minimap Room")).gameObject;
    minimap.markerPrefabs = Enumerable.Repeat(Tile("Marker", 0.1f, 0.1f), 11).ToArray();
    Fill(minimap);
    Fill(Add<MinimapPanelManager>("Minimap Panel", ui.transform));
    Fill(Tags(Add<ItemTagHandler>("Item Tags", ui.transform)));
    var bars = managers.AddComponent<BarManager>();
    bars.uiRoot = ui;
    // An entity's health bar on its panel, and the panic bar with its balls.
    var bar = Prefab<BarHandler>("Bars");
    bar.gameObject.AddComponent<UIPanel>();
    bar.friendlyHPBar = Go("Friendly HP", bar.transform, true);
    bar.friendlyHPBar.AddComponent<UISprite>();
    bar.MouseHoverIndicator = Go("Hover", bar.transform, true);
    bar.MouseHoverIndicator.AddComponent<UISprite>();
    bars.barHandlerPrefab = Fill(bar, true).gameObject;
    var panic = Prefab<PanicBar>("Panic Bar");
    (panic.backgroundGO = Go("Background", panic.transform, true)).AddComponent<UIEventForwarder>();
    panic.ballPrefab = Prefab<UISprite>("Ball").gameObject;
    // A panic button, a button (whose hover and tooltip it forwards) that uses a helper; its flash
    // sprite fades out once and hides.
    var button = Prefab<PanicButton>("Panic Button");
    button.flashSprite = Go("Flash", button.transform, true).AddComponent<UISprite>();
    (button.flashTweener = Off(button.flashSprite.gameObject.AddComponent<TweenAlpha>())).to = 0;
    button.flashTweener.onFinished.Add(new EventDelegate(button, "OnFlashFinish"));
    Click(button.button = button.gameObject.AddComponent<UIButton>(), button, "OnPressPanicButton");
    button.gameObject.AddComponent<UIEventForwarder>();
    Fill(button, true);
    panic.buttonPrefab = button.gameObject;
    // Its line to the entity, drawn through five points.
    Fill(panic, true).line.SetVertexCount(5);
    bars.panicBarPrefab = panic.gameObject;
    Fill(bars);
    var inventory = Add<InGameInventoryHandler>("Inventory", ui.transform);
    inventory.itemInfoPrefab = ItemPopup(Fill(Prefab<UIItemInfoWindow>("Item Popup"), true));
    Fill(inventory);
    // The enemy the tutorial spawns, picked by its model's name.
    var spiky = Body<Enemy>("forest_spiky");
    var info = spiky.gameObject.AddComponent<ModelInfo>();
    info.modelName = "forest_spiky";
    info.modelGroups = new[] { "forest_native" };
    // Its body dissolves once it is dead.
    spiky.gameObject.AddComponent<DeathDissolve>().dissolveRenderers = new List<SpriteRenderer> { spiky.GetComponent<SpriteRenderer>() };
    managers.AddComponent<EntityModelManager>().modelPrefabs = Enemies(spiky.gameObject);
    // A weapon's loot on the floor: a blank sprite that sparkles, outlined when hovered.
    var loot = Tile("Loot", 0.1f, 0.1f).AddComponent<LootItem>();
    loot.spriteRenderer = loot.GetComponent<SpriteRenderer>();
    loot.outline = loot.gameObject.AddComponent<Outline>();
    Feet(loot.gameObject, 0.1f, 0.1f, false);
    Feet(loot.gameObject, 0.1f, 0.1f, true);
    loot.gameObject.AddComponent<Rigidbody>();
    loot.collisionEntity = Floor(loot.gameObject.AddComponent<CollisionEntity>());
    loot.nirppu = Go("Sparkle", loot.transform, true).AddComponent<ParticleSystem>();
    Fill(managers.AddComponent<WeaponModelManager>()).weaponLootPrefab = loot.gameObject;
    managers.AddComponent<EntityAIProfileManager>();
    managers.AddComponent<EnemyModifierHandler>();
    managers.AddComponent<LandingPartyHandler>();
    // The combat intensity's debug readout: a label and a bar.
    var intensity = Fill(managers.AddComponent<CombatIntensityAnalyzator>());
    intensity.labelGO.AddComponent<UILabel>();
    intensity.progressBarGO.AddComponent<UIProgressBar>();
    // The effects, among them the shots of abilities that fly from their user to their target.
    var effects = Fill(managers.AddComponent<EffectContainer>());
    foreach (var shot in new[] { effects.assassinateBulletPrefab, effects.overloadShotPrefab, effects.traquilizerDartPrefab, effects.devourerEyeLaserPrefab,
        effects.bubbleBulletPrefab, effects.scintillatorBulletPrefab, effects.disruptorBulletPrefab, effects.presidentGravityProjectilePrefab,
        effects.presidentHealthDrainProjectilePrefab, effects.presidentBloodProjectilePrefab })
      shot.AddComponent<SimpleBulletTweener>();
    // The projectiles the code spawns by their model, in ProjectileModel's order: a blank sprite that
    // flies its own path (a kinematic body) and blows up where it lands, but for the grenade that
    // only opens a door.
    Fill(managers.AddComponent<ProjectileContainer>()).projectilePrefabs = Enum.GetNames(typeof(ProjectileModel)).Take((int)ProjectileModel.numProjectileModels).Select(name => {
      var shot = Prefab<Projectile>(name);
      shot.gameObject.AddComponent<Rigidbody>().isKinematic = true;
      Art(shot.gameObject.AddComponent<SpriteRenderer>());
      shot.explodeOnImpact = name != nameof(ProjectileModel.grenadeNoExplosion);
      return shot.gameObject;
    }).ToArray();
    managers.AddComponent<DebugDisplay>();
    managers.AddComponent<ColliderHandler>();
    // The explosions by their type: a blank flash, gone after a moment.
    managers.AddComponent<ExplosionHandler>().explosionPrefabs = Enum.GetNames(typeof(ExplosionType)).Skip(1).Take((int)ExplosionType.numTypes)
      .Select(name => Prefab<TimedDestroy>(name).gameObject).ToArray();
    // The pools of the aggro flash, the damage numbers and the picked-up money's label.
    var pools = managers.AddComponent<PoolManager>();
    var droplet = Fill(Prefab<DropletLabelController>("Droplet"), true).gameObject;
    foreach (var (type, prefab) in new[] { (PoolManager.PooledObjectTypes.aggroEffect, EngineHost.NewPrefab("Aggro")), (PoolManager.PooledObjectTypes.dropletLabel, droplet),
        (PoolManager.PooledObjectTypes.dropletCritLabel, droplet), (PoolManager.PooledObjectTypes.moneyLabel, Fill(Prefab<MoneyPickupLabel>("Money"), true).gameObject) })
      pools.pooledObjectData.Add(new PooledObjectData { objectType = type, prefab = prefab, startPoolSize = 1, canGrow = true });
    managers.AddComponent<TeleportFailureHandler>();
    managers.AddComponent<DialogueManager>();
    // The decals that blood and blasts leave on the floor: blank sprites that grow in.
    var decals = managers.AddComponent<DecalPooler>();
    foreach (DecalSprite tag in Enum.GetValues(typeof(DecalSprite))) {
      var decal = Prefab<FloorDecal>("Decal");
      decal.spriteRenderer = Art(decal.gameObject.AddComponent<SpriteRenderer>());
      decal.gameObject.AddComponent<TweenScale>();
      decals.Prefabs.Add(new PoolerPrefabData { Prefab = decal.gameObject, Tag = tag, amount = 10 });
    }
    Rewards(ui, managers);
    MissionUI(ui, camera, managers);
    BossEffects(effects, managers.GetComponent<WeaponModelManager>());
    PacifierBossEffects(effects, managers.GetComponent<WeaponModelManager>());
    GloriousImperiumEffects(effects, managers.GetComponent<WeaponModelManager>());
    ShipVisit(ui);
  }

  // A question panel: its back button, and a question's box, a label whose answers are buttons
  // that choose their answer.
  static QuestionPanelHandler Questions(QuestionPanelHandler questions) {
    questions.backButton = Button("Back", questions.gameObject, questions, "OnClickBack").gameObject.AddComponent<UI2DSprite>();
    questions.dialogBoxPrefab = EngineHost.NewPrefab("Dialog Box");
    questions.dialogBoxPrefab.AddComponent<UILabel>();
    var answer = EngineHost.NewPrefab("Button", questions.dialogBoxPrefab.transform);
    answer.AddComponent<UI2DSprite>();
    Click(answer.AddComponent<UIButton>(), answer.AddComponent<QuestionButtonController>(), "OnChooseAnswer");
    return Fill(questions);
  }

  // Scene 4 is filled by the job that plays in it; until then it loads empty. Scene 3 (EndCredits)
  // is in Scenes.EndCredits.cs.
  public static void Empty() { }

  // A fighter's prefab: a blank sprite, tinted, with its body box, its hit box (a trigger), the
  // collision part that sorts them and stands it on the floor, and its AI.
  static T Body<T>(string name) where T : GameEntity {
    var body = Prefab<T>(name);
    Feet(body.gameObject, 0.1f, 0.15f, false);
    Feet(body.gameObject, 0.1f, 0.15f, true);
    body.gameObject.AddComponent<Rigidbody>();
    body.gameObject.AddComponent<TintableEntity>().renderers = new Renderer[] { Art(body.gameObject.AddComponent<SpriteRenderer>()) };
    Floor(body.gameObject.AddComponent<CollisionEntity>());
    body.gameObject.AddComponent<EntityAI>();
    // The outline drawn around it when it is picked; arms only where the model has them.
    body.outlineObject = Art(Prefab<SpriteRenderer>("Outline")).gameObject;
    body.outlineObject.transform.SetParent(body.transform, false);
    // Its blood: a spray that takes the hit's push, with its floor, left wall and right wall blood.
    body.bloodPrefab = Prefab<ParticleSystem>("Blood").gameObject;
    body.bloodPrefab.AddComponent<ParticleAddVelocity>();
    foreach (string part in new[] { "Floor", "Left Wall", "Right Wall" }) Go(part, body.bloodPrefab.transform, true);
    return Fill(body, true, "leftArm", "rightArm");
  }

  // The training facility's map (its room and tiles) and the map prefab manager that measures
  // the tiles, on the game manager: kept and dropped (at the main menu) with the game manager,
  // whose maps hold the parts it measured.
  static GameObject TrainingFacility(GameObject game) {
    var prefabs = game.AddComponent<MapPrefabManager>();
    prefabs.roomElementPrefabs = Enumerable.Range(0, 53).Select(i => Tile("Element", 0.24f, 0.5f)).ToArray();
    prefabs.CompanyTrainingFacilityPrefabs = Enumerable.Range(0, 9).Select(i => Tile("CTF", 0.2f, 0.2f)).ToArray();
    for (int i = 3; i < 6; i++) prefabs.CompanyTrainingFacilityPrefabs[i].AddComponent<PropSizeContainer>().propSize = new Vector2(4.6f, 2.26f);
    Door(prefabs.CompanyTrainingFacilityPrefabs[7], prefabs.CompanyTrainingFacilityPrefabs[8]);
    Fill(prefabs);
    var map = Prefab<CTFMap>("Training Facility");
    map.gameObject.AddComponent<MapNodeLoader>();
    map.roomPrefabs = new[] { Prefab<CTFRoom>("Room").gameObject };
    map.roomElementPrefabs = prefabs.roomElementPrefabs;
    return Fill(map, true).gameObject;
  }

  // A tile whose blank sprite is w x h world units.
  static GameObject Tile(string name, float w, float h) {
    var tile = Art(Prefab<SpriteRenderer>(name));
    tile.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, w * 100, h * 100), new Vector2(0.5f, 0.5f));
    return tile.gameObject;
  }

  // The prefabs and art that the code loads with Resources.Load and LoadAll: each paperdoll folder
  // holds one blank sprite sheet with one sprite.
  public static void RegisterPrefabs() {
    foreach (string part in new[] { "Body", "Faces", "Armors", "Armors2", "Actual_Light Armors", "Accessory", "Hair", "Helmets", "Helmets2", "SpaceHats", "Shields" }) {
      var sheet = new Texture2D(1, 1);
      EngineHost.RegisterPrefab("Paperdolls/Crew/" + part + "/Sheet", sheet);
      EngineHost.RegisterPrefab("Paperdolls/Crew/" + part + "/Sheet_0", Sprite.Create(sheet, new Rect(0, 0, 1, 1), Vector2.zero));
    }
    EngineHost.RegisterPrefab("Haxx", Prefab<Haxx>("Haxx").gameObject);
    var arrows = Prefab<PointyArrowSystem>("PointyArrowSystem");
    arrows.PointyArrows = new List<GameObject>();
    EngineHost.RegisterPrefab("PointyArrowSystem", Arrows(arrows).gameObject);
    RegisterZones();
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

  static readonly Type[] widgets = { typeof(UIRect), typeof(UIWidgetContainer), typeof(UIScrollView), typeof(UIInput), typeof(UIGrid), typeof(UITweener), typeof(UIPlayTween), typeof(UICenterOnChild), typeof(UIDragScrollView), typeof(UIDragObject), typeof(ShowTooltip) };
  // The game's own widgets, filled in turn.
  static readonly Type[] parts = { typeof(Tooltip), typeof(UICharacterInfoPanel), typeof(SkillBarCharacterStats), typeof(SkillBarEnemyStats),
    typeof(StatusEffectIconPopup), typeof(SimpleTooltip), typeof(FormationPanel), typeof(SkillBarAbilityButton), typeof(SkillBarConsumableButton), typeof(SkillBarButton), typeof(UIInventoryItem) };

  // The rest of a component's inspector as the editor leaves it: an array or list field not set is
  // empty, and a GameObject, engine component or widget field not set points at a child named
  // after the field (a scroll view with its panel, a button or popup list with its label, a
  // renderer with blank art).
  static T Fill<T>(T component, bool prefab = false, params string[] unset) where T : Component {
    foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
      Type type = field.FieldType;
      if (field.GetValue(component) != null || unset.Contains(field.Name)) continue;
      if (type == typeof(Material)) field.SetValue(component, new Material(Shader.Find("Sprites/Default")));
      else if (type.IsSZArray) field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
      else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(component, Activator.CreateInstance(type));
      else if (type == typeof(GameObject)) field.SetValue(component, Go(field.Name, component.transform, prefab));
      else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && (type.Assembly == typeof(GameObject).Assembly || widgets.Concat(parts).Any(w => w.IsAssignableFrom(type)))) {
        GameObject child = Go(field.Name, component.transform, prefab);
        var part = child.AddComponent(type);
        field.SetValue(component, part);
        if (type == typeof(UIScrollView)) child.AddComponent<UIPanel>();
        if (part is Renderer renderer) Art(renderer);
        if (part is UITexture texture) texture.material = new Material(Shader.Find("Sprites/Default"));
        if (typeof(UIButton).IsAssignableFrom(type) || type == typeof(UIPopupList)) Go("Label", child.transform, prefab).AddComponent<UILabel>();
        if (parts.Any(w => w.IsAssignableFrom(type))) Fill(part, prefab);
      }
    }
    return component;
  }
}
