/// <summary>
/// Task-type ids 170 to 174 for the vanguard's assault frame use and charge, shield cast,
/// personal-shield charge and profanophone tasks.
/// </summary>
public class VanguardAITask : CharacterAITask
{
    public const int useAssaultFrame = 170;
    public const int assaultFrameCharge = 171;
    public const int castShield = 172;
    public const int personalShieldCharge = 173;
    public const int useProfanophone = 174;
}
