/*
 * Holds the effect prefabs assigned in the Inspector and spawns them into rooms. GetPrefab turns a
 * short effect name into one of the fields below through reflection by appending "Prefab". The
 * string overload of SpawnEffect uses that lookup and places the effect at a random floor point
 * between the room's walls, unless floor coordinates are given. The GameObject overload skips the
 * lookup and places the given prefab at an exact location. Neither overload parents the new
 * instance or schedules its destruction.
 */
using UnityEngine;

/// <summary>
/// Each public GameObject field is a serialized prefab slot filled in the Inspector. Renaming a
/// field loses its assignment in existing scenes and prefabs. For a field whose name ends in
/// Prefab, renaming it also breaks any string passed to GetPrefab for it.
/// </summary>
public class EffectContainer : MonoSingleton<EffectContainer> {

	/// <summary>
	/// Several slots are declared on one line, and each name is looked up on its own, so
	/// GetPrefab("transportIN") reaches the second field here.
	/// </summary>
	public GameObject transportPrefab,transportINPrefab;

	public GameObject transportClonePrefab,transportCloneINPrefab;

	public GameObject teleportPrefab;
	public GameObject itemTeleportPrefab;

	public GameObject defibPrefab;
	public GameObject droneDeathPrefab;

	public GameObject assaultPrepPrefab;
	public GameObject assaultChargePrefab;
	public GameObject kineticShieldChargePrefab;
	public GameObject castShieldPrefab;
	public GameObject auraShieldPrefab;
	/// <summary>
	/// Capitalised unlike its neighbours. GetField matches names case-sensitively, so only
	/// "HighEnergyShield" finds this field.
	/// </summary>
	public GameObject HighEnergyShieldPrefab;

	public GameObject healDotPrefab;
	public GameObject healCastPrefab;
	public GameObject enemyHealCastPrefab;

	public GameObject enemyHealDotPrefab;
	public GameObject enemyDefibPrefab;

	public GameObject happyPillsPrefab;
	public GameObject acmOptimizationPrefab;
	public GameObject adaptMindBodyBlahPrefab;
	public GameObject stimPackPrefab;
	public GameObject woundProtectFieldPrefab;

	public GameObject mphaseAOEPrefab;

	public GameObject distractedPrefab;

	public GameObject amplifiedShotPrefab;
	public GameObject biocidalShotPrefab;

	public GameObject thrusterPrefab;

	public GameObject turretSpawnEffectPrefab;

	public GameObject hasteActivatePrefab,hasteTargetPrefab;

	public GameObject channelingBeamPrefab;
	public GameObject damagingBeamPrefab;
	public GameObject orbitalBeamPrefab;
	public GameObject hackingBeamPrefab;
	public GameObject virulentBeamPrefab;
	public GameObject mutagenicBeamPrefab;
	public GameObject antiGravityBeamPrefab;
	/// <summary>
	/// This field has no Prefab suffix, so GetPrefab cannot reach it by any name. It has to be read
	/// directly or passed to the GameObject overload of SpawnEffect.
	/// </summary>
	public GameObject cyborgHealBeam;
	public GameObject cyborgBeamBeamPrefab;
	public GameObject bloodTransfusionBeamPrefab;

	public GameObject radiationBotBeam;

	public GameObject violatorInterruptBeamPrefab;

	public GameObject gasSprayPrefab;
	public GameObject stealthEnablePrefab;
	/// <summary>
	/// nervegasPrefab here and nerveGasPrefab further down are separate fields.
	/// GetPrefab("nervegas") and GetPrefab("nerveGas") return different prefabs.
	/// </summary>
	public GameObject nervegasPrefab;
	public GameObject nervegasCastPrefab;

	public GameObject targetHighlightPrefab;

	public GameObject weaponJamFire;

	public GameObject automaticReloaderPrefab;

	public GameObject microwaveShieldPrefab;
	public GameObject hologramSpawnPrefab;

