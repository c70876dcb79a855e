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
    loading.barRenderer.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    loading.barRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));

    // EnemyStatHandler lists each enemy under the groups of its model, of which there are none yet.
    new GameObject("EntityModelManager").AddComponent<EntityModelManager>().modelPrefabs = new GameObject[0];
    // ShipLayoutManager reads its layout sheets through the loader; the sheets are blank, of the
    // loader's sheet size.
    var nodes = new GameObject("MapNodeLoader");
    nodes.AddComponent<MapNodeLoader>();
    nodes.AddComponent<MapNodeColors>().colors = new TileMapRoomColor[0];
    var data = new GameObject("GameDataManager");
    var ships = Data<ShipLayoutManager>(data, null, "shiptemplates");
    ships.shipLayoutTextures = new Texture[] { new Texture2D(368, 356), new Texture2D(368, 356) };
    ships.defaultLayoutTexture = new Texture2D(368, 356);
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

  // Scenes 1 to 4 are filled by the jobs that play in them; until then they load empty.
  public static void MetaGame() { }
  public static void Mission() { }
  public static void EndCredits() { }
  public static void Empty() { }

  // The prefabs that the code loads with Resources.Load.
  public static void RegisterPrefabs() {
    var arrows = Prefab<PointyArrowSystem>("PointyArrowSystem");
    arrows.PointyArrows = new List<GameObject>();
    EngineHost.RegisterPrefab("PointyArrowSystem", arrows.gameObject);
  }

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

  static readonly Type[] widgets = { typeof(UIRect), typeof(UIWidgetContainer), typeof(UIScrollView), typeof(UIInput), typeof(UITweener), typeof(UIPlayTween) };

  // The rest of a component's inspector as the editor leaves it: an array or list field not set is
  // empty, and a GameObject, engine component or NGUI widget field not set points at a child named
  // after the field (a scroll view with its panel, a button or popup list with its label).
  static T Fill<T>(T component, bool prefab = false) where T : Component {
    foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
      Type type = field.FieldType;
      if (field.GetValue(component) != null) continue;
      if (type.IsArray) field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
      else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(component, Activator.CreateInstance(type));
      else if (type == typeof(GameObject)) field.SetValue(component, Go(field.Name, component.transform, prefab));
      else if (typeof(Component).IsAssignableFrom(type) && (type.Assembly == typeof(GameObject).Assembly || widgets.Any(w => w.IsAssignableFrom(type)))) {
        GameObject child = Go(field.Name, component.transform, prefab);
        field.SetValue(component, child.AddComponent(type));
        if (type == typeof(UIScrollView)) child.AddComponent<UIPanel>();
        if (typeof(UIButton).IsAssignableFrom(type) || type == typeof(UIPopupList)) Go("Label", child.transform, prefab).AddComponent<UILabel>();
      }
    }
    return component;
  }
}
