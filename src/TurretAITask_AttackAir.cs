/*
 * An attack variant that prefers airborne targets. UpdateTarget ignores the owner and takes the
 * most threatening airborne entity that passes the threat condition. If there is none, it falls
 * back to the most threatening entity overall. Process swaps a grounded target for an airborne one
 * when one exists, then runs the normal attack checks.
 */
using UnityEngine;

public class TurretAITask_AttackAir : TurretAITask_Attack
{
    public TurretAITask_AttackAir(EntityAI ai) : base(ai)
    {
        taskType = TurretAITask.turretAttackAir;
    }
    
    protected override void UpdateTarget()
    {
        turret.threat.UpdateThreatEntity();
        var airTarget = turret.threat.GetMostThreateningEntityMatching(e => e.inAir && turret.threat.GetCondition().Invoke(e), out _);

        if (airTarget != null)
        {
            target = airTarget;
            return;
        }

        target = turret.threat.GetMostThreateningEntity(out _);
    }

    public override bool Process()
    {
        if (target != null && !target.inAir)
        {
            var targetAir = turret.threat.GetMostThreateningEntityMatching(e => e.inAir && turret.threat.GetCondition().Invoke(e), out _);

            if (targetAir != null)
            {
                target = targetAir;
            }
        }
        
        return base.Process();
    }
}
