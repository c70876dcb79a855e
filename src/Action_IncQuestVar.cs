/// <summary>
/// When triggered, increments the named variable on the owning event's quest. A null variable name
/// or an event without a quest leaves everything untouched.
/// </summary>
public class Action_IncQuestVar : EventCinematicAction
{
    private string variable;

    public Action_IncQuestVar(string varName)
    {
        variable = varName;
    }

    public override void Trigger()
    {
        if (variable != null && randomEvent.quest != null)
        {
            randomEvent.quest.IncVariable(variable);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_IncQuestVar clone = new Action_IncQuestVar(variable);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
