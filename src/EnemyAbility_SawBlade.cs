/*
 * Saw blade ability built on the frontal assault base, adding a third mode that keeps the saw
 * running while a particle system on the weapon grip point sprays blood. Mode changes drive the
 * animation state, the emission rate and the start or stop sounds. Equipping adds a saw blade
 * status effect whose second value scales with the user's level.
 */
using UnityEngine;


public class EnemyAbility_SawBlade : EnemyAbility_FrontalAoeAssault<SE_SawBlade>
{
	public const byte ToolModeEmitBlood = 2;

	private ParticleSystem bloodEmitter;

	public EnemyAbility_SawBlade(GameEntity parent) : base(parent)
	{
		usageType = ToolUsage.enemy_saw_blade;

		range = 0.85f;

		aiTaskIDs = new int[1] { EnemyAITask.activateSaw };

		toolModeList.Add(ToolModeEmitBlood);

		GameObject frontAnchor = parentEntity.weaponGripPoint;
		bloodEmitter = frontAnchor.GetComponent<ParticleSystem>();
	}

	public override void SetMode (byte mode, bool isSynced = false)
	{
		// Repeated or unlisted modes are ignored, so sounds play only on a real change.
		if (mode == toolMode) { return; }
		if (!toolModeList.Contains(mode)) { return; }
		base.SetMode(mode, isSynced);

		// Without this animation support, the mode still changes but the animator, blood emitter
		// and sounds are left untouched.
		if (parentEntity.entityAnimator != null && parentEntity.entityAnimator.SupportsAnimation(EntityAnimation.specialState1))
		{
			if (mode == ToolModeOff) // off
			{
				parentEntity.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, false);
				bloodEmitter.emissionRate = 0f;
				AudioHandler.instance.PlaySoundFromGO(parentEntity.gameObject, CombatSound.cyborg_sawyer_saw_stop);
			}
			else if(mode == ToolModeOn) // on
			{
				parentEntity.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, true);
				bloodEmitter.emissionRate = 0f;
				AudioHandler.instance.PlaySoundFromGO(parentEntity.gameObject, CombatSound.cyborg_sawyer_saw_start);
			}
			else if (mode == ToolModeEmitBlood) // emit blood
			{
				parentEntity.entityAnimator.SetSpecialState((int)EntityAnimation.specialState1, true);
				bloodEmitter.emissionRate = 300f;
			}
		}
	}

	public override void Equip (GameEntity user)
	{
		if (!user.actualStatics.HasDebuffOfType(StatusEffectType.sawBlade))
		{
			statusEffect = new SE_SawBlade(user, user, 4f, 1f * user.stats.level);
			user.actualStatics.AddNewStatusEffect(statusEffect);
		}
	}	
}
