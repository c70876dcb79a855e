/// <summary>
/// At generation, and only if WillHappen allows it, asks ItemTagHandler to start counting pickups
/// of the given item for this event. With no handler instance, nothing happens.
/// </summary>
public class Action_StartCountingItemPickups : EventAction
{
    private string itemID;

    public Action_StartCountingItemPickups(string itemID)
    {
        this.itemID = itemID;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }
        if (ItemTagHandler.instance != null)
        {
            ItemTagHandler.instance.StartCountingPickupsForEvent(randomEvent, itemID);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_StartCountingItemPickups clone = new Action_StartCountingItemPickups(itemID);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
