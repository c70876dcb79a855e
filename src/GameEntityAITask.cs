using UnityEngine;

// Token: 0x020003E8 RID: 1000
public class GameEntityAITask : AITask
{
	// Token: 0x04001AAD RID: 6829
	public const int useGenericTool = 200;

	// Token: 0x04001AAE RID: 6830
	public const int shitting = 201;

	// Token: 0x04001AAF RID: 6831
	public const int walkoutOfToilet = 202;

	// Token: 0x04001AB0 RID: 6832
	public const int npcFaceLeader = 203;

	// Token: 0x04001AB1 RID: 6833
	public const int playbackMovement = 204;

	// Token: 0x04001AB2 RID: 6834
	public const int idleAndChat = 205;

	// Token: 0x04001AB3 RID: 6835
	public const int makeProne = 206;

	// Token: 0x04001AB4 RID: 6836
	public const int jetpackHover = 207;

	// Token: 0x04001AB5 RID: 6837
	public const int cosmicZombieAttack = 208;

	// Token: 0x04001AB6 RID: 6838
	public const int bandSingerSings = 209;

	// Token: 0x04001AB7 RID: 6839
	public const int wanderAndChat = 210;

	// Token: 0x04001AB8 RID: 6840
	public const int jumpBotHover = 211;

	// Token: 0x04001AB9 RID: 6841
	public const int researchBotPatrol = 212;

	// Token: 0x04001ABA RID: 6842
	public const int jumpBotHoverCrash = 213;

	// Token: 0x04001ABB RID: 6843
	public const int zombified = 214;

	// Token: 0x04001ABC RID: 6844
	public const int processObjectAttack = 215;

	// Token: 0x04001ABD RID: 6845
	public const int stayInFormation = 216;

	// Token: 0x04001ABE RID: 6846
	public const int combatFormation = 217;

	// Token: 0x04001ABF RID: 6847
	public const int faceEntity = 218;

	// Token: 0x04001AC0 RID: 6848
	public const int doNotTurnAround = 219;

	// Token: 0x04001AC1 RID: 6849
	public const int npcFaceRoomCentre = 220;

	// Token: 0x04001AC2 RID: 6850
	public const int followParent = 221;

	// Token: 0x04001AC3 RID: 6851
	public const int flyAndAttack = 222;

	// Token: 0x04001AC4 RID: 6852
	public const int attackAnimation = 223;

	// Token: 0x04001AC5 RID: 6853
	public const int abilitySequence = 224;

	// Token: 0x04001AC6 RID: 6854
	public const int killYourself = 225;

	// Token: 0x04001AC7 RID: 6855
	public const int npcFaceLeaderNonBlocking = 226;

	// Token: 0x04001AC8 RID: 6856
	public const int stayBehindHatch = 227;

	// Token: 0x04001AC9 RID: 6857
	public const int walkOutOfHatch = 228;

	// Token: 0x04001ACA RID: 6858
	public const int flyAndAttackObject = 229;

	// Token: 0x04001ACB RID: 6859
	public const int processAttackPet = 230;

	// Token: 0x04001ACC RID: 6860
	public const int moveAwayFromElevatorDoors = 231;

	// Token: 0x04001ACD RID: 6861
	public const int registerThreatEntities = 232;
}
