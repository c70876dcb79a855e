// The outdoor zones: the map prefab of each planet type that the galaxy offers (OutsideMap), the
// bunkers, caves, corridors and elevators that MapPrefabManager hands their generator, and the
// backgrounds that it loads by name. Blank placeholder art throughout.
using System.Linq;
using UnityEngine;

public static partial class Scenes {
  // Each outdoor planet type: its map's zone and the bunker themes that its rooms and corridors
  // take (a quest there reads its enemies from them).
  static readonly (MapType map, OutsideZoneType zone, InsideRoomType[] bunkers)[] zones = {
    (MapType.forestZone, OutsideZoneType.forest, new[] { InsideRoomType.cyborgBunkerBlue, InsideRoomType.pacifierBunker }),
    (MapType.palmDesertZone, OutsideZoneType.palmDesert, new[] { InsideRoomType.templeBunkerWarm, InsideRoomType.cyborgBunkerRed }),
    (MapType.snowZone, OutsideZoneType.snow, new[] { InsideRoomType.templeBunkerCool, InsideRoomType.cyborgBunkerGreen }),
    (MapType.ruinedCity, OutsideZoneType.ruinedCity, new[] { InsideRoomType.imperiumSafeHouse, InsideRoomType.pacifierBunker }),
    (MapType.mushroomForest, OutsideZoneType.mushroomForest, new[] { InsideRoomType.gloriousBunker, InsideRoomType.gloriousBunkerGreen, InsideRoomType.gloriousBunkerPurple }),
    (MapType.tutorialForest, OutsideZoneType.tutorialForest, new[] { InsideRoomType.cyborgBunkerBlue }),
    (MapType.trychForest, OutsideZoneType.trychForest, new[] { InsideRoomType.cyborgBunkerRed, InsideRoomType.mine }),
    (MapType.abyss, OutsideZoneType.abyss, new[] { InsideRoomType.cyborgBunkerBlue }),
    (MapType.asteroid, OutsideZoneType.asteroid, new[] { InsideRoomType.cyborgBunkerBlue }),
  };

  // The enemies of the zones and bunkers, each in its model group (enemylist.xml gives their stats).
  static readonly (string model, string group)[] zoneEnemies = { ("desert_crawler", "desert_native"), ("snow_stalker", "snow_native"),
    ("trych_warrior", "trychfilian"), ("glorious_soldier", "glorious"), ("imperium_guard", "imperium"), ("pacifier_drone", "pacifier"), ("cyborg_trooper", "cyborg") };

  // The bosses in the order of BossType, none of them unique: the room that each takes past the map's
  // rooms (outside, or a bunker room of its theme), the event that spawns it there (events.xml), its
  // name on the galaxy map and its model (enemylist.xml gives its stats).
  static readonly (BossType type, RoomType room, InsideRoomType bunker, string eventName, string name, string model)[] bosses = {
    (BossType.pacifierDrones, RoomType.room, InsideRoomType.pacifierBunker, "pacifier_boss_drone_hive", "Drone Hive", "pacifier_drone_hive"),
    (BossType.pacifierColossus, RoomType.outside, InsideRoomType.any, "pacifier_boss_colossus", "Pacifier Colossus", "pacifier_colossus"),
    (BossType.pacifierCaring, RoomType.room, InsideRoomType.pacifierBunker, "pacifier_boss_caring", "Caring Pacifier", "pacifier_caring"),
    (BossType.trychQueensHive, RoomType.outside, InsideRoomType.any, "trych_boss_queens_hive", "Queen's Hive", "trych_queens_hive"),
    (BossType.trychPhilosopher, RoomType.outside, InsideRoomType.any, "trych_boss_philosopher", "Trych Philosopher", "trych_philosopher"),
    (BossType.trychNightmare, RoomType.outside, InsideRoomType.any, "trych_boss_nightmare", "Trych Nightmare", "trych_nightmare"),
    (BossType.gloriousDemonCore, RoomType.room, InsideRoomType.gloriousBunker, "glorious_boss_demon_core", "Demon Core", "glorious_demon_core"),
    (BossType.gloriousBulbous, RoomType.room, InsideRoomType.gloriousBunker, "glorious_boss_bulbous", "Bulbous", "glorious_bulbous"),
    (BossType.gloriousHydra, RoomType.outside, InsideRoomType.any, "glorious_boss_hydroid", "Blistering Hydroid", "glorious_hydroid"),
    (BossType.imperiumPresident, RoomType.outside, InsideRoomType.any, "imperium_boss_president", "Mr. President", "imperium_president"),
  };

