/// <summary>
/// Plays a distorted baby babble sound when the parent entity enters combat, through the
/// aggro-sound base.
/// </summary>
public class EntityAction_BabyGiggle : EntityAction_PlaySoundOnAggro {
	
	public EntityAction_BabyGiggle (GameEntity parent) : base (parent, CombatSound.gangsta_baby_babble_distorted) {
		usageType = ToolUsage.action_baby_giggle;
	}
}
