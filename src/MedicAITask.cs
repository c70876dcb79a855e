/// <summary>
/// Integer task-type identifiers, 150 to 156, for the medic's healing, revival and pill tasks.
/// </summary>
public class MedicAITask : CharacterAITask
{
    public const int heal = 150;
    public const int aoeHeal = 151;
    public const int defib = 152;
    public const int happyPills = 153;
    public const int defibHeal = 154;
    public const int tissueRepair = 155;
    public const int aoeDefib = 156;
}