  // Scene 1's BossData: each boss's room, event and name.
  static BossDataContainer[] Bosses() => bosses.Select(b => new BossDataContainer { type = b.type, roomRequirement = b.room, backgroundRequirement = b.bunker,
    eventName = b.eventName, bossName = b.name }).ToArray();

  // The backgrounds that MapPrefabManager.LoadOutsideMapPrefabs loads for each zone.
  static readonly string[] zoneBackgrounds = { "ForestBGElements", "DesertBGElements", "DesertBGElements 2", "DesertBGElements 3", "SnowBGElements",
    "SnowBGElements 1", "RuinedCityBGElements 2", "MutantForestBGElements 1", "TrychForestBGElements", "AbyssBGElements", "Asteroid_Fuel", "Asteroid_Matter" };

  // Scene 1: the map prefab of each outdoor planet type, and what the map prefab manager holds for
  // their generation: a bunker's elements for each inside room type, the rooms, corridors, elevators
  // and slope that take them, and each zone's image effect parameters.
  static void Zones(GameManager game, MapPrefabManager prefabs) {
    // A bunker's elements in the order of InsidePrefabs: blank tiles a wall across; its doors slide
    // by their own tween, its door and elevator panels are controls.
    var wall = Enumerable.Range(0, (int)InsidePrefabs.numPrefabs).Select(i => Tile(((InsidePrefabs)i).ToString(), 0.48f, 0.48f)).ToArray();
    foreach (var door in new[] { InsidePrefabs.door, InsidePrefabs.lockedDoor }) SlidingDoor(wall[(int)door]);
    // A panel, half a tile each way, hangs right of and above its pivot: the rooms put that pivot
    // a little clear of the door's wall, on the floor's top or just above it (a whole tile centred
    // there reached over the floor to a small room's middle, where the reward bot beams in, and
    // won its hover); its middle stays under a corridor's top, 0.6 at the lowest.
    foreach (var panel in new[] { InsidePrefabs.doorPanel, InsidePrefabs.elevatorPanel }) {
      var art = wall[(int)panel].GetComponent<SpriteRenderer>();
      art.sprite = Sprite.Create(art.sprite.texture, new Rect(0, 0, 24, 24), Vector2.zero);
    }
    Control<DoorControl>(wall[(int)InsidePrefabs.doorPanel]);
    Control<ElevatorControl>(wall[(int)InsidePrefabs.elevatorPanel]);
    var sheet = Bunker();
    prefabs.insideElementPrefabs = Enumerable.Range(0, (int)InsideRoomType.numTypes).Select(i => {
      var bunker = Prefab<InsideRoomElementContainer>(((InsideRoomType)i).ToString());
      bunker.standardPrefabs = wall;
      bunker.mapNodeTextures = new[] { sheet };
      bunker.roomBackgrounds = bunker.corridorBackgrounds = bunker.slopeBackgrounds = new[] { Prop("Bunker Background", 0.48f, 0.48f) };
      return Fill(bunker, true, "overrideWallPrefab");
    }).ToArray();
    prefabs.insideRoomPrefabs = new[] { Room<InsideRoom>("Inside Room"), Room<InsideRoom>("Inside Room") };
    prefabs.insideCorridorPrefabs = new[] { Room<InsideCorridor>("Inside Corridor"), Room<InsideCorridor>("Inside Corridor") };
    prefabs.insideElevatorPrefabs = new[] { Room<InsideElevator>("Inside Elevator"), Room<InsideElevator>("Inside Elevator") };
    prefabs.insideSlopePrefab = Room<InsideSlopeRoom>("Inside Slope");
    prefabs.forestOutsideParameters = new[] { Parameters() };
    prefabs.palmDesertOutsideParameters = new[] { Parameters() };
    prefabs.snowOutsideParameters = new[] { Parameters() };
    prefabs.ruinedCityOutsideParameters = new[] { Parameters() };
    prefabs.mushroomForestOutsideParameters = new[] { Parameters() };
    prefabs.trychForestOutsideParameters = new[] { Parameters() };
    prefabs.abyssOutsideParameters = new[] { Parameters() };
    prefabs.asteroidOutsideParameters = new[] { Parameters() };

    // A quest that the meta game hands out for a planet reads the models of its enemies' group.
    new GameObject("EntityModelManager").AddComponent<EntityModelManager>().modelPrefabs = Enemies();
    var outside = Room<OutsideRoom>("Outside Room");
    foreach (var (type, zone, bunkers) in zones) {
      var map = Prefab<OutsideMap>(type.ToString());
      // Its node loader reads the bunkers' sheets, of one horizontal tile.
      var loader = map.gameObject.AddComponent<MapNodeLoader>();
      loader.verticalTilesX = loader.verticalTilesY = 0;
      loader.horizTilesX = loader.horizTilesY = 1;
      map.gameObject.AddComponent<MapNodeColors>().colors = new[] { (TileMapRoomType.room, Color.white), (TileMapRoomType.corridor, Color.blue),
        (TileMapRoomType.elevator, Color.red), (TileMapRoomType.entrance, Color.yellow) }.Select(c => new TileMapRoomColor { type = c.Item1, color = c.Item2 }).ToArray();
      map.zoneType = zone;
      map.insideRoomTypes = bunkers.ToList();
      map.roomPrefabs = new[] { outside };
      map.roomElementPrefabs = prefabs.roomElementPrefabs;
      map.atlas = new Texture2D(1, 1);
      game.mapPrefabs[(int)type] = Fill(map, true).gameObject;
    }
  }

