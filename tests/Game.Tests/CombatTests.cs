using UnityEngine;
using Xunit;

public class CombatTests {
  static GameObject prefab;
  static Room room;

  // The objects a combat scene holds for its fights, as in EntitiesTests, with the effect,
  // explosion and projectile holders, the UI parts every entity reaches, and one room of the map.
  static void Scene() {
    var m = EntitiesTests.Managers();
    prefab = EngineHost.NewPrefab("spiky");
    // The entity wakes before its collision part, which sorts the body and hit boxes for it.
    var enemy = prefab.AddComponent<Enemy>();
    enemy.damageSourceMultipliers = new DamageSourceMultiplierContainer[0];
    // No damage numbers or health bar over it: the scene holds no labels and bars for them.
    enemy.hideDropletMessages = enemy.hideHealthBar = true;
    prefab.AddComponent<BoxCollider>();
    prefab.AddComponent<BoxCollider>().isTrigger = true;
    prefab.AddComponent<Rigidbody>();
    var body = prefab.AddComponent<SpriteRenderer>();
    body.sharedMaterial = new Material((Shader)null);
    prefab.AddComponent<TintableEntity>().renderers = new Renderer[] { body };
    prefab.AddComponent<CollisionEntity>();
    prefab.AddComponent<EntityAI>();
    var info = prefab.AddComponent<ModelInfo>();
    info.modelName = "forest_spiky";
    info.modelGroups = new[] { "forest_native" };
    m.AddComponent<EntityModelManager>().modelPrefabs = new[] { prefab };
    m.AddComponent<WeaponModelManager>().modelPrefabs = new GameObject[0];
    m.AddComponent<ModifierHandler>();
    // Blank art for every effect that the container holds.
    var effects = m.AddComponent<EffectContainer>();
    var blank = EngineHost.NewPrefab("effect");
    foreach (var f in typeof(EffectContainer).GetFields())
      if (f.FieldType == typeof(GameObject)) f.SetValue(effects, blank);
    m.AddComponent<AudioHandler>();
    m.AddComponent<DebugDisplay>();
    m.AddComponent<ColliderHandler>();
    m.AddComponent<ExplosionHandler>();
    m.AddComponent<PoolManager>();
    m.AddComponent<EnemyModifierHandler>();
    var grenade = EngineHost.NewPrefab("grenade");
    grenade.AddComponent<Rigidbody>();
    grenade.AddComponent<Projectile>().explosion = ExplosionType.none;
    m.AddComponent<ProjectileContainer>().projectilePrefabs = new GameObject[(int)ProjectileModel.numProjectileModels];
    m.GetComponent<ProjectileContainer>().projectilePrefabs[(int)ProjectileModel.grenade] = grenade;
    m.AddComponent<GameDataManager>().handlers = new MonoBehaviour[] { EntitiesTests.Data<MapQuestManager>(m, "questitems"),
      EntitiesTests.Data<LootHandler>(m, "lootlist"), EntitiesTests.Data<EnemyStatHandler>(m, "enemylist") };
    m.AddComponent<EntityAIProfileManager>();
    m.AddComponent<BarManager>();
    m.SetActive(true);
    EngineHost.RunFrame();
    EntitiesTests.Game();
    new GameObject("init").AddComponent<InitGame>().enabled = false;
    // The combat UI parts that every entity reaches: the skill bar's target and the aggro arrows.
    var ui = new GameObject("UI Root");
    ui.SetActive(false);
    var bar = ui.AddComponent<SkillBar>();
    bar.errorLabel = ui.AddComponent<UILabel>();
    bar.enemyStats = ui.AddComponent<SkillBarEnemyStats>();
    var arrow = EngineHost.NewPrefab("arrow");
    arrow.AddComponent<UIAggroArrow>().arrowSprite = arrow.AddComponent<UISprite>();
    ui.AddComponent<LandingPartyCamera>().aggroArrowPrefab = arrow;
    bar.enabled = bar.enemyStats.enabled = ui.GetComponent<LandingPartyCamera>().enabled = false;
    ui.SetActive(true);
    // One room of the map, 10 wide and 3 high, its tiles 1 by 0.5.
    var map = new GameObject("map").AddComponent<GameMap>();
    map.enabled = false;
    Singleton<PathFinding>.CreateInstance(); // as the map's start does
    map.roomElementPrefabs = new GameObject[12];
    for (int i = 0; i < 12; i++) {
      map.roomElementPrefabs[i] = EngineHost.NewPrefab("tile");
      map.roomElementPrefabs[i].AddComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 100, 50), Vector2.zero);
    }
    room = new GameObject("room").AddComponent<TestRoom>();
    room.SetParentMap(map);
    room.SetDimensions(-5, 0, 10, 3);
    room.Generate();
    room.GenerateNavGrid();
    map.rooms.Add(room);
  }

  static Enemy Spawn(float x, int level = 1) {
    var e = (Enemy)Enemy.Spawn(prefab, EntityAIProfileManager.instance.GetProfile("enemy_default", TechTree.local), room, new Vector3(x, 0.2f, 0), 0.1f, overrideLevel: level);
    e.disabled = false; // as the map does once its start-up is over
    return e;
  }

  [Fact]
  public void AStunIncapacitatesUntilItsTimeRunsOut() {
    Scene();
    var e = Spawn(0);
    e.actualStatics.AddNewStatusEffect(new SE_Stunned(e, null, 1f));
    EngineHost.RunFrames(3);
    Assert.True(e.actualStatics.HasDebuffOfType(StatusEffectType.stunned));
    Assert.True(e.GetState(Entity.State.incapacitated));
    EngineHost.RunFrames(90);
    Assert.False(e.actualStatics.HasDebuffOfType(StatusEffectType.stunned));
    Assert.False(e.GetState(Entity.State.incapacitated));
  }

  // As their texts say: each application of polyoxidized jackets takes 5% off the armour of an
  // enemy (a heavy-armoured one of level 20 here), and nerve gas cuts movement speed by 40%.
  [Fact]
  public void DebuffsWeakenTheStatsTheirTextsName() {
    Scene();
    var e = Spawn(0, 20);
    var caster = Spawn(1);
    EnemyModifierHandler.instance.GetModifier("Heavy Armor").Apply(e);
    float armor = e.actualStatics.TotalArmor(), speed = e.actualStatics.ActualMovementSpeed();
    Assert.True(armor > 0);
    e.actualStatics.AddNewStatusEffect(new SE_PolyoxidizingJackets(e, caster));
    e.actualStatics.AddNewStatusEffect(new SE_PolyoxidizingJackets(e, caster));
    e.actualStatics.AddNewStatusEffect(new SE_NerveGas(e, caster, 1f, 10f));
    EngineHost.RunFrames(2);
    Assert.Equal(0.9f * armor, e.actualStatics.TotalArmor(), 3);
    Assert.Equal(0.6f * speed, e.actualStatics.ActualMovementSpeed(), 3);
  }

  [Fact]
  public void AModifierOnASavedItemChangesItsStats() {
    Scene();
    var inv = Singleton<InventoryManager>.instance;
    var plain = (InventoryWeaponItem)inv.CreateFromSaveData("Impact Pistol", new[] { "", "" }, ItemQuality.common, 1, false);
    var rigged = (InventoryWeaponItem)inv.CreateFromSaveData("Impact Pistol", new[] { "Rigged", "" }, ItemQuality.common, 1, false);
    var cracked = (InventoryWeaponItem)inv.CreateFromSaveData("Impact Pistol", new[] { "Cracked", "" }, ItemQuality.common, 1, false);
    var plus = (OnEquipModifier)rigged.modifiers[0].onEquipModifiers[0];
    var minus = (OnEquipModifier)cracked.modifiers[0].onEquipModifiers[0];
    Assert.Equal(plain.actualMinDmg + plus.GetValue(ItemQuality.common), rigged.actualMinDmg, 4);
    // A drawback lowers the item's actual quality, and with it the weight of every modifier.
    Assert.True(cracked.actualQuality < ItemQuality.common);
    Assert.Equal(plain.actualMinDmg - minus.GetValue(cracked.actualQuality), cracked.actualMinDmg, 4);
  }

  [Fact]
  public void AGrenadeThrownAtAHostileEnemyBlowsUpOnItAndHurtsIt() {
    Scene();
    var thrower = Spawn(-2);
    var target = Spawn(2);
    target.SetOverrideFaction(Faction.cyborg);
    EngineHost.RunFrame();
    float throwerHealth = thrower.actualStatics.health, targetHealth = target.actualStatics.health;
    var grenade = Projectile.Spawn(thrower, ProjectileModel.grenade, thrower.transform.position);
    grenade.FireProjectile(thrower, target, null, 10f);
    EngineHost.RunFrames(600);
    Assert.False(grenade.gameObject.activeSelf);
    Assert.True(target.actualStatics.health < targetHealth);
    Assert.Equal(throwerHealth, thrower.actualStatics.health);
  }

  // As the AI's use-on-target task drives an ability: start, then use on the target.
  [Fact]
  public void AFearAbilityFrightensAFoeUntilTheFearWearsOff() {
    Scene();
    var caster = Spawn(-1);
    var friend = Spawn(0);
    var foe = Spawn(1);
    foe.SetOverrideFaction(Faction.cyborg);
    var fear = EnemyAbilityHandler.Create(typeof(EnemyAbility_CauseFear), caster);
    caster.AddToolUsage(fear);
    EngineHost.RunFrame();
    Assert.False(fear.CanBeUsedOn(caster, friend));
    Assert.True(fear.CanBeUsedOn(caster, foe));
    fear.StartUsing(caster);
    fear.Use(caster, foe);
    EngineHost.RunFrame();
    Assert.True(foe.actualStatics.HasDebuffOfType(StatusEffectType.fear));
    Assert.True(foe.ai.HasTasksOfType(AITask.panic));
    Assert.True(fear.IsInCooldown());
    Assert.False(fear.CanBeUsedOn(caster, foe));
    EngineHost.RunFrames(11 * 60);
    Assert.False(foe.actualStatics.HasDebuffOfType(StatusEffectType.fear));
    Assert.True(fear.CanBeUsedOn(caster, foe));
  }
}
