/// <summary>
/// When triggered, tells the shared pointy arrow system to clear its pointers, such as the ones
/// placed by Action_PointyArrow.
/// </summary>
public class Action_ClearPointyArrows : EventCinematicAction
{
    public Action_ClearPointyArrows()
    {
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        PointyArrowSystem.instance.ClearPointers();
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_ClearPointyArrows();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
