/*
 * Enemy ability that leaps onto a target. StartUsing starts the hopping animation. Use faces the
 * target, schedules the animation to end, and on the non-client side queues a movement-playback AI
 * task toward a point above the target. When that task completes, OnHopComplete queues a
 * half-second idle.
 */
using UnityEngine;

public class EnemyAbility_Hop : EnemyAbilityHandler
{
	GameEntity hopTarget;

	public EnemyAbility_Hop (GameEntity parent) : base(parent) {
		range = 1.5f;
		hasTarget = true;
		cooldownTime = 9;
		executionTime = 0.75f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_hop;
		aiTaskIDs = new int[] { EnemyAITask.hop };
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target) {
		// The target must be more than 0.3 units away, the distance at which the scaling in Use
		// starts rising above its minimum.
		return !target.dead && !target.incapacitated && !target.isCritter && !target.inAir && target.targetable
		&& !user.IsFriendly(target) && Vector2.Distance(user.transform.position, target.transform.position) > 0.3f;
	}

	public override void StartUsing(GameEntity user) {
		base.StartUsing(user);

		if(user.entityAnimator != null) {
			user.entityAnimator.SetSpecialState((int)EntityAnimator.SpecialState.HoppingDance, true);
		}
	}

	public override void Use (GameEntity user, GameEntity target) {
		base.Use(user, target);
		StopUsing(user, true);

		this.hopTarget = target;

		Vector3 targetPosition =	target.transform.position;
		user.TurnTowards(targetPosition);

		// Maps distance 0.3 to 1.55 onto 0.3 to 1: e.g. distance 0.925 gives 0.625 / 1.25 = 0.5,
		// so 0.65. The value goes both to ExecuteAfter and to the playback task.
		float distancePenaltyMultiplier = Mathf.Lerp(0.3f, 1, Mathf.Clamp01((Vector2.Distance(user.transform.position, targetPosition) - 0.3f) / 1.25f));

		Utils.ExecuteAfter(() => {
			if(user.entityAnimator != null) {
				user.entityAnimator.SetSpecialState((int)EntityAnimator.SpecialState.HoppingDance, false);
			}
		}, distancePenaltyMultiplier);


		user.SetOverrideTargetEntity(target);

		if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			// Raises the landing point by twice the target's height, clamped between 0 and the
			// room height minus 0.5.
			targetPosition.y += Mathf.Clamp(2 * target.entityHeight, 0, user.currentRoom.boundaries.height - 0.5f);

			GameEntityAITask_PlaybackMovement ai = new GameEntityAITask_PlaybackMovement(user.ai, user.entityAnimator.GetMovementCurve("hop"), distancePenaltyMultiplier, targetPosition);
			ai.OnComplete += OnHopComplete;
			user.ai.AddTask(ai, 100, false);
		}
	}

	void OnHopComplete (EntityAITask jumpTask, EntityAITask nextTask) {
		GameEntity caller = jumpTask.ai.entity as GameEntity;
		caller.ai.AddTask(new EntityAITask_Idle(caller.ai, 0.5f), 0, false);
	}
}
