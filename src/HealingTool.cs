/*
 * Base for the healing tools. The constructor marks the tool as healing, requires a target before
 * use and picks the heal cursors. StartUsing(user, target) records the target that healTarget
 * exposes until StopUsing clears it, and IsTargetOnSameFloor lets subclasses reject targets on
 * another elevator floor.
 */
using UnityEngine;

public class HealingTool : ToolUsageHandler
{
    public enum HealType
    {
        any = -1,
        direct = 0,
        overTime = 1
    }

    protected HealType toolHealType;
    GameEntity currentlyHealedTarget;

    public HealingTool(GameEntity parent) : base(parent)
    {
        toolHealType = HealType.direct;
        isHealingTool = true;
        targetRequiredBeforeUsing = true;
        defaultCursorType = CursorType.healGrey;
        hoverCursorType = CursorType.healGreen;
    }

    public HealType healType { get { return toolHealType; } }

    public GameEntity healTarget { get { return currentlyHealedTarget; } }

    public override void StartUsing(GameEntity user, GameEntity target)
    {
        base.StartUsing(user, target);
        currentlyHealedTarget = target;
    }

    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);
        currentlyHealedTarget = null;
    }

    protected bool IsTargetOnSameFloor(GameEntity user, GameEntity target)
    {
        // Only elevator rooms need this check. The shaft comes from the target's room, else from
        // the user's, and the pair fails only when their heights map to different floors; every
        // other case passes.
        if(target.currentRoom.IsElevator() || user.currentRoom.IsElevator())
        {
            ElevatorShaft shaft = target.currentRoom as ElevatorShaft;
            if (shaft == null)
                shaft = user.currentRoom as ElevatorShaft;

            if (shaft != null)
                if (shaft.GetFloor(user.transform.position.y) != shaft.GetFloor(target.transform.position.y))
                    return false;
        }
        return true;
    }
}
