// Scene 2's controls and what they reach: the fighters' and loot's boxes and floors, the training
// facility's door and its button, the event camera of the UI, the orders' click and target marks,
// the combat menu with its exit and options windows, the popup window, the damage meter, the
// combat log, the effects, the picked-up items' trails and the weapons' models.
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

  // The smoke bomb's cloud, a trap the model manager gives by its model: blank smoke that lasts 10 s
  // and takes in whoever stands in it.
  static GameObject SmokeBomb() {
    var trap = Prefab<TrapSmokeBomb>("trap_smokebomb");
    trap.triggerRange = TrapSmokeBomb.smokeRange;
    trap.gameObject.AddComponent<ModelInfo>().modelName = "trap_smokebomb";
    Art(trap.gameObject.AddComponent<SpriteRenderer>());
    trap.effectPrefab = EngineHost.NewPrefab("Smoke");
    trap.effectPrefab.AddComponent<ParticleSystem>();
    trap.destroyAfter = 10f;
    return trap.gameObject;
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

  // The name tags of loot on the floor, on the UI layer: a label, which zips in as it shows up,
  // over a background, a button that sends the item to the ship; and the line from the hovered
  // tag to its item.
  static ItemTagHandler Tags(ItemTagHandler tags) {
    GameObject Tag(string name) {
      var tag = Prefab<ItemTag>(name);
      tag.label = tag.gameObject.AddComponent<UILabel>();
      tag.showUpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
      var background = Go("Background", tag.transform, true);
      tag.sprite = background.AddComponent<UISprite>();
      background.AddComponent<BoxCollider>();
      Click(background.AddComponent<UIButton>(), tag, "TeleportItemToShipInventory");
      tag.gameObject.layer = background.layer = LayerMask.NameToLayer("UICombat");
      return tag.gameObject;
    }
    tags.itemNameTagPrefab = Tag("Item Tag");
    tags.itemNameTagSpecialPrefab = Tag("Special Item Tag");
    tags.lineRendererPrefab = Art(Prefab<LineRenderer>("Tag Line")).gameObject;
    return tags;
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
    // main menu; its options open the options window, the main menu's.
    var menu = Add<CombatMenuPanel>("Combat Menu", ui.transform);
    var exit = menu.exitWindowHandler = Add<ExitWindowHandler>("Exit Window", menu.transform);
    exit.confirmationWindowGO = Hidden(Go("Confirmation", exit.transform));
    Button("Exit Yes", exit.confirmationWindowGO, exit, "ExitGame");
    Button("Exit No", exit.confirmationWindowGO, exit, "DisableConfirmationWindow");
    menu.OptionsMenuWindow = Hidden(OptionsWindow(Add<MainMenuOptionsHandler>("Options Window", ui.transform)).gameObject);
    Fill(menu);
    Click(menu.exitGameButton, menu, "OnPressExitGame");
    Button("Main Menu", menu.gameObject, menu, "OnPressMainMenu");
    Button("Options", menu.gameObject, menu, "OnPressOptions");
    Button("Quit", menu.gameObject, exit, "EnableConfirmationWindow");

    // The window of an event's rewards: a reward is a button that picks it, its title and text.
    var rewards = Add<EventRewardWindow>("Event Rewards", ui.transform);
    var reward = Prefab<EventRewardLabel>("Reward");
    Fill(reward, true);
    Click(reward.gameObject.AddComponent<UIButton>(), reward, "OnSelectReward");
    rewards.rewardLabelPrefab = reward.gameObject;
    Fill(rewards);

    var popup = Add<CombatPopupWindow>("Combat Popup", ui.transform);
    Fill(popup);
    var meter = Add<DamageMeter>("Damage Meter", ui.transform);
    Fill(meter);
    meter.window.AddComponent<UISprite>();
    for (int i = 0; i < 4; i++) meter.dudeBars.Add(Fill(Add<DamageMeterBar>("Bar", meter.window.transform)));
    Button("Clear", meter.window, meter, "OnClearDataButtonPressed");
    Button("Mode", meter.window, meter, "OnModeChangeButtonPressed");
    Hidden(meter.confirmDialog);
    Button("Clear Yes", meter.confirmDialog, meter, "OnConfirmClearData");
    Button("Clear No", meter.confirmDialog, meter, "OnCancelClearData");

    // The skill bar: its "can't do that" message shows, then fades out; the tool's and the three
    // abilities' buttons, the three consumables' buttons (on a widget, which their tooltips
    // follow) and the mission consumable's button use theirs; the other buttons call the bar.
    var bar = ui.GetComponentInChildren<SkillBar>();
    Off(bar.AbilityUnavailableMessageLabel.gameObject.AddComponent<TweenAlpha>()).to = 0;
    var abilities = new[] { bar.toolUsageButton, bar.ability1Button, bar.ability2Button, bar.ability3Button };
    for (int i = 0; i < abilities.Length; i++) {
      abilities[i].abilityIndex = i - 1;
      Click(abilities[i].button, abilities[i], "OnPressButton");
      // Its flash as the cooldown ends: a hidden sprite that shows and fades out.
      Hidden(abilities[i].CooldownFlash).AddComponent<UISprite>();
      Off(abilities[i].CooldownFlash.AddComponent<TweenAlpha>()).to = 0;
    }
    var consumables = Add<UIWidget>("Consumables", bar.transform);
    for (int i = 0; i < 3; i++) bar.consumableButtons.Add(Fill(Add<SkillBarConsumableButton>("Consumable", consumables.transform)));
    foreach (var consumable in bar.consumableButtons.Append(bar.missionConsumableButton)) {
      Click(consumable.button, consumable, "OnClickButton");
      Click(consumable.ConsumableSelectorToggleButton, consumable, "OnToggleConsumableSelector");
    }
    foreach (var (button, method) in new[] { (bar.characterPanelButton, "OnPressCharacterPanelButton"), (bar.holdPositionButton, "OnPressHoldPositionButton"),
        (bar.attackMyTargetButton, "OnPressAttackMyTargetButton"), (bar.stopButton, "OnPressStopButton"), (bar.pauseButton, "OnPressPauseButton"),
        (bar.toggleFormationButton, "OnPressToggleFormationButton"), (bar.formationPanelButton, "OnPressFormationPanelButton"),
        (bar.returnToShipButton, "OnPressReturnToShipButton"), (bar.openResearchInventoryButton, "OnPressResearchInventoryButton") })
      Click(button.button, bar, method);
    Button("Damage Meter Button", bar.gameObject, bar, "OnPressDamageMeterButton");
    Click(bar.shipInventoryButton.button, ui.GetComponentInChildren<InGameInventoryHandler>(), "Show");

    // The inventory's grids: a slot and an item button of blank widgets (its new-item marker fades
    // in); the character panel's item popup is the inventory's.
    var slot = Prefab<UIInventoryGridSlot>("Slot");
    slot.gameObject.AddComponent<UIWidget>();
    Fill(slot, true);
    var item = Prefab<UIInventoryItem>("Item");
    item.gameObject.AddComponent<UIWidget>();
    Fill(item, true, "parentGrid");
    item.firstTimeViewingIndicator.AddComponent<TweenAlpha>();
    foreach (var grid in ui.GetComponentsInChildren<UIInventoryItemContainerGrid>(true)) {
      grid.itemSlotPrefab = slot.gameObject;
      grid.itemButtonPrefab = item.gameObject;
      Fill(grid);
    }
    bar.characterStats.itemInfoPrefab = ui.GetComponentInChildren<InGameInventoryHandler>().itemInfoPrefab;

    // The combat log, its rows made in advance, hidden until L shows it.
    var log = Add<CombatLogHandler>("Combat Log", ui.transform);
    var row = Prefab<LabelTextContainer>("Log Row");
    row.label = row.gameObject.AddComponent<UILabel>();
    log.textElementPrefab = row.gameObject;
    Fill(log);
    Button("Close", log.combatLogParentGO, log, "CloseCombatLog");
    // The picked-up money's counter: a label that fades in and out as it counts; the picked-up
    // money's label is a body of its own that floats away.
    var money = Add<CombatMoneyCounter>("Money Counter", ui.transform);
    money.label = money.gameObject.AddComponent<UILabel>();
    money.alphaTweener = Off(money.gameObject.AddComponent<TweenAlpha>());
    money.tweenPlayer = money.gameObject.AddComponent<UIPlayTween>();
    managers.GetComponent<PoolManager>().pooledObjectData.Single(d => d.objectType == PoolManager.PooledObjectTypes.moneyLabel).prefab.AddComponent<Rigidbody>().isKinematic = true;
    // The effects the code names by index: a bullet's sparks on what it hits.
    var sparks = Prefab<TimedDestroy>("Sparks");
    sparks.gameObject.AddComponent<ParticleSystem>();
    managers.AddComponent<EffectManager>().effectPrefabs = new[] { sparks.gameObject };
    // The trails that fly from a picked-up item to the label of what it gave (research points).
    Add<NotifyParticleSystem>("Notify Particles", ui.transform).trailPrefabs = System.Enum.GetNames(typeof(NotifyParticleSystem.Effects)).Select(n => EngineHost.NewPrefab(n + " Trail")).ToArray();

    // The weapons' models, by the models the items name: a blank sprite held at its grip, with
    // the point its shots come from.
    managers.GetComponent<WeaponModelManager>().modelPrefabs = new[] { "weapon_pistol", "weapon_rifle", "weapon_knife", "weapon_hammer", "weapon_fist" }.Select(name => {
      var model = Prefab<WeaponSettings>(name);
      model.modelName = name;
      Art(model.gameObject.AddComponent<SpriteRenderer>());
      Go("Fire Point", model.transform, true);
      return model.gameObject;
    }).Append(SmokeBomb()).ToArray();

    NGUITools.SetLayer(ui, layer);
  }
}
