/// <summary>
/// Special action numbers of EntityAnimationController.TriggerSpecialAction.
/// </summary>
public enum AnimationTrigger
{
    special3 = 3
}
