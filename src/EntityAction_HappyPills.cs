/*
 * A targeted action with an 18 second cooldown that gives a friendly living entity the happy pills
 * status effect. Only a non-client applies anything: used on oneself, the effect is added at once.
 * On anyone else, a pills projectile is thrown, and the effect is added in OnPillsLand when it
 * explodes. Two seconds after that, the patient says a line.
 */
using UnityEngine;
using System.Collections;

public class EntityAction_HappyPills : EntityActionHandler {

	public static readonly float chatterCooldown = 10f;
	/// <summary>
	/// Static, so shared by every instance: these hold the Time.time before which the medic and
	/// patient lines may not be said again, so each line is spoken at most once per 10 seconds.
	/// </summary>
	public static float remainingMedicChatterCooldown;
	public static float remainingPatientChatterCooldown;
	
	/// <summary>
	/// Target of the latest throw, read by OnPillsLand when thrown pills explode.
	/// </summary>
	private GameEntity previousTarget;
	
	
	public EntityAction_HappyPills (GameEntity parent) : base (parent) {
		usageType = ToolUsage.action_happypills;
		hasTarget = true;
		castBarVisible = false;
		cooldownTime = 18f;
		range = 2.5f;
	}
	
	public override bool CanBeUsedOn (GameEntity user, GameEntity target) {
		// The target must be alive, not disabled, friendly, neither a decoy nor mechanical, and
		// not already under happy pills, so the effect never stacks.
		return !target.dead && !target.disabled && target.IsFriendly (user) && !target.IsType (GameEntityType.decoy) && !target.IsType (GameEntityType.mechanical) && !target.actualStatics.HasDebuffOfType (StatusEffectType.happyPills);
	}
	
	public override void Use (GameEntity user, GameEntity target) {
		base.Use (user, target);
		
		StopUsing (user, true);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			return;
		
		
		if (target == user) {
			user.actualStatics.AddNewStatusEffect (new SE_HappyPills (user, user));
			AudioHandler.instance.PlaySoundFromGO (user.gameObject, CombatSound.happyPills);
		}else {
			user.TurnTowards (target.transform.position);
			Projectile pills = Projectile.Spawn (user, ProjectileModel.happyPills, user.transform.position + new Vector3 (0, user.entityHeight), false);
			if (pills != null) {
				if (Time.time >= remainingMedicChatterCooldown && !MonoSingleton<ConversationManager>.instance.HasConversation) {
					user.SayLine ("medic_happy_pills");
					remainingMedicChatterCooldown = Time.time + chatterCooldown;
				}
				pills.FireProjectile (user, target, null);
				pills.OnExplode += OnPillsLand;
				previousTarget = target;
			}
		}
	}
	
	private void OnPillsLand (Projectile pills) {
		// Checked again on landing because the target may have died or received pills during the
		// flight.
		if (!CanBeUsedOn (parentEntity, previousTarget))
			return;
		
		previousTarget.actualStatics.AddNewStatusEffect (new SE_HappyPills (previousTarget, parentEntity));
		previousTarget.StartCoroutine (HappyPillsWorking (previousTarget));
	}
	
	private IEnumerator HappyPillsWorking (GameEntity target) {
		yield return new WaitForSeconds (2f);
		if (Time.time >= remainingPatientChatterCooldown && !MonoSingleton<ConversationManager>.instance.HasConversation) {
			target.SayLine ("happy_pills");
			remainingPatientChatterCooldown = Time.time + chatterCooldown;
		}
	}
}
