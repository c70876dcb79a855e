/*
 * Drives a hovering entity that attacks its current target entity. Each Process call first drops
 * aggro on the target when it is friendly on the player side, out of aggro, behind cover, cloaked,
 * more than one unit away vertically on the ship map, or in a room not reached through open doors.
 * Otherwise the task attacks within weaponRange and flies toward the target's near edge once
 * beyond it. It stops again only inside half that range, so the entity does not jitter at the
 * boundary. isMoving tracks this state and drives the walk animation, which halt and destroy turn
 * off.
 */
using UnityEngine;

public class GameEntityAITask_FlyAndAttack : EntityAITask_Hover
{
	private GameEntity self;
	private bool isMoving;
	private Vector3 stationaryPosition;
	private float weaponRange;
	private bool mapIsShip;

	public GameEntityAITask_FlyAndAttack(EntityAI ai) : base(ai)
	{
		this.self = (GameEntity)ai.entity;
		this.taskType = GameEntityAITask.flyAndAttack;
		float minWeaponRange;
		this.self.GetMinAndMaxWeaponRange(out minWeaponRange, out this.weaponRange);
		this.mapIsShip = (MonoSingleton<IMap>.instance is MainShipMap);
	}

	protected override void SetThrusterParameters()
	{
		// Player-side hoverers fly at 0.25 and NPCs at 0.6. A melee weapon overrides this,
		// matching an airborne target's flight altitude or else staying low at 0.15.
		float altitude = (!this.hoverEntity.isNPC) ? 0.25f : 0.6f;
		if (this.hoverEntity.weapon.actualStats.baseStats.isMelee)
		{
			if (this.hoverEntity.target != null && this.hoverEntity.target.inAir && this.hoverEntity.target.thruster != null)
			{
				altitude = this.hoverEntity.target.thruster.flightAltitude;
			}
			else
			{
				altitude = 0.15f;
			}
		}
		this.thruster.SetAltitude(altitude);
		// Thrust scales with movement speed, so a speed of 1.5 gives a power of 3.
		this.thruster.SetPower(2f * this.self.actualStatics.ActualMovementSpeed());
		this.thruster.TurnTowardsPosition(false);
	}

