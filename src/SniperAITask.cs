/// <summary>
/// Task-type ids for the sniper's holo-projector task (180) and amp-field task (181).
/// </summary>
public class SniperAITask : CharacterAITask
{
    public const int holoProjector = 180;
    public const int stayBehindAmpField = 181;
}
