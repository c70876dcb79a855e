/// <summary>
/// Holds the numeric task-type identifiers 131 to 145 for hacker tasks. Task constructors assign
/// them to taskType, as HackerAITask_JamWeapon does with jamWeapon.
/// </summary>
public class HackerAITask : CharacterAITask
{
	public const int jamWeapon = 131;

	public const int launchDrones = 132;

	public const int flyInFormation = 133;

	public const int flyInCombatFormation = 134;

	public const int flyToPosition = 135;

	public const int flyToControl = 136;

	public const int flyToNPC = 137;

	public const int jetpackJamWeapons = 138;

	public const int jetpackSpawnBot = 139;

	public const int jetpackSpawnTurret = 140;

	public const int jetpackUseEMP = 141;

	public const int jetpackUseSmokeBomb = 142;

	public const int jetpackHack = 143;

	public const int flyToPlatform = 144;

	public const int flyFromPlatform = 145;
}
