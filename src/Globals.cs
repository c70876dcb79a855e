using UnityEngine;

/// <summary>
/// Values are implicit ordinals starting at none = 0. Inserting a member in the middle renumbers
/// every member after it, so add new abilities at the end if the numbers are stored or sent.
/// </summary>
public enum BossAbility {
none,
cannon,
mortar,
jump,
stomp,
meleeClawAttack,
suction,
stopSuction,
chewAndSpit,
spawnTumors,
chairLaser,
taunt,
presidentialFists,
regenerateHead,
smashHeads,
spawnEggs,
corrosiveSmegma,
frontalShield,
spawnDronesInSequence,
droneControl,
destabilizeBrainwaves,
chaoticMassTunneling,
ragingTurbulences,
glitchFist,
spawnTumorFlies,
rotateTeslaCoils,
throwIntoAir,
aoeLifeDrain,
randomizeEntropyDebuffs,
spawnFearObject,
spawnHealBlockObject,
spawnTeleBarrageObject
}
public enum BossType {
/// <summary>
/// invalid is -1, so the first boss is 0 and numTypes counts only the real bosses. This makes it
/// usable as an array length or loop bound.
/// </summary>
invalid=-1,
pacifierDrones,
pacifierColossus,
pacifierCaring,
trychQueensHive,
trychPhilosopher,
trychNightmare,
gloriousDemonCore,
gloriousBulbous,
gloriousHydra,
imperiumPresident,
numTypes
}
[System.Serializable]
public struct BunkerBackroundElement {
    public MapType mapType;
    public GameObject backroundElement;
}
public enum CTFPrefabs {
    rearWalls, frontWalls, middleWalls, room1, room2, room3, doorFrame, door, doorPanel
}
public enum CTFRoomType
{
    room1,
    room2,
    room3
    
}
public enum CTFRoomTypes {
    room, corridor, elevator
}
public enum ChainKey {
    parts, //the whole chain of text
    name_len, //the name of who you are talking to
    initial, //one of the more common starting points for sentence
    
    /// <summary>
    /// numKeys is the count of chain keys, usable as an array length.
    /// </summary>
    numKeys
}
public enum CharacterAbility
{
  none,
  stealth,
  assassinate,
  tranquilizerDart,
  profanophone,
  tractorBeam,
  secondWind,
  crushingBlow,
  dualStrike,
  overloadShot,
  rapidFire,
  suppressiveFire,
  cleave,
  frenzy,
  hacking,
  emp,
  smokeBomb,
  calmingWhisper,
  electricDischarge,
  deadlyMass,
  mutagenicGrowth,
  pressureRelease,
  painSuppression,

  numAbilities
}

/// <summary>
/// The values are powers of two so they can be combined, for example panic|offensive = 5. Any new
/// flag must be the next unused power of two, which is 8.
/// </summary>
public enum CharacterAbilityFlags {
    none = 0,
    panic = 1, //skill that is meant to be used when enemies are nearby
    assist = 2, //skill that boosts a character who is using weapons
    offensive = 4 //skill that directly hurts an enemy or otherwise "attacks" them in a fairly direct way
}

public enum CharacterClass {
    none,
    vanguard, //tank
    marine, //all-rounder
    engineer, //dps/tank
    medic, //support
    scout, //stealth
    /// <summary>
    /// numClasses includes none (0), so there are numClasses-1 playable classes. It is a count and
    /// not a real class.
    /// </summary>
    numClasses,
}

public enum CombatSound {
    /// <summary>
    /// none is -1, so the first real sound, assaultRifle, is 0 and numSounds equals the number of
    /// real sounds. Any array indexed by this enum has numSounds entries, and none must be checked
    /// before it is used as an index.
    /// </summary>
    none = -1,

    assaultRifle,
    impact_metal,
    impact_fleshy,
    phaser,
    plasmaSling,
    plasmaKnife,
    impactPistol,
    sniperRifle,
    shortSword,
    toxigun,
    railgun,

    elevatorRide,
    elevatorStart,
    elevatorRideLoop,
    elevatorEnd,

    femaleChatterGeneric,
    maleChatterGeneric,
    attackWorm,
    deathWorm,
    radiationLoop,
    mechanicalDoorClose,
    mechanicalDoorOpen,

    screamerLoop,

    transportLong,
    transportShort,

    elevatorButton,

    nanobotInjection,

    pickupMoney,
    exploTorpoid,

    lootdrop_general,
    ambience,
    combatStart,

