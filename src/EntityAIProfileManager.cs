using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Component tasked with loading in AI profiles of types.
/// </summary>
public class EntityAIProfileManager : MonoSingleton<EntityAIProfileManager> 
{
  /// <summary>
  /// Keyed by profile name, which is case-sensitive. For a repeated name, only the first
  /// registration is kept here.
  /// </summary>
  private Dictionary<string, EntityAIProfile> profiles;
  /// <summary>
  /// Each group list gets its first entry as soon as it is created in AddProfile, so a list found
  /// here is never empty. That keeps the random index in GetProfileByGroup in range.
  /// </summary>
  private Dictionary<string, List<EntityAIProfile>> groups;
  /// <summary>
  /// Held apart from the profiles dictionary. A lookup of "default" by name therefore falls back to
  /// this same profile, and ProfileExists("default") returns false.
  /// </summary>
  private EntityAIProfile defaultProfile;

  /// <summary>
  /// Setup lives in Awake rather than here, because Unity creates MonoBehaviours itself and the
  /// dictionaries must exist before any lookup.
  /// </summary>
  public EntityAIProfileManager()
    : base()
  { }

  /// <summary>
  /// This reads the field set in Awake, so using it before this component's Awake has run throws a
  /// NullReferenceException. Unlike GetProfile, it passes no tech tree to Clone.
  /// </summary>
  public EntityAIProfile defaultAI { get { return defaultProfile.Clone(); } }
  #region Unity

  /// <summary>
  /// Every profile is built here. Other components should look profiles up from Start or later,
  /// because Awake order across objects is not guaranteed.
  /// </summary>
  protected override void Awake()
  {
    // The singleton base runs its own Awake before the catalogue is filled.
    base.Awake();
    this.profiles = new Dictionary<string, EntityAIProfile>();
    this.groups = new Dictionary<string, List<EntityAIProfile>>();

    // Default profile for all entities.
    this.defaultProfile = new EntityAIProfile("default", null);
    // The default profile is built but not passed to AddProfile, so it belongs to no group and is
    // not in the name table.
    this.defaultProfile.AddTask(EntityAI.State.idle, 8, 2);
    this.defaultProfile.AddTask(EntityAI.State.aggro, 4, 1);

    // Every task here has a zero second argument. This gives a named profile that has idle and
    // aggro entries but no weighted choice.
    EntityAIProfile p = new EntityAIProfile("empty");
    p.AddTask(EntityAI.State.idle, 0, 0);
    p.AddTask(EntityAI.State.aggro, 0, 0);
    this.AddProfile(p);

    // Default profile for all characters.
    p = new EntityAIProfile("character_default");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 4, 5);
    this.AddProfile(p);

