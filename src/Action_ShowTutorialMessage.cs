/// <summary>
/// When triggered, adds the configured tutorial message to the tutorial manager.
/// </summary>
public class Action_ShowTutorialMessage : EventCinematicAction
{
    private TutorialMessage message;

    public Action_ShowTutorialMessage(TutorialMessage msg)
    {
        message = msg;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        // This action does not check whether the message was shown before.
        TutorialManager.instance.AddTutorialMessage(message);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_ShowTutorialMessage(message);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
