/// <summary>
/// Passive ability whose only effect, on equip, is setting the user's preferRangedTargets flag.
/// </summary>
public class EnemyAbility_PreferRangedTargets : EnemyAbilityHandler
{
	public EnemyAbility_PreferRangedTargets (GameEntity parent) : base(parent) {
		hasTarget = false;
		isPassive = true;
		usageType = ToolUsage.enemy_prefer_ranged_targets;
	}

	public override void Equip (GameEntity user) {
		user.preferRangedTargets = true;
	}
}
