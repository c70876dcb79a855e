using UnityEngine;

// Tool ability to cast a deadly mass on an entity. Entity can no longer be revived, and it's affected by toxicity-based debuff.
public class DeadlyMassAbility : CharacterAbilityHandler
{
	//--------------------------------------------------------------

	/// <summary>
	/// Standard constructor.
	/// </summary>
	public DeadlyMassAbility(ToolUsageHandler tool, GameEntity parent) : base( parent)
	{
		this.cooldownTime = 20.0f;
		this.hasTarget = true;
		this.range = tool.toolRange;		
		this.characterAbility = CharacterAbility.deadlyMass;
		this.abilityName = Language.GetTranslationByOriginal("Deadly Mass");
		this.skillBarIconSprite = "Medic_DeadlyMass";
		this.abilityDescription = Language.GetTranslationByOriginal("A medic can cast a deadly mass on an enemy target, which prevents the enemy from being revived.");
	}
	
	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// Only living, non-friendly targets are allowed.
		return !target.dead && !user.IsFriendly(target);
	}

	public override bool CanBeUsed(GameEntity user)
	{
		// It needs a current target, which may be any entity, and a user that is not
		// incapacitated.
		if (user.target == null || user.incapacitated)
			return false;

		return !IsInCooldown();
	}

	public override void Use(GameEntity user, GameEntity target)
	{
		base.Use(user, target);

		StopUsing( user, true);

		// Only the host adds the debuff, so it is applied once.
		if (NetworkManager.instance.isClient)
			return;

		target.actualStatics.AddNewStatusEffect(new SE_DeadlyMass(target, user), false);            
	}
}
