/*
 * Per-weapon model settings on top of ModelInfo: effect prefabs, sounds, beam and area flags, and
 * an animations flags field.
 */
using UnityEngine;
public class WeaponSettings : ModelInfo
{	
	public bool isAnimated 
	{ 
		get { return animations != 0; }
	}
	
	/// <summary>
	/// True when anim shares any bit with animations, so a combined mask passes if at least one of
	/// its flags is supported.
	/// </summary>
	public bool SupportsAnimation(WeaponAnimation anim)
	{
		return ((animations & anim) != 0);
	}

	public GameObject bulletPrefab;
	public GameObject muzzleLightPrefab;
	public GameObject warmupEffectPrefab;
	public ParticleSystem shellSpawn;
	public GameObject impactPrefab;

	public bool usesBeam = false;
	public TrailRenderer meleeTrailRenderer = null;

	public bool usesAreaEffect = false;

	public bool stopFireSoundOnAreaEffectFinished = false;

	public bool keepRotation = false;

	public UITweener hitParticleTweener;

	public CombatSound weaponFireSound = CombatSound.none;
	public CombatSound weaponWarmupSound = CombatSound.none;

	public float beamSpeed = 13.333f;
	public float trailCutOff = 0.8f;

	public bool flipDamageArea = false;

	[SerializeField]
	[EnumFlags]
	public WeaponAnimation animations;

	public bool shakeCameraOnAreaDamage = true;
}
