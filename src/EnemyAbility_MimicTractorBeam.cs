/// <summary>
/// Enemy ability that puts a tractor beam on a hostile target. CanBeUsedOn rejects dead,
/// incapacitated, untargetable, friendly or already-beamed targets. Use adds SE_TractorBeam sourced
/// from the user, off the client only.
/// </summary>
public class EnemyAbility_MimicTractorBeam : EnemyAbilityHandler
{
	public EnemyAbility_MimicTractorBeam (GameEntity parent) : base(parent) {
		range = 1.25f;
		hasTarget = true;
		cooldownTime = 15f;
		executionTime = 0f;
		stationaryTime = 1f;
		usageType = ToolUsage.enemy_mimic_tractor_beam;
		aiTaskIDs = new int[] { EnemyAITask.mimicTractorBeam };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
		return !target.dead && !target.incapacitated && target.targetable
			&& !user.IsFriendly(target) && !target.actualStatics.HasDebuffOfType(StatusEffectType.tractorBeam);
	}

	public override void Use (GameEntity user, GameEntity target) {
		base.Use(user, target);
		StopUsing(user, true);

		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			target.actualStatics.AddNewStatusEffect(new SE_TractorBeam(target, user));
		}
	}
}