  // A room's prefab, with the shadow that it lays over itself: a mesh of two parts, upper and lower,
  // each with its material, before a darkened background.
  static GameObject Room<T>(string name) where T : Room {
    var room = Prefab<T>(name);
    var shadow = Prefab<RoomShadow>("Room Shadow");
    (shadow.meshFilter = shadow.gameObject.AddComponent<MeshFilter>()).mesh = new Mesh();
    shadow.meshRenderer = shadow.gameObject.AddComponent<MeshRenderer>();
    shadow.meshRenderer.sharedMaterials = new[] { new Material(Shader.Find("Sprites/Default")), new Material(Shader.Find("Sprites/Default")) };
    room.shadowPrefab = Fill(shadow, true).gameObject;
    return Fill(room, true).gameObject;
  }

  // A panel that a crew member uses (a bunker's, a station's or the own ship's door panel, an
  // elevator's): a room control that tells the panel's own control of its use, with the collider
  // that it is picked by (fitted to the panel's sprite, not reaching over the floor beside it) and
  // the sprite that lights up while it is hovered.
  static void Control<T>(GameObject panel) where T : MonoBehaviour {
    var box = panel.AddComponent<BoxCollider>();
    Bounds art = panel.GetComponent<SpriteRenderer>().sprite.bounds;
    box.size = new Vector3(art.size.x, art.size.y, box.size.z);
    box.center = art.center;
    var control = Fill(panel.AddComponent<RoomControl>(), true, "notifyObject");
    Art(control.interactObject.AddComponent<SpriteRenderer>());
    typeof(T).GetField("roomControl").SetValue(Fill(panel.AddComponent<T>(), true), control);
  }

