/*
 * Uses the holo projector through the generic static-tool task. Processing is skipped when the
 * tool can spawn no more holograms and no tool target is set.
 */
using UnityEngine;

public class SniperAITask_UseHoloProjector : GameEntityAITask_UseStaticTool<HoloProjector>
{
    public SniperAITask_UseHoloProjector(EntityAI ai) : base(ai)
    {
        taskType = SniperAITask.holoProjector;
    }

    public override string GetDescription() => "Using holoprojector";

    public override bool Process()
    {
        if (!tool.canSpawnMoreHolograms && !entity.hasToolTarget)
        {
            return false;
        }

        return base.Process();
    }
}