	public GameObject mushroomSpawnEffect;

	public GameObject blindedPrefab,paralysisPrefab,stunPrefab,burningPrefab,fearPrefab,poisonousGasPrefab;

	public GameObject radioactiveArmorPrefab,toxicResidPrefab;

	public GameObject tacStressRedirectPrefab;
    public GameObject oxideLayerPrefab;
    public GameObject extDissocTickPrefab;
    public GameObject rootPrefab, oxStressRedirectPrefab;

	public GameObject jetpack1Prefab,jetpack2Prefab;

	public GameObject smallLandingSmokePrefab;

	public GameObject pulsatingPrefab;

	public GameObject radioactiveAuraPrefab;

	public GameObject statisFieldPrefab;

	public GameObject waxSpitterVomit,waxSpitSplash;

	public GameObject donkeyTeleportCastPrefab;

	public GameObject bloodBankerAoeHealPrefab;
	public GameObject bloodBankerSuckPrefab;

	public GameObject gancherFartPrefab;

	public GameObject enemyHealBeamPrefab;

	public GameObject bleedProcPrefab;

	public GameObject slipperySlimeHitPrefab,slipperySlimeActivePrefab;

	public GameObject flyMindHoseSplashPrefab;
	public GameObject tumorProjectileSplashPrefab;

	public GameObject devourerEyeLaserPrefab;

	public GameObject bubbleBulletPrefab;

	public GameObject guruMeditationPrefab;

	public GameObject violatorInterruptPrefab,violatorInterruptSelfPrefab;
 
	public GameObject robotGhostFearPrefab;

	public GameObject enemyShoutRedPrefab,enemyShoutYellowPrefab;

	public GameObject scintillatorBulletPrefab,disruptorBulletPrefab;

	/// <summary>
	/// Like cyborgHealBeam, these names lack the Prefab suffix and are out of GetPrefab's reach.
	/// </summary>
	public GameObject generic_death_circle,generic_impact_circle,generic_explosion_circle;

	// Abilities
	public GameObject suppressiveFirePrefab;
	public GameObject cleavePrefab;
	public GameObject frenzyPrefab;
	public GameObject hackingPrefab;
	public GameObject empPrefab;
	public GameObject smokeBombPrefab;
	public GameObject tauntPrefab;
	public GameObject exposeWeaknessPrefab;
	public GameObject secondWindPrefab;
	public GameObject stealthKnockoutPrefab;
	public GameObject electricDischargePrefab;
	/// <summary>
	/// dispellPrefab, dispelliPrefab and disspellPrefab are three distinct slots. The exact string
	/// given to GetPrefab picks one of them.
	/// </summary>
	public GameObject dispellPrefab;
	public GameObject deadlyMassPrefab;
	public GameObject healInhibitionPrefab;
	public GameObject pressureReleasePrefab;
	public GameObject painSuppressionPrefab;
	public GameObject calmingWhispersPrefab;
	public GameObject tractorBeamBeamPrefab;
	public GameObject tractorBeamEndPrefab;
	public GameObject universalProfanophonePrefab;
	public GameObject crushingBlowPrefab;
	public GameObject dualStrikePrefab;
	public GameObject overloadShotPrefab;
	public GameObject rapidFirePrefab;
	public GameObject frenzyCastPrefab;
	public GameObject frenzyHealPrefab;

	public GameObject nanobotStreamBeamPrefab;
	public GameObject tissueRepairBeamBeamPrefab;

	public GameObject mutagenicStreamBeamPrefab;
	public GameObject mutagenicStreamHitPrefab;

	public GameObject deadlyMassLandPrefab;
	public GameObject deadlyMassExplosionPrefab;

	/// <summary>
	/// GetPrefab needs the name "traquilizerDart" for this slot, while the hit effect below is
	/// looked up as "tranquilizerDartHit".
	/// </summary>
	public GameObject traquilizerDartPrefab;
	public GameObject tranquilizerDartHitPrefab;

