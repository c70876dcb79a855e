/// <summary>
/// After generation, rebuilds the event room's navigation grid, but only after the current game map
/// has finished startup.
/// </summary>
public class Action_RefreshNavGrid : EventAction
{
    public Action_RefreshNavGrid()
    {
    }

    public override void PostGenerate()
    {
        if (!happened)
            return;

        GameMap currentMap = (GameMap)MonoSingleton<IMap>.instance;
        // The map must be a GameMap for this cast. Before its startup finishes, nothing is
        // regenerated.
        if (!currentMap.finishedStartup)
            return;

        randomEvent.eventRoom.GenerateNavGrid();
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_RefreshNavGrid();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
