/// <summary>
/// Stages of a hack attempt: started, then one of succeeded, failed or cancelled.
/// </summary>
public enum HackingState
{
    started,
    succeeded,
    failed,
    cancelled
}
