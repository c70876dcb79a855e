/*
 * Assigns integer codes from 200 to 232 to the game-specific kinds of AI task, on top of AITask.
 * Each task class in this group stores one of these constants in its taskType field from its
 * constructor. For example, the shitting task records 201 and the generic tool task records 200,
 * so running tasks can be told apart by number.
 */
using UnityEngine;

public class GameEntityAITask : AITask
{
	/// <summary>
	/// The codes rise by one each with no gaps, from 200 here to 232 at the end.
	/// </summary>
	public const int useGenericTool = 200;

	public const int shitting = 201;

	public const int walkoutOfToilet = 202;

	public const int npcFaceLeader = 203;

	public const int playbackMovement = 204;

	public const int idleAndChat = 205;

	public const int makeProne = 206;

	public const int jetpackHover = 207;

	public const int cosmicZombieAttack = 208;

	public const int bandSingerSings = 209;

	public const int wanderAndChat = 210;

	public const int jumpBotHover = 211;

	public const int researchBotPatrol = 212;

	public const int jumpBotHoverCrash = 213;

	public const int zombified = 214;

	public const int processObjectAttack = 215;

	public const int stayInFormation = 216;

	public const int combatFormation = 217;

	public const int faceEntity = 218;

	public const int doNotTurnAround = 219;

	public const int npcFaceRoomCentre = 220;

	public const int followParent = 221;

	public const int flyAndAttack = 222;

	public const int attackAnimation = 223;

	public const int abilitySequence = 224;

	public const int killYourself = 225;

	public const int npcFaceLeaderNonBlocking = 226;

	public const int stayBehindHatch = 227;

	public const int walkOutOfHatch = 228;

	public const int flyAndAttackObject = 229;

	public const int processAttackPet = 230;

	public const int moveAwayFromElevatorDoors = 231;

	public const int registerThreatEntities = 232;
}
