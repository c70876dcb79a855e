/*
 * Runs an entity's abilities one at a time, in toolList order, while keeping it turned toward the
 * landing-party leader. Each Process call either starts the ability at currentAbilityIndex, waits
 * for it to finish, or queues an idle pause of nextAbility and advances the index. An ability
 * either supplies AI task types, which are created and queued at priority 101, or is used
 * directly. Once the index passes the end of the list, the task completes and flags itself for
 * deletion.
 */
using System;
using UnityEngine;

public class GameEntityAITask_AbilitySequence : EntityAITask
{
	private GameEntity entity;

	private int currentAbilityIndex;

	private bool readyToBeCompleted;

	private ToolUsageHandler ability;

	private float nextAbility;

	public GameEntityAITask_AbilitySequence(EntityAI ai) : base(ai)
	{
		this.taskType = GameEntityAITask.abilitySequence;
		this.entity = (GameEntity)ai.entity;
	}

	public override string GetDescription()
	{
		return "Using abilities";
	}

	public override bool Process()
	{
		this.entity.TurnTowards(MonoSingleton<LandingPartyHandler>.instance.leader.transform.position);
		if (this.ability != null)
		{
			// When the ability's AI tasks were queued, readyToBeCompleted is false, so this waits
			// until the ability is in cooldown and no longer needs to stay stationary. A directly
			// used ability leaves it true and moves on at the next call.
			if (!this.readyToBeCompleted && (!this.ability.IsInCooldown() || this.ability.ShouldStayStationary()))
			{
				return false;
			}
			// The idle task gets nextAbility: 3 after queued AI tasks, or 3 plus executionPeriod
			// after a direct use, for example 3 + 2 = 5.
			this.ai.AddTask(new EntityAITask_Idle(this.ai, this.nextAbility), 101, false);
			this.ability = null;
			this.currentAbilityIndex++;
			return true;
		}
		else
		{
			// An empty toolList reaches this on the first call and completes with its own debug
			// message.
			if (this.currentAbilityIndex >= this.entity.toolList.Count)
			{
				this.Complete();
				this.flaggedForDeletion = true;
				if (this.entity.toolList.Count == 0)
				{
					MonoSingleton<DebugDisplay>.instance.AddInfoMessage(this.entity.stats.entityName + ": No abilities, killing myself", Color.cyan, 5f, true);
				}
				else
				{
					MonoSingleton<DebugDisplay>.instance.AddInfoMessage(this.entity.stats.entityName + ": Done, killing myself", Color.green, 5f, true);
				}
				return true;
			}
			this.ability = this.entity.toolList[this.currentAbilityIndex];
			this.readyToBeCompleted = true;
			MonoSingleton<DebugDisplay>.instance.AddInfoMessage(this.entity.stats.entityName + ": I am executing " + this.ability.GetType().ToString(), Color.green, 5f, true);
			if (this.ability.aiTasks != null)
			{
				// readyToBeCompleted is cleared only if at least one task is created, so an empty
				// aiTasks array lets the next call move on at once.
				foreach (int aiTaskType in this.ability.aiTasks)
				{
					EntityAITask aiTask = Utils.CreateAITask(aiTaskType, this.entity.ai);
					this.entity.ai.AddTask(aiTask, 101, false);
					this.readyToBeCompleted = false;
					this.nextAbility = 3f;
				}
			}
			else
			{
				MonoSingleton<DebugDisplay>.instance.AddInfoMessage(this.entity.stats.entityName + ": No AI task to execute " + this.ability.GetType().ToString() + "!", Color.red, 5f, true);
				Debug.LogError(this.entity.model.modelName + " (" + this.entity.stats.entityName + ") does not have AI tasks to execute ability " + this.ability.GetType().ToString() + ", doing it manually which may break things...");
				// Without AI tasks the ability is used straight away, against the leader when it
				// needs a target.
				this.nextAbility = 3f + this.ability.executionPeriod;
				if (this.ability.targetNeeded)
				{
					this.ability.Use(this.entity, MonoSingleton<LandingPartyHandler>.instance.leader);
				}
				else
				{
					this.ability.Use(this.entity);
				}
			}
			return true;
		}
	}
}
