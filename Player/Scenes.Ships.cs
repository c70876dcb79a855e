// The maps of the ships and stations, as the editor sets them up: the own ship (MainShipMap, its
// rooms from the ship's layout and the main ship's parts in the map prefab manager), the cyborg ship
// and the cyborg space station (CyborgShipMap, each the one node of its layout sheet), and what
// scene 2 needs for them. Blank placeholder art.
using System;
using System.Linq;
using UnityEngine;

public static partial class Scenes {
  // Scene 1: the map prefabs of the ships and stations, beside the others in the game manager's list.
  // The parts go to this scene's map prefab manager (the last made), not to one kept from an earlier
  // visit, whose dimensions were measured from its own parts.
  static void Ships(GameManager game) {
    var prefabs = UnityEngine.Object.FindObjectsOfType<MapPrefabManager>().Last();
    // The main ship's parts in MainShipPrefabs' order: walls, doors, each room type's background
    // (a room the size of the ship's rooms) and the elevator's pieces.
    prefabs.classicMainShipPrefabs = Enum.GetNames(typeof(MainShipPrefabs)).Select(name => Tile(name, 0.24f, 0.5f)).ToArray();
    foreach (var part in prefabs.classicMainShipPrefabs.Where(p => p.name.EndsWith("BG") || new[] { "emptyRoom", "armory", "livingQuarters", "scienceLab", "shipCouncelor", "elevatorRoom" }.Contains(p.name)))
      part.AddComponent<PropSizeContainer>().propSize = new Vector2(MainShipMap.shipRoomSizeX, MainShipMap.shipRoomSizeY);
    SlidingDoor(prefabs.GetPrefab(MainShipPrefabs.door));
    Control<DoorControl>(prefabs.GetPrefab(MainShipPrefabs.doorPanel));

    var ship = Prefab<MainShipMap>("Main Ship");
    ship.roomElementPrefabs = prefabs.roomElementPrefabs;
    ship.roomPrefabs = new[] { Prefab<MainShipRoom>("Ship Room").gameObject, Prefab<MainShipElevator>("Ship Elevator").gameObject };
    game.mapPrefabs[(int)MapType.mainShip] = Fill(ship, true).gameObject;
    game.mapPrefabs[(int)MapType.cyborgShip_0] = Cyborgs("Cyborg Ship", prefabs, CyborgLayout(3));
    game.mapPrefabs[(int)MapType.cyborgSpaceStation] = Cyborgs("Cyborg Space Station", prefabs, CyborgLayout(4));
  }

