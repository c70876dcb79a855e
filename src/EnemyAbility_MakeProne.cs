/*
 * Knocks the user flat for good. Use disables its rotation and position tweens and blob shadow,
 * rotates the rigidbody's transform 90 degrees about the z axis around the user, and hides all
 * weapon renderers.
 */
using UnityEngine;

public class EnemyAbility_MakeProne : EnemyAbilityHandler
{
	public EnemyAbility_MakeProne (GameEntity parent) : base(parent) {
		hasTarget = false;
		canBeUsedAlways = true;
		usageType = ToolUsage.enemy_make_prone;
		aiTaskIDs = new int[] { EnemyAITask.useMakeProne };
	}

	public override void Use (GameEntity user) {
		base.Use(user);
		StopUsing(user, true);

		if(user.tweenRotation != null) {
			// The tweens are switched off before the rotation below so they stop animating the
			// transform it changes.
			user.tweenRotation.enabled = false;
		}

		if(user.positionTweener1 != null) {
			user.positionTweener1.enabled = false;
		}

		if(user.BlobShadowInstance != null) {
			user.BlobShadowInstance.SetActive(false);
		}

		user.rigidbody.transform.RotateAround(user.transform.position, new Vector3(0,0,1), 90);

		if(user.weapon != null && user.weapon.weaponRenderers != null) {
			foreach(Renderer rend in user.weapon.weaponRenderers) {
				rend.enabled = false;
			}
		}
	}
}
