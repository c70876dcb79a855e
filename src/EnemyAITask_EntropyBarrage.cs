/*
 * Non-permanent task that fires EnemyAbility_EntropyBarrage at random characters from a
 * caller-supplied list, starting one second after construction and then once every 1/fireRate
 * seconds. It completes when the list is empty or the shot budget is spent.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class EnemyAITask_EntropyBarrage : EntityAITask
{
	private GameEntity entity;
	private EnemyAbility_EntropyBarrage barrageAbility;
	private List<Character> targets;
	private int maxTargets;
	private float shotInterval;
	private float nextShotPossible;

	public EnemyAITask_EntropyBarrage (EntityAI ai, List<Character> targetsToFire, int maxNumberOfTargets, float fireRate) : base (ai) 
	{
		taskType = EnemyAITask.entropyBarrage;
		permanentTask = false;

		entity = (GameEntity)ai.entity;
		barrageAbility = entity.GetToolUsage<EnemyAbility_EntropyBarrage> ();
		targets = targetsToFire;
		maxTargets = maxNumberOfTargets;
		// fireRate is shots per second; e.g. 4 gives 0.25 s between shots.
		shotInterval = 1f/fireRate;
		nextShotPossible = Time.time + 1f;

		// Sets the thruster target to the current position when the entity has a thruster.
		if(entity.thruster != null)
			entity.thruster.SetTargetPosition (entity.transform.position);
	}

	public override string GetDescription ()
	{
		return "Firing a barrage";
	}

	public override bool Process ()
	{
		float time = Time.time;
		if(time < nextShotPossible)
			return true;

		// Post-decrement: with maxTargets 3, shots go out on three passes and the fourth pass
		// completes the task.
		if(targets.Count == 0 || maxTargets-- <= 0)
		{
			Complete ();
			return true;
		}

		Character target = targets.GetRandom (true);
		if(target != null)
			barrageAbility.Use (entity, target);

		// A null pick still uses up a shot and waits the full interval.
		nextShotPossible = time + shotInterval;

		return true;
	}
}
