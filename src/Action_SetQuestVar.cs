/// <summary>
/// Sets a quest variable's value, maximum and save flag on the owning event's quest, either at
/// generation or when triggered, as chosen by executeOnGenerate.
/// </summary>
public class Action_SetQuestVar : EventCinematicAction
{
    private string variable;
    private int value;
    private int maxValue;
    private bool save;
    private bool executeOnGenerate;

    public Action_SetQuestVar(string varName, int varValue, int varMaxValue, bool saveVar, bool onGenerate)
    {
        variable = varName;
        value = varValue;
        maxValue = varMaxValue;
        save = saveVar;
        executeOnGenerate = onGenerate;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        // Each path runs only in its own phase, so an instance sets the variable from Generate or
        // from Trigger, never both.
        if (executeOnGenerate && variable != null && randomEvent.quest != null)
        {
            randomEvent.quest.SetVariable(variable, value, maxValue, save);
        }
    }

    public override void Trigger()
    {
        // Trigger requires happened. A null variable name or a missing quest skips the update.
        if (!happened) { return; }

        if (!executeOnGenerate && variable != null && randomEvent.quest != null)
        {
            randomEvent.quest.SetVariable(variable, value, maxValue, save);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetQuestVar clone = new Action_SetQuestVar(variable, value, maxValue, save, executeOnGenerate);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