    ability_knockout,
    ability_stealth,
    ability_hacking,
    ability_frenzy,
    ability_pressureRelease,
    ability_smokeBomb,
    ability_secondWind,
    ability_emp,
    ability_taunt,
    ability_cleave,
    ability_suppressiveFire,
    itemTransport,
    openContainer,
    energyRadiatingFromContainerLoop,
    chatter_cyborg,
    chatter_crew_death_male,
    chatter_crew_death_female,
    droneDeath,
    disintegrate,
    materializeLoop,
    chatter_cyborg_death,
    transporterMalfunctionBGLoop,
    transporterMalfunctionAlertLoop,
    ugdgFire,
    ugdgWarmup,
    teleportTimerTic,
    levelUp,
    assaultFrameAttack,
    domeshieldEngage,
    domeshieldLoop,
    microwavefieldEngage,
    microwavefieldLoop,
    profanophone,
    prolateshieldEngage,
    prolateshieldLoop,
    tractorbeamEngage,
    tractorbeamLoop,
    assassinate,
    assassinateImpact,
    battleFrenzy,
    bulletAmpClose,
    bulletAmpOpen,
    calmingWhispers,
    calmingWhispersFlavor,
    crushingBlow,
    deadlyMass,
    defibrillator,
    dualStrike,
    electricDischarge,
    mPhaseBooster,
    mutagenicStream,
    nanobotStream,
    overloadShot,
    overloadShotSplash,
    painSuppression,
    profanophone2,
    rapidfireBackground,
    tissureRepairBeam,
    tranquilizerDart,
    grenadeExplosion,
    railgun2,
    heavyDutyRifle,
    gravitonTorch,
    teslaRifle,
    flamethrowerLoop,
    heavyRifle_ashwaker,
    rocketLauncher,
    flameshaper,
    combatShotgun,
    pulseShotgun,
    effluviumizer,
    quarkBlaster,
    pistolNormal_magnum,
    phaser2,
    pistolHeavy_bulkRepeater,
    disc0,
    filamentGun,
    smg,
    muonBeam,
    pulseRifle,
    pistolNormal_mm9,
    phaserTypeII,
    flameThrowerStartBurst,
    pistolSmallSilenced_brawn,
    scrapshot,
    corrowitzer,
    vortexor,
    rifleNormal_dutyrifle,
    highPressureRifle,
    retroshottie,
    needler,
    particleCannon,
    pioneer,
    fermiflux,
    subRailgun,
    persuader,
    combatRifle,
    photonEqualizer,
    plasmaSling2,
    shardGun_smallfast,
    shardGun_bigSlow,
    rocketExplosion,
    happyPills,
    heavySniper,
    miningDrillDrops,
    panTemporalSkipget,
    slowFieldLoop,
    spiderTrapExplosion,
    stasisField,
    stimpackInjector,
    tauntoBotLoop,
    tntExplosion,
    tntLevel,
    trainingDummy,
    transmutorPiecePulse,
    unimagTurbo,
    vacuumBotLoop,
    airBlastTurretPulse,
    airstrikeRocketWooshing,
    environmentalQuestItem,
    healBotLoop,
    hyperWoundGel,
    genericKill,
    bulbous_death,
    bulbous_walk,
    entropy_summon_mask,
    bulbous_melee_attack,
    drone_hive_open_hatch,
    bulbous_speak_join_us,
    bulbous_suck,
    colossus_jetpack_burst,
    president_sammy_sleeps_loop,
    entropy_cast,
    colossus_footstep,
    blistering_hydroid_head_regenerate,
    blistering_hydroid_death,
    blistering_hydroid_head_smash,
    blistering_hydroid_head_kill,
    colossus_land,
    president_chair_cannon_shot,
    blistering_hydroid_spawn_egg,
    colossus_speak,
    drone_hive_close_hatch,
    drone_hive_tesla_shoot,
    blistering_hydroid_tentacle_throw,
    president_gravity_beam_loop,
    colossus_shield_bullet_hit,
    entropy_death_explosion,
    bulbous_spawn_tumors,
    entropy_glitch_fist,
    colossus_mortar_fire,
    colossus_death,
    bulbous_spawn_tumor_flies,
    colossus_shield_activate,
    drone_hive_tesla_powerup,
    entropy_death_voice,
    colossus_mortar_explode,
    entropy_trubulences_loop,
    colossus_mortar_flying_loop,
    swamp_bloat_explode,
    cyborg_triplehead_scream,
    pacifier_shield_basher_bash,
    cyborg_grabber_smackdown_grab,
    glorious_egg_spawn_parasite,
    cyborg_gancher_chain_throw,
    pacifier_tremor_device_tremor,
    cyborg_death_ball_blinding_flash,
    cyborg_sawyer_saw_stop,
    cyborg_spider_Elite_spawn_spider,
    gangsta_baby_babble_distorted,
    blaster_armpit_fart,
    glorious_boot_licker_lick,
    turtle_bot_close,
    cyborg_decontaminator_gas_hose_loop,
    cyborg_gancher_plasma_fart,
    cyborg_adonis_attack,
    cyborg_gancher_beam_loop,
    cyborg_blaster_trhow_mine,
    desert_native_death,
    forest_native_death,
    cyborg_sawyer_saw_start,
    cyborg_punisher_fisting_loop,
    imperium_tank_death,
    pacifier_shield_small_bash,
    cyborg_grabber_smackdown_impact,
    cyborg_punisher_stun,
    imperium_battle_mech_death,
    cyborg_decontaminator_gas_burst,
    cyborg_sawyer_saw_loop,
    tumor_fly_spawn,
    swamp_bloat_build_up,
    tumor_fly_attachment,
    imperium_tank_idle_loop,
    enemy_melee_short,
    adonis_goo_throw,
    cyborg_gasser_gas_release,
    cyborg_gancher_chain_retrieve,
    cyborg_bomber_drop_bomb,
    enemy_melee_long,
    cyborg_blaster_helicopter_attack_loop,
    glorious_fly_mind_attachment,
    pacifier_simulacrum_transform,
    pacifier_simulacrum_death,
    loot_donkey_giggle,
    pacifier_tremor_device_death,
    loot_donkey_teleport,
    alarm_bot_alarm_loop,
    loot_donkey_teleport_casting,
    turtle_bot_open,
    adonis_goo_impact,
    crate_destroy,
    urn_destroy,
    glorious_chest_open_short,
    baydar_chest_open,
    glorious_chest_open_long,
    melee_swing_fast,
    melee_swing_medium,
    melee_swing_slow,
    melee_impact_piercing,
    melee_impact_blunt,
    melee_impact_slashing,
    melee_metal_impact_piercing,
    melee_metal_impact_blunt,
    melee_metal_impact_slashing,
    exploMine,
    bark_spirit_throw_barknid,
    mindflyer_bubble_death,
    wasp_fire_bomb_explosion,
    caterpillar_dive_up,
    bulging_host_attack,
    mindflyer_attack,
    mindflyer_bubble_spawn,
    wasp_fire_bomb_drop,
    barknid_death,
    glorious_generic_death,
    barknid_attack,
    trychfilian_generic_death,
    bulging_host_spawn_parasite,
    smoke_fly_explosion,
    caterpillar_dive_down,
    baydar_chest_open2,
    cyborg_chest_open,
    cyborg_small_wall_hatch,
    orbital_beam_loop,
    mine_chest_open,
    baydar_chest_close,
    glitch_fist_explosion,
    dreamShroom_spores,
    pacifier_stomp_bot_stomp,
    entropy_shout,
    president_shout,
    president_chair_breakdown,
    enzymatic_blossom_death,
    enzymatic_blossom_heal,
    president_death,
    president_rip_shirt,
    gnawer_gnaw_loop,
    gnawer_jump,
    gloriou_wall_worm_vomit,
    faceless_mutator_tumor_beam_loop,
    faceless_mutator_black_beam_loop,
    watcher_mind_control,
    entropy_mark_spawn,
    warhead_large,
    warhead_small,
    speech,
    bremmstrahlungProc,
    engi_deploy_turret,
    engi_deploy_bot,
    colossus_cannon_buildup,
    president_aoe_life_drain_release,
    president_aoe_life_drain_loop,
    president_teleport,
    arbiter_death,
    arbiter_spawn_worm,
    arbiter_summon_barricade,
    arbiter_melee,
    barricade_death,
    behemoth_attack,
    behemoth_bloodrage,
    behemoth_spit,
    behemoth_attack2,
    behemoth_death,
    blood_banker_drain_health_loop,
    blood_banker_resurrect,
    blood_banker_death,
    cutie_bulbou_teleport,
    cyborg_grabber_roll,
    devourer_devour_loop,
    devourer_tentacle,
    devourer_grab,
    devourer_beam_shot,
    devourer_egg_spawn,
    dune_crawler_spit,
    egg_death,
    egg_spawn_parasite,
    empath_get_angry,
    empath_turn_into_arbiter,
    guru_death,
    guru_summon_dreamshrooms,
    guru_summon_shroomdude,
    guru_heal,
    imperium_b_dismantler_dismantle_mine,
    imperium_sgt_shout,
    imperium_captain_shout,
    muse_battle_song,
    muse_resurrection,
    muse_healing_song,
    ovipositoid_attack,
    nerve_gas_aerosol,
    ovipositoid_lay_eggs_loop,
    pacifier_dude_disruptor_shot,
    pacifier_dude_scintillator_shot,
    pacifier_dude_scintillator_impact,
    pacifier_dude_disruptor_impact,
    shaman_performance,
    radiation_bot_radiate_loop,
    shaman_escape,
    sleepy_sammy_healing_beam,
    symbiotic_monstrosity_zombification_spores,
    symbiotic_monstrosity_aoe_heal,
    symbiotic_monstrosity_attack,
    worm_infested_cyborg_explosion,
    watcher_death2,
    wax_spitter_build_up_loop,
    watcher_beam,
    wax_spitter_spit,
    violator_interruption_beam,
    galactic_profanophone_profanity_loop,
    imperium_politics_music_cheers_loop,
    imperium_politics_event_ending_cheers,
    imperium_politics_event_music_cheers_end,
    cyborg_warhead_destruction,
    glorious_tongue_hatch,

