/*
 * Applies a mutagenic stream debuff to a living hostile target, with a short beam and a sound. The
 * visuals play on clients and non-clients alike, while the status effect itself is added only
 * where NetworkManager is not a client.
 */
using UnityEngine;

// Tool ability to make healing less effective for given entity
public class MutagenicStreamAbility : CharacterAbilityHandler
{
	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public MutagenicStreamAbility(ToolUsageHandler tool, GameEntity parent) : base( parent)
	{
		this.cooldownTime = 15.0f;
		this.hasTarget = true;
		this.range = 1.5f;
		this.characterAbility = CharacterAbility.mutagenicGrowth;
		this.abilityName = Language.GetTranslationByOriginal("Mutagenic Stream");
		this.skillBarIconSprite = "Medic_HealInhibition";
		this.abilityDescription = Language.GetTranslationByOriginal("Makes healing 80% less effective for the target. If the target receives enough healing, a tumor will spawn and attack the target.");
	}
	
	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Rejects dead or friendly targets, as well as targets already carrying the
		// mutagenicStream debuff, so this ability does not stack the debuff.
		if (target.dead || user.IsFriendly(target) || target.actualStatics.HasDebuffOfType(StatusEffectType.mutagenicStream))
			return false;

		return true;
	}

	public override bool CanBeUsed(GameEntity user)
	{
		if (user.incapacitated)
			return false;

		// Checks the user's current target through CanBeUsedOn, so a null, friendly or
		// already-affected target makes the ability unusable.
		if (user.target == null || !CanBeUsedOn(user, (GameEntity)user.target))
			return false;

		return !IsInCooldown();
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);

		StopUsing( user, true);

		GameObject beam = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.mutagenicStreamBeamPrefab, user.transform.position, Quaternion.identity);

		BeamAnimator anim = beam.GetComponent<BeamAnimator>();
		anim.SetupBeam(user, target);
		// The beam object is destroyed after 2 seconds.
		Object.Destroy(beam, 2f);

		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.mutagenicStream);

		// The visuals run before this return, so clients still see them.
		if (NetworkManager.instance.isClient)
			return;

		target.actualStatics.AddNewStatusEffect(new SE_MutagenicStream(target, user), false);            
	}
}
