using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EntitiesTests {
  static GameObject prefab;

  // The enemy model of the tutorial mission of a new game (NewGameTests).
  static void Scene() {
    NewGameTests.Tutorial();
    prefab = EntityModelManager.instance.GetModel("forest_spiky");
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
