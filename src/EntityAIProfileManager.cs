/*
 * Builds a fixed catalogue of AI profiles when the component wakes, then hands out copies of them
 * on request. Each profile lists tasks per EntityAI state with an integer argument and sometimes a
 * condition. Awake fills two dictionaries through AddProfile: one maps each name to its profile,
 * the other collects profiles with a non-null group into one list per group. GetProfile looks up a
 * name and GetProfileByGroup picks a random member of a group; both fall back to Clone of a
 * default profile that is never stored. The getters, and ProfileExists with a non-empty name, need
 * Awake to have run first.
 */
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
  /// Name-to-profile map filled only by AddProfile. It uses the default string comparer, which is
  /// ordinal and case-sensitive, so "Turret" does not find "turret". The first profile added under
  /// a name stays, and a later one with the same name is not stored here.
  /// </summary>
  private Dictionary<string, EntityAIProfile> profiles;
  /// <summary>
  /// Maps each group name to every profile registered with that group, in the order AddProfile saw
  /// them. GetProfileByGroup draws from these lists.
  /// </summary>
  private Dictionary<string, List<EntityAIProfile>> groups;
  /// <summary>
  /// The fallback profile, returned as a Clone whenever a name or group is null or not found. Awake
  /// builds it with name "default" and a null group but never passes it to AddProfile, so it is
  /// absent from both maps and ProfileExists("default") is false.
  /// </summary>
  private EntityAIProfile defaultProfile;

  /// <summary>
  /// Does no setup here. The dictionaries and the default profile stay null until Awake assigns
  /// them, so nothing on this object is usable between construction and Awake.
  /// </summary>
  public EntityAIProfileManager()
    : base()
  { }

  /// <summary>
  /// Each read calls Clone on the default profile with no tech-tree argument and returns that
  /// result, not the stored instance. It needs Awake to have set defaultProfile first, or it
  /// dereferences null.
  /// </summary>
  public EntityAIProfile defaultAI { get { return defaultProfile.Clone(); } }
  #region Unity

  /// <summary>
  /// base.Awake is called before anything else, so the base class's Awake logic runs ahead of the
  /// table building; every profile is then built in one pass.
  /// </summary>
  protected override void Awake()
  {
    base.Awake();
    // Both maps are created fresh here and start empty. AddProfile below depends on both being
    // non-null, so these assignments must come before the first AddProfile call.
    this.profiles = new Dictionary<string, EntityAIProfile>();
    this.groups = new Dictionary<string, List<EntityAIProfile>>();

    // Default profile for all entities.
    this.defaultProfile = new EntityAIProfile("default", null);
    // The default profile gets one idle entry and one aggro entry. character_default below opens
    // with the same two tasks but gives processAttack 5 instead of 1.
    this.defaultProfile.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    this.defaultProfile.AddTask(EntityAI.State.aggro, AITask.processAttack, 1);

    // A single local p is reused for every profile. Each block assigns a new EntityAIProfile to
    // it, fills it and hands the reference to AddProfile, so the next assignment leaves the
    // profiles already stored untouched.
    EntityAIProfile p = new EntityAIProfile("empty");
    // Both states map to the same idle task, so "empty" has an entry for idle and for aggro alike.
    p.AddTask(EntityAI.State.idle, AITask.idle, 0);
    p.AddTask(EntityAI.State.aggro, AITask.idle, 0);
    this.AddProfile(p);

    // Default profile for all characters.
    p = new EntityAIProfile("character_default");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 5);
    this.AddProfile(p);

    // Only an idle entry is registered here; this profile has no aggro task.
    p = new EntityAIProfile("character_onboard_ship");
    p.AddTask(EntityAI.State.idle, NpcAITask.findPointOfInterest, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("medic_healer");
    p.AddTask(EntityAI.State.idle, MedicAITask.heal, 2);
    // A fourth argument is a condition lambda over t that reads an achieved flag. Entries without
    // one, such as heal just above, carry no condition at all.
    p.AddTask(EntityAI.State.idle, MedicAITask.happyPills, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MedicAITask.heal, 5);
    p.AddTask(EntityAI.State.aggro, MedicAITask.happyPills, 4, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("medic_aoehealer");
    p.AddTask(EntityAI.State.idle, MedicAITask.aoeHeal, 2);
    p.AddTask(EntityAI.State.idle, MedicAITask.happyPills, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MedicAITask.aoeHeal, 5);
    p.AddTask(EntityAI.State.aggro, MedicAITask.happyPills, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("medic_defib");
    // defib and aoeDefib take opposite conditions on medic_III.achieved, so for any value of that
    // flag exactly one of the two has a true condition. The aggro pair below repeats the same
    // split.
    p.AddTask(EntityAI.State.idle, MedicAITask.defib, 3, t => !t.medic_III.achieved);
    p.AddTask(EntityAI.State.idle, MedicAITask.aoeDefib, 3, t => t.medic_III.achieved);
    // defibHeal and happyPills test separate flags, so either, both or neither of them can have a
    // true condition alongside whichever defib entry applies.
    p.AddTask(EntityAI.State.idle, MedicAITask.defibHeal, 2, t => t.beamAddTissMigr.achieved);
    p.AddTask(EntityAI.State.idle, MedicAITask.happyPills, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MedicAITask.defib, 5, t => !t.medic_III.achieved);
    p.AddTask(EntityAI.State.aggro, MedicAITask.aoeDefib, 5, t => t.medic_III.achieved);
    p.AddTask(EntityAI.State.aggro, MedicAITask.defibHeal, 4, t => t.beamAddTissMigr.achieved);
    p.AddTask(EntityAI.State.aggro, MedicAITask.happyPills, 4, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);

    this.AddProfile(p);

    p = new EntityAIProfile("medic_tissuerepair");
    p.AddTask(EntityAI.State.idle, MedicAITask.tissueRepair, 2);
    p.AddTask(EntityAI.State.idle, MedicAITask.happyPills, 2, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MedicAITask.tissueRepair, 5);
    p.AddTask(EntityAI.State.aggro, MedicAITask.happyPills, 4, t => t.happyPills.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);



    // throwGrenades is registered for both idle and aggro with the same argument, 5.
    p = new EntityAIProfile("marine_throw_grenades");
    p.AddTask(EntityAI.State.idle, MarineAITask.throwGrenades, 5);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MarineAITask.throwGrenades, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("marine_hastefield");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.idle, MarineAITask.useHasteField, 1);
    p.AddTask(EntityAI.State.aggro, MarineAITask.useHasteField, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("marine_reloader");
    p.AddTask(EntityAI.State.idle, MarineAITask.useAutomaticReloader, 2);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MarineAITask.useAutomaticReloader, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    // useAerosol appears only in aggro; in idle this profile registers only reloadWeapons.
    p = new EntityAIProfile("marine_aerosol");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, MarineAITask.useAerosol, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_taunt");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, VanguardAITask.useProfanophone, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_assaultframe");
    p.AddTask(EntityAI.State.idle, VanguardAITask.useAssaultFrame, 2);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, VanguardAITask.useAssaultFrame, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_aurashield");
    // useGenericTool comes from GameEntityAITask rather than a vanguard task set. hacker_bots and
    // hacker_turrets use the same task under their no-jetpack condition.
    p.AddTask(EntityAI.State.idle, GameEntityAITask.useGenericTool, 2);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.useGenericTool, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);
    
    p = new EntityAIProfile("vanguard_castshield");
    p.AddTask(EntityAI.State.idle, VanguardAITask.castShield, 2);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, VanguardAITask.castShield, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("vanguard_shield");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    // The shield charge is conditional on shielMomAccu.achieved. When that flag is false,
    // processAttack is the only aggro entry without a false condition.
    p.AddTask(EntityAI.State.aggro, VanguardAITask.personalShieldCharge, 5, t => t.shielMomAccu.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    // sniper_stealth and sniper_ampfield below register identical task lists with identical
    // arguments; only their names differ.
    p = new EntityAIProfile("sniper_stealth");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("sniper_holoprojector");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.idle, SniperAITask.holoProjector, 1);
    p.AddTask(EntityAI.State.aggro, SniperAITask.holoProjector, 5);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("sniper_ampfield");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_weaponjammer");
    // The jetpack condition is paired throughout this profile. jamWeapon applies without the upgrade
    // and jetpackJamWeapons with it, and likewise processAttack or flyAndAttack in aggro, so each
    // state keeps the same number of active entries.
    p.AddTask(EntityAI.State.idle, HackerAITask.jamWeapon, 5,  t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, HackerAITask.jetpackJamWeapons, 5,  t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, HackerAITask.jamWeapon, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, HackerAITask.jetpackJamWeapons, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.flyAndAttack, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_bots");
    // hacker_bots and hacker_turrets give reloadWeapons 6 in idle, where most character profiles
    // above use 2.
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 6);
    // The idle entry with reloadWeapons has no condition, so it stays alongside whichever jetpack branch
    // applies.
    p.AddTask(EntityAI.State.idle, GameEntityAITask.useGenericTool, 6, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, HackerAITask.jetpackSpawnBot, 6, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.useGenericTool, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, HackerAITask.jetpackSpawnBot, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.flyAndAttack, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_turrets");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 6);
    // Uses the same jetpack split as hacker_bots, but with 5 rather than 6 for the conditional
    // idle pair; reloadWeapons again has no condition.
    p.AddTask(EntityAI.State.idle, GameEntityAITask.useGenericTool, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.idle, HackerAITask.jetpackSpawnTurret, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.useGenericTool, 5, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, HackerAITask.jetpackSpawnTurret, 5, t => t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.flyAndAttack, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("hacker_dronelaunch");
    p.AddTask(EntityAI.State.idle, HackerAITask.launchDrones, 2);
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.aggro, HackerAITask.launchDrones, 5);
    // Only the aggro fallback depends on jetpack here. The idle tasks and launchDrones apply in every case.
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 4, t => !t.jetpack.achieved);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.flyAndAttack, 4, t => t.jetpack.achieved);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_assault");
    // Profiles that follow an owner pair teleportToOwner and followOwner in idle, giving
    // teleportToOwner 10 and followOwner 1.
    p.AddTask(EntityAI.State.idle, EnemyAITask.teleportToOwner, 10);
    p.AddTask(EntityAI.State.idle, DroneAITask.followOwner, 1);
    p.AddTask(EntityAI.State.aggro, DroneAITask.playerDroneAttack, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_guard");
    p.AddTask(EntityAI.State.idle, EnemyAITask.teleportToOwner, 10);
    p.AddTask(EntityAI.State.idle, DroneAITask.followOwner, 1);
    p.AddTask(EntityAI.State.aggro, DroneAITask.droneGuard, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_cyborg_assault");
    // drone_cyborg_assault and drone_animated below register identical task lists.
    p.AddTask(EntityAI.State.idle, AITask.hover, 1);
    p.AddTask(EntityAI.State.aggro, DroneAITask.droneAttack, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_healer");
    p.AddTask(EntityAI.State.idle, EnemyAITask.teleportToOwner, 10);
    p.AddTask(EntityAI.State.idle, DroneAITask.healFriendly, 2);
    p.AddTask(EntityAI.State.idle, DroneAITask.followOwner, 1);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.teleportToOwner, 10);
    p.AddTask(EntityAI.State.aggro, DroneAITask.healFriendly, 2);
    p.AddTask(EntityAI.State.aggro, DroneAITask.followOwner, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_cleaning_toilet");
    // This profile has only an aggro entry, with argument 0, and no idle entry.
    p.AddTask(EntityAI.State.aggro, DroneAITask.droneAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_animated");
    p.AddTask(EntityAI.State.idle, AITask.hover, 1);
    p.AddTask(EntityAI.State.aggro, DroneAITask.droneAttack, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_carrier");
    // drone_carrier has no idle entries; both of its tasks are aggro.
    p.AddTask(EntityAI.State.aggro, DroneAITask.carryEntity, 2);
    p.AddTask(EntityAI.State.aggro, AITask.hover, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("drone_ship_patrol");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.registerThreatEntities, 1);
    p.AddTask(EntityAI.State.idle, DroneAITask.dronePatrolShip, 1);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.registerThreatEntities, 1);
    p.AddTask(EntityAI.State.aggro, DroneAITask.droneAttack, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("turret");
    p.AddTask(EntityAI.State.idle, TurretAITask.turretIdle, 1);
    p.AddTask(EntityAI.State.aggro, TurretAITask.turretAttack, 1);
    this.AddProfile(p);
    p = new EntityAIProfile("turret_aa");
    p.AddTask(EntityAI.State.idle, TurretAITask.turretIdle, 1);
    // turret_aa differs from turret only in its aggro task.
    p.AddTask(EntityAI.State.aggro, TurretAITask.turretAttackAir, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("zombie1");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("zombie2");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.cosmicZombieAttack, 0);
    this.AddProfile(p);

    // Built with a second argument, "enemy_minion", like enemy_patrol below. These two are the
    // only profiles here that register a task for EntityAI.State.active.
    p = new EntityAIProfile("enemy_default", "enemy_minion");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.active, EnemyAITask.taunt, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_formation");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.stayInFormation, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);


    p = new EntityAIProfile("enemy_watcher");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.standGround, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_face_leader");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_stealth_ambusher");
    p.AddTask(EntityAI.State.idle, EnemyAITask.equipStealth, 0);
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.standGround, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_crab");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_jumpBotMalfunction");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.jumpBotHover, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_jumpBotMalfunction_crash");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.jumpBotHoverCrash, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_makeProne");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.makeProne, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.makeProne, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_panic");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.panic, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_patrol", "enemy_minion");
    p.AddTask(EntityAI.State.idle, EnemyAITask.patrol, 0);
    p.AddTask(EntityAI.State.active, EnemyAITask.taunt, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_suicide_attack");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.suicideAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_mount");
    // The mount profiles vary one pattern. enemy_mount pairs mountMove with processAttack,
    // battlemech keeps only mountMove, and rider swaps mountMove for riderAttack.
    p.AddTask(EntityAI.State.aggro, EnemyAITask.mountMove, 2);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 1);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_mount_battlemech");
    p.AddTask(EntityAI.State.aggro, EnemyAITask.mountMove, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_mount_rider");
    p.AddTask(EntityAI.State.aggro, EnemyAITask.riderAttack, 2);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 1);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_mimic");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.mimicTarget, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_ability");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_tank");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("cyborg_shitting_on_a_toilet");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 10);
    p.AddTask(EntityAI.State.idle, EliteAITask.tauntWhenTeamDead, 10);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("cyborg_bomber");
    p.AddTask(EntityAI.State.idle, EnemyAITask.patrol, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.dropBombs, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("stealth_enemy");
    // stealth_enemy defines aggro only, with a single processAttack entry.
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_wanderer");
    p.AddTask(EntityAI.State.idle, EnemyAITask.wander, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.wander, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_flying_wanderer");
    p.AddTask(EntityAI.State.idle, EnemyAITask.flyCasually, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.flyCasually, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("enemy_flying_gunner");
    p.AddTask(EntityAI.State.idle, EnemyAITask.flyCasually, 0);
    // flyAndAttack and flyCasually are both listed for aggro, each with argument 0.
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.flyAndAttack, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.flyCasually, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("enemy_tower_sniper");
    // snipeFromTower appears in both states with 10, and aggro adds processAttack with 1.
    p.AddTask(EntityAI.State.idle, EnemyAITask.snipeFromTower, 10);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.snipeFromTower, 10);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("roaming_critter");
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterCrawl, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.critterCrawl, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("flying_critter");
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterFly, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.critterFly, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("ship_critter");
    // critterAvoidCharacters and critterCrawl appear in both states, with 10 and 0 respectively.
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterAvoidCharacters, 10);
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterCrawl, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.critterAvoidCharacters, 10);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.critterCrawl, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("loot_hoarder");
    p.AddTask(EntityAI.State.idle, EnemyAITask.lootHoarderWander, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.critterCrawl, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pacifier_boss1");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossGetReadyForFight, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUseAbilities, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pacifier_boss1_enraged");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossBuildUpShield, 10);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUseAbilitiesRandomly, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pacifier_boss2");
    p.AddTask(EntityAI.State.aggro, AITask.doNothing, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("hydra_boss");
    p.AddTask(EntityAI.State.aggro, BossAITask.bossGetEvenReadierForFight, 100);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossSlapTentacle, 10);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossHydraSpitSmegma, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUseAbilities, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("boss_random_abilities");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUseAbilitiesRandomly, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_president");
    p.AddTask(EntityAI.State.idle, BossAITask.bossSitInChair, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossHoverAndTaunt, 10);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossStartHover, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_president_crash_land");
    // This profile holds a single aggro entry and nothing for idle.
    p.AddTask(EntityAI.State.aggro, BossAITask.bossCrashLand, 10);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_president_on_foot");
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUsePresidentialWeapons, 0);
    p.AddTask(EntityAI.State.aggro,   AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("mr_shirtless_president");
    p.AddTask(EntityAI.State.aggro, BossAITask.bossRipShirt, 10);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUsePresidentialWeapons, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossFistAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("sleeping_sammy");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 20);
    p.AddTask(EntityAI.State.idle, EnemyAITask.sleepWhileThePresidentFlies, 20);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.sleepWhileThePresidentFlies, 20);
    p.AddTask(EntityAI.State.aggro,   AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("radical_randy");
    p.AddTask(EntityAI.State.idle, AITask.reloadWeapons, 2);
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("glorious_boss_bulbous");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.doNotTurnAround, 100);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossGetReadyForFight, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossUseAbilitiesRandomly, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("final_boss");
    p.AddTask(EntityAI.State.aggro, BossAITask.bossEntropyStartFight, 0);
    p.AddTask(EntityAI.State.aggro, BossAITask.bossEntropyUseAbilitySequence, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("final_boss_object");
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterFly, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.followParentsTarget, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_tumor");
    p.AddTask(EntityAI.State.idle, EnemyAITask.tumorAttach, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.mergeWithOthers, 0);
    p.AddTask(EntityAI.State.aggro,   AITask.processAttack, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_parasite");
    p.AddTask(EntityAI.State.idle, EnemyAITask.crawlAround, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.parasiteFindTarget, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.crawlAround, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_health_linker");
    p.AddTask(EntityAI.State.idle, EnemyAITask.flyCasually, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.findHealthLinkTarget, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.flyCasually, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("glorious_tumor_linker");
    p.AddTask(EntityAI.State.idle, EnemyAITask.flyCasually, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.findTumorLinkTarget, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.flyCasually, 0);
    this.AddProfile(p);
    p = new EntityAIProfile("suicide_bomber");
    p.AddTask(EntityAI.State.idle, EnemyAITask.flyCasually, 1);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.suicideBomber, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("flying_alerter");
    p.AddTask(EntityAI.State.idle, EnemyAITask.detectCloakedDudes, 2);
    p.AddTask(EntityAI.State.idle, EnemyAITask.flyCasually, 1);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.detectCloakedDudes, 20);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.flyCasually, 1);
    this.AddProfile(p);

    p = new EntityAIProfile("hovering_bubble_barrage");
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterFly, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.bulletBarrage, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("hovering_bubble_stalker");
    p.AddTask(EntityAI.State.idle, EnemyAITask.critterFly, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.followParentsTargetLower, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("guru");
    p.AddTask(EntityAI.State.aggro, EnemyAITask.flyCasually, 0);
    this.AddProfile(p);
    
    // npc_generic uses processAttack in aggro, whereas npc_face_leader below keeps npcFaceLeader
    // in both states.
    p = new EntityAIProfile("npc_generic");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_generic_peaceful");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.npcFaceLeader, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_face_room_center");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceRoomCentre, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.npcFaceRoomCentre, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("npc_face_leader");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.npcFaceLeader, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("kassi_kone_shitting");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.npcFaceLeader, 0);
    p.AddTask(EntityAI.State.aggro,   AITask.processAttack, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("nub_technorabbit");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.jetpackHover, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.jetpackHover, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("band_singer");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.bandSingerSings, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.bandSingerSings, 0);
    this.AddProfile(p);

    // bar_patron is registered with no tasks at all. ProfileExists("bar_patron") is therefore
    // true, and GetProfile returns a Clone of this empty profile rather than the default one.
    p = new EntityAIProfile("bar_patron");
    this.AddProfile(p);

    // holographic_decoy and pet_aggressive_teleport register the same three tasks with the same
    // arguments; pet_aggressive omits the teleport entry.
    p = new EntityAIProfile("holographic_decoy");
    p.AddTask(EntityAI.State.idle, EnemyAITask.teleportToOwner, 10);
    p.AddTask(EntityAI.State.idle, GameEntityAITask.followParent, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.processAttackPet, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pet_aggressive");
    p.AddTask(EntityAI.State.idle, GameEntityAITask.followParent, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.processAttackPet, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("pet_aggressive_teleport");
    p.AddTask(EntityAI.State.idle,  EnemyAITask.teleportToOwner, 10);
    p.AddTask(EntityAI.State.idle,  GameEntityAITask.followParent,  0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.processAttackPet,  0);
    this.AddProfile(p);


    p = new EntityAIProfile("research_drone");
    p.AddTask(EntityAI.State.idle,  GameEntityAITask.researchBotPatrol, 0);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.researchBotPatrol, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("dummy_taunt");
    p.AddTask(EntityAI.State.idle, EnemyAITask.dummyTaunt, 0);
    p.AddTask(EntityAI.State.aggro, EnemyAITask.dummyTaunt, 0);
    this.AddProfile(p);

    p = new EntityAIProfile("use_abilities_in_sequence_and_die");
    // Four aggro entries with arguments 200, 150, 100 and 100, and no idle entries.
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.npcFaceLeaderNonBlocking, 200);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.attackAnimation, 150);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.abilitySequence, 100);
    p.AddTask(EntityAI.State.aggro, GameEntityAITask.killYourself, 100);
    this.AddProfile(p);
  }
  #endregion

  /// <summary>
  /// Registers a profile under its name and, when its group is non-null, in that group's list. A
  /// name already in profiles is not replaced, so the first registration wins; the group step does
  /// not depend on that check. Profiles are stored by reference.
  /// </summary>
  private void AddProfile(EntityAIProfile profile)
  {
    // The guard keeps Dictionary.Add from throwing ArgumentException on a duplicate name.
    if (!this.profiles.ContainsKey(profile.name))
    {
      this.profiles.Add(profile.name, profile);
    }

    // A null group is skipped before any dictionary call, because ContainsKey and the indexer
    // throw ArgumentNullException on a null key.
    if (profile.group != null)
    {
      if (!this.groups.ContainsKey(profile.group))
      {
        // The list is created on first use of a group and filled in the same call, so no group key
        // maps to an empty list.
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
    // Checked before the dictionary because Dictionary.ContainsKey throws ArgumentNullException on
    // a null key.
    if (name == null)
    {
      return this.defaultProfile.Clone();
    }

    // This is an ordinal match, so "Turret" misses "turret" and drops to the default.
    if (this.profiles.ContainsKey(name))
    {
      // Only this path forwards techTree to Clone. Both fallbacks call Clone with no argument, so
      // techTree is not passed on there.
      return this.profiles[name].Clone(techTree);
    }

    // Unknown names end here, including "default", which names the fallback but is never stored
    // under that key.
    return this.defaultProfile.Clone();
  }

  public EntityAIProfile GetProfileByGroup(string group, TechTree techTree = null)
  {
    if (group == null)
    {
      return this.defaultProfile.Clone();
    }

    if (this.groups.ContainsKey(group))
    {
      // Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
      // Count-1. For a two-member group it draws 0 or 1. The list cannot be empty, because
      // AddProfile creates it and adds to it in one step.
      return this.groups[group][UnityEngine.Random.Range(0, this.groups[group].Count)].Clone(techTree);
    }

    // An unknown group also gets the default, again without techTree.
    return this.defaultProfile.Clone();
  }

  public bool ProfileExists(string name)
  {
    // Null and empty names return false without touching profiles, so these two cases work even
    // before Awake. Unlike the getters, this method never falls back to the default.
    if (string.IsNullOrEmpty(name))
    {
      return false;
    }
    // True only for names passed through AddProfile, so "default" reports false even though
    // GetProfile("default") still returns a profile.
    return this.profiles.ContainsKey(name);
  }
}