	public override bool Process()
	{
		// A missing target, or one that is not a GameEntity, leaves the task idle without running
		// the hover base.
		GameEntity targetEntity = this.hoverEntity.target as GameEntity;
		if (targetEntity == null)
		{
			return false;
		}
		if (this.hoverEntity.dead || this.hoverEntity.incapacitated || this.hoverEntity.cloaked)
		{
			if (this.isMoving)
			{
				this.isMoving = false;
				this.StopMoving();
				this.HoldPositionRightHere();
			}
			// The hover base still runs while the entity cannot act, but the call reports false.
			base.Process();
			return false;
		}
		if (this.self.IsPlayerOrOwnedByPlayer() && targetEntity.IsPlayerOrOwnedByPlayer() && this.hoverEntity.IsFriendly(targetEntity))
		{
			if (this.isMoving)
			{
				this.isMoving = false;
				this.StopMoving();
				this.HoldPositionRightHere();
			}
			this.ResetTargetEntity(targetEntity);
			// Besides dropping aggro, this removes the friendly target from the threat list
			// entirely.
			this.hoverEntity.threat.RemoveEntity(targetEntity);
			this.hoverEntity.threat.UpdateThreatEntity();
			return true;
		}
		if (!this.hoverEntity.threat.IsStillAggroing(targetEntity) && !this.hoverEntity.IsWithinAggroRange(targetEntity))
		{
			this.ResetTargetEntity(targetEntity);
			return true;
		}
		if (!this.hoverEntity.IsLineOfSightClear(targetEntity, true))
		{
			this.self.SayLine("enemy_behind_cover", false, false, false, null);
			this.ResetTargetEntity(targetEntity);
			return true;
		}
		if (targetEntity.cloaked)
		{
			this.self.SayLine("enemy_cloaking", false, false, false, null);
			this.ResetTargetEntity(targetEntity);
			return true;
		}
		if (this.mapIsShip)
		{
			float targetY = targetEntity.transform.position.y;
			float myY = this.hoverEntity.transform.position.y;
			if (Mathf.Abs(targetY - myY) > 1f)
			{
				this.ResetTargetEntity(targetEntity);
				return true;
			}
		}
		Room currentRoom = this.hoverEntity.currentRoom;
		Room targetRoom = targetEntity.currentRoom;
		// The target stays valid only if both are in the same room, or the open-door search from
		// this room returns the target's room.
		if (currentRoom != targetRoom && currentRoom.DoorsOpenToRoom(targetRoom, 6) != targetRoom)
		{
			this.ResetTargetEntity(targetEntity);
			return true;
		}
		Vector3 targetPosition = targetEntity.transform.position;
		Vector3 myPosition = this.hoverEntity.transform.position;
		bool targetIsToTheLeft = this.hoverEntity.IsToTheLeft(targetEntity);
		// This aims at the target's near edge. For example, a target at x 10 with radius 0.4,
		// lying to the left, gives 10.4.
		targetPosition.x += ((!targetIsToTheLeft) ? -1f : 1f) * targetEntity.stats.hitRadius;
		float distance = Mathf.Abs(myPosition.x - targetPosition.x);
		// The current position becomes the hold point whenever the entity attacks or stops.
		this.stationaryPosition = myPosition;
		// With a weaponRange of 4, an idle entity fires within 4 and starts moving beyond it. Once
		// moving, it keeps flying until it is closer than 2.
		if (!this.isMoving)
		{
			if (distance < this.weaponRange)
			{
				this.ProcessAttack();
			}
			else
			{
				this.isMoving = true;
				this.StartMoving();
			}
			this.thruster.SetTargetPosition(this.stationaryPosition);
		}
		else if (distance < 0.5f * this.weaponRange)
		{
			this.thruster.SetTargetPosition(this.stationaryPosition);
			this.isMoving = false;
			this.StopMoving();
		}
		else
		{
			this.thruster.SetTargetPosition(targetPosition);
		}
		this.self.TurnTowards(targetIsToTheLeft);
		base.Process();
		return true;
	}

	protected void ResetTargetEntity(Entity targetEntity)
	{
		this.hoverEntity.threat.DropAggroOn(targetEntity);
		this.hoverEntity.threat.UpdateThreatEntity();
	}

	protected virtual void StartMoving()
	{
		if (this.self.entityAnimator != null)
		{
			this.self.entityAnimator.ToggleWalkAnimation(true);
		}
	}

	protected virtual void StopMoving()
	{
		if (this.self.entityAnimator != null)
		{
			this.self.entityAnimator.ToggleWalkAnimation(false);
		}
	}

	private void ProcessAttack()
	{
		// A jammed weapon still fires only for an NPC with a weapon-jam debuff whose caster, read
		// from the first effect in one fixed slot of typeSortedStatusEffects, has weapRepro
		// achieved.
		if (this.self.weapon.jammed)
		{
			if (!this.self.isNPC)
			{
				return;
			}
			if (!this.self.actualStatics.HasDebuffOfType(StatusEffectType.weaponJam))
			{
				return;
			}
			StatusEffect statusEffect = this.self.actualStatics.typeSortedStatusEffects[38][0];
			if (!statusEffect.caster.techs.weapRepro.achieved)
			{
				return;
			}
		}
		this.self.weapon.ProcessFire();
	}

	public override void DoHaltCleanup()
	{
		base.DoHaltCleanup();
		// The walk animation is turned off only if this task had turned it on.
		if (this.isMoving)
		{
			this.StopMoving();
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		if (this.isMoving)
		{
			this.StopMoving();
		}
	}
}
