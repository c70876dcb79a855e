/*
 * Plays an attack animation as a timed idle task. The attack trigger fires once, on the first
 * Process call more than one second after construction, and the idle base class ends the task.
 * Entities with no animator, or with no attack animation, skip the trigger and get a two-second
 * completion time.
 */
using UnityEngine;

public class GameEntityAITask_AttackAnimation : EntityAITask_Idle
{
	private GameEntity entity;
	private bool triggerAttack;
	private float startTime;

	public GameEntityAITask_AttackAnimation(EntityAI ai) : base(ai, 4f)
	{
		this.taskType = GameEntityAITask.attackAnimation;
		this.triggerAttack = true;
		this.entity = (GameEntity)ai.entity;
		this.startTime = Time.time;
		if (this.entity.entityAnimator == null || !this.entity.entityAnimator.SupportsAnimation(EntityAnimation.attack))
		{
			this.completionTime = Time.time + 2f;
			this.triggerAttack = false;
		}
	}

	public override string GetDescription()
	{
		return "Processing attack animation";
	}

	public override bool Process()
	{
		if (this.triggerAttack && Time.time - this.startTime > 1f)
		{
			this.triggerAttack = false;
			MonoSingleton<DebugDisplay>.instance.AddInfoMessage(this.entity.stats.entityName + ": I am executing my attack animation", Color.green, 5f, true);
			this.entity.entityAnimator.TriggerAttack();
		}
		return base.Process();
	}
}
