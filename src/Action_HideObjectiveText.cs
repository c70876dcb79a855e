/// <summary>
/// When triggered, removes the objective line that MessageDisplay shows for this action's event,
/// but only if that event has a quest attached.
/// </summary>
public class Action_HideObjectiveText : EventCinematicAction
{
    public Action_HideObjectiveText()
    {
    }

    public override void Trigger()
    {
        EventQuest currentQuest = randomEvent.quest;
        if (currentQuest == null) return;

        MessageDisplay.instance.RemoveQuestObjective(randomEvent);
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_HideObjectiveText clone = new Action_HideObjectiveText();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
