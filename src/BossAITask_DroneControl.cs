/*
 * Boss task that uses the boss's drone-control ability on every Process tick in which the ability
 * reports it can be used, and returns false either way.
 */
using UnityEngine;
using Extensions;

public class BossAITask_DroneControl : EntityAITask
{
    Boss boss;
    BossAbility_DroneControl controlAbility;

    public BossAITask_DroneControl(EntityAI ai) : base(ai)
    {
        taskType = BossAITask.bossDroneControl;
        ignoreIdleTimers = true;
        boss = ai.entity as Boss;
        controlAbility =  boss.GetToolUsage<BossAbility_DroneControl>();
    }

	public override string GetDescription()
    {
        return "Controlling drones";
    }

    public override bool Process()
    {
        if (controlAbility.CanBeUsed(boss)) controlAbility.Use(boss);
        return false;
    }
}
