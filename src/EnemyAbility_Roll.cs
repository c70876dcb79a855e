/*
 * Enemy ability that rolls the user sideways across the room, damaging and knocking back each
 * hostile it passes once. Off the client, StartUsing picks the side with more nearby hostiles,
 * stores it as the tool mode and starts the Roll coroutine. Clients read the mode and compute the
 * same target point. Roll winds up, then moves the user each frame toward targetPosition while
 * holding the execution window open. It closes the window on arrival. StopUsing clears
 * invincibility and the rolling animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyAbility_Roll : EnemyAbilityHandler
{
	const float MaxRollDistance = 2.25f;
	/// <summary>
	/// Clients read toolMode in StartUsing to learn which of these two directions to roll.
	/// </summary>
	const byte ToolModeDirectionLeft = 0;
	const byte ToolModeDirectionRight = 1;

	Vector3 targetPosition;

	public EnemyAbility_Roll(GameEntity parent) : base(parent) {
		range = 1;
		hasTarget = false;
		isStaticTool = true;
		cooldownTime = 15;
		executionTime = 10;
		stationaryTime = 1.5f;
		castBarVisible = false;
		isInterrutable = false;
		usageType = ToolUsage.enemy_roll;

		toolModeList.Add(ToolModeDirectionLeft);
		toolModeList.Add(ToolModeDirectionRight);
		aiTaskIDs = new int[] { EnemyAITask.roll };
	}

	public override bool CanBeUsed() {
		return parentEntity.currentRoom.type != RoomType.elevator && parentEntity.currentRoom.type != RoomType.slopeRoom;
	}

	public override void StartUsing (GameEntity user) {
		bool directionIsLeft = false;

		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			base.StartUsing(user);

			CalculateTargetPosition(toolMode == ToolModeDirectionLeft);
			// Invincibility is switched on only in this client branch; StopUsing switches it off
			// on every side.
			user.SetInvincible(true);
			user.StartCoroutine(Roll(user));
		}
		else if(DetermineRollDirection(out directionIsLeft)) {
			SetMode(directionIsLeft ? ToolModeDirectionLeft : ToolModeDirectionRight);

			base.StartUsing(user);
			user.StartCoroutine(Roll(user));
		}
		else {
			// cancel execution if, for some reason, there are no valid targets left
			cooldownEnds = Time.time + 5;
			return;
		}
	}

	public override void StopUsing (GameEntity user, bool usedTool = false) {
		base.StopUsing(user, usedTool);

		user.SetInvincible(false);

		if(user.entityAnimator != null) {
			user.entityAnimator.SetSpecialState((int)EntityAnimator.SpecialState.Rolling, false);
		}

	}

	public override void Use (GameEntity user) {
		base.Use(user);
		StopUsing(user, true);
	}

	private bool DetermineRollDirection(out bool directionIsLeft) {
		Room room = parentEntity.currentRoom;

		Vector3 position = parentEntity.transform.position;
		int targetsToLeft = 0, targetsToRight = 0;

		room.ForEachEntity(delegate(Entity e) {
			// Counts hostiles that are alive, enabled, not incapacitated and closer than
			// MaxRollDistance, split by side.
			if(e.dead || e.disabled || e.incapacitated || parentEntity.IsFriendly(e) || Vector2.Distance(e.transform.position, position) >= MaxRollDistance) {
				return;
			}

			if(parentEntity.IsToTheLeft(e)) {
				targetsToLeft++;
			}
			else {
				targetsToRight++;
			}
		});

		// A tie, including 0 to 0, goes toward the current target, or right when there is none.
		if(targetsToLeft == targetsToRight) {
			directionIsLeft = parentEntity.target != null ? parentEntity.IsToTheLeft(parentEntity.target) : false;
		}
		else {
			directionIsLeft = targetsToLeft > targetsToRight;
		}

		this.CalculateTargetPosition(directionIsLeft);

		// If the safe point ends up less than 0.5 units from the user horizontally, the direction
		// flips and the point is recomputed.
		if(Mathf.Abs(targetPosition.x - position.x) < 0.5f ) {
			directionIsLeft = !directionIsLeft;
			this.CalculateTargetPosition(directionIsLeft);
		}

		// Fails when the chosen side holds no hostiles, e.g. after a flip toward an empty side or
		// on a 0 to 0 tie.
		if(directionIsLeft && targetsToLeft == 0) {
			return false;
		}

		if(!directionIsLeft && targetsToRight == 0) {
			return false;
		}

		return true;
	}

	void CalculateTargetPosition(bool directionIsLeft) {
		Room room = parentEntity.currentRoom;
		Vector3 myPos = parentEntity.transform.position;
		// Aims 2.25 units to the chosen side, then lets the room replace that with the closest
		// safe position inside it.
		myPos.x += (directionIsLeft ? -1 : 1) * MaxRollDistance;

		this.targetPosition = room.GetClosestSafePositionInsideRoom(myPos);
	}

	IEnumerator Roll (GameEntity entity) {
		bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		Vector3 myPos = entity.transform.position;
		// The direction comes from targetPosition versus the current x, not from the tool mode.
		bool rollingLeft = targetPosition.x < myPos.x;

		entity.TurnTowards(targetPosition);
		// Together with the 1.4 s wait below, this gives a 1.6 s wind-up before any movement.
		yield return new WaitForSeconds(0.2f);

		if(entity.entityAnimator != null) {
			entity.entityAnimator.SetSpecialState((int)EntityAnimator.SpecialState.Rolling, true);
		}

		entity.TurnTowards(targetPosition);
		yield return new WaitForSeconds(1.4f);

		float speed = 2.75f;
		List<GameEntity> knockedBackEntities = new List<GameEntity>();

		entity.TurnTowards(targetPosition);
		// On clients myPos never advances, so there the loop runs until beingUsed turns false.
		do {
			if(!isClient) {
				// At 2.75 units per second a full 2.25-unit roll takes about 0.82 s.
				myPos.x +=  (rollingLeft ? -1 : 1) * Time.deltaTime * speed;
				entity.transform.position = myPos;
				ProcessKnockbacksDuringRoll(entity, rollingLeft, knockedBackEntities);
			}

			// Re-anchoring the window every frame keeps executionEnds a full executionTime (10 s)
			// ahead of now while the roll lasts.
			executionStarted = Time.time;
			executionEnds = executionStarted + executionTime;

			if(!MonoSingletonMultiScene<GameManager>.instance.paused) {
				LandingPartyCamera.instance.ShakeCamera(0.03f, 0.1f);
			}

			yield return null;
		} while(beingUsed && ((rollingLeft && targetPosition.x < myPos.x) || (!rollingLeft && targetPosition.x > myPos.x)));


		// Marks the window as ending now, with its start set one full executionTime earlier.
		executionEnds = Time.time;
		executionStarted = Time.time - executionTime;
		yield break;
	}

	public void ProcessKnockbacksDuringRoll (GameEntity user, bool isChargingLeft, List<GameEntity> knockedbackEntities) {
		Vector3 myPos = user.transform.position;
		// 50 per level, e.g. 150 at level 3, against entities within 0.175 units of the user.
		float knockbackDamage = 50 * user.stats.level;
		float knockbackRadius = 0.175f;

		user.currentRoom.ForEachEntity(delegate(Entity e) {
			GameEntity target = (GameEntity)e;

			if(target.inAir || user.IsFriendly(target)) {
				return;
			}

			// The list is created once per roll, so each entity is hit at most once per roll.
			if(knockedbackEntities.Contains(target)) {
				return;
			}

			if(Vector2.Distance(target.transform.position, myPos) > knockbackRadius) {
				return;
			}

			target.OnDamage(user, null, knockbackDamage, DamageType.physical, false, true);
			target.OnChargeKnockback(user, null, isChargingLeft, 2);

			knockedbackEntities.Add(target);
		}, false, true);
	}
}
