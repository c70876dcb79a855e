/*
 * Boss task that runs the president's area life drain through the static-tool base. Process
 * returns false without reaching the base until the president has gained the heal cast.
 */
using UnityEngine;

public class BossAITask_UsePresidentialLifeSuck : GameEntityAITask_UseStaticTool<BossAbility_AoeLifeDrain>
{
    BossPresident president;

    public BossAITask_UsePresidentialLifeSuck(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossUsePresidentialLifeSuck;
        president = ai.entity as BossPresident;
    }

	public override string GetDescription()
    {
        return "Draining life";
    }

    public override bool Process()
    {
        if (!president.gainedHealCast) return false;

        return base.Process();
    }
}