    /// <summary>
    /// reload1, eject1 and the hatch sounds come just before numSounds. A new sound added after
    /// them still falls before the count, but inserting one anywhere renumbers every sound that
    /// follows it.
    /// </summary>
    reload1,
    eject1,
    hatchOpen,
    hatchClose,
    numSounds
    
}

public enum ConnectionFailure {
    timeout,
    oldNetcode,
    newNetcode,
    invalidPassword,
    dataMismatch,
    mismatchingBuild
}
public enum ConnectionType { Connection, ModifyNode }
public enum ConsumableType {
    healthCube,
    reloadCube,
    bioscanner,
    stimpackInjector,
    mine,
    stasisChamber,
    radioactiveShit,
    spiderTrap,
    cooldownReset,
    trainingDummy,
    medkit,
    combatTeleporter,
    droneSwarm,
    airStrike,
    environmentScanner,
    /// <summary>
    /// numTypes is the count of consumables and the bound for per-type arrays. New consumables go
    /// before it.
    /// </summary>
    numTypes
}
public enum CorePacket
{
    //connection management
    ping,//C<->S - Used to maintain heartbeats
    pong,//C<->S - Used to respond to heartbeats
    clientData,
    connectionFailed,
    connectionAccepted,
    playerJoined,
    loadMultiplayerGame,
    logMessage,
    logErrorMessage,
    disconnectPlayer
}
public enum CraftingMaterialType {
    gem1,
    gem2,
}
public enum CursorType
{
  blue,
  green,
  red,
  grey,
  healGreen,
  healGrey,
  disintegrate,
  panLeft,
  PanRight,
  hackGrey,
  hackColor,
  nopeSign,
  hoverFriendly,
  hoverHostile,
  hoverNeutral,
  panUp,
  panDown,
  tractorBeam,
  tractorBeamGrey,
  empty
}
public enum DamageSource {
    areaWeapon,
    energyWeapon,
    bullet,
    crit,
    explosion,
    hammer,
    sword,
    axe,
    meleeWeapon,
    rangedWeapon,
    radiationDamage,
    fireDamage,
    physicalDamage,
    corrosiveDamage,
    /// <summary>
    /// numDamageSources is the count of real sources and can serve as an array length. Any new
    /// source belongs before it.
    /// </summary>
    numDamageSources
}
[System.Serializable]
public struct DamageSourceMultiplierContainer {
    public DamageSource damageSource;
    public float amount;
}
public enum DamageType {
    physical,
    fire,
    corrosion,
    /// <summary>
    /// numTypes counts the four damage kinds and is not itself a damage type.
    /// </summary>
    radiation,
    numTypes
}
//just for debugging purposes
public enum DebugPacket {
    mapSeedList,
    playerOutOfSync,
}
public enum DecalSprite { grenadeDecal, bloodDecal, meatyDecal, squishyDecal, squishyDecalSmall }
public enum DialogueClass {
    /// <summary>
    /// invalid is -1 so that numTypes counts only the real dialogue classes, starting from crew =
    /// 0.
    /// </summary>
    invalid=-1,
    crew,		//humans or human influenced bots
    cyborg,		//cyborg drones and zealots
    drone,		//bumblers, etc - or rather, creatures, not bots
    snowNative,	//they use a different language system and need their own group
    desertNative,
    forestNative,
    npc,		//oddities like the hero of tython - won't be used unless you want a special npc that doesn't use other standard types
    imperium,	//use imperium terms
    imperium_elite,
    pacifier,	//use pacifier terms
    pacifier_elite,
    zombie,		//confusing, moaning, incomprehensible eldritch nonsense
    trychifilian,//smarter than native, but still using a different language construct so it needs its own group
    trychifilian_elite,
    glorious,	//the bugs, termites, and spidery things - they're polite and old fashioned
    glorious_elite,
    critter,	//ultra-stupid, squeaking or squawking or just attacking at all times and not saying anything else
    mercenary,	//crew like, but pirate or raider rather than the earth military and civilians
    primordial,//large space monsters
    merc_baby,	//tiny pirates that bark at you in the style of hostile natives
    common,	//used for the 2 common characters, as well as random TPs . When requesting these dialogue classes, that isn't taken as an error, it just works.

