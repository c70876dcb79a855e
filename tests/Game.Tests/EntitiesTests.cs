using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EntitiesTests {
  static GameObject prefab;

  internal static T Data<T>(GameObject m, string file) where T : DataHandler<T> {
    var h = m.AddComponent<T>();
    h.dataFiles = new[] { file };
    h.ignoreFromChecksum = new string[0];
    return h;
  }

  // The objects a combat scene holds for its enemies.
  static void Scene() {
    var m = Managers();
    prefab = EngineHost.NewPrefab("spiky");
    prefab.AddComponent<BoxCollider>();
    prefab.AddComponent<CollisionEntity>();
    prefab.AddComponent<EntityAI>();
    var info = prefab.AddComponent<ModelInfo>();
    info.modelName = "forest_spiky";
    info.modelGroups = new[] { "forest_native" };
    prefab.AddComponent<Enemy>();
    m.AddComponent<EntityModelManager>().modelPrefabs = new[] { prefab };
    m.AddComponent<WeaponModelManager>().modelPrefabs = new GameObject[0];
    m.AddComponent<ModifierHandler>();
    m.AddComponent<GameDataManager>().handlers = new MonoBehaviour[] { Data<MapQuestManager>(m, "questitems"),
      Data<LootHandler>(m, "lootlist"), Data<EnemyStatHandler>(m, "enemylist") };
    m.AddComponent<EntityAIProfileManager>();
    m.AddComponent<BarManager>();
    m.SetActive(true);
    EngineHost.RunFrame();
    Game();
  }

  // Steam signed in, and the managers object, kept inactive while its parts are added.
  internal static GameObject Managers() {
    EngineHost.Reset();
    Steamworks.SteamStandIn.SignInOwner(7656119, "Tester");
    new GameObject("steam").AddComponent(typeof(GameManager).Assembly.GetType("SteamManager"));
    var m = new GameObject("managers");
    m.SetActive(false);
    m.AddComponent<NetworkManager>();
    return m;
  }

  // The game manager comes over from the menu, where it started; it is kept disabled so its
  // meta-game Update stays out. The local tech tree comes from the meta game.
  internal static void Game() {
    var g = new GameObject("game");
    g.SetActive(false);
    g.AddComponent<Ship>();
    g.AddComponent<GameManager>().enabled = false;
    g.AddComponent(typeof(GameManager).Assembly.GetType("LandingPartyInstantiator"));
    g.AddComponent<LandingPartyHandler>();
    g.AddComponent<CombatIntensityAnalyzator>();
    g.SetActive(true);
    TechTree.Create(1);
  }

  // As Enemy.Spawn sets up a new enemy.
  static Enemy Spawn(string profile) {
    var e = Object.Instantiate(prefab).GetComponent<Enemy>();
    e.SetStats(MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats("forest_spiky"));
    e.ScaleStats();
    e.CreateActualStats();
    var weapon = Singleton<InventoryManager>.instance.CreateRandomFromModel(e.stats.weaponName, 1, new QualityTable(ItemQuality.uncommon));
    e.SetCurrentWeapon(e.AddWeapon((InventoryWeaponItem)weapon));
    e.ai.SetProfile(EntityAIProfileManager.instance.GetProfile(profile, TechTree.local));
    return e;
  }

  [Fact]
  public void AnAiBuildsTheTasksItsProfileNamesForTheStateItEnters() {
    Scene();
    foreach (var name in new[] { "enemy_default", "medic_healer", "turret", "mr_president",
        "final_boss", "npc_face_leader", "glorious_health_linker", "loot_hoarder" }) {
      foreach (var state in new[] { EntityAI.State.idle, EntityAI.State.aggro }) {
        var e = Spawn(name);
        e.ai.SetState(state);
        Assert.Equal(state, e.ai.state);
        var profile = e.ai.profile;
        for (int i = 0; i < profile.GetTaskCount(state); i++)
          Assert.True(e.ai.HasTasksOfType(profile.GetNextTask(state, i).id), name + " " + state + " " + i);
      }
    }
  }

  // HasTasksOfType and RemoveAllTasks tell tasks apart by id alone; only the two squad orders that
  // the comment on CharacterAITask names share one.
  [Fact]
  public void TaskIdsDifferAcrossTheTaskClasses() {
    var shared = typeof(AITask).Assembly.GetTypes().Where(t => typeof(AITask).IsAssignableFrom(t))
      .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
      .Where(f => f.IsLiteral && f.FieldType == typeof(int)).GroupBy(f => (int)f.GetRawConstantValue())
      .Where(g => g.Count() > 1).Select(g => string.Join(" ", g.Select(f => f.Name).OrderBy(n => n)));
    Assert.Equal(new[] { "followGuyInFront moveToPosition" }, shared);
  }
}
