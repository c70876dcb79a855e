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

  // The tutorial's welcome room, its conversation answered: its first crew member, and a spiky
  // spawned two steps to its right.
  static (Character, Enemy) ASpikyBesideTheFirstMember() {
    var room = NewGameTests.Tutorial().startRoom;
    foreach (string line in new[] { "key I", "click Answer(Clone)", "frames 60", "key I", "frames 60" })
      Program.Execute(line);
    var c = LandingPartyHandler.instance.party.members[0];
    return (c, (Enemy)Enemy.Spawn(EntityModelManager.instance.GetModel("forest_spiky"), EntityAIProfileManager.instance.GetProfile("enemy_default", TechTree.local), room, c.transform.position + new Vector3(2f, 0f, 0f), 0.1f));
  }

  // A jetpack's flight to an NPC, as LandingParty.MoveToNPC gives it to a flying leader (the
  // tutorial's welcome room, its conversation answered; a spiky not yet woken stands for the NPC):
  // held on the way by the hold-position key and let go by it, the flight goes on to the NPC and
  // talks to it there, not from where it was held.
  [Fact]
  public void AFlightToAnNpcHeldOnTheWayGoesOnToTheNpc() {
    var (c, npc) = ASpikyBesideTheFirstMember();
    float talkedFrom = float.NaN;
    NPC.OnInteractWithNPCcb talk = n => { if (n == npc) talkedFrom = c.transform.position.x; };
    NPC.OnInteractWithNPC += talk;
    Program.Execute("key F1");
    float spot = npc.transform.position.x;
    c.ai.AddTask(new HackerAITask_FlyToNPC(c.ai, npc), EntityAITasks.Priority.control, true);
    EngineHost.RunFrames(20);
    Program.Execute("key Backspace");
    EngineHost.RunFrames(30);
    Assert.True(c.HoldingPosition());
    Program.Execute("key Backspace");
    for (int i = 0; i < 600 && float.IsNaN(talkedFrom); i++)
      EngineHost.RunFrame();
    NPC.OnInteractWithNPC -= talk;
    Assert.InRange(talkedFrom, spot - 0.3f, spot + 0.3f);
  }

  // An enemy holding a pistol and a spare weapon of a lower id, aggroed on a crew member a few
  // steps away in the tutorial's welcome room, takes up the spare one as it attacks: the attack
  // task swaps to it once the target is farther than a tenth of its range.
  [Fact]
  public void AnEnemyAttackingFromAfarSwapsToItsNextWeapon() {
    var (c, e) = ASpikyBesideTheFirstMember();
    var pistol = Singleton<InventoryManager>.instance.CreateRandomFromModel("Impact Pistol", 1, new QualityTable(ItemQuality.uncommon));
    e.SetCurrentWeapon(e.AddWeapon((InventoryWeaponItem)pistol));
    Assert.Equal(1, e.weapon.id);
    e.threat.AddEntity(c);
    e.threat.IncreaseThreat(c, 100f);
    e.ai.SetState(EntityAI.State.aggro);
    EngineHost.RunFrames(120);
    Assert.Equal(0, e.weapon.id);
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