    // Only an idle task, so this profile holds nothing for the aggro state.
    p = new EntityAIProfile("character_onboard_ship");
    p.AddTask(EntityAI.State.idle, 1000, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("medic_healer");
    p.AddTask(EntityAI.State.idle, 150, 2);
    // Conditional tasks carry a predicate on the upgrade that must be achieved. The unconditional
    // entries around it apply whatever is unlocked.
    p.AddTask(EntityAI.State.idle, 153, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 150, 5);
    p.AddTask(EntityAI.State.aggro, 153, 4, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("medic_aoehealer");
    p.AddTask(EntityAI.State.idle, 151, 2);
    p.AddTask(EntityAI.State.idle, 153, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 151, 5);
    p.AddTask(EntityAI.State.aggro, 153, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("medic_defib");
    // This line and the next test the same upgrade, one negated and one not, so exactly one of the
    // two applies. The same holds for the aggro pair below.
    p.AddTask(EntityAI.State.idle, 152, 3, t => !t.medic_III.achieved);
    p.AddTask(EntityAI.State.idle, 156, 3, t => t.medic_III.achieved);
    // This task and the next have independent conditions, so with both upgrades achieved both are
    // added. Either one or both can be absent.
    p.AddTask(EntityAI.State.idle, 154, 2, t => t.beamAddTissMigr.achieved);
    p.AddTask(EntityAI.State.idle, 153, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 152, 5, t => !t.medic_III.achieved);
    p.AddTask(EntityAI.State.aggro, 156, 5, t => t.medic_III.achieved);
    p.AddTask(EntityAI.State.aggro, 154, 4, t => t.beamAddTissMigr.achieved);
    p.AddTask(EntityAI.State.aggro, 153, 4, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4);

    this.AddProfile(p);

    p = new EntityAIProfile("medic_tissuerepair");
    p.AddTask(EntityAI.State.idle, 155, 2);
    p.AddTask(EntityAI.State.idle, 153, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 155, 5);
    p.AddTask(EntityAI.State.aggro, 153, 4, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);



    p = new EntityAIProfile("marine_throw_grenades");
    p.AddTask(EntityAI.State.idle, 160, 5);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 160, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("marine_hastefield");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.idle, 162, 1);
    p.AddTask(EntityAI.State.aggro, 162, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("marine_reloader");
    p.AddTask(EntityAI.State.idle, 163, 2);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 163, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("marine_aerosol");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 164, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_taunt");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 174, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_assaultframe");
    p.AddTask(EntityAI.State.idle, 170, 2);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 170, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_aurashield");
    p.AddTask(EntityAI.State.idle, 200, 2);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 200, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);
    
    p = new EntityAIProfile("vanguard_castshield");
    p.AddTask(EntityAI.State.idle, 172, 2);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 172, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_shield");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 173, 5, t => t.shielMomAccu.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("sniper_stealth");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("sniper_holoprojector");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.idle, 180, 1);
    p.AddTask(EntityAI.State.aggro, 180, 5);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("sniper_ampfield");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 4, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_weaponjammer");
    // The jetpack condition is paired throughout this profile. 131 applies without the upgrade and
    // 138 with it, and likewise 4 or 222 in aggro, so each state keeps the same number of active
    // entries.
    p.AddTask(EntityAI.State.idle, 131, 5,  t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, 138, 5,  t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 131, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 138, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 222, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_bots");
    p.AddTask(EntityAI.State.idle, 8, 6);
    // The idle entry with 8 has no condition, so it stays alongside whichever jetpack branch
    // applies.
    p.AddTask(EntityAI.State.idle, 200, 6, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, 139, 6, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 200, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 139, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 222, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_turrets");
    p.AddTask(EntityAI.State.idle, 8, 6);
    p.AddTask(EntityAI.State.idle, 200, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, 140, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 200, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 140, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 4, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 222, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_dronelaunch");
    p.AddTask(EntityAI.State.idle, 132, 2);
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.aggro, 132, 5);
    // Only the aggro fallback depends on jetpack here. The idle tasks and 132 apply in every case.
    p.AddTask(EntityAI.State.aggro, 4, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, 222, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_assault");
    p.AddTask(EntityAI.State.idle, 386, 10);
    p.AddTask(EntityAI.State.idle, 482, 1);
    p.AddTask(EntityAI.State.aggro, 488, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_guard");
    p.AddTask(EntityAI.State.idle, 386, 10);
    p.AddTask(EntityAI.State.idle, 482, 1);
    p.AddTask(EntityAI.State.aggro, 484, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_cyborg_assault");
    p.AddTask(EntityAI.State.idle, 10, 1);
    p.AddTask(EntityAI.State.aggro, 483, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_healer");
    p.AddTask(EntityAI.State.idle, 386, 10);
    p.AddTask(EntityAI.State.idle, 486, 2);
    p.AddTask(EntityAI.State.idle, 482, 1);
    p.AddTask(EntityAI.State.aggro, 386, 10);
    p.AddTask(EntityAI.State.aggro, 486, 2);
    p.AddTask(EntityAI.State.aggro, 482, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_cleaning_toilet");
    // This profile adds no idle task, only one aggro task with a zero second argument.
    p.AddTask(EntityAI.State.aggro, 483, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_animated");
    p.AddTask(EntityAI.State.idle, 10, 1);
    p.AddTask(EntityAI.State.aggro, 483, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_carrier");
    // Aggro only. No idle task is registered for this profile.
    p.AddTask(EntityAI.State.aggro, 493, 2);
    p.AddTask(EntityAI.State.aggro, 10, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_ship_patrol");
    p.AddTask(EntityAI.State.idle, 232, 1);
    p.AddTask(EntityAI.State.idle, 487, 1);
    p.AddTask(EntityAI.State.aggro, 232, 1);
    p.AddTask(EntityAI.State.aggro, 483, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("turret");
    p.AddTask(EntityAI.State.idle, 600, 1);
    p.AddTask(EntityAI.State.aggro, 601, 1);
    this.AddProfile(p);
    p = new EntityAIProfile("turret_aa");
    p.AddTask(EntityAI.State.idle, 600, 1);
    p.AddTask(EntityAI.State.aggro, 602, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("zombie1");
    p.AddTask(EntityAI.State.idle, 301, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("zombie2");
    p.AddTask(EntityAI.State.idle, 301, 0);
    p.AddTask(EntityAI.State.aggro, 208, 0);
    this.AddProfile(p);

    // The second argument sets the group. This profile and enemy_patrol share "enemy_minion", so
    // GetProfileByGroup("enemy_minion") returns each with a 1-in-2 chance.
    p = new EntityAIProfile("enemy_default", "enemy_minion");
    p.AddTask(EntityAI.State.idle, 301, 0);
    // One of the few profiles that use the active state. Most profiles fill in only idle and
    // aggro.
    p.AddTask(EntityAI.State.active, 302, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_formation");
    p.AddTask(EntityAI.State.idle, 216, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);


    p = new EntityAIProfile("enemy_watcher");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 11, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_face_leader");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_stealth_ambusher");
    p.AddTask(EntityAI.State.idle, 308, 0);
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 11, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_crab");
    p.AddTask(EntityAI.State.idle, 301, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_jumpBotMalfunction");
    p.AddTask(EntityAI.State.idle, 211, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_jumpBotMalfunction_crash");
    p.AddTask(EntityAI.State.idle, 213, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_makeProne");
    p.AddTask(EntityAI.State.idle, 206, 0);
    p.AddTask(EntityAI.State.aggro, 206, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_panic");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 9, 0);
    this.AddProfile(p);

    // This is the second member of "enemy_minion". Adding another profile to that group changes
    // the odds, for example to 1 in 3 with three members.
    p = new EntityAIProfile("enemy_patrol", "enemy_minion");
    p.AddTask(EntityAI.State.idle, 300, 0);
    p.AddTask(EntityAI.State.active, 302, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_suicide_attack");
    p.AddTask(EntityAI.State.idle, 301, 0);
    p.AddTask(EntityAI.State.aggro, 309, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_mount");
    p.AddTask(EntityAI.State.aggro, 310, 2);
    p.AddTask(EntityAI.State.aggro, 4, 1);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_mount_battlemech");
    p.AddTask(EntityAI.State.aggro, 310, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_mount_rider");
    p.AddTask(EntityAI.State.aggro, 311, 2);
    p.AddTask(EntityAI.State.aggro, 4, 1);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_mimic");
    p.AddTask(EntityAI.State.idle, 301, 0);
    p.AddTask(EntityAI.State.aggro, 312, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_ability");
    p.AddTask(EntityAI.State.idle, 301, 0);
    p.AddTask(EntityAI.State.aggro, 4, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_tank");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("cyborg_shitting_on_a_toilet");
    p.AddTask(EntityAI.State.idle, 203, 10);
    p.AddTask(EntityAI.State.idle, 250, 10);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("cyborg_bomber");
    p.AddTask(EntityAI.State.idle, 300, 0);
    p.AddTask(EntityAI.State.aggro, 303, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("stealth_enemy");
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_wanderer");
    p.AddTask(EntityAI.State.idle, 301, 0);
    p.AddTask(EntityAI.State.aggro, 301, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_flying_wanderer");
    p.AddTask(EntityAI.State.idle, 322, 0);
    p.AddTask(EntityAI.State.aggro, 322, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_flying_gunner");
    p.AddTask(EntityAI.State.idle, 322, 0);
    p.AddTask(EntityAI.State.aggro, 222, 0);
    p.AddTask(EntityAI.State.aggro, 322, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_tower_sniper");
    p.AddTask(EntityAI.State.idle, 451, 10);
    p.AddTask(EntityAI.State.aggro, 451, 10);
    p.AddTask(EntityAI.State.aggro, 4, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("roaming_critter");
    p.AddTask(EntityAI.State.idle, 368, 0);
    p.AddTask(EntityAI.State.aggro, 368, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("flying_critter");
    p.AddTask(EntityAI.State.idle, 369, 0);
    p.AddTask(EntityAI.State.aggro, 369, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("ship_critter");
    p.AddTask(EntityAI.State.idle, 452, 10);
    p.AddTask(EntityAI.State.idle, 368, 0);
    p.AddTask(EntityAI.State.aggro, 452, 10);
    p.AddTask(EntityAI.State.aggro, 368, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("loot_hoarder");
    p.AddTask(EntityAI.State.idle, 375, 0);
    p.AddTask(EntityAI.State.aggro, 368, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pacifier_boss1");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 724, 0);
    p.AddTask(EntityAI.State.aggro, 701, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pacifier_boss1_enraged");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 703, 10);
    p.AddTask(EntityAI.State.aggro, 702, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pacifier_boss2");
    p.AddTask(EntityAI.State.aggro, 12, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("hydra_boss");
    p.AddTask(EntityAI.State.aggro, 725, 100);
    p.AddTask(EntityAI.State.aggro, 723, 10);
    p.AddTask(EntityAI.State.aggro, 718, 0);
    p.AddTask(EntityAI.State.aggro, 701, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("boss_random_abilities");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 702, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_president");
    p.AddTask(EntityAI.State.idle, 709, 0);
    p.AddTask(EntityAI.State.aggro, 712, 10);
    p.AddTask(EntityAI.State.aggro, 710, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_president_crash_land");
    p.AddTask(EntityAI.State.aggro, 713, 10);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_president_on_foot");
    p.AddTask(EntityAI.State.aggro, 715, 0);
    p.AddTask(EntityAI.State.aggro,   4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_shirtless_president");
    p.AddTask(EntityAI.State.aggro, 714, 10);
    p.AddTask(EntityAI.State.aggro, 715, 0);
    p.AddTask(EntityAI.State.aggro, 716, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("sleeping_sammy");
    p.AddTask(EntityAI.State.idle, 203, 20);
    p.AddTask(EntityAI.State.idle, 403, 20);
    p.AddTask(EntityAI.State.aggro, 403, 20);
    p.AddTask(EntityAI.State.aggro,   4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("radical_randy");
    p.AddTask(EntityAI.State.idle, 8, 2);
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("glorious_boss_bulbous");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 219, 100);
    p.AddTask(EntityAI.State.aggro, 724, 0);
    p.AddTask(EntityAI.State.aggro, 702, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("final_boss");
    p.AddTask(EntityAI.State.aggro, 720, 0);
    p.AddTask(EntityAI.State.aggro, 721, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("final_boss_object");
    p.AddTask(EntityAI.State.idle, 369, 0);
    p.AddTask(EntityAI.State.aggro, 407, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_tumor");
    p.AddTask(EntityAI.State.idle, 323, 0);
    p.AddTask(EntityAI.State.aggro, 324, 0);
    p.AddTask(EntityAI.State.aggro,   4, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_parasite");
    p.AddTask(EntityAI.State.idle, 326, 0);
    p.AddTask(EntityAI.State.aggro, 327, 0);
    p.AddTask(EntityAI.State.aggro, 326, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_health_linker");
    p.AddTask(EntityAI.State.idle, 322, 0);
    p.AddTask(EntityAI.State.aggro, 333, 0);
    p.AddTask(EntityAI.State.aggro, 322, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_tumor_linker");
    p.AddTask(EntityAI.State.idle, 322, 0);
    p.AddTask(EntityAI.State.aggro, 402, 0);
    p.AddTask(EntityAI.State.aggro, 322, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("suicide_bomber");
    p.AddTask(EntityAI.State.idle, 322, 1);
    p.AddTask(EntityAI.State.aggro, 343, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("flying_alerter");
    p.AddTask(EntityAI.State.idle, 383, 2);
    p.AddTask(EntityAI.State.idle, 322, 1);
    p.AddTask(EntityAI.State.aggro, 383, 20);
    p.AddTask(EntityAI.State.aggro, 322, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("hovering_bubble_barrage");
    p.AddTask(EntityAI.State.idle, 369, 0);
    p.AddTask(EntityAI.State.aggro, 418, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("hovering_bubble_stalker");
    p.AddTask(EntityAI.State.idle, 369, 0);
    p.AddTask(EntityAI.State.aggro, 417, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("guru");
    p.AddTask(EntityAI.State.aggro, 322, 0);
    this.AddProfile(p);
    
    p = new EntityAIProfile("npc_generic");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_generic_peaceful");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 203, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_face_room_center");
    p.AddTask(EntityAI.State.idle, 220, 0);
    p.AddTask(EntityAI.State.aggro, 220, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_face_leader");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro, 203, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("kassi_kone_shitting");
    p.AddTask(EntityAI.State.idle, 203, 0);
    p.AddTask(EntityAI.State.aggro,   4, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("nub_technorabbit");
    p.AddTask(EntityAI.State.idle, 207, 0);
    p.AddTask(EntityAI.State.aggro, 207, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("band_singer");
    p.AddTask(EntityAI.State.idle, 209, 0);
    p.AddTask(EntityAI.State.aggro, 209, 0);
    this.AddProfile(p);

    // This profile is registered with no tasks at all.
    p = new EntityAIProfile("bar_patron");
    this.AddProfile(p);

    p = new EntityAIProfile("holographic_decoy");
    p.AddTask(EntityAI.State.idle, 386, 10);
    p.AddTask(EntityAI.State.idle, 221, 0);
    p.AddTask(EntityAI.State.aggro, 230, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pet_aggressive");
    p.AddTask(EntityAI.State.idle, 221, 0);
    p.AddTask(EntityAI.State.aggro, 230, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pet_aggressive_teleport");
    p.AddTask(EntityAI.State.idle,  386, 10);
    p.AddTask(EntityAI.State.idle,  221,  0);
    p.AddTask(EntityAI.State.aggro, 230,  0);
    this.AddProfile(p);


    p = new EntityAIProfile("research_drone");
    p.AddTask(EntityAI.State.idle,  212, 0);
    p.AddTask(EntityAI.State.aggro, 212, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("dummy_taunt");
    p.AddTask(EntityAI.State.idle, 384, 0);
    p.AddTask(EntityAI.State.aggro, 384, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("use_abilities_in_sequence_and_die");
    // The second arguments fall from 200 to 100 in the order the tasks are listed, and the last
    // two share 100.
    p.AddTask(EntityAI.State.aggro, 226, 200);
    p.AddTask(EntityAI.State.aggro, 223, 150);
    p.AddTask(EntityAI.State.aggro, 224, 100);
    p.AddTask(EntityAI.State.aggro, 225, 100);
    this.AddProfile(p);
  }
  #endregion

  /// <summary>
  /// The first profile registered under a name wins for name lookups. A later profile with the same
  /// name is not stored in the name table.
  /// </summary>
  private void AddProfile(EntityAIProfile profile)
  {
    if (!this.profiles.ContainsKey(profile.name))
    {
      this.profiles.Add(profile.name, profile);
    }

    // Profiles without a group are reachable only by name. This includes every profile built with
    // a single argument.
    if (profile.group != null)
    {
      // The list is created only when the group's first member arrives, so a group name is never
      // mapped to an empty list.
      if (!this.groups.ContainsKey(profile.group))
      {
        this.groups.Add(profile.group, new List<EntityAIProfile>());
      }
      this.groups[profile.group].Add(profile);
    }



  }

  /// <summary>
  /// Attempt to retrieve an AI profile. Name is case-sensitive.
  /// </summary>
  public EntityAIProfile GetProfile(string name, TechTree techTree = null)
  {
    // A null name would make the Dictionary lookup throw ArgumentNullException. It is therefore
    // routed to the default profile instead.
    if (name == null)
    {
      return this.defaultProfile.Clone();
    }

    if (this.profiles.ContainsKey(name))
    {
      // Only a matched profile receives the tech tree. Both fallback paths call Clone with no
      // argument.
      return this.profiles[name].Clone(techTree);
    }

    // Unknown names return the default profile with no warning. Use ProfileExists to tell a real
    // match from a fallback.
    return this.defaultProfile.Clone();
  }

  /// <summary>
  /// Picks one member of the group uniformly at random with Unity's random generator. Unknown or
  /// null groups return the default profile.
  /// </summary>
  public EntityAIProfile GetProfileByGroup(string group, TechTree techTree = null)
  {
    if (group == null)
    {
      return this.defaultProfile.Clone();
    }

    if (this.groups.ContainsKey(group))
    {
      // Random.Range with int arguments excludes the maximum, so the index runs from 0 to Count-1.
      // For a two-member group that is 0 or 1.
      return this.groups[group][UnityEngine.Random.Range(0, this.groups[group].Count)].Clone(techTree);
    }

    return this.defaultProfile.Clone();
  }

  /// <summary>
  /// Returns false for null and for "", and for "default", which is never added to the profiles
  /// table. This makes it safe to call before GetProfile to detect a silent fallback.
  /// </summary>
  public bool ProfileExists(string name)
  {
    if (string.IsNullOrEmpty(name))
    {
      return false;
    }
    return this.profiles.ContainsKey(name);
  }
}
