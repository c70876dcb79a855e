/*
 * Static-tool task for EnemyAbility_DigIntoGround whose Process returns false without running the
 * base step for a random 5–8 seconds after construction.
 */
using UnityEngine;

public class EnemyAITask_DigIntoGround : GameEntityAITask_UseStaticTool<EnemyAbility_DigIntoGround>
{
	private float abilityStartCooldownEnds;

	public EnemyAITask_DigIntoGround(EntityAI ai) : base (ai)
	{
		taskType = EnemyAITask.digIntoGround;

		// Float Random.Range includes both ends; e.g. built at time 10, the task stays idle until
		// somewhere between 15 and 18.
		abilityStartCooldownEnds = Time.time + Random.Range (5f, 8f);
	}

	public override string GetDescription ()
	{
		return "Digging into the ground";
	}

	public override bool Process ()
	{
		if(Time.time < abilityStartCooldownEnds)
			return false;

		return base.Process ();
	}
}
