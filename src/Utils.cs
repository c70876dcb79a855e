/*
 * Static helpers shared across the game: random display text (character, ship and bounty names,
 * flavour words, last words), a factory that turns numeric behaviour ids into AI task objects, 2D
 * geometry and number-mapping math, string and enum parsing, struct-to-byte marshalling, A* grid
 * graph edits and NGUI widget tweaks. The static state is the name data, the lazily built name
 * lists guarded by two flags, and a seed stack that BeginRandom pushes and EndRandom pops so a
 * seeded run of UnityEngine.Random can be bracketed. FlipCoin, GeterateRandomName and
 * DivideIntRandomly draw from UnityEngine.Random, so the order of draws matters whenever a caller
 * seeds the generator for repeatable results. The enemy-group helpers map group names to zone and
 * room types and back, and GetRandomPrimaryModelGroup builds on that mapping.
 */
using UnityEngine;
using System.Collections;
using Extensions;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
	
/// <summary>
/// Nothing in this class locks, so the lazily built lists and the seed stack are only consistent
/// when used from one thread at a time.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Set only at the end of InitializeShipNameLists; GetRandomShipName checks it so the three
    /// ship lists are built once, on first use.
    /// </summary>
    private static bool shipNameListsInitialized = false;
    /// <summary>
    /// Ship-name parts, null until the first GetRandomShipName call builds them; some entries
    /// appear twice in a list.
    /// </summary>
    private static List<string> AnimalNames;
    private static List<string> Adjectives;
    private static List<string> Suffixes;

    /// <summary>
    /// Same build-once flag for the bounty lists; InitializeBountyNameLists is public, and calling
    /// it again replaces the lists with new ones of the same contents.
    /// </summary>
    private static bool bountyNameListsInitialized = false;
    /// <summary>
    /// Bounty-name parts, null until built; GetRandomBountyName always uses a first name and adds a
    /// prefix and a last name on separate coin flips.
    /// </summary>
    private static List<string> BountyPrefixes;
    private static List<string> BountyFirstNames;
    private static List<string> BountyLastNames;
    private static List<string> BountySuffixes;

	/// <summary>
	/// First half of GeterateRandomName's output; entries may hold spaces or quote marks and are
	/// used verbatim, so a full name can run to several words.
	/// </summary>
	public static string[] foreNames = new []
	{
		"Some",
		"Random",
		"Weird",
		"Gandalf",
		"Harold",
		"Vincent",
		"Bob",
		"Reynold",
		"Eric",
		"Fabio",
		"Adonis",
		"Fantastic Superdude",
		"Uber-Jim",
		"Janne",
		"Harald",
		"Frank \"Fartopsy\"",
		"Knikke",
		"Butthurt",
		"Lolsaurus",
		"Disco",
		"Phallic",
		"Gurgle",
		"Sniffpuddle",
		"Thazguddle",
		"Whizzpazzle",
		"Garp",
		"Roflzizzle",
		"Gutrip",
		"Rectamanda",
		"Lovebear",
		"Brainvomit",
		"Peanut",
		"Viral",
		"Pink",
		"Your Mom",
		"Yog-hurt",
		"Danny",
		"Bambi",
		"Giggli",
		"Rusina",
		"Zarquon",
		"Fergor",
		"Jesus",
		"Alf",
		"Yornudyo",
		"Ben",
		"Arfaus",
		"Zargnib",
		"Esazoc",
		"Daznyogip",
        "Banana",
        "Dr. Otto",
		"Ruma-Ruba",
		"Nadi",
		"A-Thurneq"
	};
	
	/// <summary>
	/// Second half of GeterateRandomName's output; its index is drawn separately from the fore
	/// name's, so any fore name can pair with any surname.
	/// </summary>
	public static string[] surNames = new []
	{
		"Guy",
		"Person",
		"Dude",
		"Randomer",
		"Character",
		"Tetris",
		"Harkonnen",
		"Kirk",
		"Earthrunner",
		"Lazyass",
		"Porkka",
		"Uganda",
		"Nikander",
		"Turnip",
		"Sniffer",
		"the Trollface",
		"Assburger",
		"Eggturf",
		"Fartgiggler",
		"Bublee",
		"Tinkerfancy",
		"Garglington",
		"the Sugardaddy",
		"Zigglezaggle",
		"Phantomgas",
		"Irrationalizer",
		"Zargler",
		"Jazzsnaggle",
		"Orgasmazoras",
		"Houdini",
		"Tesla",
		"Grizzlychest",
		"Fingeroos",
		"Gag-o-matic",
		"...also: marmelade",
		"Testoman",
		"Rastamon",
		"from the Block",
		"the Almighty",
		"HEYOOO!",
		"Afterthought",
		"Whitechest",
		"Flatulante",
		"Lootmeister",
		"von Tottenberg",
		"Korbela",
		"Gaz",
		"Tharadurn",
		"Eruofos",
		"Toposz",
		"Daraster",
		"Laurents",
		"Vanadinar"
	};

    /// <summary>
    /// Saved UnityEngine.Random seeds: BeginRandom pushes, EndRandom pops. Calls must nest in
    /// matched pairs, because an EndRandom with nothing pushed makes Stack.Pop throw
    /// InvalidOperationException.
    /// </summary>
    private static Stack<int> seedStack = new Stack<int>();
	
	/// <summary>
	/// Picks one entry from each array independently; the int overload of Random.Range excludes its
	/// maximum, so Length is a valid upper bound and every index can come up. Each call uses two
	/// draws from the shared generator.
	/// </summary>
	public static string GeterateRandomName()
	{
		int foreNum = UnityEngine.Random.Range(0, foreNames.Length);
		int surNum = UnityEngine.Random.Range(0, surNames.Length);
		
		return foreNames[foreNum] + " " + surNames[surNum];
	}

    public static void SetButtonDefaultColour(UIButton button, Color color)
    {
        if (button == null) return;
        button.defaultColor = color;

        // Toggling enabled runs the component's OnDisable and OnEnable back to back within this
        // call (Unity does so only while its GameObject is active), letting the button redo its
        // enable-time setup after the new default colour is stored.
        button.enabled = false;
        button.enabled = true;
    }

    /// <summary>
    /// Wraps radians into [0, 2π] in whole-turn steps; exactly 2π is kept, since only values above
    /// it are reduced. Example: 7 becomes 7 − 6.283 = 0.717, and −1 becomes 5.283. Each loop pass
    /// removes one turn, so the work grows with how many turns the input lies away.
    /// </summary>
    public static float WrapAngle(float angle)
    {
        while (angle > 2*Mathf.PI)
            angle -= 2 * Mathf.PI;
        while (angle < 0)
            angle += 2 * Mathf.PI;

        return angle;
    }
	
	/// <summary>
	/// Same wrapping in degrees, into [0, 360]: 370 gives 10, −90 gives 270, and 360 stays 360.
	/// </summary>
	public static float WrapAngleDegrees(float angle)
    {
        while (angle > 2*180)
            angle -= 2 * 180;
        while (angle < 0)
            angle += 2 * 180;

        return angle;
    }	

    /// <summary>
    /// Builds the behaviour task for a numeric id (a task class constant). Unknown ids are
    /// logged and return null, so callers must check for null.
    /// </summary>
    public static EntityAITask CreateAITask(int taskID, EntityAI ai)
    {
        // The id constants from AITask, GameEntityAITask, MedicAITask and the other task classes
        // all share this one switch, so C# requires every one of them to be a distinct value; a
        // new constant that collides with another class's id will not compile here.
        switch (taskID)
        {
            // Most cases pass only the AI; the idle task is always created with 0 as its second
            // argument.
            case AITask.idle:
                return new EntityAITask_Idle(ai, 0);
            case AITask.processAttack:
                return new EntityAITask_ProcessAttack(ai);
            case AITask.standGround:
                return new EntityAITask_StandGround(ai);
            case AITask.reloadWeapons:
                return new EntityAITask_ReloadWeapons(ai);
            case AITask.hover:
                return new EntityAITask_Hover(ai);
            case AITask.doNothing:
                return new EntityAITask_DoNothing(ai);
            
            // Formation keeping is created with the fixed arguments 0f and 0.075f, so every task
            // built from this id uses those same values.
            case GameEntityAITask.stayInFormation:
                return new GameEntityAITask_StayInFormation(ai, 0f, 0.075f);

            case AITask.panic:
                return new EntityAITask_Panic(ai);

            case GameEntityAITask.useGenericTool:
                return new GameEntityAITask_UseGenericTool(ai);

            case MedicAITask.heal:
                return new MedicAITask_Heal(ai);
            case MedicAITask.aoeHeal:
                return new MedicAITask_AoeHeal(ai);
            case MedicAITask.defib:
                return new MedicAITask_Defib(ai);
            case MedicAITask.defibHeal:
                return new MedicAITask_DefibHeal(ai);
            case MedicAITask.happyPills:
                return new MedicAITask_HappyPills(ai);
            case MedicAITask.tissueRepair:
                return new MedicAITask_TissueRepair(ai);
            case MedicAITask.aoeDefib:
                return new MedicAITask_AoeDefib(ai);

            case MarineAITask.throwGrenades:
                return new MarineAITask_ThrowGrenades(ai);
            case MarineAITask.useHasteField:
                return new MarineAITask_UseHasteField(ai);
            case MarineAITask.useAutomaticReloader:
                return new MarineAITask_UseHAutomaticReloader(ai);
            case MarineAITask.useAerosol:
                return new MarineAITask_UseAerosol(ai);

            case VanguardAITask.useAssaultFrame:
                return new VanguardAITask_UseAssaultFrame(ai);
            case VanguardAITask.castShield:
                return new VanguardAITask_CastShield(ai);
            case VanguardAITask.personalShieldCharge:
                return new VanguardAITask_PersonalShieldCharge(ai);
            case VanguardAITask.useProfanophone:
                return new VanguardAITask_UseProfanophone(ai);

            case SniperAITask.holoProjector:
                return new SniperAITask_UseHoloProjector(ai);
            case SniperAITask.stayBehindAmpField:
                return new SniperAITask_StayBehindAmpField(ai);

            case HackerAITask.jamWeapon:
                return new HackerAITask_JamWeapon(ai);
            case HackerAITask.launchDrones:
                return new HackerAITask_LaunchDrones(ai);
            case HackerAITask.jetpackJamWeapons:
                return new HackerAITask_JetpackJamWeapons(ai);
            case HackerAITask.jetpackSpawnBot:
                return new HackerAITask_JetpackSpawnBot(ai);
            case HackerAITask.jetpackSpawnTurret:
                return new HackerAITask_JetpackSpawnTurret(ai);

            case DroneAITask.followOwner:
                return new DroneAITask_FollowOwner(ai);
            case DroneAITask.droneAttack:
                return new DroneAITask_Attack(ai);
            case DroneAITask.droneGuard:
                return new DroneAITask_Guard(ai);
            case DroneAITask.healFriendly:
                return new DroneAITask_HealFriendly(ai);
            case DroneAITask.cleanToilet:
                return new DroneAITask_CleanToilet(ai);
            case DroneAITask.carryEntity:
                return new DroneAITask_CarryEntity(ai);
            case DroneAITask.dronePatrolShip:
                return new DroneAITask_PatrolShip(ai);
            case DroneAITask.playerDroneAttack:
                return new DroneAITask_PlayerDroneAttack(ai);

            case TurretAITask.turretIdle:
                return new TurretAITask_Idle(ai);
            case TurretAITask.turretAttack:
                return new TurretAITask_Attack(ai);
            case TurretAITask.turretAttackAir:
                return new TurretAITask_AttackAir(ai);

            case EnemyAITask.patrol:
                // Patrol starts in the entity's current room; the as-cast yields null when
                // ai.entity is not an Entity, and reading currentRoom then throws
                // NullReferenceException, so this id needs an Entity.
                return new EnemyAITask_Patrol(ai, (ai.entity as Entity).currentRoom);
            case EnemyAITask.wander:
                return new EnemyAITask_Wander(ai);
            case EnemyAITask.taunt:
                return new EnemyAITask_Taunt(ai);
            case EnemyAITask.dropBombs:
                return new EnemyAITask_DropBombs(ai);
            case EnemyAITask.healAllies:
                return new EnemyAITask_HealAllies(ai);
            case EnemyAITask.reviveAllies:
                return new EnemyAITask_ReviveAllies(ai);
            case EnemyAITask.tissueRepairAllies:
                return new EnemyAITask_TissueRepair(ai);
            case EnemyAITask.interruptTools:
                return new EnemyAITask_InterruptToolUsage(ai);
            case EnemyAITask.equipStealth:
                return new EnemyAITask_EquipStealthDevice(ai);
            case EnemyAITask.suicideAttack:
                return new EnemyAITask_SuicideAttack(ai);
            case EnemyAITask.mimicTarget:
                return new EnemyAITask_MimicTargetEntity(ai);
            case EnemyAITask.castScintillatorFragments:
                return new EnemyAITask_CastScintillatorFragments(ai);
            case EnemyAITask.castDisruptorShards:
                return new EnemyAITask_CastDisruptorShards(ai);
            case EnemyAITask.overrideDrones:
                return new EnemyAITask_OverrideDrones(ai);
            case EnemyAITask.stomp:
                return new EnemyAITask_Stomp(ai);
            case EnemyAITask.jump:
                return new EnemyAITask_Jump(ai);
            case EnemyAITask.useShieldToBlock:
                return new EnemyAITask_UseShieldToBlock(ai);
            case EnemyAITask.cloneLooks:
                // Built with null as its second argument, so whatever that argument feeds is left
                // empty when the task comes from this factory.
                return new EnemyAITask_CloneLooks(ai, null);
            case EnemyAITask.jumpStomp:
                return new EnemyAITask_JumpStomp(ai);
			case EnemyAITask.flyCasually:
				return new EnemyAITask_FlyCasually(ai);
            case EnemyAITask.tumorAttach:
                return new EnemyAITask_TumorAttach(ai);
            case EnemyAITask.mergeWithOthers:
                return new EnemyAITask_MergeWithOthers(ai);
            case EnemyAITask.spitShit:
                return new EnemyAITask_SpitShit(ai);
            case EnemyAITask.crawlAround:
                return new EnemyAITask_CrawlAround(ai);
            case EnemyAITask.parasiteFindTarget:
                return new EnemyAITask_ParasiteFindTarget(ai);
            case EnemyAITask.flyAndSpit:
                return new EnemyAITask_FlyAndSpit(ai);
            case EnemyAITask.vomitShit:
                return new EnemyAITask_VomitShit(ai);
            case EnemyAITask.mutate:
                return new EnemyAITask_Mutate(ai);
            case EnemyAITask.findHealthLinkTarget:
                return new EnemyAITask_FindHealthLinkTarget(ai);
            case EnemyAITask.findTumorLinkTarget:
                return new EnemyAITask_FindTumorLinkTarget(ai);
            case EnemyAITask.layEggs:
                return new EnemyAITask_LayEggs(ai);
            case EnemyAITask.spawnTumors:
                return new EnemyAITask_SpawnTumors(ai);
            case EnemyAITask.behemothSpit:
                return new EnemyAITask_BehemothSpit(ai);
            case EnemyAITask.triggerBloodLust:
                return new EnemyAITask_TriggerBloodLust(ai);
            case EnemyAITask.glowCoreFragment:
                return new EnemyAITask_GlowCoreFragment(ai);
            case EnemyAITask.staticAoeHeal:
                return new EnemyAITask_StaticAoeHeal(ai);
            case EnemyAITask.zombifyPeople:
                return new EnemyAITask_ZombifyPeople(ai);
            case EnemyAITask.spawnLullabySpores:
                return new EnemyAITask_SpawnLullabySpores(ai);
            case EnemyAITask.mindflayerCastShit:
                return new EnemyAITask_MindflayerCastShit(ai);
            case EnemyAITask.suicideBomber:
                return new EnemyAITask_SuicideBomber(ai);
            case EnemyAITask.alertEnemies:
                return new EnemyAITask_AlertEnemies(ai);
            case EnemyAITask.lethalSpinalSpasms:
                return new EnemyAITask_LethalSpinalSpasms(ai);
            case EnemyAITask.guruMeditation:
                return new EnemyAITask_GuruMeditation(ai);
            case EnemyAITask.putToSleep:
                return new EnemyAITask_PutToSleep(ai);
            case EnemyAITask.suckDreams:
                return new EnemyAITask_SuckDreams(ai);
            case EnemyAITask.beginGuruMeditation:
                return new EnemyAITask_BeginGuruMeditation(ai);
            case EnemyAITask.guruSpell:
                return new EnemyAITask_GuruSpell(ai);
            case EnemyAITask.flowerTheGuns:
                return new EnemyAITask_FlowerThGuns(ai);
            case EnemyAITask.barricade:
                return new EnemyAITask_Barricade(ai);
            case EnemyAITask.causeFear:
                return new EnemyAITask_CauseFear(ai);
            case EnemyAITask.spawnWorms:
                return new EnemyAITask_SpawnWorms(ai);
            case EnemyAITask.watch:
                return new EnemyAITask_Watch(ai);
            case EnemyAITask.spawnEnemiesWhileFlying:
                return new EnemyAITask_SpawnEnemiesWhileFlying(ai);
            case EnemyAITask.suicideExplosion:
                return new EnemyAITask_SuicideExplosion(ai);
            case EnemyAITask.sting:
                return new EnemyAITask_Sting(ai);
            case EnemyAITask.calmingLullaby:
                return new EnemyAITask_CalmingLullaby(ai);
            case EnemyAITask.sleepCover:
                return new EnemyAITask_SleepCover(ai);
            case EnemyAITask.stalk:
                return new EnemyAITask_Stalk(ai);
            case EnemyAITask.droneShield:
                return new EnemyAITask_DroneShield(ai);
            case EnemyAITask.causeTremors:
                return new EnemyAITask_CauseTremors(ai);
            case EnemyAITask.shieldBash:
                return new EnemyAITask_ShieldBash(ai);
            case EnemyAITask.botArmor:
                return new EnemyAITask_BotArmor(ai);                
            case EnemyAITask.irradiate:
                return new EnemyAITask_Irradiate(ai);
            case EnemyAITask.critterCrawl:
                return new EnemyAITask_CritterCrawl(ai);
            case EnemyAITask.critterFly:
                return new EnemyAITask_CritterFly(ai);
            case EnemyAITask.critterAvoidCharacters:
                return new EnemyAITask_CritterAvoidCharacters(ai);
            case EnemyAITask.startRunningAway:
                return new EnemyAITask_StartRunningAway(ai);
            case EnemyAITask.teslaCoilZap:
                return new EnemyAITask_TeslaCoilZap(ai);
            case EnemyAITask.lootHoarderWander:
                return new EnemyAITask_LootHoarderWander(ai);
            case EnemyAITask.useHook:
                return new EnemyAITask_UseHook(ai);
            case EnemyAITask.spitLaser:
                return new EnemyAITask_SpitLaser(ai);
            case EnemyAITask.drainBlood:
                return new EnemyAITask_DrainBlood(ai);
            case EnemyAITask.aoeResurrect:
                return new EnemyAITask_AoeResurrect(ai);
            case EnemyAITask.radioactiveFart:
                return new EnemyAITask_RadioactiveFart(ai);
            case EnemyAITask.throwChildren:
                return new EnemyAITask_ThrowChildren(ai);
            case EnemyAITask.detectCloakedDudes:
                return new EnemyAITask_DetectCloakedDudes(ai);
            case EnemyAITask.dummyTaunt:
                return new EnemyAITask_DummyTaunt(ai);
            case EnemyAITask.useTeleportAbility:
                return new EnemyAITask_UseTeleportAbility(ai);
            case EnemyAITask.teleportToOwner:
                return new EnemyAITask_TeleportToOwner(ai);
            case EnemyAITask.aoeKnockback:
                return new EnemyAITask_AoeKnockback(ai);
            case EnemyAITask.hug:
            	return new EnemyAITask_Hug(ai);
            case EnemyAITask.interruptHeals:
                return new EnemyAITask_InterruptHeals(ai);
            case EnemyAITask.activateSaw:
                return new EnemyAITask_ActivateSaw(ai);
            case EnemyAITask.fistVictim:
                return new EnemyAITask_FistVictim(ai);
            case EnemyAITask.spinHelicopter:
                return new EnemyAITask_SpinHelicopter(ai);
            case EnemyAITask.prepareDiscoFlash:
                return new EnemyAITask_PrepareDiscoFlash(ai);
            case EnemyAITask.fireRocketsFromMouth:
                return new EnemyAITask_FireRocketsFromMouth(ai);
            case EnemyAITask.spamRocketsFromMouth:
                return new EnemyAITask_SpamRocketsFromMouth(ai);
            case EnemyAITask.spawnSpiders:
                return new EnemyAITask_SpawnSpiders(ai);
            case EnemyAITask.scream:
                return new EnemyAITask_Scream(ai);
            case EnemyAITask.spitGreenShit:
                return new EnemyAITask_SpitGreenShit(ai);
            case EnemyAITask.throwMines:
                return new EnemyAITask_ThrowMines(ai);
            case EnemyAITask.runAndTaunt:
                return new EnemyAITask_RunAndTaunt(ai);
            case EnemyAITask.eggHost:
                return new EnemyAITask_EggHost(ai);
            case EnemyAITask.sleepWhileThePresidentFlies:
                return new EnemyAITask_SleepWhileThePresidentFlies(ai);
            case EnemyAITask.useAntiGravityBeam:
                return new EnemyAITask_UseAntiGravityBeam(ai);
            case EnemyAITask.usePresidentialHealBeam:
                return new EnemyAITask_UsePresidentialHealBeam(ai);
            case EnemyAITask.followParentsTarget:
                return new EnemyAITask_FollowParentsTarget(ai);
            case EnemyAITask.flyMindSpit:
                return new EnemyAITask_FlyMindSpit(ai);
            case EnemyAITask.cocoonHatch:
                return new EnemyAITask_CocoonHatch(ai);
            case EnemyAITask.confusionBeam:
                return new EnemyAITask_ConfusionBeam(ai);
            case EnemyAITask.hoseSwing:
                return new EnemyAITask_HoseSwing(ai);
            case EnemyAITask.grabAndFlyAway:
                return new EnemyAITask_GrabAndFlyAway(ai);
            case EnemyAITask.digIntoGround:
                return new EnemyAITask_DigIntoGround(ai);
            case EnemyAITask.spawnBalls:
                return new EnemyAITask_SpawnBalls(ai);
            case EnemyAITask.followParentsTargetLower:
                return new EnemyAITask_FollowParentsTargetLower(ai);
            case EnemyAITask.bulletBarrage:
                return new EnemyAITask_BulletBarrage(ai);
            case EnemyAITask.laserEyeSurgery:
                return new EnemyAITask_LaserEyeSurgery(ai);
            case EnemyAITask.tentacleBuffet:
                return new EnemyAITask_TentacleBuffet(ai);
            case EnemyAITask.mindControl:
                return new EnemyAITask_MindControl(ai);        
            case EnemyAITask.singAoeHealSong:
                return new EnemyAITask_SingAoeHealSong(ai);
            case EnemyAITask.singAoeResurrectSong:
                return new EnemyAITask_SingAoeResurrectSong(ai);
            case EnemyAITask.singDamageBuffSong:
                return new EnemyAITask_SingDamageBuffSong(ai);
            case EnemyAITask.singAoeDamageSong:
                return new EnemyAITask_SingAoeDamageSong(ai);
            case EnemyAITask.assOnFire:
                return new EnemyAITask_AssOnFire(ai);
            case EnemyAITask.dropFireBombs:
                return new EnemyAITask_DropFireBombs(ai);
            case EnemyAITask.checkSituation:
                return new EnemyAITask_CheckSituation(ai);
            case EnemyAITask.turnIntoMonster:
                return new EnemyAITask_TurnIntoMonster(ai);
            case EnemyAITask.arbiterAttack:
                return new EnemyAITask_ArbiterAttack(ai);
            case EnemyAITask.mushroomPuke:
                return new EnemyAITask_MushroomPuke(ai);
            case EnemyAITask.spawnMushrooms:
                return new EnemyAITask_SpawnMushrooms(ai);
            case EnemyAITask.spawnMushroomsMounted:
                return new EnemyAITask_SpawnMushroomsMounted(ai);
            case EnemyAITask.guruMeditationMounted:
                return new EnemyAITask_GuruMeditationMounted(ai);
            case EnemyAITask.hop:
                return new EnemyAITask_Hop(ai);
            case EnemyAITask.useMakeProne:
                return new EnemyAITask_UseMakeProne(ai);
            case EnemyAITask.shoutSergeantsOrders:
                return new EnemyAITask_ShoutSergeantsOrders(ai);
            case EnemyAITask.shoutCaptainsOrders:
                return new EnemyAITask_ShoutCaptainsOrders(ai);
            case EnemyAITask.stealthTeleport:
                return new EnemyAITask_StealthTeleport(ai);
            case EnemyAITask.spook:
                return new EnemyAITask_Spook(ai);
            case EnemyAITask.biteFace:
                return new EnemyAITask_BiteFace(ai);
            case EnemyAITask.dismantle:
                return new EnemyAITask_Dismantle(ai);
            case EnemyAITask.roll:
                return new EnemyAITask_Roll(ai);
            case EnemyAITask.scytheCleave:
                return new EnemyAITask_ScytheCleave(ai);
            case EnemyAITask.mimicTractorBeam:
                return new EnemyAITask_MimicTractorBeam(ai);
            case EnemyAITask.mimicHeal:
                return new EnemyAITask_MimicHeal(ai);
            case EnemyAITask.mimicFrenzy:
                return new EnemyAITask_MimicFrenzy(ai);
            case EnemyAITask.mimicDrones:
                return new EnemyAITask_MimicDrones(ai);
            case EnemyAITask.mimicAssassinate:
                return new EnemyAITask_MimicAssassinate(ai);
            case EnemyAITask.cyborgMeleeSlap:
                return new EnemyAITask_CyborgMeleeSlap(ai);
            case EnemyAITask.snipeFromTower:
                return new EnemyAITask_SnipeFromTower(ai);

            case EnemyAITask.mountMove:
                return new EnemyAITask_MountMove(ai);
            case EnemyAITask.riderAttack:
                return new EnemyAITask_RiderAttack(ai);

            case GameEntityAITask.shitting:
                // Unlike patrol, this reads currentRoom straight from ai.entity without a cast.
                return new GameEntityAITask_Shitting(ai, ai.entity.currentRoom);	

			case EliteAITask.tauntWhenTeamDead:
				return new EliteAITask_TauntWhenTeamDead(ai);
                
            case EnemySkillAITask.droneHive:
                return new EnemySkillAITask_DroneHive(ai);
            case EnemySkillAITask.push:
                return new EnemySkillAITask_Push(ai);
            case EnemySkillAITask.pull:
                return new EnemySkillAITask_Pull(ai);
            case EnemySkillAITask.teleport:
                return new EnemySkillAITask_Teleportation(ai);
            case EnemySkillAITask.stasisField:
                return new EnemySkillAITask_StasisField(ai);
            case EnemySkillAITask.turretEngineer:
                return new EnemySkillAITask_TurretEngineer(ai);
            case EnemySkillAITask.absorbShield:
                return new EnemySkillAITask_AbsorbShield(ai);
            case EnemySkillAITask.scare:
                return new EnemySkillAITask_Scare(ai);
            case EnemySkillAITask.launchMissiles:
                return new EnemySkillAITask_LaunchMissiles(ai);

			case BossAITask.bossUseAbilities:
				return new BossAITask_UseAbilitiesInSequence(ai);
			case BossAITask.bossUseAbilitiesRandomly:
				return new BossAITask_UseAbilitiesRandomly(ai);
			case BossAITask.bossUseAbility:
				return new BossAITask_UseAbility(ai);
			case BossAITask.bossBuildUpShield:
				return new BossAITask_BuildUpShield(ai);
			case BossAITask.bossWalkForward:
				return new BossAITask_WalkForward(ai);
			case BossAITask.bossClawAttack:
				return new BossAITask_ClawAttack(ai);
			case BossAITask.bossSuck:
				return new BossAITask_Suck(ai);
			case BossAITask.bossSpawnTumors:
				return new BossAITask_SpawnTumors(ai);
			case BossAITask.bossSitInChair:
				return new BossAITask_SitInChair(ai);
			case BossAITask.bossStartHover:
				return new BossAITask_StartHovering(ai);
			case BossAITask.bossChairAttack:
				return new BossAITask_ChairAttack(ai);
			case BossAITask.bossHoverAndTaunt:
				return new BossAITask_HoverAndTauntEverySoOften(ai);
			case BossAITask.bossCrashLand:
				return new BossAITask_CrashLand(ai);
			case BossAITask.bossRipShirt:
				return new BossAITask_RipShirt(ai);
			case BossAITask.bossUsePresidentialWeapons:
				return new BossAITask_PresidentialTaunts(ai);
			case BossAITask.bossFistAttack:
				return new BossAITask_FistTarget(ai);
			case BossAITask.bossHydraSmashHeads:
				return new BossAITask_SmashHeads(ai);
			case BossAITask.bossHydraSpitSmegma:
				return new BossAITask_SpitCorrosiveSmegma(ai);
			case BossAITask.bossHydraSpawnEggs:
				return new BossAITask_SpawnSomeEggs(ai);
			case BossAITask.bossEntropyStartFight:
				return new BossAITask_EntropyStartFight(ai);
			case BossAITask.bossEntropyUseAbilitySequence:
				return new BossAITask_EntropyAbilitySequence(ai);
			case BossAITask.bossSlapTentacle:
				return new BossAITask_TentacleSlap(ai);
			case BossAITask.bossGetReadyForFight:
				return new BossAITask_GetReadyForFight(ai);
			case BossAITask.bossGetEvenReadierForFight:
				return new BossAITask_GetEvenReadierForFight(ai);
            case BossAITask.bossRotateTeslaCoils:
                return new BossAITask_RotateTeslaCoils(ai);
            case BossAITask.bossSpawnDronesInSequence:
                return new BossAITask_SpawnDronesInSequence(ai);
            case BossAITask.bossDroneControl:
                return new BossAITask_DroneControl(ai);
            case BossAITask.bossUsePresidentialAntiGravityBeam:
                return new BossAITask_UsePresidentialAntiGravityBeam(ai);
            case BossAITask.bossUsePresidentialLifeSuck:
                return new BossAITask_UsePresidentialLifeSuck(ai);
            case BossAITask.bossFireCannon:
                return new BossAITask_FireCannon(ai);

            case GameEntityAITask.npcFaceLeader:
                return new GameEntityAITask_NPCFaceLeader(ai);
                
            case GameEntityAITask.jetpackHover:
                return new GameEntityAITask_JetpackHover(ai);

            case GameEntityAITask.bandSingerSings:
                return new GameEntityAITask_BandSingerSings(ai);

            case GameEntityAITask.cosmicZombieAttack:
                return new GameEntityAITask_CosmicZombieAttack(ai);
                
            case GameEntityAITask.jumpBotHover:
                // Both jump-bot ids share one class; the bool tells them apart, false here and
                // true for jumpBotHoverCrash below.
                return new GameEntityAITask_JumpBotHover(ai, false);

            case GameEntityAITask.researchBotPatrol:
                return new GameEntityAITask_ResearchBotPatrol(ai);

            case GameEntityAITask.jumpBotHoverCrash:
                return new GameEntityAITask_JumpBotHover(ai, true);
                
            case GameEntityAITask.doNotTurnAround:
                return new GameEntityAITask_DoNotTurnAround(ai);
                
			case GameEntityAITask.npcFaceRoomCentre:
				return new GameEntityAITask_NPCFaceRoomCentre(ai);
            case GameEntityAITask.followParent:
                return new GameEntityAITask_FollowParent(ai);
            
            case GameEntityAITask.flyAndAttack:
                return new GameEntityAITask_FlyAndAttack(ai);
                
            case GameEntityAITask.attackAnimation:
                return new GameEntityAITask_AttackAnimation(ai);
                
            case GameEntityAITask.abilitySequence:
                return new GameEntityAITask_AbilitySequence(ai);
                
            case GameEntityAITask.killYourself:
                return new GameEntityAITask_KillYourself(ai);
                
            case GameEntityAITask.npcFaceLeaderNonBlocking:
                return new GameEntityAITask_NPCFaceLeaderNonBlocking(ai);
                
            case GameEntityAITask.processAttackPet:
                return new GameEntityAITask_ProcessAttackPet(ai);
                
            case GameEntityAITask.makeProne:
                return new GameEntityAITask_MakeProne(ai);
				
			case GameEntityAITask.registerThreatEntities:
				return new GameEntityAITask_RegisterThreatEntities(ai);
            case NpcAITask.findPointOfInterest:
                return new NpcAITask_FindPointOfInterest(ai);
            case NpcAITask.spendTimeAtPointOfInterest:
                return new NpcAITask_SpendTimeAtPointOfInterest(ai);
            case NpcAITask.targetPractice:
                return new NpcAITask_TargetPractice(ai);
            default:
                // Reached by any id with no case above; nothing is thrown, so a missing mapping
                // shows up only as this log entry and a null task.
                Debug.LogError("No constructor found for task ID " + taskID);
                return null;
        }
    }
    
    // Calculate squared distance between two points
	private static float Dist2(Vector2 v, Vector2 w)
    {
		float dx = v.x - w.x;
		float dy = v.y - w.y;
		return dx * dx + dy * dy;
	}
    
    // Get the shortest distance from a point to a line segment
    public static float DistToSegmentSquared(Vector2 p, Vector2 v, Vector2 w)
    {
		// l2 is the squared segment length; testing it for 0 catches a segment whose ends
		// coincide, which would otherwise divide by zero when t is computed.
		float l2 = Dist2(v, w);
		if (l2 == 0)
		{
			// For a point-like segment the answer is simply the squared distance to v.
			return Dist2(p, v);
		}
		// t is p's projection onto the line through v and w, measured in segment lengths from v: 0
		// at v, 1 at w. Example: p = (1,1), v = (0,0), w = (2,0) gives l2 = 4 and t = (1·2 +
		// 1·0)/4 = 0.5.
		float t = ((p.x - v.x) * (w.x - v.x) + (p.y - v.y) * (w.y - v.y))/l2;
		
		// Projections before v clamp to v: p = (−1,1) on the same segment gives t = −0.25 and the
		// result 2, the squared distance to (0,0).
		if (t < 0)
		{
			return Dist2(p, v);
		}
		// Projections past w clamp to w in the same way.
		if (t > 1)
		{
			return Dist2(p, w);
		}
		// Within the segment the nearest point is v + t(w − v); for the example above that is
		// (1,0), giving 1.
		Vector2 projection = new Vector2(v.x + t * (w.x - v.x), v.y + t * (w.y - v.y));
		return Dist2(p, projection);
	}
	
	/// <summary>
	/// Square root of DistToSegmentSquared; callers that only compare distances can use the squared
	/// form and skip the root.
	/// </summary>
	public static float DistToSegment(Vector2 p, Vector2 v, Vector2 w)
    {
		return Mathf.Sqrt(DistToSegmentSquared(p, v, w));
	}

    /// <summary>
    /// Draws a float in [0, 1] and succeeds when it is below chance, so chance 0 never succeeds,
    /// 0.25 succeeds about a quarter of the time, and values above 1 always succeed. Each call uses
    /// one draw from the shared generator.
    /// </summary>
    public static bool FlipCoin(float chance = 0.5f)
    {
        float roll = UnityEngine.Random.Range(0f, 1f);
        return roll < chance;
    }

    /// <summary>
    /// The result depends only on seed and chance: the generator is reseeded, sampled once and set
    /// back to the seed read beforehand. It does not touch seedStack, so it can be called between
    /// BeginRandom and EndRandom without unbalancing them.
    /// </summary>
    public static bool FlipCoin(int seed, float chance = 0.5f)
    {
        int oldSeed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = seed;

        bool result = UnityEngine.Random.Range(0f, 1f) < chance;

        UnityEngine.Random.seed = oldSeed;
        return result;
    }

    /// <summary>
    /// Lookup for 1 through 10 only; 0, negatives and 11 or more give an empty string rather than a
    /// numeral.
    /// </summary>
    public static string GetRomanNumeral(int i)
    {
        switch(i)
        {
            case 1: return "I";
            case 2: return "II";
            case 3: return "III";
            case 4: return "IV";
            case 5: return "V";
            case 6: return "VI";
            case 7: return "VII";
            case 8: return "VIII";
            case 9: return "IX";
            case 10: return "X";
            default: return string.Empty;
        }
    }
	
	/// <summary>
	/// Solves ao + u·ad = bo + v·bd for the two ray parameters, u from the cross-multiplied
	/// components and then v from the x components. Both must be non-negative for the crossing to
	/// lie on both rays rather than behind either origin.
	/// </summary>
	public static bool RayIntersectsRay(Vector2 ao, Vector2 ad, Vector2 bo, Vector2 bd, out Vector2 intersection)
	{
		var u = (ao.y*bd.x + bd.y*bo.x - bo.y*bd.x - bd.y*ao.x)/(ad.x*bd.y - ad.y*bd.x);
        var v = (ao.x + ad.x*u - bo.x)/bd.x;

        // Writes u and v to the Unity log on every call.
        Debug.Log("u: " + u + " v: " + v);

        // intersection is filled before the test, so it holds the crossing of the two lines even
        // when false is returned.
        intersection = ao + u * ad;

        if (u >= 0f && v >= 0)
        {
            return true;
        }

        return false;
	}


    /// <summary>
    /// Compares squared lengths, so the caller passes the radius already squared and no root is
    /// taken; a point exactly on the circle counts as inside.
    /// </summary>
    private static bool isWithinRadius(Vector2 v, float radiusSquared)
    {
        return (v.x * v.x + v.y * v.y) <= radiusSquared;
    }

    /// <summary>
    /// Sign test on the negated 2D cross product v1 × v2: true when v2 lies clockwise of v1 in a
    /// y-up frame. Example: v1 = (1,0), v2 = (0,−1) gives −1·(−1) + 0·0 = 1, so true. Collinear
    /// vectors give 0 and therefore false.
    /// </summary>
    public static bool areClockwise(Vector2 v1, Vector2 v2) {
        return -v1.x * v2.y + v1.y * v2.x > 0;
    }

    /// <summary>
    /// A point is inside when it is within the radius, not clockwise of rightVector and clockwise
    /// of leftVector, i.e. in the sweep counter-clockwise from the right edge to the left one.
    /// Example: center (0,0), right (1,0), left (0,1), point (1,1): the right test gives −1 (not
    /// clockwise) and the left test gives 1 (clockwise), so the point is inside when radiusSquared
    /// is at least 2.
    /// </summary>
    public static bool PointInsideSector(Vector2 point, float radiusSquared, Vector2 center, Vector2 leftVector, Vector2 rightVector)
    {
        Vector2 centerToPoint = new Vector2(point.x - center.x, point.y - center.y);
        return Utils.isWithinRadius(centerToPoint, radiusSquared) && !Utils.areClockwise(rightVector, centerToPoint) && Utils.areClockwise(leftVector, centerToPoint);
    }

	/// <summary>
	/// Lower-case names for five classes; any other value gives an empty string.
	/// </summary>
	public static string GetCharacterClassString(CharacterClass charClass)
	{
		switch(charClass)
		{
		case CharacterClass.engineer: return "engineer";
		case CharacterClass.marine: return "marine";
		case CharacterClass.medic: return "medic";
		case CharacterClass.scout: return "scout";
		case CharacterClass.vanguard: return "vanguard";
		default: return string.Empty;
		}
	}

    /// <summary>
    /// Reads the string as plain hexadecimal, keeps the low 24 bits as RGB and leaves alpha at 1.
    /// Example: "FF8000" gives r = 255, g = 128, b = 0, i.e. (1, 0.502, 0). A "#" or "0x" prefix,
    /// or more than eight digits, makes TryParse fail and black is returned; bits above the low 24
    /// are masked away.
    /// </summary>
    public static UnityEngine.Color ParseHexColor(string hex)
    {
        uint val;
        if (uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out val))
        {
            uint r = (val>>16) & 0x0000ff;
            uint g = (val>>8) & 0x0000ff;
            uint b = val & 0x0000ff;
            return new UnityEngine.Color((float)r/255.0f, (float)g/255.0f, (float)b/255.0f);
        }

        return UnityEngine.Color.black;
    }
	
	/// <summary>
	/// True only strictly between the two bounds, given in either order: IsBetween(5, 1, 3) is
	/// true, while equal bounds or val on a bound give false.
	/// </summary>
	public static bool IsBetween(float val1, float val2, float val)
	{
		return (val1 < val2 && val1 < val && val < val2) || (val1 > val2 && val1 > val && val > val2);
	}
	
	/// <summary>
	/// True when val lies on the same side of from as to does: with from 5 and to 0, 3 and −10 give
	/// true, while 7 and 5 itself give false. When from equals to the result is always false.
	/// </summary>
	public static bool IsToTheDirectionOf(float from, float to, float val)
	{
		return (from > to && from > val) || (from < to && from < val);
	}

	/// <summary>
	/// Steps pos toward target by amount and returns true only when the step would pass the target,
	/// in which case pos is clamped onto it. Trace with pos 0, target 1, amount 0.5: the first call
	/// gives 0.5 and false; the second gives 1.0 and false, since landing exactly is not passing;
	/// the third takes the else branch because pos is not above target, overshoots to 1.5, clamps
	/// to 1 and returns true.
	/// </summary>
	public static bool MoveAlong(ref float pos, float target, float amount)
	{
		if(pos > target)
		{
			pos -= amount;
			
			if(pos < target)
			{
				pos = target;
				return true;
			}
		}
		else
		{
			pos += amount;
			
			if(pos > target)
			{
				pos = target;
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Strict comparison: a difference exactly equal to epsilon counts as unequal, and an epsilon
	/// of 0 makes every pair unequal.
	/// </summary>
	public static bool FloatEquals(float a, float b, float epsilon)
	{
		return Mathf.Abs(b - a) < epsilon;
	}

    /// <summary>
    /// Above 60 seconds shows whole minutes with N0, which rounds and uses the current culture's
    /// grouping: 125 gives "2 m". Up to 60 it rounds up to whole seconds: 12.2 gives "13 s", and
    /// exactly 60 gives "60 s".
    /// </summary>
    public static string FormatDuration(float duration)
    {
        return duration > 60f ? (duration/60f).ToString("N0") + " m" : Mathf.CeilToInt(duration).ToString() + " s";
     }

    /// <summary>
    /// Creates a scene quad covering rect in world x/y; the caller owns the returned object and has
    /// to destroy it. Camera.main must exist, and it is null when no enabled camera is tagged
    /// MainCamera.
    /// </summary>
    public static GameObject InstantiateDebugRectangle(Rect rect, Color color, string name, float zOffset = 0)
    {
        var newGO = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // The centre is rect's corner plus half its size; depth is the camera's z plus the z part
        // of its forward vector, i.e. one unit ahead along z for a camera facing +z, then shifted
        // by zOffset.
        newGO.transform.position = new Vector3(rect.x + rect.width / 2, rect.y + rect.height / 2, Camera.main.transform.position.z + Camera.main.transform.forward.z + zOffset);
        // A unit quad scaled to rect's size; the z scale of 1 has no effect on a flat quad.
        newGO.transform.localScale = new Vector3(rect.width, rect.height, 1);
        // Reading renderer.material creates a per-object material instance, so the colour and
        // shader set here affect only this quad.
        newGO.renderer.material.color = color;
        newGO.renderer.material.shader = Shader.Find("Transparent/Diffuse");
        newGO.name = name;

        return newGO;
    }

	/// <summary>
	/// Rounds to the nearest multiple of prec by scaling, adding 0.5 and flooring: 1.236 with 0.01
	/// gives floor(123.6 + 0.5) / 100 = 1.24. Halves round upward, so −1.235 goes to −1.23, and
	/// results carry ordinary float error.
	/// </summary>
	public static float RoundFloat(float f, float prec)
	{
		return Mathf.Floor((f*(1f/prec))+0.5f)/(1/prec);		
	}

    /// <summary>
    /// Same scaling but with a floor, so it rounds toward negative infinity: 1.239 with 0.01 gives
    /// 1.23, while −1.231 gives −1.24.
    /// </summary>
    public static float FloorFloatToPrecision(float f, float prec)
    {        
        return Mathf.Floor((f * (1f / prec))) / (1 / prec);        
    }

    /// <summary>
    /// Sets walkability and adds penalty for the one node at grid index (x, y) by handing the
    /// active AstarPath a GraphUpdateObject limited to that node's bounds. A null graph is ignored,
    /// but AstarPath.active has to exist.
    /// </summary>
    public static void SetGridNodeAttributes(Pathfinding.GridGraph graph, int x, int y, bool walkable, int penalty = 0)
    {
        if(graph == null)
            return;
            
        var bounds = GetGridGraphNodeBounds(graph, x, y);
		Pathfinding.GraphUpdateObject o = new Pathfinding.GraphUpdateObject(bounds);
        o.modifyWalkability = true;
        o.setWalkability = walkable;
        o.addPenalty = penalty;
        AstarPath.active.UpdateGraphs(o);
    }
    
    /// <summary>
    /// Adds or removes a zero-cost link between two nodes of the named grid graph, in both
    /// directions so paths can use it either way. The first graph with that name wins; if it is not
    /// a GridGraph, or no graph has the name, nothing happens.
    /// </summary>
    public static void AddNodeConnection(string gridName, int x1, int y1, int x2, int y2, bool remove)
    {
        // Get the named grid graph from A*
        Pathfinding.GridGraph graph = null;
        // The name comparison is exact and case-sensitive.
        foreach(var g in AstarPath.active.graphs)
        {
            if(g.name.Equals(gridName))
            {
                graph = g as Pathfinding.GridGraph;
                break;
            }
        }
        
        if(graph == null)
            return;
            
        var bounds1 = GetGridGraphNodeBounds(graph, x1, y1);
        var bounds2 = GetGridGraphNodeBounds(graph, x2, y2);
        
        // Get these nodes' A* proxies
        var info1 = AstarPath.active.GetNearest(bounds1.center);
        // Each node is taken as the one nearest the centre of the bounds that
        // GetGridGraphNodeBounds derives from its grid index.
        var info2 = AstarPath.active.GetNearest(bounds2.center);
        
        // Create the updates
        if(remove)
        {
            Debug.Log("Removing connection");
            // Both sides are handled because each node keeps its own connection list; removing
            // only one would leave a one-way link.
            info1.node.RemoveConnection(info2.node);
            info2.node.RemoveConnection(info1.node);
        }
        else
        {
            Debug.Log("Adding connection");
            // Cost 0 makes the link free to cross when paths are scored.
            info1.node.AddConnection(info2.node, 0);
            info2.node.AddConnection(info1.node, 0);
        }
        
        Pathfinding.GraphUpdateObject o = new Pathfinding.GraphUpdateObject();
        o.WillUpdateNode(info1.node);
        o.WillUpdateNode(info2.node);
        
        // Apply the updates
        o.Apply(info2.node);
        o.Apply(info1.node);
    }

    /// <summary>
    /// Gets the rough location/size of a grid graph node in world coordinates
    /// </summary>
    /// <returns>The bounds containing this node.</returns>
    /// <param name="graph">Graph.</param>
    /// <param name="width">Width.</param>
    /// <param name="depth">Depth.</param>
    public static Bounds GetGridGraphNodeBounds(Pathfinding.GridGraph graph, int width, int depth)
    {
        // width and depth act as the node's x and z indices. The graph's centre and size give its
        // bottom-left corner in the x/z plane; the index times nodeSize, plus half a node, gives
        // the node's centre. Example: centre (0,0,0), nodeSize 1, 10×10 nodes: corner (−5,−5),
        // node (2,3) → (−3,−2) → centre (−2.5, 0, −1.5).
        Vector2 center = new Vector2(graph.center.x, graph.center.z);
        Vector2 size = new Vector2(graph.nodeSize * graph.width, graph.nodeSize * graph.depth);
        
        Vector2 bottomLeftCorner = center - size / 2;
        
        float nodeSize = graph.nodeSize;
        
        Vector2 offset = new Vector2(width * nodeSize, depth * nodeSize);
        Vector2 corner = bottomLeftCorner + offset;
        
        corner += new Vector2(nodeSize / 2, nodeSize / 2);
        
        var v3Center = new Vector3(corner.x, graph.center.y, corner.y);
        // The box is 90% of a node on each side, so it stays inside that node's cell and does not
        // reach the neighbours' borders.
        var v3Size = new Vector3(graph.nodeSize, graph.nodeSize, graph.nodeSize) * 0.9f;
        
        return new Bounds(v3Center, v3Size);
    }

    /// <summary>
    /// Transform.SetParent keeps the world transform by default, rewriting localScale to preserve
    /// world scale under the new parent; keepLocalScale puts the old local value back, so the world
    /// size then follows the new parent's scale.
    /// </summary>
    public static void SetParent(Transform t, Transform parent, bool keepLocalScale)
    {
        var localScale = t.localScale;
        t.SetParent(parent);
        if (keepLocalScale)
        {
            t.localScale = localScale;
        }
    }
    
    /// <summary>
    /// Pushes the current seed and writes the same value back; the matching EndRandom sets the seed
    /// to this saved value again once the draws in between are done.
    /// </summary>
    public static void BeginRandom()
    {
        var seed = UnityEngine.Random.seed;
        seedStack.Push(seed);
        UnityEngine.Random.seed = seed;
    }
    
	/// <summary>
	/// Saves the old seed and switches to newSeed, so draws until the matching EndRandom follow
	/// from newSeed alone and repeat on every run.
	/// </summary>
	public static void BeginRandom(int newSeed)
    {
        var seed = UnityEngine.Random.seed;
        seedStack.Push(seed);
        UnityEngine.Random.seed = newSeed;
    }
    
    /// <summary>
    /// Pops the most recently saved seed, so nested Begin/End pairs unwind innermost first.
    /// </summary>
    public static void EndRandom()
    {
        UnityEngine.Random.seed = seedStack.Pop();
    }
 
    /// <summary>
    /// Reads the seed and sets it again without changing the value, leaving seedStack alone.
    /// </summary>
    public static void SkipRandom()
    {
        var seed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = seed;
    }
   
    /// <summary>
    /// Reseeds with the current seed plus one, so later draws differ from what the unchanged seed
    /// gives; in C#'s default unchecked context int.MaxValue wraps to int.MinValue.
    /// </summary>
    public static void AddRandomVariance()
    {
        var seed = UnityEngine.Random.seed;
        UnityEngine.Random.seed = seed + 1;
    }
	
	/// <summary>
	/// Parses text in the shape Vector3.ToString produces, such as "(1.0, 2.5, -3.0)": the first
	/// and last characters are dropped whatever they are, and the rest is split on commas.
	/// float.Parse follows the current culture's number format.
	/// </summary>
	public static Vector3 Vector3FromString(string vectorString)
	{
		// Strings under two characters cannot hold the brackets, so they are logged and give zero;
		// fewer than three parts still throw from the indexing, and a non-numeric part throws from
		// float.Parse.
		if(vectorString.Length < 2)
		{
			Debug.LogError("Failed to convert string to Vector3!");
			return Vector3.zero;
		}
		
		string strippedString = vectorString.Substring(1, vectorString.Length - 2);
		
		string[] components = strippedString.Split(new []{','});
		var x = float.Parse(components[0]);
		var y = float.Parse(components[1]);
		var z = float.Parse(components[2]);
		
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// Two-component version without the length guard: input under two characters throws from
	/// Substring, and fewer than two parts throw from the indexing.
	/// </summary>
	public static Vector2 Vector2FromString(string vectorString)
	{
		string strippedString = vectorString.Substring(1, vectorString.Length - 2);
		
		string[] components = strippedString.Split(new []{','});
		var x = float.Parse(components[0]);
		var y = float.Parse(components[1]);
		
		return new Vector2(x, y);
	}

	/// <summary>
	/// Map a value between min and max to a scale from 0.0-1.0.
	/// </summary>
	public static float PrcBetween(float num, float min, float max)
	{
		// Linear position of num between min and max: 2 in [1, 3] gives 0.5. Values outside the
		// range give results below 0 or above 1, and min equal to max divides a float by zero,
		// giving infinity or NaN rather than an exception.
		float range = max - min;
		float val = num - min;
		return val / range;
	}

	/// <summary>
	/// Gets a value between min and max based on the percentage.
	/// </summary>
	public static float PrcValue(float prc, float min, float max)
	{
		// Handles reversed ranges by stepping down from min: prc 0.25 with min 10 and max 0 gives
		// 10 − 2.5 = 7.5, the same as min + (max − min)·prc. prc is not clamped.
		float range = Mathf.Abs(max - min);
		if (min > max)
			return min - range * prc;
		return min + range * prc;
	}

	/// <summary>
	/// Returns position that mirrors position across entity's X axis.
	/// </summary>
	public static Vector3 GetMirroredPositionFromEntity(Entity entity, Vector3 position)
	{
		// Reflects only x about the entity's x, while y and z pass through. Example: entity x 2
		// and position x 5 give diff 3 and a new x of −1; a position at the entity's x stays put.
		Vector3 entityPos = entity.transform.position;
		float diff = Mathf.Abs(position.x - entityPos.x);
		
		if (entityPos.x < position.x)
			position.x = entityPos.x - diff;
		else
			position.x = entityPos.x + diff;	
		
		return position;
	}

	/// <summary>
	/// Map scale1 to scale2 relative from min to max.
	/// In other words, the value 2 (from a minimum range of 1 to a maximum of 3) would map to 0.5 (halfway between 0.0 and 1.0).
	/// </summary>
	public static float RemapValue(float scale1Value, float scale1Min, float scale1Max, float scale2Min, float scale2Max)
	{
		// get relative % of scale1 value between min/max
		float prc = Mathf.Clamp01(PrcBetween(scale1Value, scale1Min, scale1Max));
		
		// map %
		float mappedValue = PrcValue(prc, scale2Min, scale2Max);
		// The Clamp01 above keeps the result within scale2's bounds: 5 in [0, 10] mapped to [100,
		// 200] gives 150, while 15 clamps to 1 and gives 200.
		return mappedValue;
	}
	
	/// <summary>
	/// Exact, case-sensitive matches; "boss" maps to RoomType.numTypes, and any other string,
	/// including "Room", gives notSet.
	/// </summary>
	public static RoomType GetRoomType(string roomTypeName)
	{
		if(roomTypeName == "room") return RoomType.room;
		if(roomTypeName == "corridor") return RoomType.corridor;
		if(roomTypeName == "elevator") return RoomType.elevator;
		if(roomTypeName == "outside") return RoomType.outside;
		if(roomTypeName == "slope") return RoomType.slopeRoom;
		if(roomTypeName == "boss") return RoomType.numTypes;
		return RoomType.notSet;
	}

    public static string UppercaseFirst(string s)
    {
        // Check for empty string.
        if (string.IsNullOrEmpty(s))
        {
            // Null and empty both come back as an empty string, so null never returns; otherwise
            // only the first character is upper-cased, by the current culture's rules.
            return string.Empty;
        }
        // Return char and concat substring.
        return char.ToUpper(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Just like String.Join(" ", "Pieces").
    /// </summary>
    public static string CombineSpaceSeparated(List<string> pieces, bool upperCaseFirstLetters = false)
    {
		// Capitalising rewrites the caller's list in place, so its entries stay changed after the
		// call; null entries become empty strings.
		if (upperCaseFirstLetters)
        {
			for(int i = 0; i < pieces.Count; i++)
			{
				pieces[i] = UppercaseFirst(pieces[i]);
			}
		}
		
        var s = string.Empty;

        // The 0-, 1- and 2-piece cases return before the loop; the loop joins three or more with
        // one space between and none trailing: ["a","b","c"] gives "a b c".
        if (pieces.Count == 0)
        {
            return s;
        }

        if (pieces.Count == 1)
        {
            return pieces[0];
        }

        if (pieces.Count == 2)
        {
            return pieces[0] + " " + pieces[1];
        }

		for (int i = 0; i < pieces.Count; i++)
        {
            if (i == pieces.Count - 1)
            {
                s += pieces[i];
            }
            else
            {
                s += pieces[i] + " ";
            }
        }
        return s;
    }

    /// <summary>
    /// Joins with separatorString between pieces and none after the last: ["x","y","z"] with ", "
    /// gives "x, y, z". A single piece is returned as it is, with no separator.
    /// </summary>
    public static string CombineStrings(List<string> pieces, string separatorString = " ")
    {
        var s = string.Empty;

        if (pieces.Count == 0)
            return s;

        if (pieces.Count == 1)
            return pieces[0];

        if (pieces.Count == 2)
            return pieces[0] + separatorString + pieces[1];

        for (int i = 0; i < pieces.Count; i++)
        {
            if (i == pieces.Count - 1)
            {
                s += pieces[i];
            }
            else
            {
                s = s + pieces[i] + separatorString;
            }
        }

        return s;
    }

    /// <summary>
    /// Resizes about the centre: width and height are multiplied, and x and y move back by half the
    /// growth. Example: (x 0, y 0, w 10, h 20) with xPrc 2 and yPrc 0.5 becomes (x −5, y 5, w 20, h
    /// 10), its centre still at (5, 10).
    /// </summary>
    public static Rect ScaleRect(Rect original, float xPrc = 1, float yPrc = 1)
    {
        // Get original
        Rect ret = new Rect(original);

        // Calculate new width/height
        float newWidth = original.width * xPrc;
        float newHeight = original.height * yPrc;

        // Calculate size diff
        float sizeDiffX = (newWidth - original.width);
        float sizeDiffY = (newHeight - original.height);

        // Set width/height
        ret.width = newWidth;
        // The differences come from the original size, so a shrink gives a negative difference and
        // moves the corner inward instead of outward.
        ret.x -= sizeDiffX / 2f;
        ret.height = newHeight;
        ret.y -= sizeDiffY / 2f;

        // Return
        return ret;
    }

    /// <summary>
    /// Pins the array so the garbage collector cannot move it while the marshaller reads from its
    /// first byte. The layout follows T's marshalling rules, and the array has to hold at least
    /// Marshal.SizeOf(T) bytes; the handle is freed once the copy exists.
    /// </summary>
    public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
    {
        GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        T stuff = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
        handle.Free();
        return stuff;
    }

    public static byte[] StructureToByteArray<T>(T data) where T : struct
    {
        // Marshal.SizeOf gives the unmanaged size, which can differ from the managed one; the
        // returned array has exactly that length, so it round-trips through ByteArrayToStructure.
        int len = Marshal.SizeOf(data);
        byte[] arr = new byte[len];
        IntPtr ptr = Marshal.AllocHGlobal(len);
        // The third argument is false, so the marshaller releases nothing at the pointer first;
        // fresh memory from AllocHGlobal holds nothing set up by the marshaller.
        Marshal.StructureToPtr(data, ptr, false);
        // The copy into the managed array has to happen before the unmanaged block is freed on the
        // next line.
        Marshal.Copy(ptr, arr, 0, len);
        Marshal.FreeHGlobal(ptr);
        return arr;
    }

    /// <summary>
    /// Thresholds are strict: above 1 MiB prints MB, above 1 KiB prints kB, each with one decimal
    /// in the current culture. Example: 1536 gives "1.5 kB", while exactly 1024 stays in bytes as
    /// "1,024.0 B" under an English culture.
    /// </summary>
    public static string FormatBytes(ulong bytes)
    {
        if (bytes > 1 << 20)
        {
            return (bytes / (float) (1 << 20)).ToString("N1") + " MB";
        }
        if (bytes > 1 << 10)
        {
            return (bytes / (float)(1 << 10)).ToString("N1") + " kB";
        }

        return ((float)bytes).ToString("N1") + " B";
    }
    
    /// <summary>
    /// Maps an enemy model group to the outdoor zone and indoor room types it belongs to.
    /// OutsideZoneType.numTypes stands for no outdoor zone, and a bunker list holding only
    /// InsideRoomType.any stands for no specific room; DoesEnemyTypeSpawnInMap reads them that way.
    /// Groups not named below are resolved through their model's primary group.
    /// </summary>
    public static void GetRoomTypeForEnemyGroup(string modelGroup, out OutsideZoneType zoneType, out InsideRoomType[] bunkerTypes)
    {
        // These defaults stand when nothing matches, including when the lookup at the end fails
        // and only the warning is logged.
        zoneType = OutsideZoneType.numTypes;
        bunkerTypes = new InsideRoomType[]{InsideRoomType.any};
        
        if (modelGroup == "cyborg")
        {
            // cyborg, pacifier and imperium appear only indoors: their zone stays numTypes.
            zoneType = OutsideZoneType.numTypes;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.cyborgBunkerBlue, 
                InsideRoomType.cyborgBunkerGreen, InsideRoomType.cyborgBunkerRed};
        }
        else if (modelGroup == "pacifier")
        {
            zoneType = OutsideZoneType.numTypes;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.pacifierBunker};
        }
        else if (modelGroup == "imperium")
        {
            zoneType = OutsideZoneType.numTypes;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.imperiumSafeHouse};
        }
        else if (modelGroup == "desert_native")
        {
            zoneType = OutsideZoneType.palmDesert;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.desertCave};
        }
        else if (modelGroup == "forest_native")
        {
            zoneType = OutsideZoneType.forest;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.forestCave};
        }
        else if (modelGroup == "snow_native")
        {
            zoneType = OutsideZoneType.snow;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.snowCave};
        }
        else if (modelGroup == "trychfilian")
        {
            zoneType = OutsideZoneType.trychForest;
            bunkerTypes = new InsideRoomType[] { InsideRoomType.any };
        }
        else if (modelGroup == "glorious")
        {
            zoneType = OutsideZoneType.mushroomForest;
            // glorious is the only group given both an outdoor zone and more than one specific
            // room.
            bunkerTypes = new InsideRoomType[] { InsideRoomType.gloriousBunker, InsideRoomType.gloriousBunkerGreen, InsideRoomType.gloriousBunkerPurple, InsideRoomType.gloriousCave};
        }
        else
        {
            // try asking the model manager
            if (EntityModelManager.instance != null)
            {
                // Not one of the named groups: the model's primary group is fed back through this
                // method, and its answer replaces the defaults.
                var model = EntityModelManager.instance.GetModel(modelGroup);
                if (model != null)
                {
                    var modelInfo = model.GetComponent<ModelInfo>();
                    if (modelInfo != null)
                    {
                        var primaryGroup = modelInfo.GetEntityPrimaryGroup();
                        if (primaryGroup != null)
                        {
                            GetRoomTypeForEnemyGroup(primaryGroup, out zoneType, out bunkerTypes);
                            return;
                        }
                    }
                }
            }
            
            Debug.LogWarning("Unable to find primary group for model '" +modelGroup+ "'");
        }
    }

    /// <summary>
    /// A specific bunkerType decides the group, and only InsideRoomType.any falls back to the zone.
    /// This is not an exact inverse of GetRoomTypeForEnemyGroup: temple bunkers and mines map to
    /// cyborg, and ruinedCity to pacifier, though pacifier's own zone there is numTypes. Anything
    /// unmatched logs a warning and gives cyborg.
    /// </summary>
    public static string GetEnemyGroupForRoomType(OutsideZoneType zoneType, InsideRoomType bunkerType)
    {
        if(bunkerType != InsideRoomType.any)
        {
            switch(bunkerType)
            {
                case InsideRoomType.cyborgBunkerBlue:
                case InsideRoomType.cyborgBunkerGreen:
                case InsideRoomType.cyborgBunkerRed:
                case InsideRoomType.templeBunkerCool:
                case InsideRoomType.templeBunkerWarm:
                case InsideRoomType.mine:
                    return "cyborg";
                case InsideRoomType.pacifierBunker:
                    return "pacifier";
                    
                case InsideRoomType.imperiumSafeHouse:
                    return "imperium";
                    
                case InsideRoomType.desertCave:
                    return "desert_native";
                    
                case InsideRoomType.forestCave:
                    return "forest_native";
                    
                case InsideRoomType.snowCave:
                    return "snow_native";

                case InsideRoomType.gloriousCave:
                case InsideRoomType.gloriousBunker:
                case InsideRoomType.gloriousBunkerGreen:
                case InsideRoomType.gloriousBunkerPurple:
                    return "glorious";
            }
        }
        else
        {
            switch(zoneType)
            {
                case OutsideZoneType.palmDesert:
                    return "desert_native";
                    
                case OutsideZoneType.forest:
                    return "forest_native";
                    
                case OutsideZoneType.snow:
                    return "snow_native";
                    
                case OutsideZoneType.trychForest:
                    return "trychfilian";

                case OutsideZoneType.mushroomForest:
                    return "glorious";

                case OutsideZoneType.ruinedCity:
                    return "pacifier";
            }
        }
        
        Debug.LogWarning("Utils.GetEnemyGroupForRoomType: Falling back to default group (cyborg)");
        return "cyborg";
    }

    /// <summary>
    /// True when the group's real outdoor zone equals zoneType, or its specific bunker list
    /// contains bunkerType. Examples: trychfilian in trychForest is true, but its bunker list is
    /// {any}, so no indoor room matches it; pacifier has no outdoor zone, so ruinedCity with
    /// bunkerType any gives false.
    /// </summary>
    public static bool DoesEnemyTypeSpawnInMap(string modelGroup, OutsideZoneType zoneType, InsideRoomType bunkerType)
    {
        OutsideZoneType enemyTypeZoneType;
        InsideRoomType[] enemyTypeBunkerTypes;
        GetRoomTypeForEnemyGroup(modelGroup, out enemyTypeZoneType, out enemyTypeBunkerTypes);
        
        // numTypes is ruled out first so that a group without an outdoor zone never matches a
        // zoneType argument of numTypes.
        if(enemyTypeZoneType != OutsideZoneType.numTypes && enemyTypeZoneType == zoneType)
        {
            // Found a matching outside zone type
            return true;
        }
        else if(!enemyTypeBunkerTypes.Contains(InsideRoomType.any) && enemyTypeBunkerTypes.Contains(bunkerType))
        {
            // Found a matching inside room type
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Shape: optional "The ", optional adjective, the central noun, optional suffix, for example
    /// "The Shiny Sparrow Mk. 2" or just "Viper".
    /// </summary>
    public static string GetRandomShipName()
    {
        if (!shipNameListsInitialized)
        {
            InitializeShipNameLists();
        }
        // Format arguments run left to right, so the FlipCoin calls come in the order adjective,
        // "The", suffix, and under a fixed seed reordering the arguments changes the names
        // produced. Placeholder {2} only moves where "The " is printed.
        var individualString = string.Format("{2}{0}{1}{3}"
            ,FlipCoin() ? Adjectives.GetRandom() + " " : string.Empty
            ,AnimalNames.GetRandom()
            ,FlipCoin() ? "The " : string.Empty
            ,FlipCoin() ? " " + Suffixes.GetRandom() : string.Empty);

        return individualString;
    }

    private static void InitializeShipNameLists()
    {
        // AnimalNames holds many words that are not animals; every entry is used the same way, as
        // the ship's central noun.
        AnimalNames = new List<string>();
        AnimalNames.Add("Sparrow");
        AnimalNames.Add("Viper");
        AnimalNames.Add("Pigeon");
        AnimalNames.Add("Panda");
        AnimalNames.Add("Vole");
        AnimalNames.Add("Tiger");
        AnimalNames.Add("Leech");
        AnimalNames.Add("Tortoise");
        AnimalNames.Add("Anaconda");
        AnimalNames.Add("Meerkat");
        AnimalNames.Add("Seastar");
        AnimalNames.Add("Strumpet");
        AnimalNames.Add("Frog");
        AnimalNames.Add("Coolio");
        AnimalNames.Add("Owl");
        AnimalNames.Add("Cooper");
        AnimalNames.Add("Andy");
        AnimalNames.Add("Log");
        AnimalNames.Add("Bug");
        AnimalNames.Add("Albert");
        AnimalNames.Add("Spirit");
        AnimalNames.Add("Horke");
        AnimalNames.Add("Cash");
        AnimalNames.Add("Seitan");
        AnimalNames.Add("Tofu");
        AnimalNames.Add("Bean");
        AnimalNames.Add("Maiden");
        AnimalNames.Add("Faucet");
        AnimalNames.Add("Maestro");
        AnimalNames.Add("Option");
        AnimalNames.Add("Curve");
        AnimalNames.Add("Redux");
        AnimalNames.Add("Torpoid");
        AnimalNames.Add("Penguin");
        AnimalNames.Add("Triad");
        AnimalNames.Add("Quadro");
        AnimalNames.Add("Delta");
        AnimalNames.Add("Duck");
        AnimalNames.Add("Narwhal");
        AnimalNames.Add("Guybrush");
        AnimalNames.Add("Era");
        AnimalNames.Add("Horror");
        AnimalNames.Add("Spectre");
        AnimalNames.Add("Serpent");
        AnimalNames.Add("Slug");
        AnimalNames.Add("Phoenix");
        AnimalNames.Add("Sniper");
        AnimalNames.Add("Titan");
        AnimalNames.Add("Recluse");
        AnimalNames.Add("Boat");
        AnimalNames.Add("Force");
        AnimalNames.Add("Nightmare");
        AnimalNames.Add("Ox");
        AnimalNames.Add("Blade");
        AnimalNames.Add("Gremlin");
        AnimalNames.Add("Steed");
        AnimalNames.Add("Unicorn");
        AnimalNames.Add("Pixel");
        AnimalNames.Add("Ravager");
        AnimalNames.Add("Spider");
        AnimalNames.Add("Siren");
        AnimalNames.Add("Cow");
        AnimalNames.Add("Behemoth");
        AnimalNames.Add("Herald");
        AnimalNames.Add("Harbinger");
        AnimalNames.Add("Insect");
        AnimalNames.Add("Hunter");
        AnimalNames.Add("Bucket");
        AnimalNames.Add("Rat");
        AnimalNames.Add("Baron");
        AnimalNames.Add("Destroyer");
        AnimalNames.Add("Frigate");
        AnimalNames.Add("Corvette");
        AnimalNames.Add("Cola");
        AnimalNames.Add("King");
        AnimalNames.Add("Duke");
        AnimalNames.Add("Prince");
        AnimalNames.Add("Emperor");
        AnimalNames.Add("Count");
        AnimalNames.Add("Knight");
        AnimalNames.Add("Gentleman");
        AnimalNames.Add("Lady");
        AnimalNames.Add("Beggar");
        AnimalNames.Add("Bumblebee");
        AnimalNames.Add("Hogwash");
        AnimalNames.Add("Rustbag");
        AnimalNames.Add("Sea Cucumber");
        AnimalNames.Add("Potato");
        AnimalNames.Add("Hammer");
        AnimalNames.Add("Monster");
        AnimalNames.Add("Kitten");
        AnimalNames.Add("Mattress");
        AnimalNames.Add("Jack");
        AnimalNames.Add("Hammer");
        AnimalNames.Add("Snake");
        AnimalNames.Add("Boss");
        AnimalNames.Add("Nugget");
        AnimalNames.Add("Wurst");
        AnimalNames.Add("Lurker");
        AnimalNames.Add("Sheep");
        AnimalNames.Add("Cannon");
        AnimalNames.Add("Zombie");
        AnimalNames.Add("Tumor");
        AnimalNames.Add("Brute");
        AnimalNames.Add("Fog");
        AnimalNames.Add("Party");
        AnimalNames.Add("Sandwich");
        AnimalNames.Add("Nightmare");
        AnimalNames.Add("Cookie");
        AnimalNames.Add("Sloth");
        AnimalNames.Add("Freak");
        AnimalNames.Add("Samurai");
        AnimalNames.Add("Bandit");
        AnimalNames.Add("Gear");
        AnimalNames.Add("Seahorse");
        AnimalNames.Add("Pony");
        AnimalNames.Add("Donkey");
        AnimalNames.Add("Wolf");
        AnimalNames.Add("Whale");
        AnimalNames.Add("Gekko");
        AnimalNames.Add("Rooster");
        AnimalNames.Add("Butcher");
        AnimalNames.Add("Sombrero");
        AnimalNames.Add("Heart");
        AnimalNames.Add("Bug");
        AnimalNames.Add("Fireball");
        AnimalNames.Add("Executor");
        AnimalNames.Add("Moose");
        AnimalNames.Add("Block");
        AnimalNames.Add("Cheese");
        AnimalNames.Add("Box");
        AnimalNames.Add("Fortress");
        AnimalNames.Add("Shark");
        AnimalNames.Add("Ram");
        AnimalNames.Add("Pig");
        AnimalNames.Add("Tyrant");
        AnimalNames.Add("Crow");
        AnimalNames.Add("Terror");
        AnimalNames.Add("Love");
        AnimalNames.Add("Oxymoron");
        AnimalNames.Add("Dwarf");
        AnimalNames.Add("Pickle");
        AnimalNames.Add("Division");
        AnimalNames.Add("Shoe");
        AnimalNames.Add("Biscuit");
        AnimalNames.Add("Mirage");
        AnimalNames.Add("Camel");
        AnimalNames.Add("Damage");
        AnimalNames.Add("Maiden");
        AnimalNames.Add("Crusade");
        AnimalNames.Add("Bertha");
        AnimalNames.Add("Mouse");
        AnimalNames.Add("Victory");
        AnimalNames.Add("Arrow");
        AnimalNames.Add("Mushroom");
        AnimalNames.Add("Goat");
        AnimalNames.Add("Liberty");
        AnimalNames.Add("Beef");
        AnimalNames.Add("Confidence");
        AnimalNames.Add("Chaos");
        AnimalNames.Add("Guillotine");
        AnimalNames.Add("Ambassador");
        AnimalNames.Add("Hive");
        AnimalNames.Add("Tarantula");
        AnimalNames.Add("Abomination");
        AnimalNames.Add("Treasure");
        AnimalNames.Add("Lance");
        AnimalNames.Add("Popcorn");
        AnimalNames.Add("Cobra");
        AnimalNames.Add("Kid");
        AnimalNames.Add("Coconut");
        AnimalNames.Add("Leviathan");
        AnimalNames.Add("Chamber");
        AnimalNames.Add("Gatekeeper");
        AnimalNames.Add("Bone");
        AnimalNames.Add("Carcass");
        AnimalNames.Add("Goliath");
        AnimalNames.Add("Lion");
        AnimalNames.Add("Smile");
        AnimalNames.Add("Smith");
        AnimalNames.Add("Well");
        AnimalNames.Add("Servant");
        AnimalNames.Add("Pearl");
        AnimalNames.Add("Cry");
        AnimalNames.Add("Dodger");
        AnimalNames.Add("Raider");
        AnimalNames.Add("Nebula");
        AnimalNames.Add("Rocket");
        AnimalNames.Add("Hedgehog");
        AnimalNames.Add("Courier");
        AnimalNames.Add("Sponge");
        AnimalNames.Add("Avalanche");
        AnimalNames.Add("Onion");
        AnimalNames.Add("Violence");
        AnimalNames.Add("Trauma");
        AnimalNames.Add("Forge");
        AnimalNames.Add("Echo");
        AnimalNames.Add("Spatula");
        AnimalNames.Add("Raptor");
        AnimalNames.Add("Muffin");
        AnimalNames.Add("Beetle");
        AnimalNames.Add("Chicken");
        AnimalNames.Add("Blob");
        AnimalNames.Add("Carp");
        AnimalNames.Add("Goldfish");
        AnimalNames.Add("Rose");
        AnimalNames.Add("Fanatic");
        AnimalNames.Add("Steve");
        AnimalNames.Add("Squid");
        AnimalNames.Add("Department");
        AnimalNames.Add("Red");
        AnimalNames.Add("Light");
        AnimalNames.Add("Display");
        AnimalNames.Add("Bear");
        AnimalNames.Add("Reference");
        AnimalNames.Add("Cutter");
        AnimalNames.Add("Apocalypse");
        AnimalNames.Add("Monk");
        AnimalNames.Add("Bunny");
        AnimalNames.Add("Travesty");
        AnimalNames.Add("Disaster");
        AnimalNames.Add("Gnawer");
        AnimalNames.Add("Bootlicker");
        AnimalNames.Add("Gym");
        AnimalNames.Add("Toupee");
        AnimalNames.Add("Hideout");
        AnimalNames.Add("Cornball");
        AnimalNames.Add("Pea");
        AnimalNames.Add("Baboon");
        AnimalNames.Add("Ferry");
        AnimalNames.Add("Spoon");
        AnimalNames.Add("Heart");
        AnimalNames.Add("Sagittarius");
        AnimalNames.Add("Pile");
        AnimalNames.Add("Plum");
        AnimalNames.Add("Creep");
        AnimalNames.Add("Beelzebub");
        AnimalNames.Add("Raindance");
        AnimalNames.Add("Rain");
        AnimalNames.Add("Twin");
        AnimalNames.Add("Gideon");
        AnimalNames.Add("Horn");
        AnimalNames.Add("Visage");
        AnimalNames.Add("Heretic");
        AnimalNames.Add("Chimaera");
        AnimalNames.Add("Witness");
        AnimalNames.Add("Gut");
        AnimalNames.Add("Dumpling");
        AnimalNames.Add("Scarab");
        AnimalNames.Add("Prey");
        AnimalNames.Add("Wraith");
        AnimalNames.Add("Boy");
        AnimalNames.Add("Dragonfly");
        AnimalNames.Add("Flier");

        Adjectives = new List<string>();
        Adjectives.Add("Shiny");
        Adjectives.Add("Annual");
        Adjectives.Add("Flashy");
        Adjectives.Add("Old Reliable");
        Adjectives.Add("Speedy");
        Adjectives.Add("Exact");
        Adjectives.Add("Possible");
        Adjectives.Add("General");
        Adjectives.Add("Pudgy");
        Adjectives.Add("Several");
        Adjectives.Add("Severe");
        Adjectives.Add("Hardy");
        Adjectives.Add("Heady");
        Adjectives.Add("Homely");
        Adjectives.Add("Splendid");
        Adjectives.Add("Impudent");
        Adjectives.Add("Questionable");
        Adjectives.Add("Century");
        Adjectives.Add("Oligarch");
        Adjectives.Add("Executive");
        Adjectives.Add("Ticklish");
        Adjectives.Add("Summary");
        Adjectives.Add("Horke");
        Adjectives.Add("Fluctuation");
        Adjectives.Add("Radiant");
        Adjectives.Add("Frictionless");
        Adjectives.Add("Pneumatic");
        Adjectives.Add("New");
        Adjectives.Add("Ancient");
        Adjectives.Add("Mysterious");
        Adjectives.Add("Dripping");
        Adjectives.Add("Theta");
        Adjectives.Add("Optical");
        Adjectives.Add("Grinning");
        Adjectives.Add("Screaming");
        Adjectives.Add("Spanner");
        Adjectives.Add("Spandex");
        Adjectives.Add("Silk");
        Adjectives.Add("Wooden");
        Adjectives.Add("Ripe");
        Adjectives.Add("Quadratic");
        Adjectives.Add("Epoc");
        Adjectives.Add("Eldritch");
        Adjectives.Add("Bloody");
        Adjectives.Add("Cruel");
        Adjectives.Add("Holy");
        Adjectives.Add("Hideous");
        Adjectives.Add("Space");
        Adjectives.Add("Battle");
        Adjectives.Add("Frail");
        Adjectives.Add("Explosive");
        Adjectives.Add("Hellspawn");
        Adjectives.Add("Ancient");
        Adjectives.Add("Alpha");
        Adjectives.Add("Leaky");
        Adjectives.Add("Wooden");
        Adjectives.Add("Berserking");
        Adjectives.Add("Savage");
        Adjectives.Add("Righteous");
        Adjectives.Add("Rickety");
        Adjectives.Add("Man-Eater");
        Adjectives.Add("Throbbing");
        Adjectives.Add("Cursed");
        Adjectives.Add("Divine");
        Adjectives.Add("Ancient");
        Adjectives.Add("Forgotten");
        Adjectives.Add("Seductive");
        Adjectives.Add("Rusty");
        Adjectives.Add("S.S.");
        Adjectives.Add("Type 4");
        Adjectives.Add("The First");
        Adjectives.Add("Solid");
        Adjectives.Add("Big");
        Adjectives.Add("Curry");
        Adjectives.Add("Disco");
        Adjectives.Add("Rolling");
        Adjectives.Add("Naked");
        Adjectives.Add("Royal");
        Adjectives.Add("Burning");
        Adjectives.Add("Spiteful");
        Adjectives.Add("Weeping");
        Adjectives.Add("Volatile");
        Adjectives.Add("Wall of");
        Adjectives.Add("Sad");
        Adjectives.Add("Enraged");
        Adjectives.Add("Merry");
        Adjectives.Add("Bent");
        Adjectives.Add("War");
        Adjectives.Add("Loyal");
        Adjectives.Add("Sheepish");
        Adjectives.Add("Freakish");
        Adjectives.Add("Wild");
        Adjectives.Add("Tin");
        Adjectives.Add("Copper");
        Adjectives.Add("Nuclear");
        Adjectives.Add("Double");
        Adjectives.Add("Terrible");
        Adjectives.Add("Naughty");
        Adjectives.Add("Advanced");
        Adjectives.Add("Metal");
        Adjectives.Add("Romantic");
        Adjectives.Add("Hungry");
        Adjectives.Add("Excited");
        Adjectives.Add("Star");
        Adjectives.Add("Cosmic");
        Adjectives.Add("Galactic");
        Adjectives.Add("Rebel");
        Adjectives.Add("Big Bad");
        Adjectives.Add("Hairy");
        Adjectives.Add("Odd");
        Adjectives.Add("Radical");
        Adjectives.Add("Classic");
        Adjectives.Add("Mystery");
        Adjectives.Add("Gentle");
        Adjectives.Add("Grand");
        Adjectives.Add("Slimy");
        Adjectives.Add("Cardboard");
        Adjectives.Add("Neon");
        Adjectives.Add("Solar");
        Adjectives.Add("Dark");
        Adjectives.Add("Minor");
        Adjectives.Add("First");
        Adjectives.Add("Storm");
        Adjectives.Add("Doom");
        Adjectives.Add("Killer");
        Adjectives.Add("Cute");
        Adjectives.Add("Ironic");
        Adjectives.Add("Disappearing");
        Adjectives.Add("No Man's");
        Adjectives.Add("Pixel");
        Adjectives.Add("Idle");
        Adjectives.Add("Half Eaten");
        Adjectives.Add("Collapsing");
        Adjectives.Add("Sleek");
        Adjectives.Add("Tone-Deaf");
        Adjectives.Add("Inconsiderate");
        Adjectives.Add("Limping");
        Adjectives.Add("Limp");
        Adjectives.Add("Consistent");
        Adjectives.Add("Haunted");
        Adjectives.Add("Mega");
        Adjectives.Add("Imperial");
        Adjectives.Add("Tasty");
        Adjectives.Add("Gliding");
        Adjectives.Add("Hulking");
        Adjectives.Add("Super");
        Adjectives.Add("Eternal");
        Adjectives.Add("Mom's");
        Adjectives.Add("Platinum");
        Adjectives.Add("Safety");
        Adjectives.Add("Champion");
        Adjectives.Add("Lil'");
        Adjectives.Add("Dry");
        Adjectives.Add("Lucky");
        Adjectives.Add("Power");
        Adjectives.Add("Effortless");
        Adjectives.Add("Cute");
        Adjectives.Add("Darkest");
        Adjectives.Add("Rainbow");
        Adjectives.Add("Esoteric");
        Adjectives.Add("Burly");
        Adjectives.Add("Beat Up");
        Adjectives.Add("Mutant");
        Adjectives.Add("Noble");
        Adjectives.Add("Portable");
        Adjectives.Add("Anti-Gravity");
        Adjectives.Add("Verbose");
        Adjectives.Add("Armored");
        Adjectives.Add("Spacefaring");
        Adjectives.Add("Fun");
        Adjectives.Add("Satisfying");
        Adjectives.Add("Null");
        Adjectives.Add("Acceptable");
        Adjectives.Add("Spooky");
        Adjectives.Add("Ye Olde");
        Adjectives.Add("Super Meat");
        Adjectives.Add("Cyber");
        Adjectives.Add("Hellfire");
        Adjectives.Add("Seventh");
        Adjectives.Add("Plastic");
        Adjectives.Add("Extra Hot");
        Adjectives.Add("Deep");
        Adjectives.Add("Northern");
        Adjectives.Add("Rock");
        Adjectives.Add("J");
        Adjectives.Add("Warcry of the");
        Adjectives.Add("Black");
        Adjectives.Add("Defense");
        Adjectives.Add("Dishonest");
        Adjectives.Add("Dragon's");
        Adjectives.Add("Morning");
        Adjectives.Add("Sunlight");
        Adjectives.Add("Red");
        Adjectives.Add("MC");
        Adjectives.Add("Denim");
        Adjectives.Add("Economical");
        Adjectives.Add("Lone");
        Adjectives.Add("Flat");
        Adjectives.Add("Self-Fulfilling");
        Adjectives.Add("Spicy");
        Adjectives.Add("Weeping");
        Adjectives.Add("Special");
        Adjectives.Add("Magic");
        Adjectives.Add("Total");
        Adjectives.Add("Self-Cleaning");
        Adjectives.Add("Rude");
        Adjectives.Add("Humble");
        Adjectives.Add("Drowned");
        Adjectives.Add("Balanced");
        Adjectives.Add("Over the Top");
        Adjectives.Add("Cynical");
        Adjectives.Add("Organ");
        Adjectives.Add("Repulsive");
        Adjectives.Add("Surprising");
        Adjectives.Add("Funky");
        Adjectives.Add("Moon");
        Adjectives.Add("Anxious");
        Adjectives.Add("Techno");
        Adjectives.Add("Spiny");
        Adjectives.Add("1st Class");
        Adjectives.Add("Silky Smooth");
        Adjectives.Add("Sassy");
        Adjectives.Add("Cheeky");
        Adjectives.Add("Suspicious");
        Adjectives.Add("Interesting");
        Adjectives.Add("Tropical");
        Adjectives.Add("Greasy");
        Adjectives.Add("Avatar of the");
        Adjectives.Add("Generic");
        Adjectives.Add("Trivial");
        Adjectives.Add("Leather");
        Adjectives.Add("Symphony of the");
        Adjectives.Add("Uncompromising");
        Adjectives.Add("Curse of the");
        Adjectives.Add("Blind");
        Adjectives.Add("Terrifying");
        Adjectives.Add("Third-Rate");
        Adjectives.Add("Redundant");
        Adjectives.Add("Ludicrous");
        Adjectives.Add("Crown of the");
        Adjectives.Add("Disguised");
        Adjectives.Add("Secret");
        Adjectives.Add("Exceptional");
        Adjectives.Add("Cold");
        Adjectives.Add("Stone Cold");
        Adjectives.Add("Final");
        Adjectives.Add("Fourth");
        Adjectives.Add("Freezing");
        Adjectives.Add("Midnight");
        Adjectives.Add("Secretive");
        Adjectives.Add("Infested");
        Adjectives.Add("Damp");
        Adjectives.Add("Lavender");
        Adjectives.Add("Clockwise");
        Adjectives.Add("Anticlockwise");
        Adjectives.Add("Holographic");
        Adjectives.Add("Iffy");
        Adjectives.Add("Fungous");
        Adjectives.Add("Fusty");
        Adjectives.Add("Extempore");
        Adjectives.Add("Erratic");
        Adjectives.Add("Gentle");
        Adjectives.Add("Horizontal");
        Adjectives.Add("Giggling");
        Adjectives.Add("Not Your");
        Adjectives.Add("Baby");
        Adjectives.Add("Great");
        Adjectives.Add("Gutted");
        Adjectives.Add("Rotten");
        Adjectives.Add("Lunatic");
        Adjectives.Add("Smoky");
        Adjectives.Add("Adult");
        Adjectives.Add("Coiled");
        Adjectives.Add("Mama");
        Adjectives.Add("Unborn");

        // Suffixes follow a space, so an entry beginning with "-" reads as in "Sparrow - 9G".
        Suffixes = new List<string>();
        Suffixes.Add("Mk. 2");
        Suffixes.Add("IV");
        Suffixes.Add("Jr.");
        Suffixes.Add("EVO");
        Suffixes.Add("III");
        Suffixes.Add("XD");
        Suffixes.Add("3");
        Suffixes.Add("17");
        Suffixes.Add("Robot");
        Suffixes.Add("E.E.");
        Suffixes.Add("Deluxe");
        Suffixes.Add("x86");
        Suffixes.Add("CORE");
        Suffixes.Add("42");
        Suffixes.Add("PP");
        Suffixes.Add("64");
        Suffixes.Add("1337");
        Suffixes.Add("System");
        Suffixes.Add("Pipe");
        Suffixes.Add("R-X");
        Suffixes.Add("semi");
        Suffixes.Add("Auto");
        Suffixes.Add("Cruiser");
        Suffixes.Add("18");
        Suffixes.Add("#5");
        Suffixes.Add("1.0");
        Suffixes.Add("2.0");
        Suffixes.Add("3.0");
        Suffixes.Add("4.2");
        Suffixes.Add("Alpha");
        Suffixes.Add("Beta");
        Suffixes.Add("Gamma");
        Suffixes.Add("Mark 4");
        Suffixes.Add("Mark 7");
        Suffixes.Add("XVIII");
        Suffixes.Add("UPS");
        Suffixes.Add("MAX");
        Suffixes.Add("Air");
        Suffixes.Add("Mini");
        Suffixes.Add("- 9G");
        Suffixes.Add("Retro");
        Suffixes.Add("h4x");
        Suffixes.Add("- Collector's Edition");
        Suffixes.Add("Esq.");
        Suffixes.Add("10");
        Suffixes.Add("Nano");
        Suffixes.Add("Prototype");
        Suffixes.Add("Series I");
        Suffixes.Add("Series II");
        Suffixes.Add("Series III");
        Suffixes.Add("The Third");
        Suffixes.Add("13-2");
        Suffixes.Add("404");
        Suffixes.Add("TX-55");
        Suffixes.Add("D");
        Suffixes.Add("REX");
        Suffixes.Add("3D");
        Suffixes.Add("2D");
        Suffixes.Add("CD");
        Suffixes.Add("of Doom");
        Suffixes.Add("From Outer Space");
        Suffixes.Add("Z");
        Suffixes.Add("Color");
        Suffixes.Add("of Love");
        Suffixes.Add("Solid");
        Suffixes.Add("of Destiny");
        Suffixes.Add("0.1b");
        Suffixes.Add("10/10");
        Suffixes.Add("();");
        Suffixes.Add("Mobile");
        Suffixes.Add("52");
        Suffixes.Add("of Gold");
        Suffixes.Add("XL");
        Suffixes.Add("One");
        Suffixes.Add("of Steel");
        Suffixes.Add("Pro");
        Suffixes.Add("Omicron");
        Suffixes.Add("Advanced");
        Suffixes.Add("Eater");
        Suffixes.Add("Destroyer");
        Suffixes.Add("SSD");
        Suffixes.Add("Glider");
        Suffixes.Add("Hauler");
        Suffixes.Add("Simulator");
        Suffixes.Add("From Beyond");
        Suffixes.Add("of Freedom");
        Suffixes.Add("on Fire");
        Suffixes.Add("Wagon");
        Suffixes.Add("2X");
        Suffixes.Add("k3");
        Suffixes.Add("9000");
        Suffixes.Add("2001");
        Suffixes.Add("Automat");
        Suffixes.Add("19XX");
        Suffixes.Add("Tech. 2.0");
        Suffixes.Add("of Legends");
        Suffixes.Add("4DS");
        Suffixes.Add("9");
        Suffixes.Add("Ship");
        Suffixes.Add("OTI");
        Suffixes.Add("Hub");
        Suffixes.Add("40K");
        Suffixes.Add("Legacy");
        Suffixes.Add("of the South");
        Suffixes.Add("V3.5");
        Suffixes.Add("512");
        Suffixes.Add("8b");
        Suffixes.Add("Vessel");
        Suffixes.Add("Extreme");
        Suffixes.Add("Prime");
        Suffixes.Add("Micro");
        Suffixes.Add("Platform");
        Suffixes.Add("to the Max");
        Suffixes.Add("of Violence");
        Suffixes.Add("of Redundancy");
        Suffixes.Add("from the Future");
        Suffixes.Add("from the Past");
        Suffixes.Add("of Iron");
        Suffixes.Add("of Stone");
        Suffixes.Add("Placeholder");
        Suffixes.Add("of the Depths");

        shipNameListsInitialized = true;
    }
    
    /// <summary>
    /// Shape: optional prefix, first name, optional last name, each option decided by a fair coin,
    /// giving for example "Sir Jakk The Meek" or just "Jakk".
    /// </summary>
    public static string GetRandomBountyName()
    {
        if (!bountyNameListsInitialized)
        {
            InitializeBountyNameLists();
        }
        
        // Argument order puts the prefix's coin flip before the last name's.
        var individualString = string.Format("{0}{1}{2}"
            ,FlipCoin() ? BountyPrefixes.GetRandom() + " ":string.Empty
            ,BountyFirstNames.GetRandom()
            ,FlipCoin() ? " " + BountyLastNames.GetRandom() : string.Empty);
          
        return individualString;
    }
    
    /// <summary>
    /// Public, so it can be called ahead of first use; each call replaces the three lists with new
    /// ones and sets the flag at the end.
    /// </summary>
    public static void InitializeBountyNameLists()
    {
        BountyFirstNames = new List<string>();
        BountyFirstNames.Add("Pass");
        BountyFirstNames.Add("Pill");
        BountyFirstNames.Add("Pew");
        BountyFirstNames.Add("White");
        BountyFirstNames.Add("Home");
        BountyFirstNames.Add("Cool");
        BountyFirstNames.Add("Ber");
        BountyFirstNames.Add("Ann");
        BountyFirstNames.Add("Jakk");
        BountyFirstNames.Add("Gravelloth");
        BountyFirstNames.Add("Nion");
        BountyFirstNames.Add("Isakk");
        BountyFirstNames.Add("Lex");
        BountyFirstNames.Add("Omo");
        BountyFirstNames.Add("Tal");
        BountyFirstNames.Add("R'tu");
        BountyFirstNames.Add("Joou");
        BountyFirstNames.Add("K'ko");
        BountyFirstNames.Add("Kol");
        BountyFirstNames.Add("R-Ten");
        BountyFirstNames.Add("Trukk");
        BountyFirstNames.Add("Gurkh");
        BountyFirstNames.Add("Crit");
        BountyFirstNames.Add("Wagh");
        BountyFirstNames.Add("Dalf");
        BountyFirstNames.Add("Donk");
        BountyFirstNames.Add("Cage");
        BountyFirstNames.Add("Bile");
        BountyFirstNames.Add("Grim");
        BountyFirstNames.Add("Scar");
        BountyFirstNames.Add("Boss");
        BountyFirstNames.Add("Lion");
        BountyFirstNames.Add("Rock");
        BountyFirstNames.Add("Bonesmash");
        BountyFirstNames.Add("Larry");
        BountyFirstNames.Add("S'na");
        BountyFirstNames.Add("Cut");
        BountyFirstNames.Add("Cyst");
        BountyFirstNames.Add("Jean Luc");
        BountyFirstNames.Add("William");
        BountyFirstNames.Add("Harry");
        BountyFirstNames.Add("Severus");
        BountyFirstNames.Add("He");
        BountyFirstNames.Add("Wyrm");
        BountyFirstNames.Add("Rip");
        BountyFirstNames.Add("Deth");
        BountyFirstNames.Add("Huff");
        BountyFirstNames.Add("Aghrolord");
        BountyFirstNames.Add("Babylon");
        BountyFirstNames.Add("Gui");
        BountyFirstNames.Add("Nine");
        BountyFirstNames.Add("Nerf");
        BountyFirstNames.Add("Razor");
        BountyFirstNames.Add("Bobby");
        BountyFirstNames.Add("Steve");
        BountyFirstNames.Add("Stabber");
        BountyFirstNames.Add("Squirt");
        BountyFirstNames.Add("Megatox");
        BountyFirstNames.Add("Apokkalyps");
        BountyFirstNames.Add("Sin");
        BountyFirstNames.Add("Tan");
        BountyFirstNames.Add("Loobrok");
        BountyFirstNames.Add("Meer");
        BountyFirstNames.Add("Norma");
        BountyFirstNames.Add("Fang");
        BountyFirstNames.Add("Gear");
        BountyFirstNames.Add("Wiggly");
        BountyFirstNames.Add("Slasher");
        BountyFirstNames.Add("Killburn");
        BountyFirstNames.Add("Burp");
        BountyFirstNames.Add("Gryt");
        BountyFirstNames.Add("Tyrone");
        BountyFirstNames.Add("Mound");

        BountyLastNames = new List<string>();
        BountyLastNames.Add("Quebec");
        BountyLastNames.Add("Lumen");
        BountyLastNames.Add("Dairy");
        BountyLastNames.Add("Tupee");
        BountyLastNames.Add("Oyster");
        BountyLastNames.Add("Liper");
        BountyLastNames.Add("Seiko");
        BountyLastNames.Add("Usako");
        BountyLastNames.Add("The Merciless");
        BountyLastNames.Add("The Destroyer");
        BountyLastNames.Add("The Meek");
        BountyLastNames.Add("The Slimy");
        BountyLastNames.Add("Deathcaller");
        BountyLastNames.Add("Voidscream");
        BountyLastNames.Add("Starbash");
        BountyLastNames.Add("The Charming");
        BountyLastNames.Add("The Gluttonous");
        BountyLastNames.Add("The Deaf");
        BountyLastNames.Add("Tale");
        BountyLastNames.Add("Maw");
        BountyLastNames.Add("of Nightmares");
        BountyLastNames.Add("Bonegrinder");
        BountyLastNames.Add("Yolk");
        BountyLastNames.Add("the Torturer");
        BountyLastNames.Add("Piercer");
        BountyLastNames.Add("Dread");
        BountyLastNames.Add("Maulbash");
        BountyLastNames.Add("The Fallen");
        BountyLastNames.Add("of Terror");
        BountyLastNames.Add("Talon");
        BountyLastNames.Add("Keh");
        BountyLastNames.Add("The Foolish");
        BountyLastNames.Add("Cut");
        BountyLastNames.Add("Hardhead");
        BountyLastNames.Add("Picard");
        BountyLastNames.Add("Shatterer");
        BountyLastNames.Add("Calahan");
        BountyLastNames.Add("Snape");
        BountyLastNames.Add("Potter");
        BountyLastNames.Add("Mountain");
        BountyLastNames.Add("Man");
        BountyLastNames.Add("Situation");
        BountyLastNames.Add("Warbringer");
        BountyLastNames.Add("The Infested");
        BountyLastNames.Add("Ripper");
        BountyLastNames.Add("Tomb");
        BountyLastNames.Add("Headchop");
        BountyLastNames.Add("Lokk");
        BountyLastNames.Add("of Legends");
        BountyLastNames.Add("of the Void");
        BountyLastNames.Add("the Hunter");
        BountyLastNames.Add("Mega-Devourer");
        BountyLastNames.Add("Phantom");
        BountyLastNames.Add("Blade");
        BountyLastNames.Add("of the Depths");
        BountyLastNames.Add("the Empty");
        BountyLastNames.Add("the Tormentor");
        BountyLastNames.Add("of Redundancy");
        BountyLastNames.Add("the Wounded");
        BountyLastNames.Add("the Murderous");
        BountyLastNames.Add("Bloodthirst");
        BountyLastNames.Add("Warbone");
        BountyLastNames.Add("the Magnificent");
        BountyLastNames.Add("of the Apocalypse");
        BountyLastNames.Add("the Brutal");
        BountyLastNames.Add("Duskrat");
        BountyLastNames.Add("Deathboom");
        BountyLastNames.Add("Toxibang");
        BountyLastNames.Add("Xenocide");
        BountyLastNames.Add("Fatale");
        BountyLastNames.Add("Striker");
        BountyLastNames.Add("Mound");
        BountyLastNames.Add("Dongsmasher");
        
        BountyPrefixes = new List<string>();
        BountyPrefixes.Add("Sir");
        BountyPrefixes.Add("Madam");
        BountyPrefixes.Add("Lady");
        BountyPrefixes.Add("Lord");
        BountyPrefixes.Add("Warlord");
        BountyPrefixes.Add("Commander");
        BountyPrefixes.Add("Brother");
        BountyPrefixes.Add("Sister");
        BountyPrefixes.Add("Manager");
        BountyPrefixes.Add("Deadly");
        BountyPrefixes.Add("Punctual");
        BountyPrefixes.Add("Big");
        BountyPrefixes.Add("Grand");
        BountyPrefixes.Add("Captain");
        BountyPrefixes.Add("Red");
        BountyPrefixes.Add("Vile");
        BountyPrefixes.Add("Wretched");
        BountyPrefixes.Add("Yog");
        BountyPrefixes.Add("Northern");
        BountyPrefixes.Add("Sentinel");
        BountyPrefixes.Add("Keeper");
        BountyPrefixes.Add("Wicked");
        BountyPrefixes.Add("Solid");
        BountyPrefixes.Add("Tiny");
        BountyPrefixes.Add("Dirty");
        BountyPrefixes.Add("Blind");
        BountyPrefixes.Add("Sergeant");
        BountyPrefixes.Add("Colonel");
        BountyPrefixes.Add("Professor");
        BountyPrefixes.Add("Dr.");
        BountyPrefixes.Add("Magister");
        BountyPrefixes.Add("The");
        BountyPrefixes.Add("Sad");
        BountyPrefixes.Add("High");
        BountyPrefixes.Add("Wormy");
        BountyPrefixes.Add("Rough");
        BountyPrefixes.Add("Executioner");
        BountyPrefixes.Add("High Lord");
        BountyPrefixes.Add("Councilor");
        BountyPrefixes.Add("Recruit");
        BountyPrefixes.Add("N.");
        BountyPrefixes.Add("Vessel");
        BountyPrefixes.Add("Funky");
        BountyPrefixes.Add("Tormentor");
        BountyPrefixes.Add("Redundant");
        BountyPrefixes.Add("Stabby");
        BountyPrefixes.Add("Follower");
        BountyPrefixes.Add("Sinister");
        BountyPrefixes.Add("Baron");
        BountyPrefixes.Add("Bloody");
        BountyPrefixes.Add("Duke");
        BountyPrefixes.Add("Vassal");
        BountyPrefixes.Add("Spymaster");
        BountyPrefixes.Add("Mean");
        BountyPrefixes.Add("Big Bad");
        BountyPrefixes.Add("Leather");
        BountyPrefixes.Add("Saggy");
        BountyPrefixes.Add("Meta");
        

        bountyNameListsInitialized = true;
    }
    
    /// <summary>
    /// Builds a new list on every call and returns one entry; nothing is cached, so each call
    /// allocates the whole list. "burn" is listed twice.
    /// </summary>
    public static string GetRandomVerb()
    {
        var list = new List<string>();
        list.Add("research");
        list.Add("scold");
        list.Add("concentrate on");
        list.Add("cure");
        list.Add("trouble");
        list.Add("drum gently on");
        list.Add("burn");
        list.Add("wink at");
        list.Add("poke at");
        list.Add("fiddle with");
        list.Add("maintain");
        list.Add("eat");
        list.Add("punch");
        list.Add("object to");
        list.Add("observe");
        list.Add("scan");
        list.Add("slap");
        list.Add("disintegrate");
        list.Add("tackle");
        list.Add("sneer at");
        list.Add("exterminate");
        list.Add("talk to");
        list.Add("smell");
        list.Add("consume");
        list.Add("pick apart");
        list.Add("damage");
        list.Add("smash");
        list.Add("flip");
        list.Add("burn");
        list.Add("cryo-freeze");
        list.Add("teleport");
        list.Add("mind-read");
        list.Add("misplace");
        list.Add("contemplate");
        list.Add("materialize");
        list.Add("upgrade");
        list.Add("solidify");
        list.Add("torment");
        list.Add("liquify");
        list.Add("copy-paste");
        list.Add("re-color");
        list.Add("polish");
        list.Add("display");
        list.Add("throw around");
        list.Add("play with");
        list.Add("experiment on");
        list.Add("replicate");
        list.Add("paint on");
        return list.GetRandom();
    }
    /// <summary>
    /// Same build-then-pick pattern as GetRandomVerb, over device names.
    /// </summary>
    public static string GetRandomTech()
    {
        var list = new List<string>();
        list.Add("Self-Mindreading Apparatus");
        list.Add("Self-Eating Watermelon");
        list.Add("Bullet Explosion Doubler");
        list.Add("Stealth Lamp");
        list.Add("Rainbow-Camo");
        list.Add("Caramel Flavoured Bug Repellant");
        list.Add("Night Time Sunglasses");
        list.Add("Hands-Free Mousepad");
        list.Add("Self-Heating Fridge");
        list.Add("Weed Cultivator");
        list.Add("Self-Mutilation Kit");
        list.Add("Instant Fingernail Grower");
        list.Add("Multicolor Chesthair Transplant");
        list.Add("Portable Chin-Rest");
        list.Add("Solar Powered Illumination System");
        list.Add("Multiperson Sweater");
        list.Add("Head-mounted Toilet Paper Dispenser");
        list.Add("Swiss Army Shovel");
        list.Add("Pre-Peeled Banana Wrappers");
        list.Add("Sub-Atomic Technobabble Translator Matrix Module");
        list.Add("Navigator Randomizer");
        list.Add("Landshark Locator");
        list.Add("High-Tech Cabbage Conceiled As Just A Regular Cabbage");
        list.Add("Permanent Bread-Polymorpher");
        list.Add("Automatic Random Self-Destruct Device");
        list.Add("Dandruff Manipulator");
        list.Add("Randomly Activated Amnesia Pill");
        list.Add("Trash Detector");
        list.Add("Fruit Communicator");
        list.Add("Bi-Monthly Cottonball Expeller");
        list.Add("Two-Inch Teleporter");
        list.Add("Trans-Galactic Mis-Informer");
        list.Add("Copy-Paste Automaton");
        list.Add("Self-Sealing Locking Mechanism");
        list.Add("Emotional Probability Calculator");
        list.Add("Life Routine Optimizer");
        list.Add("Automatic Furniture Disintegrator");
        list.Add("Strawberry Shipvermin Poison");
        list.Add("Self-Domesticating Android Feline");
        list.Add("Instant Pillow Hardener");
        return list.GetRandom();
    }
    /// <summary>
    /// Same pattern over lower-case adjectives; "impressive" is listed twice.
    /// </summary>
    public static string GetRandomAdjective()
    {
        var list = new List<string>();
        list.Add("slimy");
        list.Add("pristine");
        list.Add("corroded");
        list.Add("worn");
        list.Add("exact");
        list.Add("wooden");
        list.Add("anomalous");
        list.Add("self-replicating");
        list.Add("impossibly huge");
        list.Add("sensitive");
        list.Add("soft");
        list.Add("amused");
        list.Add("delicate");
        list.Add("jumpy");
        list.Add("multidimensional");
        list.Add("trans-dimensional");
        list.Add("rampant");
        list.Add("unknown");
        list.Add("redacted");
        list.Add("weird");
        list.Add("purple");
        list.Add("holographic");
        list.Add("simulated");
        list.Add("perfect");
        list.Add("quaint");
        list.Add("thick");
        list.Add("living");
        list.Add("hardly worthwhile");
        list.Add("shiny");
        list.Add("glowing");
        list.Add("bouncing");
        list.Add("beautiful");
        list.Add("logical");
        list.Add("impressive");
        list.Add("overwhelming");
        list.Add("secret");
        list.Add("galactic");
        list.Add("colossal");
        list.Add("hot");
        list.Add("dead");
        list.Add("overpowered");
        list.Add("hilariously powerful");
        list.Add("immaculate");
        list.Add("fantastic");
        list.Add("legendary");
        list.Add("crude");
        list.Add("mercilessly ugly");
        list.Add("chaotic");
        list.Add("cosmic");
        list.Add("simple");
        list.Add("seemingly normal");
        list.Add("inconspicuous");
        list.Add("bloodthirsty");
        list.Add("impressive");
        list.Add("cool");
        list.Add("iconic");
        list.Add("unique");
        list.Add("offputtingly smelly");
        list.Add("uncomfortably talkative");
        list.Add("offensively funny");
        list.Add("electrified");
        list.Add("overwhelmingly energetic");
        list.Add("peckish");
        list.Add("ridiculously dangerous");
        list.Add("scheming");
        list.Add("self-aware");
        list.Add("almost non-annoying");
        list.Add("slighty toasted");
        list.Add("buttery");
        list.Add("scary");
        list.Add("spooky");
        return list.GetRandom();
    }

    /// <summary>
    /// Same pattern over nouns; mixed capitalisation is kept as listed.
    /// </summary>
    public static string GetRandomNoun()
    {
        var list = new List<string>();
        list.Add("planetoid");
        list.Add("Cyborg");
        list.Add("donkey");
        list.Add("Trychfilian Bug");
        list.Add("Glorious Mutator");
        list.Add("Pacifier Drone");
        list.Add("Imperium Soldier");
        list.Add("space particle");
        list.Add("box full of unknown wormlike creatures with unquenchable appetite for human flesh");
        list.Add("jelly");
        list.Add("pet rock");
        list.Add("pre-peeled banana");
        list.Add("atom");
        list.Add("jumpworm");
        list.Add("voxel");
        list.Add("casefile of redacted material");
        list.Add("holo-doll");
        list.Add("space ship");
        list.Add("monkey");
        list.Add("celestial body");
        list.Add("egg");
        list.Add("dead guy floating in space");
        list.Add("emotion");
        list.Add("bread");
        list.Add("rag");
        list.Add("bug");
        list.Add("tuba");
        list.Add("yoghurt");
        list.Add("prototype deathcannon");
        list.Add("laser pistol");
        list.Add("feline");
        list.Add("nugget");
        list.Add("laser ball");
        list.Add("double agent lab rat");
        list.Add("being of pure chaos");
        list.Add("worm-plant");
        list.Add("hydra");
        list.Add("Loot Donkey");
        list.Add("xenovermin");
        list.Add("Sandsnapper");
        list.Add("cyborg spider");
        list.Add("message droid");
        list.Add("spacemonster");
        list.Add("megabug");
        list.Add("mouth alien");
        list.Add("cosmo-zombie");
        list.Add("android rabbit");
        list.Add("toast");
        list.Add("shopkeeper");
        list.Add("nightlight");
        list.Add("juicebox");
        return list.GetRandom();
    }
    /// <summary>
    /// Same pattern over capitalised item prefixes.
    /// </summary>
    public static string GetRandomQuestItemPrefix()
    {
        var list = new List<string>();
        list.Add("Slimy");
        list.Add("Pristine");
        list.Add("Corroded");
        list.Add("Worn");
        list.Add("Exact");
        list.Add("Complex");
        list.Add("Shiny");
        return list.GetRandom();
    }
    /// <summary>
    /// The female and male lists differ in a few lines, and "Nooooo!" is listed twice in each; any
    /// other gender gets one fixed sentence.
    /// </summary>
    public static string GetRandomLastWords(EntityGender gender)
    {
        switch(gender)
        {
            case EntityGender.female:
                var femList = new List<string>();
                femList.Add("I was two weeks from retiremeeeeent--");
                femList.Add("I was just about to pay my nephew's tuitioooon--");
                femList.Add("Tell her mommy loves her so muuuuuu---");
                femList.Add("I guess they will not afford to go to Disney land this year eitherrrr---");
                femList.Add("Cold is the void.");
                femList.Add("We are all one within the Iris.");
                femList.Add("Matter is just energy condensed to a slow vibration.");
                femList.Add("Tell my husband... hello!");
                femList.Add("What did I do wrong!?");
                femList.Add("Well this is inconvenient...");
                femList.Add("I should have read the fine print of my contraaaaaact---");
                femList.Add("Nooooo!");
                femList.Add("This isn't a teleporter at all!");
                femList.Add("Nooooo!");
                femList.Add("All these moments will be lost in time, like space dust in... space.");
                femList.Add("The horroooor!");
                femList.Add("Freeeedom!");
                femList.Add("This is funny.");
                femList.Add("Oh no.");
                femList.Add("Where are the Snowdens of yesteryear?");
                femList.Add("But what's to be done?");
                femList.Add("I feel the chill of a thousand winters.");
                return femList.GetRandom();
            case EntityGender.male:
                var maleList = new List<string>();
                maleList.Add("I was two weeks from retiremeeeeent--");
                maleList.Add("I was just about to pay my nephew's tuitioooon--");
                maleList.Add("Tell her daddy loves her so muuuuuu---");
                maleList.Add("I guess they will not afford to go to Disney land this year eitherrrr---");
                maleList.Add("Cold is the void.");
                maleList.Add("We are all one within the Iris.");
                maleList.Add("Matter is just energy condensed to a slow vibration.");
                maleList.Add("Tell my wife... hello!");
                maleList.Add("What did I do wrong!?");
                maleList.Add("Well this is inconvenient...");
                maleList.Add("I should have read the fine print of my contraaaaaact---");
                maleList.Add("My wife was due todaaaaayyy--");
                maleList.Add("Nooooo!");
                maleList.Add("This isn't a teleporter at all!");
                maleList.Add("Nooooo!");
                maleList.Add("All these moments will be lost in time, like space dust in... space.");
                maleList.Add("The horroooor!");
                maleList.Add("Freeeedom!");
                maleList.Add("This is funny.");
                maleList.Add("Oh no.");
                maleList.Add("Where are the Snowdens of yesteryear?");
                maleList.Add("But what's to be done?");
                maleList.Add("I feel the chill of a thousand winters.");
                return maleList.GetRandom();
            default:
                return "See you later, space cowboy!";
        }
    }

    /// <summary>
    /// English suffix rules: under two characters returns unchanged; endings s, x, z, ch and sh in
    /// any case add "es"; y after a non-vowel becomes "ies"; anything else adds "s". Examples: box
    /// → boxes, city → cities, day → days, cat → cats. The y test is case-sensitive, so "CITY"
    /// gives "CITYs".
    /// </summary>
    public static string PluralizeNoun(string singular)
    {
        if (singular.Length < 2)
        {
            return singular;
        }
        if (singular.ToLower().EndsWith("s")
        || singular.ToLower().EndsWith("x")
        || singular.ToLower().EndsWith("z")
        || singular.ToLower().EndsWith("ch")
        || singular.ToLower().EndsWith("sh"))
        {
            return singular + "es";
        }
        // The length check above guarantees there is a character before the final y to test.
        if (singular.EndsWith("y")
        && !IsVowel(singular[singular.Length - 2]))
        {
            return String.Format("{0}ies", singular.Substring(0, singular.Length - 1));
        }
        return singular + "s";
    }

    /// <summary>
    /// ASCII vowels only, in either case; y never counts.
    /// </summary>
    public static bool IsVowel(char c)
    {
        bool result = "aeiouAEIOU".IndexOf(c) >= 0;
        return result;
    }

    /// <summary>
    /// Fixed five-faction list, one picked per call.
    /// </summary>
    public static Faction GetRandomFaction()
    {
        var factions = new List<Faction>();
        
        factions.Add(Faction.cyborg);
        factions.Add(Faction.glorious);
        factions.Add(Faction.imperium);
        factions.Add(Faction.pacifier);
        factions.Add(Faction.trychfilian);
        
        return factions.GetRandom();
    }
    
    /// <summary>
    /// Tests eight primary groups against the map through DoesEnemyTypeSpawnInMap and picks among
    /// those that match. An empty result is logged as an error, and GetRandom is still called on
    /// the empty list.
    /// </summary>
    public static string GetRandomPrimaryModelGroup(OutsideZoneType zoneType, InsideRoomType bunkerType)
    {
        var modelGroups = new List<string>();
        
        if(DoesEnemyTypeSpawnInMap("cyborg", zoneType, bunkerType))
            modelGroups.Add("cyborg");
            
        if(DoesEnemyTypeSpawnInMap("desert_native", zoneType, bunkerType))
            modelGroups.Add("desert_native");
            
        if(DoesEnemyTypeSpawnInMap("forest_native", zoneType, bunkerType))
            modelGroups.Add("forest_native");
            
        if(DoesEnemyTypeSpawnInMap("glorious", zoneType, bunkerType))
            modelGroups.Add("glorious");
            
        if(DoesEnemyTypeSpawnInMap("imperium", zoneType, bunkerType))
            modelGroups.Add("imperium");
            
        if (DoesEnemyTypeSpawnInMap("pacifier", zoneType, bunkerType))
            modelGroups.Add("pacifier");
            
        if (DoesEnemyTypeSpawnInMap("snow_native", zoneType, bunkerType))
            modelGroups.Add("snow_native");
            
        if (DoesEnemyTypeSpawnInMap("trychfilian", zoneType, bunkerType))
            modelGroups.Add("trychfilian");

        if (modelGroups.Count == 0)
        {
            Debug.LogError("None of the primary enemy groups spawn in this zone!");
        }
        
        return modelGroups.GetRandom();
    }
    
    /// <summary>
    /// Splits number into numDivisions parts, each at least minAmountForDivision, that add up to
    /// number, and returns them in shuffled order; returns null when number is too small for every
    /// part to get the minimum.
    /// </summary>
    public static List<int> DivideIntRandomly(int number, int numDivisions, int minAmountForDivision = 1, bool debugLog = false)
    {
        var list = new List<int>();
        if(number < numDivisions * minAmountForDivision)
        {
            list = null;
        }
        else
        {
            for(int i = 0; i < numDivisions; i++)
            {
                int remainingDivisions = numDivisions - i;
                // randomMax holds back the minimum for every later part so each can still be
                // filled. Trace for 10 in 3 parts with min 2: max 6 gives a draw in 2..5, since
                // the int Range excludes its maximum, say 4, leaving 6; then max 4 gives 2..3, say
                // 3, leaving 3.
                int randomMax = number - (remainingDivisions-1) * minAmountForDivision;
                int randomAmount = UnityEngine.Random.Range(minAmountForDivision, randomMax);
                // The last part takes whatever remains instead of its draw, so the sum comes out
                // exact: in the trace the third draw is 2 but 3 is added, giving {4, 3, 3}. That
                // last draw still happens, which matters for seeded sequences.
                if(remainingDivisions > 1)
                    list.Add(randomAmount);
                else
                    list.Add(number);
                number -= randomAmount;
            }
            
            // Shuffled so the early parts, which have the widest ranges, do not always come first.
            list.Shuffle();
        }
        return list;
    }
    
    /// <summary>
    /// Runs 50 random splits and discards the results, so any exception a split throws surfaces
    /// from here.
    /// </summary>
    public static void TestDivideIntRandomly()
    {
        for(int n = 0; n < 50; n++)
        {
            int amount = UnityEngine.Random.Range(3, 160);
            int numDivisions = Mathf.Clamp(UnityEngine.Random.Range(1, amount/10), 1, amount);
            // The minimum is drawn between about half of and the whole of an even share, so number
            // never falls below numDivisions times the minimum.
            int minForDivision = UnityEngine.Random.Range(Mathf.Clamp(amount / numDivisions / 2, 1, amount), amount / numDivisions + 1);
            DivideIntRandomly(amount, numDivisions, minForDivision, false);
        }
    }

    /// <summary>
    /// Distance from a point to the nearest point of rect, 0 inside or on the border. Beyond a
    /// corner it measures to that corner, useSqrMagnitude choosing squared or plain length; beside
    /// an edge it is the straight x or y gap. Example with rect 0..10 on both axes: (13, 14) gives
    /// 5, or 25 squared, and (−2, 5) gives 2.
    /// </summary>
    public static float DistancePointToRectangle(Vector2 point, Rect rect, bool useSqrMagnitude = false)
    {
        if (point.x < rect.xMin)
        {
            if (point.y < rect.yMin)
            {
                Vector2 diff = point - new Vector2(rect.xMin, rect.yMin);
                return useSqrMagnitude ? diff.sqrMagnitude : diff.magnitude;
            }
            else if (point.y > rect.yMax)
            {
                Vector2 diff = point - new Vector2(rect.xMin, rect.yMax);
                return useSqrMagnitude ? diff.sqrMagnitude : diff.magnitude;
            }
            else
            {
                return rect.xMin - point.x;
            }
        }
        else if (point.x > rect.xMax)
        {
            if (point.y < rect.yMin)
            {
                Vector2 diff = point - new Vector2(rect.xMax, rect.yMin);
                return useSqrMagnitude ? diff.sqrMagnitude : diff.magnitude;
            }
            else if (point.y > rect.yMax)
            {
                Vector2 diff = point - new Vector2(rect.xMax, rect.yMax);
                return useSqrMagnitude ? diff.sqrMagnitude : diff.magnitude;

            }
            else
            {
                return point.x - rect.xMax;
            }
        }
        else if (point.y < rect.yMin)
        {
            return rect.yMin - point.y;
        }
        else if (point.y > rect.yMax)
        {
            return point.y - rect.yMax;
        }

        return 0;
    }

    /// <summary>
    /// Change a UISprite's sprite and scale it to keep its proportions
    /// </summary>
    /// <param name="sprite">sprite to change</param>
    /// <param name="newSpriteName">full name of the new sprite in the atlas</param>
    public static void ChangeNGUISprite(UISprite sprite, string newSpriteName)
    {
        // get the current sprite's height
        int prevSpriteHeight = sprite.height;

        // set the new sprite
        sprite.spriteName = newSpriteName;

        // get the new sprite's data and properties
        UISpriteData atlasSprite = sprite.GetAtlasSprite();

        // An unknown name leaves the sprite with the new name but its old size, since there is no
        // atlas entry to measure.
        if (atlasSprite == null)
        {
            return;
        }

        // calculate old and new width
        float new_width = (float)(atlasSprite.width + atlasSprite.paddingLeft + atlasSprite.paddingRight);
        // Padding counts toward the new size. Height is kept, and width becomes newWidth ×
        // oldHeight / newHeight, truncated to int: an old height of 50 and a 40×20 atlas entry
        // give scale 0.4 and width 100.
        float new_height = (float)(atlasSprite.height + atlasSprite.paddingTop + atlasSprite.paddingBottom);

        // scale factor
        float scale_factor_with_current_height = new_height / prevSpriteHeight;

        // calculate new width
        float new_width_with_original_height_new_size = new_width / scale_factor_with_current_height;

        // scale the sprite
        sprite.width = (int)new_width_with_original_height_new_size;
    }

    /// <summary>
    /// Runs action after the given number of frames on a coroutine owned by the NetworkManager
    /// singleton; if that object is deactivated or destroyed first, Unity stops the coroutine and
    /// action never runs.
    /// </summary>
    public static void ExecuteAfter(System.Action action, int frames)
    {
        MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(ExecuteSomethingSometimeInTheFuture(action, frames));
    }
    
    /// <summary>
    /// Seconds overload; WaitForSeconds counts scaled time, so Time.timeScale stretches the wait or
    /// pauses it.
    /// </summary>
    public static void ExecuteAfter(System.Action action, float seconds)
    {
        MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(ExecuteSomethingSometimeInTheFuture(action, seconds));
    }
    
    static IEnumerator ExecuteSomethingSometimeInTheFuture(System.Action action, int frames)
    {
        // Post-decrement: frames 2 yields twice and runs action on the second frame after the
        // call. With 0 or less nothing yields, and since StartCoroutine runs up to the first yield
        // at once, action runs inside ExecuteAfter itself.
        while(frames-- > 0)
            yield return null;
        
        action();
    }
    
    static IEnumerator ExecuteSomethingSometimeInTheFuture(System.Action action, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        
        action();
    }

    /// <summary>
    /// Runs action between BeginRandom and EndRandom, so the seed read before it is set back
    /// afterwards. If action throws, EndRandom is skipped and the saved seed stays on seedStack.
    /// </summary>
    public static void ExecuteDeterministically(System.Action action)
    {
        BeginRandom();
        action();
        EndRandom();
    }

    /// <summary>
    /// condition is evaluated once. When it holds, nonDetermAction runs inside the same seed
    /// save-and-restore; otherwise determAction runs with no seed handling at all.
    /// </summary>
    public static void ExecuteDeterministically(System.Func<bool> condition, System.Action nonDetermAction, System.Action determAction)
    {
        if(condition())
        {
            BeginRandom();
            nonDetermAction();
            EndRandom();
        }
        else
        {
            determAction();
        }
    }

    /// <summary>
    /// Splits on '|' and parses each piece case-insensitively, appending only values not already in
    /// list, which is added to and never cleared. Bad pieces, including the empty ones from "a||b"
    /// or from empty text, log a warning and are skipped. Enum.Parse also accepts numeric strings,
    /// so "7" is added even when no member has that value.
    /// </summary>
    public static void ParseEnumList<EnumType>(string text, List<EnumType> list)
    {
        string[] strings = text.Split('|');
        foreach(var s in strings)
        {
            try
            {
                var enumValue = (EnumType)Enum.Parse(typeof(EnumType), s, true);
                if (!list.Contains(enumValue))
                {
                    list.Add(enumValue);
                }
            }
            catch
            {
                Debug.LogWarning(string.Format("Utils.ParseEnumList: '{0}' is not a valid enum!", s));
            }
        }
    }
    
    /// <summary>
    /// Case-insensitive parse; any failure, null text included, logs a warning and returns
    /// fallback, which defaults to the enum's zero value.
    /// </summary>
    public static EnumType ParseEnum<EnumType>(string text, EnumType fallback = default(EnumType))
    {
        try
        {
            var enumValue = (EnumType)Enum.Parse(typeof(EnumType), text, true);
            return enumValue;
        }
        catch
        {
            Debug.LogWarning(string.Format("Utils.ParseEnum: '{0}' is not a valid enum of type {1}!", text, typeof(EnumType).ToString()));
            return fallback;
        }
    }
    
    /// <summary>
    /// Uses the NGUI camera that renders go's layer. The Vector3 screen point converts to Vector2,
    /// dropping the depth; with no such camera the result is (0, 0), which is also a valid screen
    /// corner.
    /// </summary>
    public static Vector2 FindScreenPos(GameObject go)
    {
        Camera camera = NGUITools.FindCameraForLayer(go.layer);
        if (camera == null) return Vector2.zero;
        return camera.WorldToScreenPoint(go.transform.position);
    }
    
    // The following methods exist only to be referenced in AOT compilation.
#pragma warning disable 0219 // unused locals

    static void test()
    {
        // Must be a value type to avoid AOT compile errors
        var enumList = EnumList<CharacterClass>();
    }

    /// <summary>
    /// Returns every value of enum T in Enum.GetValues order, which sorts by underlying value; null
    /// when T is a value type but not an enum.
    /// </summary>
    public static List<T> EnumList<T>() where T : struct, IConvertible
    {
        if (!typeof(T).IsEnum)
        {
            return null;
        }

        T[] list = (T[])Enum.GetValues(typeof(T));
        var newList = new List<T>(list);
        return newList;
    }
#pragma warning restore
}
