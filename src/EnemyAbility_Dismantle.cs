/*
 * Enemy ability that dismantles a trap or turret set beforehand through SetDismantledTrap or
 * SetDismantledTurret. StartUsing aims a hacking beam at the chosen object and StopUsing fades and
 * destroys it. Use, off the client, disarms the trap and kills the turret, then clears the
 * references. Without a setter call, StartUsing places the beam at the origin.
 */
using UnityEngine;

public class EnemyAbility_Dismantle : EnemyAbilityHandler
{
	Trap trapToBeDismantled;
	GameEntity turretToBeDismantled;
	BeamAnimator dismantleBeam;

	public EnemyAbility_Dismantle (GameEntity parent) : base(parent) {
		range = 0.75f;
		hasTarget = false;
		cooldownTime = 8;
		executionTime = 2f;
		stationaryTime = 0.25f;
		usageType = ToolUsage.enemy_dismantle;
		aiTaskIDs = new int[] { EnemyAITask.dismantle };
	}

	public override void StartUsing (GameEntity user) {
		base.StartUsing(user);

		EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.robotGhostFearPrefab);

		Vector3 trapPosition = Vector3.zero;
		if(trapToBeDismantled != null) {
			trapPosition = trapToBeDismantled.transform.position;
		}
		// If both are set the turret position wins, since it is assigned second.
		if(turretToBeDismantled != null) {
			trapPosition = turretToBeDismantled.transform.position;
		}

		Vector3 beamPos = trapPosition;
		beamPos.z = -1;
		GameObject beam = Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingBeamPrefab, beamPos, Quaternion.identity);
		dismantleBeam = beam.GetComponent<BeamAnimator>();
		dismantleBeam.SetupBeam(user);

		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.imperium_b_dismantler_dismantle_mine);

		user.TurnTowards(beamPos);
	}

	public override void StopUsing (GameEntity user, bool usedTool = false) {
		base.StopUsing(user, usedTool);

		if(dismantleBeam != null) {
			dismantleBeam.FadeOut(0.25f);
			// The fade lasts 0.25 s and destruction waits one second so the fade can play out;
			// nulling the field makes a repeated StopUsing skip this block.
			Object.Destroy(dismantleBeam.gameObject, 1f);
			dismantleBeam = null;
		}
	}

	public override void Use (GameEntity user) {
		base.Use(user);
		// StopUsing runs before the client check, so the beam is removed on clients too, even
		// though they return right after.
		StopUsing(user, true);

		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			return;
		}

		if(trapToBeDismantled != null) {
			trapToBeDismantled.Disarm(false);
			trapToBeDismantled = null;
		}

		if(turretToBeDismantled != null) {
			turretToBeDismantled.Kill(user);
			turretToBeDismantled = null;
		}
	}

	public void SetDismantledTrap (Trap trap) {
		this.trapToBeDismantled = trap;
	}

	public void SetDismantledTurret(GameEntity turret) {
		this.turretToBeDismantled = turret;
	}
}
