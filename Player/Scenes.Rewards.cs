// The end of a map quest: once its objective is done, the quest reward handler beams in the quest
// giver's bot with the reward chest beside it. The bot, a room control, opens the quest window,
// whose buttons choose the reward (items, matter or fuel); the chest's animator then shows that
// crate, a loot container that the crew opens. Blank placeholder art throughout.
using UnityEngine;

public static partial class Scenes {
  // Scene 1: the map prefab manager, kept across scenes, holds the bots among the room event
  // elements that a mission's map spawns by name.
  static void RewardBots(MapPrefabManager prefabs) {
    foreach (string name in new[] { "Company bot", "Stranger bot" }) {
      var bot = Standing(name, null, 0.3f, 0.4f);
      var company = bot.AddComponent<CompanyBot>();
      company.roomControl = bot.GetComponent<RoomControl>();
      company.animator = bot.AddComponent<Animator>();
      company.QuestSymbol = Art(Go("Quest Symbol", bot.transform, true).AddComponent<SpriteRenderer>()).gameObject;
      prefabs.roomEventElementPrefabs.Add(bot);
    }
  }

  // Scene 2: the reward handler with its chest, and the quest window on the UI: the quest's
  // completion message, credits and XP, the giver's portrait, and a button for each reward type,
  // whose tooltip tells what it gives.
  static void Rewards(GameObject ui, GameObject managers) {
    var chest = Prefab<QuestChest>("Quest Chest");
    chest.matterContainer = Crate(chest, "Matter Crate", "quest_reward_matter");
    chest.fuelContainer = Crate(chest, "Fuel Crate", "quest_reward_fuel");
    chest.companyContainer = Crate(chest, "Company Crate", "general_loot1");
    chest.strangerContainer = Crate(chest, "Stranger Crate", "general_loot1");
    // Its animator beams in the chosen crate, or shows it at once when a saved chest is rebuilt.
    chest.animator = chest.gameObject.AddComponent<Animator>();
    chest.animator.runtimeAnimatorController = new RuntimeAnimatorController()
      .State("SpawnMatterCrate", "Matter Crate").State("MatterCrateSpawned", "Matter Crate")
      .State("SpawnFuelCrate", "Fuel Crate").State("FuelCrateSpawned", "Fuel Crate")
      .State("SpawnCompanyCrate", "Company Crate").State("CompanyCrateSpawned", "Company Crate")
      .State("SpawnStrangerCrate", "Stranger Crate").State("StrangerCrateSpawned", "Stranger Crate");
    managers.AddComponent<QuestRewardHandler>().questChestsPrefab = chest.gameObject;

    var window = Add<QuestWindow>("Quest Window", ui.transform);
    window.WindowObject = Go("Window", window.transform);
    Transform box = window.WindowObject.transform;
    window.messageLabel = Add<UILabel>("messageLabel", box);
    window.creditsLabel = Add<UILabel>("creditsLabel", box);
    window.xpLabel = Add<UILabel>("xpLabel", box);
    window.PrimordialSprite = Add<UI2DSprite>("PrimordialSprite", box);
    window.BunnySprite = Add<UI2DSprite>("BunnySprite", box);
    window.lootButtonTooltip = Button("lootButton", window.WindowObject, window, "OnLootButtonPressed").gameObject.AddComponent<ShowTooltip>();
    window.matterButtonTooltip = Button("matterButton", window.WindowObject, window, "OnMatterButtonPressed").gameObject.AddComponent<ShowTooltip>();
    window.fuelButtonTooltip = Button("fuelButton", window.WindowObject, window, "OnFuelButtonPressed").gameObject.AddComponent<ShowTooltip>();
  }

  // A crate of the chest, hidden until chosen: a loot container of its table, a room control that
  // the crew opens, the spot its loot drops from and the animator that opens its lid.
  static RoomLootContainer Crate(QuestChest chest, string name, string table) {
    var crate = Standing(name, chest.transform, 0.3f, 0.3f);
    var container = crate.AddComponent<RoomLootContainer>();
    container.roomControl = crate.GetComponent<RoomControl>();
    container.lootTable = table;
    container.lootSpawn = Go("Loot Spawn", crate.transform, true).transform;
    container.lootSpawn.localPosition = new Vector3(0, 0.2f, 0);
    container.openingAnimator = crate.AddComponent<Animator>();
    crate.SetActive(false);
    return container;
  }

  // A prop that the crew uses: a room element whose blank sprite (w x h world units) stands on its
  // position, the trigger box over it that the pointer hovers, and its room control.
  static GameObject Standing(string name, Transform parent, float w, float h) {
    var prop = Go(name, parent, true);
    var sprite = Art(prop.AddComponent<SpriteRenderer>());
    sprite.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, w * 100, h * 100), new Vector2(0.5f, 0));
    prop.AddComponent<RoomCollidableElement>().sizeDefiningObject = sprite;
    Feet(prop, w, h, true);
    prop.AddComponent<RoomControl>();
    return prop;
  }
}
