using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CombatTests {
  static GameObject prefab;
  static Room room;

  // The tutorial mission of a new game (NewGameTests), its opening conversation answered (nobody
  // is hurt while one goes on): its enemy model, and a room of the training facility with nobody
  // in it, where the fights take place.
  static void Scene() {
    room = NewGameTests.Tutorial().rooms.First(r => r.entities.Count == 0);
    foreach (string line in new[] { "key I", "click Answer(Clone)", "frames 60", "key I" })
      Program.Execute(line);
    prefab = EntityModelManager.instance.GetModel("forest_spiky");
  }

  static Enemy Spawn(float x, int level = 1) {
    var e = (Enemy)Enemy.Spawn(prefab, EntityAIProfileManager.instance.GetProfile("enemy_default", TechTree.local), room, new Vector3(room.boundaries.center.x + x, room.boundaries.y + 0.2f, 0), 0.1f, overrideLevel: level);
    e.disabled = false; // as the map does once its start-up is over
    return e;
  }

  // The abyss of a new game, launched from the quest screen by clicks with the whole crew: its
  // cyborg troopers, each attacked by a right click on it, die (health 0, dead), and with the fight
  // over the return button beams the party back to the meta game.
  [Fact]
  public void TheAbyssCyborgsFoughtByOrdersDieAndThePartyReturns() {
    var errors = NewGameTests.NewGame(false, 60);
    try {
      foreach (string line in new[] { "click Button#2", "click Button#2", "click Button#2" })
        Program.Execute(line);
      Vector3 abyss = GalaxyMap.instance.uiCamera.WorldToScreenPoint(GalaxyMap.instance.targets[MapManager.instance.galaxy.abyssMapTarget].transform.position);
      foreach (string line in new[] { $"point {abyss.x} {abyss.y}", "key Mouse0", "doubleclick", "frames 300", "click selectLocButton",
          "click selectAllPartyMembersButton", "click actualStartButton", "frames 300" })
        Program.Execute(line);
      Assert.Equal(MapType.abyss, MapManager.instance.map.mapType);
      var cyborgs = Object.FindObjectsOfType<Enemy>().Where(e => e.GetComponent<ModelInfo>().modelName == "cyborg_trooper").ToList();
      Assert.NotEmpty(cyborgs);
      // A cyborg still out of view (the view goes no farther than the party's surroundings): the
      // right click at the screen's edge on its side walks the party towards it. An abyss of four
      // has its second pair in a room farther off (at times beyond the landing room, the map's width
      // from the first), and a cyborg wanders on while the view scrolls: it is aimed at where it
      // stands then.
      for (int i = 0; i < 40 && cyborgs.Any(e => !e.dead); i++) {
        Enemy next = cyborgs.First(e => !e.dead);
        MissionTests.ScrollTo(next.transform.position);
        Vector3 at = next.transform.position + new Vector3(0, 0.07f), screen = Camera.main.WorldToScreenPoint(at);
        foreach (string line in new[] { $"point {Mathf.Clamp(screen.x, 100, Screen.width - 100)} {screen.y}", "key Keypad1", "key Mouse1", "frames 200" })
          Program.Execute(line);
      }
      Assert.All(cyborgs, e => Assert.True(e.dead && e.actualStatics.health == 0));
      // The return button is enabled a frame after the party's combat ends (SkillBar.Update), which
      // may come in a round's last frame or after it: it is waited for (bounded), as a player waits.
      for (int i = 0; i < 600 && !SkillBar.instance.returnToShipButton.isEnabled; i++)
        EngineHost.RunFrame();
      Program.Execute("click UI Root/Skill Bar/returnToShipButton/button");
      Program.Execute("frames 200");
      Assert.Equal((int)GameManager.Scene.metaGame, Application.loadedLevel);
      Assert.Empty(errors);
    } finally {
      SaveManager.instance.DeleteSave("Star Crew");
    }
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
  // enemy (a heavy-armoured one of level 20 here), nerve gas cuts movement speed by 40%, and
  // weakness and brain freeze take their amount off strength and intelligence.
  [Fact]
  public void DebuffsWeakenTheStatsTheirTextsName() {
    Scene();
    var e = Spawn(0, 20);
    var caster = Spawn(1);
    EnemyModifierHandler.instance.GetModifier("Heavy Armor").Apply(e);
    float armor = e.actualStatics.TotalArmor(), speed = e.actualStatics.ActualMovementSpeed();
    float strength = e.actualStatics.strengthStatusEffect, intelligence = e.actualStatics.intelligenceStatusEffect;
    Assert.True(armor > 0);
    e.actualStatics.AddNewStatusEffect(new SE_PolyoxidizingJackets(e, caster));
    e.actualStatics.AddNewStatusEffect(new SE_PolyoxidizingJackets(e, caster));
    e.actualStatics.AddNewStatusEffect(new SE_NerveGas(e, caster, 1f, 10f));
    e.actualStatics.AddNewStatusEffect(new SE_Weakness(e, caster, 10f, 3f));
    e.actualStatics.AddNewStatusEffect(new SE_BrainFreeze(e, caster, 10f, 4f));
    EngineHost.RunFrames(2);
    Assert.Equal(strength - 3f, e.actualStatics.strengthStatusEffect, 3);
    Assert.Equal(intelligence - 4f, e.actualStatics.intelligenceStatusEffect, 3);
    Assert.Equal(0.9f * armor, e.actualStatics.TotalArmor(), 3);
    Assert.Equal(0.6f * speed, e.actualStatics.ActualMovementSpeed(), 3);
  }

  // Subzero Chill deals its tick as the physical damage its text names: the same as a physical hit
  // of that amount from its caster, on a foe kindled (which makes fire hurt more).
  [Fact]
  public void SubzeroChillTicksAsPhysicalDamage() {
    Scene();
    var chilled = Spawn(-1, 10);
    var hit = Spawn(0, 10);
    var caster = Spawn(1, 10);
    chilled.actualStatics.AddNewStatusEffect(new SE_Kindled(chilled, caster));
    hit.actualStatics.AddNewStatusEffect(new SE_Kindled(hit, caster));
    EngineHost.RunFrame();
    float health = chilled.actualStatics.health;
    Assert.Equal(health, hit.actualStatics.health);
    chilled.actualStatics.AddNewStatusEffect(new SE_SubzeroChill(chilled, caster, 10f));
    for (int i = 0; i < 120 && chilled.actualStatics.health == health; i++)
      EngineHost.RunFrame();
    hit.OnDamage(caster, null, 10f, DamageType.physical, false, true, null);
    Assert.True(chilled.actualStatics.health < health);
    Assert.Equal(hit.actualStatics.health, chilled.actualStatics.health, 2);
  }

  // A Sniper's Aim sent to the clients as the host sends a status effect is read back whole, its
  // duration too.
  [Fact]
  public void ASnipersAimSentToTheClientsIsReadBackWhole() {
    Scene();
    var target = Spawn(0);
    var aim = new SE_SnipersAim(target, LandingPartyHandler.instance.crew[0]);
    var back = SentToClients(aim);
    Assert.IsType<SE_SnipersAim>(back);
    Assert.Same(target, back.parentGameEntity);
    Assert.Equal(aim.GetDuration(), back.GetDuration());
  }

  // An effect sent to the clients as the host sends a status effect, read back whole as a client
  // does.
  static StatusEffect SentToClients(StatusEffect effect) {
    var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.addStatusEffect);
    p.Write(false);
    effect.Serialize(p);
    uint size;
    var r = new NetPacket(p.GetBuffer(out size).Take((int)size).ToArray());
    r.ReadByte();
    r.ReadByte();
    Assert.False(r.ReadBool());
    var back = StatusEffect.Deserialize(r);
    Assert.ThrowsAny<System.IO.IOException>(() => r.ReadFloat());
    return back;
  }

  // An enemy's explosion on a member of the tutorial's crew of two hurts it, less than one of the
  // same strength nobody caused (the enemy's is scaled to the small crew) but not next to nothing.
  [Fact]
  public void AnEnemysExplosionHurtsACrewMember() {
    Scene();
    var enemy = Spawn(0);
    Character member = LandingPartyHandler.instance.crew[0];
    float Blast(Entity creator) {
      float health = member.actualStatics.health;
      ExplosionHandler.instance.CreateExplosion(creator, member.transform.position, explosionDamage: 40f, explosionKnockback: 0f);
      return health - member.actualStatics.health;
    }
    float byNobody = Blast(null), byEnemy = Blast(enemy);
    Assert.True(byNobody > 0);
    Assert.True(byEnemy < byNobody);
    Assert.True(byEnemy > byNobody / 5, $"{byEnemy} of {byNobody}");
  }

  // Assassinate used from stealth is the ambush shot, which hits far harder than the same shot used
  // in the open (level 20 foes, which both survive it).
  [Fact]
  public void AssassinateFromStealthHitsHarderThanInTheOpen() {
    Scene();
    var inTheOpen = Spawn(-1, 20);
    var ambushed = Spawn(1, 20);
    Character scout = LandingPartyHandler.instance.crew[0];
    var assassinate = new AssassinateAbility(scout);
    float Shot(Enemy target, bool fromStealth) {
      if (fromStealth)
        scout.ApplyStealthEffect(true);
      float health = target.actualStatics.health;
      assassinate.Use(scout, target);
      for (int i = 0; i < 1200 && target.actualStatics.health == health; i++)
        EngineHost.RunFrame();
      return health - target.actualStatics.health;
    }
    float open = Shot(inTheOpen, false), ambush = Shot(ambushed, true);
    Assert.True(open > 0);
    Assert.False(ambushed.dead);
    Assert.True(ambush > 1.5f * open, $"{ambush} against {open}");
  }

  // Polyoxidizing jackets make a bullet hit on a foe carrying their 5 applications 15% harder (3%
  // each, as the tech's text says): the medic's pistol hits such a foe (stunned, so it doesn't
  // fight back) about as hard with the tech as without it, not five times as hard.
  [Fact]
  public void JacketsAddThreePercentPerApplicationToABulletHit() {
    Scene();
    Character shooter = LandingPartyHandler.instance.crew[0];
    Assert.Equal(WeaponItem.Type.bullet, shooter.weapon.actualStats.baseStats.weaponType);
    float MeanHit(bool jackets) {
      TechTree.local.polyoxideJackets.SetAchieved(jackets);
      var foe = (Enemy)Enemy.Spawn(prefab, EntityAIProfileManager.instance.GetProfile("enemy_default", TechTree.local), shooter.currentRoom, shooter.transform.position + new Vector3(1.5f, 0.2f, 0), 0.1f, overrideLevel: 5);
      foe.disabled = false;
      foe.actualStatics.AddNewStatusEffect(new SE_Stunned(foe, null, 60f));
      EngineHost.RunFrame();
      shooter.SetAttackMyTarget(foe);
      float health = foe.actualStatics.health, lost = 0f;
      int hits = 0;
      for (int i = 0; i < 3000 && hits < 6; i++) {
        // The applications last 10 s: they are kept at 5.
        for (int n = foe.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.polyoxidizing_jackets].Count; n < 5; n++)
          foe.actualStatics.AddNewStatusEffect(new SE_PolyoxidizingJackets(foe, shooter));
        EngineHost.RunFrame();
        if (foe.actualStatics.health != health) {
          lost += health - foe.actualStatics.health;
          health = foe.actualStatics.health;
          hits++;
        }
      }
      Assert.Equal(6, hits);
      return lost / hits;
    }
    float without = MeanHit(false), with = MeanHit(true);
    TechTree.local.polyoxideJackets.SetAchieved(false);
    Assert.True(with < 2f * without, $"{with} against {without}");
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
    var thrown = Projectile.Spawn(thrower, ProjectileModel.grenade, thrower.transform.position);
    thrown.FireProjectile(thrower, target, null, 10f);
    EngineHost.RunFrames(600);
    Assert.False(thrown.gameObject.activeSelf);
    Assert.True(target.actualStatics.health < targetHealth);
    Assert.Equal(throwerHealth, thrower.actualStatics.health);
  }

  // The engineer's smoke bomb (the crew made engineers), used by its key on a spot of the floor:
  // the bomb flies there and leaves its smoke cloud on the spot.
  [Fact]
  public void TheSmokeBombUsedByItsKeyLandsItsCloudOnTheSpot() {
    Scene();
    foreach (Character c in LandingPartyHandler.instance.crew)
      c.abilityArray[0] = new SmokeBombAbility(c);
    Vector3 spot = LandingPartyHandler.instance.crew[0].transform.position + new Vector3(1f, 0f);
    Vector3 screen = Camera.main.WorldToScreenPoint(spot);
    foreach (string line in new[] { "key F1", "key LeftAlt", $"point {screen.x} {screen.y}", "key Mouse0", "frames 300" })
      Program.Execute(line);
    var cloud = Object.FindObjectOfType<TrapSmokeBomb>();
    Assert.NotNull(cloud);
    Assert.Equal(spot.x, cloud.transform.position.x, 1);
  }

  // The tutorial mission comes straight from the main menu: a new game has no crew screen yet (the
  // one an earlier test's meta game left in its static is let go). The pointer resting on the
  // selected member's weapon in the skill bar's stats panel shows the weapon's popup, marked as
  // worn, and logs no error.
  [Fact]
  public void TheWeaponInTheSkillBarShowsItsPopupWithoutACrewScreen() {
    Scene();
    var errors = new List<string>();
    Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); });
    typeof(CrewScreen).GetField("myInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    foreach (string line in new[] { "key F1", "click UI Root/Skill Bar/characterPanelButton/button", "click weaponItem", "frames 70" })
      Program.Execute(line);
    var popup = Object.FindObjectsOfType<UIItemInfoWindow>().Single(w => w.gameObject.activeInHierarchy);
    Assert.Empty(errors);
    Assert.Same(LandingPartyHandler.instance.crew[0].crewMember.weapon, popup.item);
    Assert.True(popup.EquippedIndicator.gameObject.activeSelf);
  }

  // The AI's fear task (a use-on-target task) in aggro on a foe in range: snared in the middle of
  // the cast, the caster, which needs no step to reach the foe, still frightens it.
  [Fact]
  public void ASnaredCasterFinishesItsFearOnAFoeInRange() {
    Scene();
    var caster = Spawn(-0.5f);
    var foe = Spawn(0.5f);
    foe.SetOverrideFaction(Faction.cyborg);
    var fear = EnemyAbilityHandler.Create(typeof(EnemyAbility_CauseFear), caster);
    caster.AddToolUsage(fear);
    caster.SetTargetEntity(foe, true);
    caster.ai.SetState(EntityAI.State.aggro);
    for (int i = 0; i < 120 && !fear.beingUsed; i++)
      EngineHost.RunFrame();
    Assert.True(fear.beingUsed);
    caster.actualStatics.AddNewStatusEffect(new SE_StasisFieldEffect(caster, null, 5f));
    EngineHost.RunFrames(60);
    Assert.True(caster.GetState(Entity.State.snare));
    Assert.True(foe.actualStatics.HasDebuffOfType(StatusEffectType.fear));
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

  // A crew member in a threat redirect aura, sent to the clients, passes there the same share of
  // its threat to the target as on the host.
  [Fact]
  public void AThreatRedirectChildSentToTheClientsKeepsItsTransferFactor() {
    Scene();
    Character member = LandingPartyHandler.instance.crew[0], vanguard = LandingPartyHandler.instance.crew[1];
    var child = new SE_ThreatRedirectChild(member, vanguard, 1f, vanguard);
    child.threatTransfered = 0.6f;
    var back = (SE_ThreatRedirectChild)SentToClients(child);
    Assert.Equal(0.6f, back.threatTransfered);
  }

  // Nerve gas from a crew member with the Newcomer Agents tech lasts twice as long, as its text
  // says, and as long on the clients it is sent to.
  [Fact]
  public void NerveGasDoubledByTheTechLastsAsLongOnTheClients() {
    Scene();
    var e = Spawn(0);
    TechTree.local.algOptNewcomAgent.SetAchieved(true);
    try {
      var gas = new SE_NerveGas(e, LandingPartyHandler.instance.crew[0], 1f, 10f);
      Assert.Equal(20f, gas.GetDuration());
      Assert.Contains("Lasts for 20s", gas.description);
      Assert.Equal(20f, SentToClients(gas).GetDuration());
    } finally {
      TechTree.local.algOptNewcomAgent.SetAchieved(false);
    }
  }

  // Poisonous smoke built without a trap, as its constructor allows, is sent to the clients and
  // read back there without one.
  [Fact]
  public void PoisonousSmokeWithoutItsTrapIsSentToTheClients() {
    Scene();
    var e = Spawn(0);
    var back = SentToClients(new SE_PoisonousSmoke(e, Spawn(1), 5f, null));
    Assert.IsType<SE_PoisonousSmoke>(back);
    Assert.Same(e, back.parentGameEntity);
  }

  // The area knockback modifier, procced by a crew member's weapon, hits a foe nearby with melee
  // damage from across the weapon's range: harder at times than a hit of the minimum.
  [Fact]
  public void TheAreaKnockbackModifierHitsWithDamageAboveTheMinimum() {
    Scene();
    Character member = LandingPartyHandler.instance.crew[0];
    typeof(GameEntity).GetField("mostRecentlyFiredWeapon", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(member, member.weapon);
    float min = member.actualStatics.MeleeMinDmg(member.weapon.actualStats);
    Assert.True(member.actualStatics.MeleeMaxDmg(member.weapon.actualStats) > 1.2f * min);
    var foe = (Enemy)Enemy.Spawn(prefab, EntityAIProfileManager.instance.GetProfile("enemy_default", TechTree.local), member.currentRoom, member.transform.position + new Vector3(0.2f, 0f, 0), 0.1f, overrideLevel: 20);
    foe.disabled = false;
    EngineHost.RunFrame();
    float Hit(System.Action hit) {
      float health = foe.actualStatics.health;
      hit();
      return health - foe.actualStatics.health;
    }
    float minHit = Hit(() => foe.OnDamage(member, member.weapon, min, DamageType.physical, false, true));
    Assert.True(minHit > 0);
    var knockback = new ModAction_AoeKnockback();
    var hits = Enumerable.Range(0, 10).Select(i => Hit(() => knockback.Apply(member, foe, member.weapon.actualStats))).ToList();
    Assert.Contains(hits, h => h > 1.05f * minHit);
  }

  // The explosion of the "of Detonation" modifier, procced by a crew member's hits on a foe, hurts
  // the foe.
  [Fact]
  public void TheDetonationModifiersExplosionHurtsTheFoeHit() {
    Scene();
    Character member = LandingPartyHandler.instance.crew[0];
    var foe = (Enemy)Enemy.Spawn(prefab, EntityAIProfileManager.instance.GetProfile("enemy_default", TechTree.local), member.currentRoom, member.transform.position + new Vector3(0.5f, 0f, 0), 0.1f, overrideLevel: 20);
    foe.disabled = false;
    EngineHost.RunFrame();
    float health = foe.actualStatics.health;
    var detonation = new ModAction_Explosion1();
    for (int i = 0; i < 200 && foe.actualStatics.health == health; i++)
      detonation.Apply(member, foe, member.weapon.actualStats);
    Assert.True(foe.actualStatics.health < health);
  }
}
