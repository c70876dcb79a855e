/*
 * Passive ability that, on equip, adds a decontamination gas status effect if none of that type is
 * present and starts a looping hose sound on the user; the parent's death stops and clears that
 * sound.
 */
using UnityEngine;
using FMOD.Studio;

public class EnemyAbility_Decontaminate : EnemyAbilityHandler
{
	private EventInstance gasHoseLoop;

	public EnemyAbility_Decontaminate(GameEntity parent) : base(parent)
	{
		hasTarget = false;

		isPassive = true;
		usageType = ToolUsage.enemy_decontaminate;
		parent.OnEntityDeath += OnDeath;
	}

	public override void Equip(GameEntity user)
	{
		if (!user.actualStatics.HasDebuffOfType(StatusEffectType.decontaminationGas))
		{
			user.actualStatics.AddNewStatusEffect(new SE_DecontaminationGas(user, user, 0.9f));
		}

		gasHoseLoop = AudioHandler.instance.AttachSoundToGameObject(CombatSound.cyborg_decontaminator_gas_hose_loop, user.gameObject);
	}

	private void OnDeath(Entity entity, Entity killer)
	{
		if (gasHoseLoop != null)
		{
			AudioHandler.instance.StopAttachedSound(gasHoseLoop);
			gasHoseLoop = null;
		}
	}
}
