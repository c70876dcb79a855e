/*
 * A worm enemy whose TweenScale plays only while it walks, with a fixed movement speed and its own
 * death and attack sounds.
 */
using UnityEngine;

public class EnemyWorm : Enemy {
	public TweenScale tweenScale;

	public EnemyWorm() {
	}

	protected override void Start() {
		base.Start();
	}

	public override void ToggleWalkState(bool walking, bool walkingLeft = false) {
		// The tween is toggled only when walking differs from isWalking, which is compared before
		// the base call.
		if (isWalking != walking && tweenScale != null) {
			tweenScale.enabled = walking;
		}
		base.ToggleWalkState(walking, walkingLeft);
	}

	public override void OnDeath(Entity killer) {
		base.OnDeath(killer);

		AudioHandler.instance.PlaySoundFromGO(this.gameObject, CombatSound.deathWorm);

		if(tweenScale != null) {
			tweenScale.enabled = false;
		}
	}

	public override float GetNPCMovementSpeed() {
		return 0.5f;
	}

	public override void ProcessMeleeAttack(Weapon wep) {
		base.ProcessMeleeAttack(wep);

		AudioHandler.instance.PlaySoundFromGO(this.gameObject, CombatSound.attackWorm);
	}
}
