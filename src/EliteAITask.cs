/// <summary>
/// Holds the task type id for the elite team-dead taunt.
/// </summary>
public class EliteAITask : EnemyAITask
{
    public const int tauntWhenTeamDead = 250;
}
