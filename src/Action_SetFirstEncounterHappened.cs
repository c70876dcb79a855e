/// <summary>
/// When triggered, marks an enemy encounter group as encountered with the first encounter handler
/// and tags it with the current map target's ID.
/// </summary>
public class Action_SetFirstEncounterHappened : EventCinematicAction
{
    private EnemyEncounterGroup encounterGroup;

    public Action_SetFirstEncounterHappened(EnemyEncounterGroup e)
    {
        encounterGroup = e;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        // invalid and numGroups are excluded, so only real groups are recorded.
        if (encounterGroup != EnemyEncounterGroup.invalid && encounterGroup != EnemyEncounterGroup.numGroups)
        {
            MonoSingletonMultiScene<FirstEncounterHandler>.instance.SetGroupEncountered(encounterGroup, true, (ushort)((GameMap)MonoSingleton<IMap>.instance).mapTarget.ID);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SetFirstEncounterHappened(encounterGroup);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
