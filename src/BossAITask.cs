/// <summary>
/// Task type ids for boss tasks; they must stay distinct from other task ids. 722 is not assigned.
/// </summary>
public class BossAITask : AITask
{
    /// <summary>
    /// Because these are public const fields, C# copies each value into every caller at compile
    /// time. Renumbering one therefore needs every user of it rebuilt. The values climb in order
    /// from 700.
    /// </summary>
    public const int bossUseAbility = 700;
    public const int bossUseAbilities = 701;
    public const int bossUseAbilitiesRandomly = 702;
    public const int bossBuildUpShield = 703;
    public const int bossWalkForward = 704;
    public const int bossClawAttack = 705;
    public const int bossSuck = 706;
    public const int bossSpawnTumors = 707;
    public const int bossMoveBackwards = 708;
    public const int bossSitInChair = 709;
    public const int bossStartHover = 710;
    public const int bossChairAttack = 711;
    public const int bossHoverAndTaunt = 712;
    public const int bossCrashLand = 713;
    public const int bossRipShirt = 714;
    public const int bossUsePresidentialWeapons = 715;
    public const int bossFistAttack = 716;
    public const int bossHydraSmashHeads = 717;
    public const int bossHydraSpitSmegma = 718;
    public const int bossHydraSpawnEggs = 719;
    public const int bossEntropyStartFight = 720;
    public const int bossEntropyUseAbilitySequence = 721;
    /// <summary>
    /// Numbering resumes at 723 and stays consecutive from here to the end of the class.
    /// </summary>
    public const int bossSlapTentacle = 723;
    public const int bossGetReadyForFight = 724;
    public const int bossGetEvenReadierForFight = 725;
    public const int bossRotateTeslaCoils = 726;
    public const int bossSpawnDronesInSequence = 727;
    public const int bossDroneControl = 728;
    public const int bossUsePresidentialAntiGravityBeam = 729;
    public const int bossUsePresidentialLifeSuck = 730;
    /// <summary>
    /// 731 is the highest value in this class, so the next consecutive id after this block is 732.
    /// </summary>
    public const int bossFireCannon = 731;
}
