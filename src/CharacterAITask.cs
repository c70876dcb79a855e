/*
 * Integer task-type ids for character tasks. Each character task constructor in this code assigns
 * one of these to taskType. The class adds only these constants to GameEntityAITask.
 */
using UnityEngine;
using Extensions;

public class CharacterAITask : GameEntityAITask
{
    public const int moveToRoom = 100;
    public const int moveToPosition = 102;
    public const int followGuyInFront = 102;
    public const int stickTogether = 103;
    public const int moveToControl = 105;
    public const int moveToDoor = 106;
    public const int moveToNPC = 107;
    public const int useAbilityOnTarget = 108;
    public const int useAbilityOnTargetPosition = 109;
    public const int useHackingAbility = 110;
    public const int findInterestingStuff = 111;
    public const int doInterestingStuff = 112;
    public const int moveToPlatform = 113;
    public const int moveFromPlatform = 114;
    public const int wallAnchor = 115;
}