  // A zone's image effect parameters: its map material's colour channels.
  static MapImageEffectParameterContainer Parameters() {
    var parameters = Prefab<MapImageEffectParameterContainer>("Parameters");
    parameters.mapMaterial = new Material(Shader.Find("Sprites/Default"));
    foreach (string channel in new[] { "_Red", "_Green", "_Blue", "_Constant" }) parameters.mapMaterial.SetVector(channel, new Vector4(1, 1, 1, 1));
    return parameters;
  }

  // A bunker's node sheet: one horizontal tile (40x20 pixels at 3,3) holding an entrance, a
  // corridor, a room, a corridor and an entrance side by side, clear of the tile's connection probes.
  static Texture2D Bunker() {
    var sheet = new Texture2D(46, 26);
    void Paint(int x, int w, int h, Color c) { for (int i = x; i < x + w; i++) for (int j = 2; j < 2 + h; j++) sheet.SetPixel(3 + i, 3 + j, c); }
    Paint(2, 4, 4, Color.yellow);
    Paint(6, 6, 2, Color.blue);
    Paint(12, 8, 6, Color.white);
    Paint(20, 6, 2, Color.blue);
    Paint(26, 4, 4, Color.yellow);
    return sheet;
  }

  // Scene 2: a map quest's objective, shown under the messages' anchor: the quest's name and what is
  // left to do.
  static void Objectives(MessageDisplay messages) => messages.objectivePrefab = Fill(Prefab<UIObjectiveText>("Objective"), true).gameObject;

  // The enemy models that the spawner picks by name or group (and a quest by its enemies' group): the
  // tutorial's forest enemy (the mission makes its own), the zones' and bunkers' fighters, the bosses
  // and the abyss's final boss, in no group.
  static GameObject[] Enemies(GameObject forest = null) =>
    new[] { forest ?? Model(EngineHost.NewPrefab("forest_spiky"), "forest_spiky", "forest_native") }
      .Concat(zoneEnemies.Select(e => Model(Body<Enemy>(e.model).gameObject, e.model, e.group)))
      .Concat(bosses.Select(b => Model(BossModel(b.type, b.model).gameObject, b.model)))
      .Concat(GloriousImperiumModels())
      .Append(Model(FinalBossModel().gameObject, "final_boss")).ToArray();

  // A boss of its type, of its own class where the code has one: the drone hive with its core (hit
  // through it), the hydra with its four heads (each an anchor with its sprite), the president.
  static Boss BossModel(BossType type, string model) {
    Boss boss;
    if (type == BossType.pacifierDrones) {
      var hive = Body<BossDroneHive>(model);
      hive.corePrefab = Model(Body<BossDroneHiveCore>(model + "_core").gameObject, model + "_core");
      boss = hive;
    } else if (type == BossType.gloriousHydra) {
      var hydra = Body<BossHydra>(model);
      hydra.headPrefab = Model(Body<BossHydraHead>(model + "_head").gameObject, model + "_head");
      hydra.headTransforms = Enumerable.Range(0, 4).Select(i => Art(Go("Head", hydra.transform, true).AddComponent<SpriteRenderer>()).gameObject).ToArray();
      boss = hydra;
    } else boss = type == BossType.imperiumPresident ? Body<BossPresident>(model) : Body<Boss>(model);
    boss.bossType = type;
    PacifierBoss(boss);
    GloriousImperiumKit(boss);
    return boss;
  }

