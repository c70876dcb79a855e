/// <summary>
/// During generation, deactivates the boss on the current game map's target. The map singleton is
/// cast to GameMap, so it must be a GameMap when this runs.
/// </summary>
public class Action_DeactivateBoss : EventAction
{
    public Action_DeactivateBoss()
    {
    }

    public override void Generate()
    {
        if (!WillHappen())
            return;

        ((GameMap)MonoSingleton<IMap>.instance).mapTarget.DeactivateBoss();
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_DeactivateBoss();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
