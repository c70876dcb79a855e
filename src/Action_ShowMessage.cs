/// <summary>
/// When triggered, shows the stored message through MessageDisplay for the stored time, with no
/// happened check.
/// </summary>
public class Action_ShowMessage : EventCinematicAction
{
    private string message;
    private float time;

    public Action_ShowMessage(string text, float timeOnScreen)
    {
        message = text;
        time = timeOnScreen;
    }

    public override void Trigger()
    {
        MessageDisplay.instance.ShowMessage(message, time);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_ShowMessage clone = new Action_ShowMessage(message, time);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