    numTypes
}
//used to determine the difficulty setting of a galaxy, map, metagame event, and so on
public enum Difficulty { normal, hard, any, numDifficulties=2 }

public enum DisconnectReason
{
  disconnected,
  left,
  kicked,
  banned,
}

public enum DistressType { none, fuel, matter }
public enum Edge { Smooth, Sharp }
public enum EffectType { bulletSpark}
public enum EnemyEncounterGroup {
    /// <summary>
    /// invalid is -1, which keeps forestNative at 0 and numGroups equal to the count of real
    /// groups.
    /// </summary>
    invalid=-1,
    forestNative,
    snowNative,
    desertNative,
    cyborg,
    pacifier,
    imperium,
    imperiumAndPacifier,
    glorious,
    trychfilian,

    numGroups
}
public enum EnemyQuality {
    normal,
    elite,
    boss
}
public enum EnemyShipTypes{
    /// <summary>
    /// no_enemy_ship is 0, so the numbered ships are 1 to 14 and num_ships is 15. An array indexed
    /// by this enum needs 15 slots, including the empty one.
    /// </summary>
    no_enemy_ship,

    enemy_ship1,
    enemy_ship2,
    enemy_ship3,
    enemy_ship4,
    enemy_ship5,
    enemy_ship6,
    enemy_ship7,
    enemy_ship8,
    enemy_ship9,
    enemy_ship10,
    enemy_ship11,
    enemy_ship12,
    enemy_ship13,
    enemy_ship14,

