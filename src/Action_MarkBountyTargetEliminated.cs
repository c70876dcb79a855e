/// <summary>
/// When triggered, reports the bounty target's death to the event's item handler if one exists,
/// without first checking the happened flag.
/// </summary>
public class Action_MarkBountyTargetEliminated : EventCinematicAction
{
  public Action_MarkBountyTargetEliminated() { }

  public override void Trigger()
  {
    if (randomEvent.itemHandler != null)
    {
      randomEvent.itemHandler.OnBountyTargetKilled();
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_MarkBountyTargetEliminated clone = new Action_MarkBountyTargetEliminated();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