  // The pacifier bosses' parts that their abilities use (enemylist.xml gives the abilities and
  // profiles). The colossus: its animator with the movement curve of its jump and stomp, the points
  // its cannon (the first) and mortar (the other two) fire from, its abilities in turn and, once
  // enraged (events.xml sets the stage at half health), at random behind its shield. The drone
  // hive: the points of its core and of its bottom (where melee strikes it), four tesla coils, each
  // with the weak spot that it opens when it falls, and the hatches that its pacifier drones fly
  // out of.
  static void PacifierBoss(Boss boss) {
    if (boss.bossType == BossType.pacifierColossus) {
      Animated(boss).entityAnimator.movementCurves = new[] { new EntityMovementCurve { name = "jump" } };
      boss.fireSpawnPoints = Enumerable.Range(0, 3).Select(i => Point("Fire Point", boss.transform, 0.1f * i, 0.4f).gameObject).ToArray();
      boss.abilitySequence = new[] { BossAbility.cannon, BossAbility.mortar, BossAbility.jump, BossAbility.stomp };
      boss.randomAbilitySequence = boss.abilitySequence.Select(a => new BossRandomAbility { ability = a }).ToArray();
      boss.stages = new[] { new BossStage { name = "enraged", aiProfile = "pacifier_boss1_enraged" } };
    } else if (boss is BossDroneHive hive) {
      hive.corePosition = Point("Core", hive.transform, 0f, 0.3f);
      hive.bottomPointPosition = Point("Bottom", hive.transform, 0f, 0f);
      hive.teslaCoilPositions = Enumerable.Range(0, 4).Select(i => Point("Tesla Coil", hive.transform, 0.3f * i - 0.45f, 0f)).ToArray();
      hive.teslaCoilPrefab = Model(Body<BossDroneHiveTeslaCoil>("pacifier_drone_hive_coil").gameObject, "pacifier_drone_hive_coil");
      hive.teslaCoilTargetPointPrefab = Model(Body<BossDroneHiveTargetPoint>("pacifier_drone_hive_weakspot").gameObject, "pacifier_drone_hive_weakspot");
      hive.droneSpawnPositions = Enumerable.Range(0, 4).Select(i => Point("Hatch", hive.transform, 0.2f * i - 0.3f, 0.5f)).ToArray();
      hive.dronePrefabs = new[] { Model(Body<Enemy>("pacifier_drone").gameObject, "pacifier_drone") };
    }
  }

  // A point under a boss at its offset.
  static Transform Point(string name, Transform parent, float x, float y) {
    var point = Go(name, parent, true).transform;
    point.localPosition = new Vector3(x, y, 0f);
    return point;
  }

  // Scene 2: the pacifier bosses' effects: the colossus's landing marker (faded out by its animator),
  // its shield's particles, and the weapons of its cannon and mortar (items of lootlist.xml) with the
  // shells they fire, and the beam of a drone hive's tesla coil's zap.
  static void PacifierBossEffects(EffectContainer effects, WeaponModelManager models) {
    effects.colossusLandingMarkerPrefab.AddComponent<Animator>();
    effects.bossShieldPrefab.AddComponent<ParticleSystem>();
    effects.bossShieldPrefab.AddComponent<EntityEffect>();
    effects.droneHiveTeslaCoilZapBeamPrefab = Beam("Tesla Coil Zap Beam");
    models.modelPrefabs = models.modelPrefabs.Concat(new[] { "weapon_boss_cannon", "weapon_boss_mortar" }.Select(name => {
      var model = Prefab<WeaponSettings>(name);
      model.modelName = name;
      var shell = Prefab<Projectile>(name + " Shell");
      shell.gameObject.AddComponent<Rigidbody>().isKinematic = true;
      Art(shell.gameObject.AddComponent<SpriteRenderer>());
      shell.explodeOnImpact = true;
      model.bulletPrefab = shell.gameObject;
      return model.gameObject;
    })).ToArray();
  }

