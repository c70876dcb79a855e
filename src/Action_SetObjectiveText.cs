/// <summary>
/// Builds a quest objective line and shows it through MessageDisplay, or removes it when the
/// message is empty, at one chosen lifecycle phase. Each of Generate, PostGenerate, Prepare and
/// Trigger compares objectiveTextTiming with its own phase and calls SetObjectiveText only on a
/// match. Generate is the only phase that rolls WillHappen; the later phases require happened. The
/// objective may belong to this event's quest or to the quest of another event that is found on the
/// map by name.
/// </summary>
public class Action_SetObjectiveText : EventCinematicAction
{
    private string message;
    private string variable;
    private string eventName;
    private Type objectiveTextTiming;

    public Action_SetObjectiveText(string text, string var, string questEvent, Type timing)
    {
        message = text;
        variable = var;
        eventName = questEvent;
        objectiveTextTiming = timing;
    }

    public override void Generate()
    {
        if (!WillHappen()) { return; }

        if (objectiveTextTiming == Type.generate)
        {
            SetObjectiveText();
        }
    }

    public override void PostGenerate()
    {
        if (!happened) { return; }

        if (objectiveTextTiming == Type.postGenerate)
        {
            SetObjectiveText();
        }
    }

    public override void Prepare()
    {
        if (!happened) { return; }

        if (objectiveTextTiming == Type.prepare)
        {
            SetObjectiveText();
        }
    }

    public override void Trigger()
    {
        if (!happened) { return; }

        if (objectiveTextTiming == Type.trigger)
        {
            SetObjectiveText();
        }
    }

    private void SetObjectiveText()
    {
        EventQuest currentQuest = randomEvent.quest;
        // Without a quest, the objective is keyed to this event itself; with a quest, it is keyed
        // to the quest's parent.
        RandomEvent parent = currentQuest != null ? currentQuest.parent : randomEvent;
        if (!string.IsNullOrEmpty(eventName))
        {
            Room eventRoom = MonoSingleton<IMap>.instance.FindRoomWithEvent(eventName);
            // A named event overrides both the quest and the key. If its room or quest is missing,
            // nothing is shown or removed.
            if (eventRoom == null || eventRoom.randomEvent.quest == null) { return; }
            currentQuest = eventRoom.randomEvent.quest;
            parent = eventRoom.randomEvent;
        }
        if (currentQuest == null) { return; }

        if (!string.IsNullOrEmpty(message))
        {
            EventQuest.QuestVar var = !string.IsNullOrEmpty(variable) ? currentQuest.GetVariableData(variable) : null;
            // The line counts as complete only when maxValue is nonzero and reached. Value 5 of
            // max 5 gives "[s]Find parts (5/5)[/s]", value 2 gives "Find parts (2/5)", and max 0
            // gives "Find parts (2)".
            bool isComplete = var != null && var.maxValue != 0 && var.value >= var.maxValue;
            string objectiveText =  string.Empty;
            if (isComplete) { objectiveText += "[s]"; }

            // The substituted text is written back into message, so later calls on this instance
            // see the replacement rather than the token.
            if (message.IndexOf('%') != -1)
            {
                if (message.Contains("%shipobjective%"))
                {
                    // %shipobjective% is left in place when no ship event is set.
                    if (MonoSingletonMultiScene<GameManager>.instance.shipEventSet)
                    {
                        message = message.Replace("%shipobjective%", MonoSingletonMultiScene<GameManager>.instance.shipEvent.objective);
                    }
                }
                if (message.Contains("%map%"))
                {
                    message = message.Replace("%map%", Singleton<MapManager>.instance.map.targetName);
                }
            }

            objectiveText += message;
            if (var != null)
            {
                objectiveText = string.Concat(new object[]
                {
                    objectiveText,
                    " (",
                    var.value,
                    (var.maxValue != 0) ? ("/" + var.maxValue) : string.Empty,
                    ")"
                });
            }
            if (isComplete) { objectiveText += "[/s]"; }

            MessageDisplay.instance.ShowQuestObjective(parent, objectiveText);
        }
        else
        {
            // An empty or null message removes the objective for the resolved key.
            MessageDisplay.instance.RemoveQuestObjective(parent);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_SetObjectiveText clone = new Action_SetObjectiveText(message, variable, eventName, objectiveTextTiming);
        clone.CloneFrom(this, myEvent);
        return clone;
    }

    public enum Type
    {
        generate,
        postGenerate,
        prepare,
        trigger
    }
}