	public GameObject assassinateHitPrefab;
	public GameObject assassinateBulletPrefab;

	// Boss effects
	public GameObject bossShieldPrefab;
	public GameObject entropyBlueFlamePrefab;
	public GameObject entropyRedFlamePrefab;
	public GameObject entropyFistPrefab;
	public GameObject entropyPortalPrefab;
	public GameObject entropyTurbulencePrefab;
	public GameObject entropyFireDamagePrefab;
	public GameObject entropyIceDamagePrefab;
	public GameObject entropyFireBeamPrefab;
	public GameObject entropyIceBeamPrefab;
	public GameObject entropyTurbulenceBeamPrefab;
	public GameObject entropyHealBlockArea;

	public GameObject colossusRocketPrefab;
	public GameObject colossusRocketStartPrefab;
    public GameObject colossusLandingPrefab;
    public GameObject colossusLandingMarkerPrefab;

    public GameObject droneHiveTeslaCoilActivationPrefab;
    public GameObject droneHiveTeslaCoilZapPrefab;
    public GameObject droneHiveTeslaCoilZapBeamPrefab;

	public GameObject presidentGravityProjectilePrefab;
	public GameObject presidentHealthDrainProjectilePrefab;
	public GameObject presidentBloodProjectilePrefab;
	public GameObject presidentBloodBurstPrefab;

	public GameObject pingPrefab;
    public GameObject gooStatue;
    public GameObject gooBlood;
    public GameObject zombificationStartPrefab;
    public GameObject zombificationLoopPrefab;

	public GameObject mutagenicGrowthPrefab;
	public GameObject bremmstrahlungProcPrefab;
	public GameObject aggroEffectPrefab;
	public GameObject hosePrefab,pinkHosePrefab;
	public GameObject radioactiveShitTickPrefab;
	public GameObject laserBeamPrefab;
	public GameObject nerveGasRelease,nerveGasEffect;
    public GameObject aimedShot1Prefab;
    public GameObject aimedShot2Prefab;
    public GameObject aimedShot3Prefab;
    public GameObject aimedShot4Prefab;
    public GameObject aimedShot5Prefab;
    public GameObject armorDebuffPrefab;
    public GameObject bleedPrefab;
    public GameObject bloodlustPrefab;
    public GameObject burnPrefab;
    public GameObject ccWhirlPrefab;
    public GameObject damageBuffPrefab;
    public GameObject damageDebuffPrefab;
    public GameObject dispelliPrefab;
    public GameObject distractedIndicatorPrefab;
    public GameObject fearIndicatorPrefab;
    public GameObject generalBuffPrefab;
    public GameObject generalDebuffPrefab;
    public GameObject healBuffPrefab;
    public GameObject healDebuffPrefab;
    public GameObject healthBuffPrefab;
    public GameObject healthDebuffPrefab;
    public GameObject interruptPrefab;
    public GameObject mcPrefab;
    public GameObject nerveGasPrefab;
    public GameObject poisonPrefab;
    public GameObject protPrefab;
    public GameObject radiationDotPrefab;
    public GameObject radiationDebuff1Prefab;
    public GameObject radiationDebuff2Prefab;
    public GameObject rezPrefab;
    public GameObject sleepPrefab;
    public GameObject snarePrefab;
    public GameObject spasmPrefab;
    public GameObject speedBuffPrefab;
    /// <summary>
    /// The strikeCombo slots also lack the Prefab suffix, so they can only be used directly.
    /// </summary>
    public GameObject strikeCombo1;
    public GameObject strikeCombo2;
    public GameObject strikeCombo3;
    public GameObject strikeCombo4;
    public GameObject strikeCombo5;
    public GameObject threatRedirectPrefab;
    public GameObject nerveGas;

    public GameObject sniperAimPrefab;
	public GameObject bombPrefab;

    public GameObject firerateBuffPrefab;
    public GameObject firerateDebuffPrefab;

