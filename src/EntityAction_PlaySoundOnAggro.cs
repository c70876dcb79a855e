/// <summary>
/// Base for actions that play a fixed sound when their parent enters combat. Only non-client
/// instances subscribe to the combat state event, so the automatic trigger happens only there; a
/// sound of none plays nothing.
/// </summary>
public abstract class EntityAction_PlaySoundOnAggro : EntityActionHandler {
	private CombatSound aggroSound = CombatSound.none;
	
	
	public EntityAction_PlaySoundOnAggro (GameEntity parent, CombatSound sound) : base (parent) {
		hasTarget = false;
		aggroSound = sound;
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			parentEntity.OnEntityCombatStateChange += OnEntityEnterExitCombat;
	}
	
	public override void Use (GameEntity user) {
		base.Use (user);
		
		if (aggroSound != CombatSound.none)
			AudioHandler.instance.PlaySoundFromGO (user.gameObject, aggroSound);
	}
	
	private void OnEntityEnterExitCombat (Entity entity, bool enteredCombat) {
		if (entity == parentEntity && enteredCombat)
			Use (parentEntity);
	}
}