  // The Glorious and Imperium bosses' kits (enemylist.xml gives their abilities, events.xml their AI
  // profiles and stages): the hydra smashes its heads and lays eggs in turn (and spits at whoever
  // keeps away, slaps them with tentacles, regrows its heads); the bulbous, which only faces one way,
  // picks at random among sucking in and chewing, tumors from its back, tumor flies and its claws,
  // from a mouth and two spawn points; the president on foot (BossPresident) rips its shirt at its
  // last stage. Each plays its abilities' animations on an animator of no clips.
  static void GloriousImperiumKit(Boss boss) {
    if (boss.bossType == BossType.gloriousHydra) {
      boss.abilitySequence = new[] { BossAbility.smashHeads, BossAbility.spawnEggs };
    } else if (boss.bossType == BossType.gloriousBulbous) {
      boss.onlyMoveForward = true;
      boss.fireSpawnPoints = new[] { "Mouth", "Tumor Spawn", "Fly Spawn" }.Select(n => Go(n, boss.transform, true)).ToArray();
      boss.randomAbilitySequence = new[] { BossAbility.suction, BossAbility.spawnTumors, BossAbility.spawnTumorFlies, BossAbility.meleeClawAttack }
        .Select(a => new BossRandomAbility { ability = a }).ToArray();
    } else if (boss.bossType == BossType.imperiumPresident) {
      ((BossPresident)boss).scaleTwener = Off(boss.gameObject.AddComponent<TweenScale>());
      boss.stages = new[] { new BossStage { name = "rip_shirt", aiProfile = "mr_shirtless_president" } };
    } else return;
    Animated(boss);
  }

  // The models that these bosses' fights spawn: the president in his flying chair (its two barrels;
  // it crash-lands at its stage and hands the fight to the president on foot), his guard sammy who
  // sleeps while the chair flies and then heals him, the hydra's eggs, the bulbous's tumors and
  // tumor flies.
  static GameObject[] GloriousImperiumModels() {
    var chair = Animated(Body<Boss>("imperium_president_chair"));
    chair.bossType = BossType.imperiumPresident;
    chair.fireSpawnPoints = new[] { "Left Barrel", "Right Barrel" }.Select(n => Go(n, chair.transform, true)).ToArray();
    chair.stages = new[] { new BossStage { name = "crash_land", aiProfile = "mr_president_crash_land" } };
    return new[] { Model(chair.gameObject, "imperium_president_chair") }
      .Concat(new[] { "imperium_guard_sammy", "glorious_muna", "glorious_tumor1", "glorious_tumor_fly" }.Select(m => Model(Body<Enemy>(m).gameObject, m))).ToArray();
  }

  static T Animated<T>(T entity) where T : GameEntity {
    var animator = entity.gameObject.AddComponent<EntityAnimationController>();
    animator.entityAnimator = entity.gameObject.AddComponent<Animator>();
    animator.movementCurves = new EntityMovementCurve[0];
    entity.entityAnimator = animator;
    return entity;
  }

  // Scene 2: these bosses' effects: the president's chair cannon (a weapon model whose shot flies as
  // a projectile that blows up where it lands), his lifting beams and sammy's heal beam, and the
  // hydra's tentacle (a trap of the weapon models that holds whom it grabs at its end and flings).
  static void GloriousImperiumEffects(EffectContainer effects, WeaponModelManager models) {
    var cannon = Prefab<WeaponSettings>("weapon_chair_cannon");
    cannon.modelName = "weapon_chair_cannon";
    Art(cannon.gameObject.AddComponent<SpriteRenderer>());
    Go("Fire Point", cannon.transform, true);
    var shot = Prefab<Projectile>("Chair Cannon Shot");
    shot.gameObject.AddComponent<Rigidbody>().isKinematic = true;
    Art(shot.gameObject.AddComponent<SpriteRenderer>());
    shot.explodeOnImpact = true;
    cannon.bulletPrefab = shot.gameObject;
    effects.hackingBeamPrefab = Beam("Hacking Beam");
    effects.enemyHealBeamPrefab = Beam("Enemy Heal Beam");
    var tentacle = Prefab<TrapTentacle>("trap_tentacle");
    tentacle.animator = tentacle.gameObject.AddComponent<Animator>();
    tentacle.tentacleEnd = Go("Tentacle End", tentacle.transform, true);
    models.modelPrefabs = models.modelPrefabs.Append(cannon.gameObject).Append(Model(tentacle.gameObject, "trap_tentacle")).ToArray();
  }

