/// <summary>
/// Integer task-type identifiers, 1000 to 1003, for non-player character tasks.
/// </summary>
public class NpcAITask : AITask
{
    public const int findPointOfInterest = 1000;
    public const int moveToPointOfInterest = 1001;
    public const int spendTimeAtPointOfInterest = 1002;
    public const int targetPractice = 1003;
}
