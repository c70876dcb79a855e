/*
 * Makes a hovering entity attack its targetedObject with the same fly, stop and fire pattern as
 * the entity-targeting task. The task completes, clearing the targeted object if it is still the
 * one read, when the object is missing, destroyed, or in another room with no open door between.
 * It flies at 0.6, or at 0.15 with a melee weapon. Moving starts beyond weaponRange and stops only
 * within half of it.
 */
using UnityEngine;

public class GameEntityAITask_FlyAndAttackObject : EntityAITask_Hover
{
	private GameEntity self;
	private bool isMoving;
	private Vector3 stationaryPosition;
	private float weaponRange;

	public GameEntityAITask_FlyAndAttackObject(EntityAI ai) : base(ai)
	{
		this.self = (GameEntity)ai.entity;
		this.taskType = GameEntityAITask.flyAndAttackObject;
		float minWeaponRange;
		this.self.GetMinAndMaxWeaponRange(out minWeaponRange, out this.weaponRange);
	}

	protected override void SetThrusterParameters()
	{
		float altitude = 0.6f;
		if (this.hoverEntity.weapon.actualStats.baseStats.isMelee)
		{
			altitude = 0.15f;
		}
		this.thruster.SetAltitude(altitude);
		this.thruster.SetPower(2f * this.self.actualStatics.ActualMovementSpeed());
		this.thruster.TurnTowardsPosition(false);
	}

	public override bool Process()
	{
		DestroyableObject targetedObject = this.hoverEntity.targetedObject;
		if (targetedObject == null || targetedObject.destroyed)
		{
			// Clears the target only if it is still the object this call examined.
			if (this.hoverEntity.targetedObject == targetedObject)
			{
				this.hoverEntity.SetTargetedDestroyable(null);
			}
			this.Complete();
			return true;
		}
		Room currentRoom = this.hoverEntity.currentRoom;
		if (currentRoom != targetedObject.room && !currentRoom.IsDoorBetweenRoomsOpen(targetedObject.room))
		{
			if (this.hoverEntity.targetedObject == targetedObject)
			{
				this.hoverEntity.SetTargetedDestroyable(null);
			}
			this.Complete();
			return true;
		}
		// While dead, incapacitated or cloaked, the entity holds its position and the hover base
		// keeps running.
		if (this.hoverEntity.dead || this.hoverEntity.incapacitated || this.hoverEntity.cloaked)
		{
			if (this.isMoving)
			{
				this.isMoving = false;
				this.StopMoving();
				this.HoldPositionRightHere();
			}
			base.Process();
			return false;
		}
		Vector3 targetPosition = targetedObject.transform.position;
		Vector3 myPosition = this.hoverEntity.transform.position;
		bool targetIsToTheLeft = this.hoverEntity.IsToTheLeft(targetPosition);
		if (targetedObject is BarricadingObject)
		{
			BarricadingObject barricadingObject = targetedObject as BarricadingObject;
			// A barricade's width is added toward this entity, so it stops at the near side. For
			// example, a barricade at x 8 with width 0.5, lying to the left, gives 8.5.
			targetPosition.x += ((!targetIsToTheLeft) ? -1f : 1f) * barricadingObject.width;
		}
		float distance = Mathf.Abs(myPosition.x - targetPosition.x);
		this.stationaryPosition = myPosition;
		// With a weaponRange of 3, an idle entity fires within 3 and starts moving beyond it. Once
		// moving, it stops only within 1.5.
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
		// A jammed weapon fires only for an NPC whose weapon-jam debuff caster has weapRepro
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
		// The walk animation is stopped only if one was started.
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