    num_ships
}
public enum EnemySkill {
    none,
    /// <summary>
    /// These members have explicit values starting at 165, while none stays 0. Stored or sent
    /// numbers map to these values directly, so an existing value must not be changed. A new skill
    /// should take a new number rather than shift the others.
    /// </summary>
    missileVolley=165,
    droneHive=166,
    push=167,
    pull=168,
    teleportation=169,
    radioactive=170,
    stasisField=171,
    turretEngineer=172,
    absorbShield=173,
    pulsating=174,
    scary=175
}

public enum EnemySpawnMethod { health, time }
/// <summary>
/// The values are bit flags with deliberate gaps: bits 5 to 10 and 19 to 20 are unused. A new flag
/// must take a free bit that no member already uses. Combined values such as walk|attack are 1|4 =
/// 5.
/// </summary>
[System.Flags] public enum EntityAnimation {
    walk = 1<<0,
    death = 1<<1,
    attack = 1<<2,
    specialAttack = 1<<3,
    walkBackwards = 1<<4,

    /// <summary>
    /// specialAction1 starts at bit 11, so its value is 2048, not 32.
    /// </summary>
    specialAction1 = 1<<11,
    specialAction2 = 1<<12,
    specialAction3 = 1<<13,
    specialAction4 = 1<<14,
    specialAction5 = 1<<15,
    specialAction6 = 1<<16,
    specialAction7 = 1<<17,
    specialAction8 = 1<<18,

    /// <summary>
    /// specialState1 starts at bit 21, so its value is 2097152.
    /// </summary>
    specialState1 = 1<<21,
    specialState2 = 1<<22,
    specialState3 = 1<<23
}
public enum EntityGender { male, female, somethingElse }
/// <summary>
/// This is the entity message code set. The #region markers are only for grouping and do not affect
/// values, so every member, including those inside regions, shares one running ordinal sequence.
/// Inserting anywhere shifts all later codes, and every player must run the same ordering.
/// </summary>
public enum EntitySyncPacket {
    worldSnapshot,
    worldSnapshotAck,

    fullSync,
    minSync,

    #region timewarping for special meta weapons
    fireWeaponImmediately,
    processBulletRicochet,
    ambushRicochetChain,
    #endregion

