/*
 * Keeps an entity facing the way it faced when the task was created. Every half second it pushes
 * crew members that stand level with or behind it back out in front of it. A crew member is moved
 * only if it is alive, not incapacitated, non-kinematic, not ignoring bulkheads, and not inside a
 * bulkhead for under a second. Process always returns false.
 */
using UnityEngine;

public class GameEntityAITask_DoNotTurnAround : EntityAITask
{
	private GameEntity entity;
	private float nextEntityWarpCheck;

	public GameEntityAITask_DoNotTurnAround(EntityAI ai) : base(ai)
	{
		this.taskType = GameEntityAITask.doNotTurnAround;
		this.entity = (GameEntity)ai.entity;
		this.entity.shouldBeFacingLeft = this.entity.IsFacingLeft();
		this.entity.idleRotationDisabled = true;
	}

	public override string GetDescription()
	{
		return "Idle";
	}

	public override bool Process()
	{
		if (this.entity.IsFacingLeft() != this.entity.shouldBeFacingLeft)
		{
			this.entity.TurnTowards(this.entity.shouldBeFacingLeft);
		}
		float time = Time.time;
		if (time >= this.nextEntityWarpCheck)
		{
			this.nextEntityWarpCheck = time + 0.5f;
			this.WarpStrayEntitiesInFrontOfMe();
		}
		return false;
	}

	private void WarpStrayEntitiesInFrontOfMe()
	{
		Vector3 position = this.entity.transform.position;
		foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if (!character.dead && !character.incapacitated && !character.rigidbody.isKinematic)
			{
				if (!character.ignoreBulkheads)
				{
					if (!character.insideBulkhead || character.timeInsideBulkhead >= 1f)
					{
						Vector3 characterPosition = character.transform.position;
						// Facing left, any character whose x is greater than position.x minus
						// hitRadius is on the wrong side. For example, with the entity at 5 and a
						// radius of 0.5, a character at 4.6 gets moved.
						if ((this.entity.IsFacingLeft() && characterPosition.x > position.x - this.entity.stats.hitRadius) || (!this.entity.IsFacingLeft() && characterPosition.x < position.x + this.entity.stats.hitRadius))
						{
							this.WarpEntityInFrontOfMe(character);
						}
					}
				}
			}
		}
	}

	private void WarpEntityInFrontOfMe(Character character)
	{
		Vector3 position = character.transform.position;
		// The character is placed 0.025 past the hit radius on the facing side. Facing right at x
		// 5 with a radius of 0.5 gives 5.525.
		position.x = this.entity.transform.position.x + ((!this.entity.IsFacingLeft()) ? 1f : -1f) * (this.entity.stats.hitRadius + 0.025f);
		character.SetPosition(position, false);
		if (character.hasJetpack)
		{
			Vector3 myPosition = this.entity.transform.position;
			// A jetpack thruster target still on the wrong side is moved to the new position, so
			// the thruster does not fly the character back.
			if ((this.entity.IsFacingLeft() && character.thruster.targetPosition.x > myPosition.x - this.entity.stats.hitRadius) || (!this.entity.IsFacingLeft() && character.thruster.targetPosition.x < myPosition.x + this.entity.stats.hitRadius))
			{
				character.thruster.SetTargetPosition(position);
			}
		}
	}
}
