/*
 * Tractor-beam task aimed at the most threatening entity on the threat list that CanUseToolOn
 * accepts. Process skips the base step when the tool is idle, not asking to stay stationary, and
 * the current target is known but is not a vanguard.
 */
using UnityEngine;

public class EnemyAITask_MimicTractorBeam : GameEntityAITask_UseToolOnTarget<EnemyAbility_MimicTractorBeam>
{
	public EnemyAITask_MimicTractorBeam (EntityAI ai) : base (ai) 
	{ 
		taskType = EnemyAITask.mimicTractorBeam;
	}

	public override string GetDescription ()
	{
		return "Tractoring";
	}

	protected override GameEntity GetTarget ()
	{
		float aggro;
		return (GameEntity)entity.threat.GetMostThreateningEntityMatching (e => { return CanUseToolOn ((GameEntity)e); }, out aggro);
	}

	public override bool Process ()
	{
		if(!tool.beingUsed && !tool.ShouldStayStationary() && entity.target != null && entity.target.stats.characterClass != CharacterClass.vanguard)
			return false;

		return base.Process ();
	}
}