  // A cyborg ship's or station's map: its layout sheet, read by the map's own node loader with its
  // colours, and its rooms, corridors and elevators (by RoomType) built from the station elements.
  static GameObject Cyborgs(string name, MapPrefabManager prefabs, Texture2D layout) {
    // The back wall's animated pieces draw their moving part as a child.
    foreach (var animated in new[] { SpaceStationRoomElementType.A01, SpaceStationRoomElementType.O2_9, SpaceStationRoomElementType.O2_17, SpaceStationRoomElementType.O2_16 })
      if (prefabs.roomElementPrefabs[(int)animated].transform.childCount == 0) Art(Go("Blink", prefabs.roomElementPrefabs[(int)animated].transform, true).AddComponent<SpriteRenderer>());
    // A corridor's ceiling lamp lights its room with a cone (a three-vertex mesh).
    var lamp = prefabs.roomElementPrefabs[(int)SpaceStationRoomElementType.ceilingLight];
    if (lamp.GetComponent<LampLight>() == null) {
      Fill(lamp.AddComponent<LampLight>(), true);
      var cone = Go("Cone", lamp.transform, true);
      cone.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[3] };
      Art(cone.AddComponent<MeshRenderer>());
    }
    // The door between two rooms opens by itself.
    var door = prefabs.roomElementPrefabs[(int)SpaceStationRoomElementType.door];
    if (door.GetComponent<DoorOpenAutomatic>() == null) SlidingDoor(door);
    // A door's panel hangs right of its pivot: the rooms put that pivot 0.15 of its width clear of
    // the door's wall on either side (a centred panel would stand half in the wall, where a closed
    // door stops the walk to it short of its reach).
    var panel = prefabs.roomElementPrefabs[(int)SpaceStationRoomElementType.doorButton1];
    if (panel.GetComponent<DoorControl>() == null) {
      var art = panel.GetComponent<SpriteRenderer>();
      art.sprite = Sprite.Create(art.sprite.texture, art.sprite.rect, new Vector2(0, 0.5f));
      Control<DoorControl>(panel);
    }
    var map = Prefab<CyborgShipMap>(name);
    // The loader's corridor size is 4 pixels: with the placeholder art's pixel (0.37 units) a
    // corridor of 2 trims itself to 0.46-0.65 high under its 0.5 thick ceiling wall, so that a
    // member standing in it would never be inside it.
    map.gameObject.AddComponent<MapNodeLoader>().corridorSize = 4;
    map.gameObject.AddComponent<MapNodeColors>().colors = layoutColors;
    map.mapNodeTextures = new[] { layout };
    map.atlas = new Texture2D(1, 1);
    map.roomElementPrefabs = prefabs.roomElementPrefabs;
    // Each room draws its shadow over the rooms out of sight.
    var shadow = Fill(Prefab<RoomShadow>("Room Shadow"), true);
    shadow.meshFilter.mesh = new Mesh();
    shadow.meshRenderer.sharedMaterials = new[] { shadow.meshRenderer.sharedMaterial, new Material(Shader.Find("Sprites/Default")) };
    T Room<T>(string part) where T : Room { var room = Prefab<T>(part); room.shadowPrefab = shadow.gameObject; return Fill(room, true); }
    var station = Room<SpaceStationRoom>("Station Room").gameObject;
    map.roomPrefabs = new[] { station, station, Room<SpaceStationCorridor>("Station Corridor").gameObject, Room<SpaceStationElevatorShaft>("Station Elevator").gameObject };
    return Fill(map, true).gameObject;
  }

  // A door that opens by itself: it slides up and down by a tween of its own, which its player
  // plays on the door, and stands in the way until the tween has finished; the pointer hovers it by
  // a trigger box.
  static void SlidingDoor(GameObject door) {
    door.AddComponent<BoxCollider>().isTrigger = true;
    var automatic = door.AddComponent<DoorOpenAutomatic>();
    automatic.posTweener = Off(door.AddComponent<TweenPosition>());
    automatic.tweenPlayer = door.AddComponent<UIPlayTween>();
    Fill(automatic, true);
  }

  // A cyborg layout sheet (the loader's size): its only tile is the first horizontal one (40x20 at
  // 3,175), holding a row of rooms (6x6 pixels, tile y 9 to 14) joined by corridors (4 pixels tall,
  // the loader's corridor size) on their floor, as long as the tile's width allows (a station's
  // three 5, a ship's two 11), so that a corridor's floor is clear between its door panels. The row
  // keeps clear of the loader's connection probes (with corridor size 4: tile x 0 and 40 at y 8, x 8
  // and 28 at y 0 and 20, each finding a room up to and including its far edges), so that neither
  // the tile nor its mirror connects to anything.
  static Texture2D CyborgLayout(int rooms) {
    var sheet = new Texture2D(368, 356);
    int corridor = (40 - 6 * rooms) / (rooms - 1);
    for (int i = 0; i < rooms; i++) {
      int left = 3 + (6 + corridor) * i;
      for (int x = left; x < left + 6; x++) for (int y = 184; y < 190; y++) sheet.SetPixel(x, y, Color.white);
      if (i < rooms - 1) for (int x = left + 6; x < left + 6 + corridor; x++) for (int y = 184; y < 188; y++) sheet.SetPixel(x, y, Color.blue);
    }
    return sheet;
  }

  // The layout sheets' colours: a room, a corridor, and a ship's engine room, bridge and cantina.
  static readonly TileMapRoomColor[] layoutColors = {
    new TileMapRoomColor { type = TileMapRoomType.room, color = Color.white },
    new TileMapRoomColor { type = TileMapRoomType.corridor, color = Color.blue },
    new TileMapRoomColor { type = TileMapRoomType.shipEngine, color = Color.red },
    new TileMapRoomColor { type = TileMapRoomType.shipBridge, color = Color.yellow },
    new TileMapRoomColor { type = TileMapRoomType.shipCantina, color = Color.magenta } };

  // A ship layout sheet of the loader's size (368x356): its only tile is the first horizontal one
  // (40x20 at 3,175), holding a row of five rooms clear of the loader's connection probes (tile x
  // 0, 9, 29 and 40), each next to the other so that a door joins them: the engine room, a room
  // for a module, the bridge, another room for a module and the cantina.
  static Texture2D ShipLayout() {
    var sheet = new Texture2D(368, 356);
    Color[] rooms = { Color.red, Color.white, Color.yellow, Color.white, Color.magenta };
    for (int i = 0; i < rooms.Length; i++)
      for (int x = 13 + 4 * i; x < 17 + 4 * i; x++) for (int y = 180; y < 184; y++) sheet.SetPixel(x, y, rooms[i]);
    return sheet;
  }

  // Scene 2's part of the ships: the cyborgs' model, and for a visit to the own ship the builder's
  // overlay (a button for each module room and hardpoint, whose menu lists the ship's modules and
  // defences in the inventory, and the effect a built module plays) with the popup menu it opens,
  // the event reward window that the return asks about, and the skill bar's return button that
  // ends the visit. What the mission scene has already is left as it is.
  static void ShipVisit(GameObject ui) {
    // The cyborg that the cyborgs' group spawns, picked by its model's name, beside the other models.
    var cyborg = Body<Enemy>("cyborg_zealot");
    var info = cyborg.gameObject.AddComponent<ModelInfo>();
    info.modelName = "cyborg_zealot";
    info.modelGroups = new[] { "cyborg" };
    var models = UnityEngine.Object.FindObjectOfType<EntityModelManager>();
    models.modelPrefabs = models.modelPrefabs.Append(cyborg.gameObject).ToArray();
    var builder = Add<ShipBuilder>("Ship Builder", ui.transform);
    var button = Prefab<ShipBuilderButton>("Ship Builder Button");
    button.buttonSprite = button.gameObject.AddComponent<UI2DSprite>();
    Click(button.button = button.gameObject.AddComponent<UIButton>(), button, "PlaySoundOnClick");
    button.tweener = button.gameObject.AddComponent<TweenRotation>();
    builder.ShipRoomButtonPrefab = button.gameObject;
    builder.shipRoomBuildVisualEffectPrefab = Prefab<Animator>("Build Effect").gameObject;
    builder.itemPopupPrefab = Fill(Prefab<UIItemInfoWindow>("Item Popup"), true).gameObject;
    var inventoryItem = Prefab<UIInventoryItem>("Item");
    inventoryItem.gameObject.AddComponent<UIWidget>();
    builder.InventoryItemPrefab = Fill(inventoryItem, true, "parentGrid").gameObject;
    Fill(builder);
    var menu = Add<PopupMenu>("Popup Menu", ui.transform);
    var item = Prefab<UIButton>("Menu Item");
    item.gameObject.AddComponent<UIWidget>();
    Go("Label", item.transform, true).AddComponent<UILabel>();
    menu.MenuItemPrefab = item.gameObject;
    Fill(menu);
    if (ui.GetComponentsInChildren<EventRewardWindow>(true).Length == 0) Fill(Add<EventRewardWindow>("Event Reward Window", ui.transform));
    var skills = ui.GetComponentsInChildren<SkillBar>(true)[0];
    if (skills.returnToShipButton.button.onClick.Count == 0) Click(skills.returnToShipButton.button, skills, "OnPressReturnToShipButton");
  }
}