  // The final boss: its glitch fist every other time, between random picks of its brainwaves and
  // turbulences (enemylist.xml gives its abilities), and the stages of its fight that events.xml's
  // final_destination sets as its health falls.
  static FinalBoss FinalBossModel() {
    var boss = Body<FinalBoss>("final_boss");
    boss.randomAbilitySequence = new[] { BossAbility.destabilizeBrainwaves, BossAbility.ragingTurbulences }.Select(a => new BossRandomAbility { ability = a }).ToArray();
    boss.stages = new[] { "entropy_stage2", "entropy_stage3", "entropy_stage4" }.Select(s => new BossStage { name = s }).ToArray();
    return boss;
  }

  // Scene 2: the final boss's effects: the glitch fist's portal and the fist that flies from it to
  // its target, the beams between crew members of one debuff, and the turbulence wave that runs
  // along the floor (a dynamic object of the weapon models).
  static void BossEffects(EffectContainer effects, WeaponModelManager models) {
    effects.entropyPortalPrefab = EngineHost.NewPrefab("Entropy Portal");
    effects.entropyPortalPrefab.AddComponent<Animator>();
    effects.entropyFistPrefab = EngineHost.NewPrefab("Entropy Fist");
    effects.entropyFistPrefab.AddComponent<Animator>();
    effects.entropyFistPrefab.AddComponent<TweenPosition>();
    effects.entropyFireBeamPrefab = Beam("Entropy Fire Beam");
    effects.entropyIceBeamPrefab = Beam("Entropy Ice Beam");
    var turbulence = Model(EngineHost.NewPrefab("raging_turbulence"), "raging_turbulence");
    turbulence.AddComponent<RagingTurbulence>();
    models.modelPrefabs = models.modelPrefabs.Append(turbulence).ToArray();
  }

  // A beam: a line of one material that scrolls, from its start to its end.
  static GameObject Beam(string name) {
    var beam = Prefab<BeamAnimator>(name);
    beam.lineRenderer = Art(beam.gameObject.AddComponent<LineRenderer>());
    beam.scrollSpeeds = new float[1];
    return beam.gameObject;
  }

  static GameObject Model(GameObject model, string name, params string[] groups) {
    var info = model.AddComponent<ModelInfo>();
    info.modelName = name;
    info.modelGroups = groups;
    return model;
  }

  // A prop laid in a row of its kind (a background layer's piece): a blank sprite of its size.
  static GameObject Prop(string name, float w, float h) {
    var prop = Tile(name, w, h);
    prop.AddComponent<PropSizeContainer>().propSize = new Vector2(w, h);
    return prop;
  }

  // The backgrounds that the zones load by name: one blank element in each layer.
  static void RegisterZones() {
    foreach (string name in zoneBackgrounds) {
      var backgrounds = Prefab<BackgroundElementContainer>(name);
      backgrounds.BG_Floor_Layer = new[] { Prop("Floor", 5.76f, 0.5f) };
      backgrounds.nearLayer = new[] { Prop("Near", 5.76f, 1f) };
      backgrounds.middleLayer = new[] { Prop("Middle", 5.76f, 1f) };
      backgrounds.farLayer = new[] { Prop("Far", 5.76f, 1f) };
      foreach (var layer in backgrounds.middleLayer.Concat(backgrounds.farLayer)) layer.AddComponent<CameraPerspectiveDisplacement>();
      backgrounds.endingProps = new[] { Tile("End", 1f, 1f) };
      backgrounds.endingProps[0].AddComponent<BoxCollider>();
      backgrounds.roofBiomeProps = new[] { Tile("Roof", 1f, 0.5f) };
      EngineHost.RegisterPrefab(name, backgrounds.gameObject);
    }
  }
}
