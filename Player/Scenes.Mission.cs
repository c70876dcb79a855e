// Scene 2's controls and what they reach: the fighters' and loot's boxes and floors, the training
// facility's door and its button, the event camera of the UI, the orders' click and target marks,
// the combat menu with its exit and options windows, the popup window, the damage meter, the
// combat log, the effects and the weapons' models.
using System.Linq;
using UnityEngine;

public static partial class Scenes {
  // A box of w x h world units standing on the object's position, its feet: a body (solid) or a
  // hit and hover box (a trigger).
  static BoxCollider Feet(GameObject go, float w, float h, bool trigger) {
    var box = go.AddComponent<BoxCollider>();
    box.center = new Vector3(0, h / 2, 0);
    box.size = new Vector3(w, h, 1);
    box.isTrigger = trigger;
    return box;
  }

  // The collision part of a body that falls: the floor it stands on is a solid box of its own that
  // it puts under itself at the floor's height, its top at its position.
  static CollisionEntity Floor(CollisionEntity collision) {
    var floor = Prefab<BoxCollider>("Floor Collider");
    floor.center = new Vector3(0, -0.05f, 0);
    floor.size = new Vector3(0.5f, 0.1f, 1);
    collision.floorColliderPrefab = floor.gameObject;
    return collision;
  }

  // The training facility's door, which slides itself open and shut with a tween of its own, and
  // its button on the wall, a room control that opens and closes it; the pointer hovers each by a
  // trigger box over its sprite.
  static void Door(GameObject door, GameObject button) {
    var automatic = door.AddComponent<DoorOpenAutomatic>();
    automatic.posTweener = Off(door.AddComponent<TweenPosition>());
    automatic.tweenPlayer = door.AddComponent<UIPlayTween>();
    Fill(automatic, true);
    Feet(door, 0.2f, 0.2f, true).center = Vector3.zero;
    Feet(button, 0.2f, 0.2f, true).center = Vector3.zero;
    button.AddComponent<DoorControl>().roomControl = button.AddComponent<RoomControl>();
  }

  // The landing party's orders leave a click mark (a glowing sprite) and an arrow (a move, an
  // attack, an action or an ability's target) that fade away.
  static LandingPartyControlUI Controls(LandingPartyControlUI controls) {
    var click = Prefab<TimedDestroy>("Click Feedback");
    var glow = Art(Go("Sprite", click.transform, true).AddComponent<SpriteRenderer>());
    glow.gameObject.AddComponent<TweenAlphaGlow>();
    controls.clickFeedbackPrefab = click.gameObject;
    controls.arrowPrefabs = Enumerable.Range(0, 5).Select(i => {
      var arrow = Prefab<KeepEffectOffset>("Arrow");
      Art(arrow.gameObject.AddComponent<SpriteRenderer>());
      arrow.gameObject.AddComponent<TimedDestroy>();
      return arrow.gameObject;
    }).ToArray();
    return controls;
  }

  // A move's target marker on the floor: a glowing sprite that fades in, or fades in and out.
  static CombatUI Markers(CombatUI combat) {
    var marker = Prefab<CharacterTargetMarker>("Target Marker");
    TweenAlphaGlow Glow(string name) {
      var glow = Go(name, marker.transform, true);
      Art(glow.AddComponent<SpriteRenderer>());
      return Off(glow.AddComponent<TweenAlphaGlow>());
    }
    marker.alphaTweenerFadeIn = Glow("Fade In");
    marker.alphaTweenerAutoFade = Glow("Auto Fade");
    combat.targetMarkerPrefab = marker.gameObject;
    return combat;
  }

