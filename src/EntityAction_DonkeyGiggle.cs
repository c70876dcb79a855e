/// <summary>
/// Plays the loot donkey giggle sound when the parent entity enters combat.
/// </summary>
public class EntityAction_DonkeyGiggle : EntityAction_PlaySoundOnAggro {
	
	public EntityAction_DonkeyGiggle (GameEntity parent) : base (parent, CombatSound.loot_donkey_giggle) {
		usageType = ToolUsage.action_donkey_giggle;
	}
}
