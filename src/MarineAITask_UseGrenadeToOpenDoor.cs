/*
 * Throws a single grenade at a given door. The target position is overridden to the door, with an
 * acceptable distance band of 80% to 100% of the grenade range. The task deletes itself after the
 * grenade is used, when halted, or at once if the door or the grenade tool is missing.
 */
using UnityEngine;

public class MarineAITask_UseGrenadeToOpenDoor : GameEntityAITask_UseGenericTool
{
    private Door targetDoor;
    private Grenades grenades;

    public MarineAITask_UseGrenadeToOpenDoor(EntityAI ai, Door target) : base(ai)
    {
        taskType = MarineAITask.useGrenadeToOpenDoor;
        targetDoor = target;
        grenades = entity.GetToolUsage<Grenades>();
        ignoreIdleTimers = true;
        if (targetDoor == null || grenades == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription()
    {
        return "Throwing a grenade";
    }

    /// <summary>
    /// Returns ignoreIdleTimers, which the constructor sets true.
    /// </summary>
    public override bool ignoreIdleWaitTime
    {
        get
        {
            return ignoreIdleTimers;
        }
    }

    protected override bool SetOverrideTargetPosition()
    {
        // The destination is reset only when the door lies more than 0.3 units from the current
        // target in x. A grenade range of 5 gives a band from 4 to 5.
        SetTargetPosition(targetDoor.position, Mathf.Abs(targetDoor.position.x - target.x) > 0.3f);
        targetDistanceMax = grenades.toolRange;
        targetDistanceMin = grenades.toolRange * 0.8f;
        return true;
    }

    protected override void OnToolUsed()
    {
        flaggedForDeletion = true;
    }

    public override void DoHaltCleanup()
    {
        base.DoHaltCleanup();
        flaggedForDeletion = true;
    }
}