    #region entity activities
    #region stats
    targetChange,	//note: this one is one-way
    healthChange,	//note: one-way, doesn't call applyHealth
    /// <summary>
    /// Unlike healthChange, damage also runs applyHealth on the receiving side, so it must not be
    /// followed by a separate health change.
    /// </summary>
    damage,			//important: ALSO calls applyHealth at the other end of it
    death,			//calls applyDeath, has metadata deciding whether drop lootTable
    incapacitated,
    secondWind,
    dissolve,		//calls DissolveTo()
    sayLine,		//basically just executes a soundbyte and pops up a dialogue bubble - use for flirting or screaming or whatever
    /// <summary>
    /// This is sent only from the server; it has no effect on non-character entities.
    /// </summary>
    gainExperience,		//one-way, must be server-initiated, only works on characters - calls applyExperience
    gainLevel,		//one-way, must be server-initiated, only works on characters - calls applyLevel
    #endregion
    #region status effects
    addStatusEffect, //one-way, calls the equivalent addStatusEffect function
    removeStatusEffect, //one-way, calls the equivalent removeStatusEffect function
    /// <summary>
    /// Both sides exchange this message, and on success it leads to removeStatusEffect. It should
    /// not be sent alongside an explicit removal.
    /// </summary>
    removeStatusEffectByClicking, //reciprocated because targets are hard, automatically triggers removeStatusEffect if it succeeds
    #endregion
    #region positioning and combat flags
    setPosition,
    combatRevive,
    toggleStealth,
    teleport,
    dummyHit,
    #endregion
    #endregion
    #region modifier protocols
    modifierActionProc,		//allows receiver to replicate modifier actions at relevant trigger conditions
    #endregion
    #region tools
    startUsingTool,
    startUsingToolOnTarget,
    stopUsingTool,
    startToolWarmup,
    useTool,
    setToolTarget,
    setToolTargetPosition,
    setToolMode,
    #endregion
    #region abilities
    requestUseAbility,
    abilityUseFailed,
    activateHacking,
    activatePainSuppression,
    activateTractorBeam,
    activateEMP,
    activateSmokeBomb,
    activateTranquilizerDart,
    activateGrenadeDoorOpen,
    activateAssaultFrameDoorOpen,
    activateAssaultFrameEnemyCharge,
    activateOrbitalBeam,
    fireOrbitalBeam,
    #endregion
    #region consumables
    useConsumable,
    usePlaceableConsumable,
    #endregion
    #region spawning
    spawnEnemy,
    spawnDrone,
    spawnTurret,
    #endregion
    #region janky entity transference
    transferEntityEventID,
    #endregion
    #region control buttons
    selectCharacters,
    setLeader,
    moveToPosition,
    moveToControl,
    moveToNPC,
    moveToPlatform,
    attackTarget,
    attackObject,
    requestFormation,
    setFormation,
    requestEntityMovementFlag,
    setEntityMovementFlag,
    toggleSprint,
    formLinkWithEntity,
    disconnectLink,
    #endregion
    #region easter egg stuff
    mutate,
    deactivate,
    activate,
    attachEntity,
    detachEntity,
    attachToPosition,
    detachFromPosition,
    #endregion
    #region Boss Sea star
    destroyGooEffect,
    #endregion

    //Meta gameplay mini games
    damageMeterUpdate
}

public enum EnvironmentalEffectType {
    gasChamber,
    plasmaFurnace,
    /// <summary>
    /// numEffects is the count of effect kinds, not an effect itself.
    /// </summary>
    numEffects
}
public enum ExplosionDamageSpot { center, feet, head }
public enum ExplosionType {
    /// <summary>
    /// none is -1, so explosion1 is 0 and numTypes is the number of real explosions. none has to be
    /// rejected before indexing.
    /// </summary>
    none = -1,
    explosion1,
    explosion2,
    explosion3,
    explosion4,
    explosion5,
    explosionCorrosive,
    explosionBlue,
    explosionPlasma,
    explosionGreen,
    explosionGreenSmaller,
    explosionLol1,
    explosionLol2,
    explosionLol3,
    explosionLol4,
    explosionLol5,
    explosionLol6,
    explosionLol7,
    explosionLol8,
    explosionLol9,
    explosionLol10,
    explosionLol11,
    explosionGround1,
    explosionGround2,
    explosionGround3,
    explosionGround4,
    explosionForestEnemy,
    explosionDesertCrap,
    cardboard,
    overloadExplosion1,
    overloadExplosion2,
    overloadExplosion3,
    deadlyMassExplosion,
    greanadeExplosion,
    colossusLanding,
    explosion002,
    spiderTrapExplosion,
    mortarExplosion,
    mineExplosion,
    squishyExplosion,
    squishyExplosionSmall1,
    squishyExplosionSmall2,
    spiderExplosion,
    disruptorExplosion,
    scintillatorExplotion,

    numTypes
}
public enum Faction {
    none,
    player,
    cyborg,
    imperium,
    pacifier,
    glorious,
    trychfilian,
    primordial,

    /// <summary>
    /// numFactions includes none (0), so it exceeds the number of real factions by one.
    /// </summary>
    numFactions
}

[System.Serializable]
public struct FirstEncounter
{
    public string eventTable;
    public string secondaryEventTable;
    public int distanceFromStartRoom;
    public EnemyEncounterGroup encounteredGroup;
    public OutsideZoneType[] zoneType;
    public InsideRoomType[] roomType; 

}
public enum Formation {
    none,
    line1,
    line2,
    line3,
    dart,
	triangle,
    /// <summary>
    /// The formation count includes none (0).
    /// </summary>
    numFormations
}
public enum GalaxyMapGridTile { noPlanet, planet1, planet2, planet3, planet4, planet5, planet6, noPlanet2}