  // The UI's event camera, which shows the UI layer at one unit a pixel (the UI root is not
  // scaled), and the menus and windows of the mission's UI, all on the UI layer.
  static void MissionUI(GameObject ui, Camera main, GameObject managers) {
    int layer = LayerMask.NameToLayer("UICombat");
    var camera = Add<Camera>("Camera", ui.transform);
    camera.gameObject.AddComponent<UICamera>();
    camera.orthographic = true;
    camera.orthographicSize = Screen.height / 2f;
    camera.nearClipPlane = -10;
    camera.cullingMask = 1 << layer;
    main.cullingMask = ~(1 << layer);
    // The outline of the fighter or loot under the pointer, drawn by a camera of its own.
    var outlines = main.gameObject.AddComponent<OutlineManager>();
    outlines.mainCamera = main;
    outlines.outlineMaterial = new Material(Shader.Find("Sprites/Default"));

    // The combat menu: it slides out on Escape; its exit asks before it saves and goes to the
    // main menu; its options open the options window.
    var menu = Add<CombatMenuPanel>("Combat Menu", ui.transform);
    var exit = menu.exitWindowHandler = Add<ExitWindowHandler>("Exit Window", menu.transform);
    exit.confirmationWindowGO = Hidden(Go("Confirmation", exit.transform));
    Button("Yes", exit.confirmationWindowGO, exit, "ExitGame");
    Button("No", exit.confirmationWindowGO, exit, "DisableConfirmationWindow");
    menu.OptionsMenuWindow = Hidden(MissionOptions(ui).gameObject);
    Fill(menu);
    Click(menu.exitGameButton, menu, "OnPressExitGame");
    Button("Main Menu", menu.gameObject, menu, "OnPressMainMenu");
    Button("Options", menu.gameObject, menu, "OnPressOptions");
    Button("Quit", menu.gameObject, exit, "EnableConfirmationWindow");

    var popup = Add<CombatPopupWindow>("Combat Popup", ui.transform);
    Fill(popup);
    var meter = Add<DamageMeter>("Damage Meter", ui.transform);
    Fill(meter);
    meter.window.AddComponent<UISprite>();
    for (int i = 0; i < 4; i++) meter.dudeBars.Add(Fill(Add<DamageMeterBar>("Bar", meter.window.transform)));
    Button("Clear", meter.window, meter, "OnClearDataButtonPressed");
    Button("Mode", meter.window, meter, "OnModeChangeButtonPressed");
    Button("Yes", meter.confirmDialog, meter, "OnConfirmClearData");
    Button("No", meter.confirmDialog, meter, "OnCancelClearData");

    // The skill bar's "can't do that" message shows, then fades out.
    var unavailable = Off(ui.GetComponentInChildren<SkillBar>().AbilityUnavailableMessageLabel.gameObject.AddComponent<TweenAlpha>());
    unavailable.to = 0;

    // The combat log, its rows made in advance, hidden until L shows it.
    var log = Add<CombatLogHandler>("Combat Log", ui.transform);
    var row = Prefab<LabelTextContainer>("Log Row");
    row.label = row.gameObject.AddComponent<UILabel>();
    log.textElementPrefab = row.gameObject;
    Fill(log);
    Button("Close", log.combatLogParentGO, log, "CloseCombatLog");
    // The effects the code names by index: a bullet's sparks on what it hits.
    var sparks = Prefab<TimedDestroy>("Sparks");
    sparks.gameObject.AddComponent<ParticleSystem>();
    managers.AddComponent<EffectManager>().effectPrefabs = new[] { sparks.gameObject };

    // The weapons' models, by the models the items name: a blank sprite held at its grip, with
    // the point its shots come from.
    managers.GetComponent<WeaponModelManager>().modelPrefabs = new[] { "weapon_pistol", "weapon_rifle", "weapon_knife", "weapon_hammer", "weapon_fist" }.Select(name => {
      var model = Prefab<WeaponSettings>(name);
      model.modelName = name;
      Art(model.gameObject.AddComponent<SpriteRenderer>());
      Go("Fire Point", model.transform, true);
      return model.gameObject;
    }).ToArray();

    NGUITools.SetLayer(ui, layer);
  }

  // The options window of the combat menu, as the main menu's options panel.
  static MainMenuOptionsHandler MissionOptions(GameObject ui) {
    var options = Add<MainMenuOptionsHandler>("Options Window", ui.transform);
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
    return options;
  }
}