	public GameObject envSamplePickupEffectPrefab;
    public GameObject happyPillProcEffectPrefab;

	public GameObject activateSkipgetPrefab;

	public GameObject healthCubePrefab;
	public GameObject reloadCubePrefab;

	public GameObject healMedkitPrefab;

	public GameObject disspellPrefab;

	public GameObject resurrectHologramPrefab;

	public GameObject eventInteractableIndicatorPrefab,scannerEffectPrefab,scannedHotspotPrefab;

	/// <summary>
	/// Looks up a public field named effect + "Prefab" by reflection, for example "teleport" gives
	/// teleportPrefab. The match is case-sensitive, and an unknown name returns null rather than
	/// throwing. A slot left unassigned in the Inspector comes back as a value that compares equal
	/// to null.
	/// </summary>
	public GameObject GetPrefab(string prefab){
		System.Reflection.FieldInfo field=GetType().GetField(prefab+"Prefab");
		return field!=null?((GameObject)field.GetValue(this)):null;
	}

	/// <summary>
	/// Spawns a named effect in room with no rotation, at z equal to overrideZ. By default x is
	/// random between the walls and y is random over the floor band. A non-negative floorPositionX
	/// or floorPositionY replaces that axis with the room's floor position plus the matching
	/// offset. The two axes are chosen independently, so passing only floorPositionX still leaves y
	/// random.
	/// </summary>
	public GameObject SpawnEffect(string effect,Room room,float floorPositionX=-1,float floorPositionY=-1,float offsetX=0,float offsetY=0,float overrideZ=0){
		// Random spawn location
		float x = room.boundaries.width;
		// The floor band is trimmed by 0.1 at the bottom and 0.13 at the top before y is picked.
		float y = Random.Range (0.1f, room.floorBoundaries.height - 0.13f);
		// Example: boundaries.x 10, width 8 and thicknessOfWalls 1 give Random.Range(1, 6), so
		// posX falls between 11 and 16.
		float posX = room.boundaries.x + Random.Range(room.thicknessOfWalls, x - (2 * room.thicknessOfWalls));
		float posY = room.floorBoundaries.y + y;
        // This is evaluated even for the default -1 arguments. The branches below read the result
        // only for a coordinate that is non-negative.
        Vector3 location=room.GetFloorPosition(new Vector2(floorPositionX, floorPositionY));

        if (floorPositionX>=0){
			posX=location.x+offsetX;
		}
		if (floorPositionY>=0){
			posY=location.y+offsetY;
			y = posY - room.FloorHeight(posX,posY,false);
		}

		// Spawn paint effect object
		GameObject prefab=GetPrefab(effect);
		// A failed lookup is reported to the Unity console under the name that was passed.
		if (prefab==null){
			Debug.LogError("Trying to spawn non-existent effect "+effect);
		}
		GameObject paintEffect = Instantiate (prefab, new Vector3 (posX, posY, overrideZ), Quaternion.identity);

        return paintEffect;
    }

    /// <summary>
    /// Instantiates an already chosen prefab exactly at loc with identity rotation. It takes its z
    /// from loc and does no name lookup, so slots without the Prefab suffix can be spawned through
    /// this overload.
    /// </summary>
    public GameObject SpawnEffect(GameObject effect, Room room,Vector3 loc){
		// Random spawn location
		float x = room.boundaries.width;
		float y = Random.Range (0.1f, room.floorBoundaries.height - 0.13f);
		float posX = room.boundaries.x + Random.Range(room.thicknessOfWalls, x - (2 * room.thicknessOfWalls));
		float posY = room.floorBoundaries.y + y;
		Vector3 location=loc;

		// Spawn paint effect object
		GameObject prefab=effect;
		if (prefab==null){
			Debug.LogError("Trying to spawn non-existent effect "+effect);
		}
		GameObject paintEffect = Instantiate (prefab, location, Quaternion.identity);

		return paintEffect;
	}
}