public enum GameEntityStat {
    agility,
    armor,
    bulletLeech,
    clipSize,
    corrDmg,
    corrRes,
    critChance,
    dodgeChance,
    fireDmg,
    fireRate,
    fireRes,
    healthLeech,
    hitRating,
    intelligence,
    maxDmg,
    meleeMaxDmg,
    meleeMinDmg,
    minDmg,
    moral,
    movementSpeed,
    radDmg,
    radRes,
    range,  
    reloadTime,
    speed,
    stamina,
    strength,
    willpower,
    totalMaxHealth
}
/// <summary>
/// Each real type is a single bit from 1&lt;&lt;0 to 1&lt;&lt;12, so types can be OR-ed together.
/// For example enemy|boss is 2|256 = 258. A new type needs an unused bit, and the aliases above
/// must be kept in step with it.
/// </summary>
public enum GameEntityType {
    none=0,
    /// <summary>
    /// humanoid is an alias with the same value as crewMember (1). C# lets a member refer to one
    /// declared later, so testing for humanoid is exactly testing the crewMember bit.
    /// </summary>
    humanoid=crewMember,

    crewMember=1<<0,
    enemy=1<<1,
    drone=1<<2,
    turret=1<<3,
    /// <summary>
    /// mechanical combines three bits, drone (4), turret (8) and robot (16), into 28. It is a mask,
    /// so test it with (type &amp; mechanical) != 0 rather than ==, because no single entity type
    /// equals 28.
    /// </summary>
    mechanical=drone|turret|robot,
    robot=1<<4,
    npc=1<<5,
    merger=1<<6,
    shipDude=1<<7,
    boss=1<<8,
    lootHoarder=1<<9,
    subEntity = 1<<10,
    decoy = 1<<11,
    dummy = 1<<12,
    seeker = 1<<13,
    AcidSlug = 1<<14,
    flyingKamikaze = 1<<15,
    BlackHole = 1<<16,
    crystalTarget = 1<<17,
    largeEnemyTypeTags = 1<<18

}
/// <summary>
/// This is the session and game-state message code set. It follows the same ordinal rule: append
/// new members and never reorder them, or hosts and clients will decode each other's messages as
/// different actions.
/// </summary>
public enum GameStatePacket {
		gameStateData,

		requestTeamList,	//sent to host by either party to request a teamlist packet
		teamList,			//team list RPC, sent whenever a player joins or leaves - sends out teamLists to everyone, redundant yes but whatever

		selectMapTarget,	//conductor/host sending out the next mapType/gameType to load
		loadMapTarget,		//sends specific menu or map level to load and loads it
		mapLoadReady,		//sent to conductor/host to confirm level is loaded

		metaGameLoadReady,	//sent to conductor/host (if they send this back up a daisy chain, they don't have to keep sending it back, because all onquestion complete scenarios are covered)
		readyToBeTeleported,//sent to conductor/host to confirm player is ready for landing to complete

		startGame,			//sent by conductor/host to start the loaded game

		technologyTreeList,	//for a player to request an up to date team's tech trees
		technologyTree,		//for players to share new team technologies between each other and the host

		readyForCombat,		//doubles as a pickup-request
		readyForCombatAcknowledged,//marks the player as properly picked up

		perPlayerLandingPartyLists, //host -> client: tells all players what characters they have in a party and how the remaining unassigned characters are distributed, before teleporting

		//gameType Data
		gameDifficulty,		//client sends this to host to request you match difficulty, host sends to all clients to instruct everyone to match difficulty
		gameASSLevel,

		//New Game+
		startLoadingNewGamePlus,
		newGamePlus,				//starts a new game+

		//marketplace
		buyMarketItem,			//sent by players to host to buy items, in the format <itemIndex>
		hireCharacter,			//sent by players to host to hire characters, in the format <characterIndex>
		refreshMarketStock,		//sent by players to host to refresh the stock, with a charge equal to the new game cost

		buyShip,				//sent by players to host to buy shp, in a format defined later

		updateFuelAmount,		//sent by players to host to update the team fuel amount when running a ship-based game
		sendFuel,				//sent by host to player to notify them fuel was sent in the next stage

		landingPartyList,//host to client - tells the player the landing party members
		requestAddLandingPartyMember,//client->host, tells the host "I really want that one"
		landingPartyMemberRequestAccepted,//host->client, tells a client the thing they requested has been granted
		addLandingPartyMember,//host->all, tells all clients to add a new landing party member
        /// <summary>
        /// At most 7 statistics are carried per message, so larger updates have to be split.
        /// </summary>
        updateLandingPartyMember, //host->all, sends up to 7 individual global entity statistics for a landing party member of a player

        removeLandingPartyMember,//client->host, tells the host "I don't want that one anymore", also host->client, "this didn't work because you didn't ask for one first"

		requestTeleport,//mostly for character select, the player tells the host at character select that they want to get teleported in
		teleportCancel,//sent to revoke landing, used to stop transportation and destroy characters during transport animations
		teleportToShip,
		teleportFailure,
        teleportFailureItemLoss,

		reputationTable,	//send all reputations
		reputationTableChanged,	//change a specific entry in the reputation table

		voteDialogueOption,		//client-server, tells the server "I'm pressing this dialogue button, I think we all need to match the unpredictable impulsive choices of this outrageous asshole (or we are unanimous)"
		selectDialogueOptionByVote,	//server-client, tells the client to sync by selecting a dialogue option, typically called when unanimous is reached
		continueConversation,			//client-client, tells the clients they stopped reading and we need to show continue buttons
		voteToProceed,		//(continueConversation only) client->server, server->client, tells people VTP if they don't want to read all dialogueText, and will check against max survived text
		dialogueModeChanged, //server-client, tells the client to change modes, typically called when there is an early break, ie someone pushed pause, or a dialog state was terminated early
		dialogueVotingRightsRevoked, //server->client, removes vote ability from the client, loses UI and can't do things until next mode

		objectSayLine,//server->clients, tells all a particular object sends some text, which is centered on the object's position
		rewardsChosen,//sent by potential-conductors to confirm they're the conductor, this is done by any eligible player choosing any menu thing, XP, and gaining a level/spending it
		eventRewardsChosen,//sent by event-winers to potential conductors to confirm the conductors
		toggleDistressSignal,//sent by players to specify (or request) the distress signal (can request via list, then explicitly set)
		ignoreDistressEvent,//sent by any player to make the game ignore/reject the current distress signal and go to the following destination
		acceptDistressEvent,//sent by the menu conductor to choose a distress event, or a destination if there is no distress event
		resolveDistress,	//sent by the conductor to resolve any distress event, scrapping it and going to the destination.
		distressInProgress,	//sent by potential-conductors to the host to commit to doing the distress event
		setDistressType, //sent by the host to specify the type of distress signal, the only client-readable part of the event (challenge modes?)

		/// <summary>
		/// The first field packs the type above bit 6 and the map position in the low six bits, for
		/// example type 2 at position 5 gives 2&lt;&lt;6|5 = 133. The position must therefore fit
		/// in 0 to 63.
		/// </summary>
		shipData,//sent by host->client, type<<6|mapPosition|byte[] subShipPos |fuel[3], to specify the state of a single nav point on the map


		startQuestionAnswers,		//sent by proposer to host when accepting the proposal

        updateTeamColor, //sent by players to host, and host to clients, to tell everyone what team color a team is supposed to be; is also part of the first gamestate packet

		gainedRPChange,			//sent by clients to host, then host sends to everyone else when they gain and change expertise RP (this ensures that the host team is the one who sets it up, and all others are cluelessly captive)

		//trading
		requestTrade,			//sent by host/client to set-up trades (also to kill trades too)
		beginTrade,				//sent by host/client to initiate trade, or confirm the possibility of the trade
		endTrade,				//end the trade connection, ending trade for BOTH clients
		addTradeItem,			//add an item to the trade list
		moveTradeItem,			//move an item from one trade list to another, even if it's on your side
		removeTradeItem,		//remove an item from the trade list
		modifyTradeCredits,		//modify the amount of currency being traded
		/// <summary>
		/// Two ready messages are needed, one from each side, before acceptance opens.
		/// </summary>
		readyForTrade,			//when this reaches 2, tell everyone to switch to trade acceptance
		/// <summary>
		/// The trade completes only when both players have accepted it.
		/// </summary>
		completeTrade,			//mark a player as having accepted the trade, and if both accept, complete it
		canAcceptTrade,			//mark the trade as acceptable or not
		hasEnoughInventorySpace,		//asking if the other user has enough inventory space

		//start and finish credits
		startCredits,			//sent to client to start the credit sequence and display it
		finishCredits,			//sent to client (or host) to end the credit sequence once a voteToProceed is called

        hotspotScanned, //client->host, asks the host to register that a specific hotspot is scanned. This persists, and is sent to new players who join after the hotspot was scanned.

        //Project Fuel + Phase 2
        modifyTradeMatter, //also used for purchasing upgrades, as this increase/decreases matter in the trade
        modifyTradeFuel, //also used for purchasing upgrades, as this increase/decreases matter in the trade
	}
