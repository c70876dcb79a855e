/// <summary>
/// When the action has happened, stabilizes the galaxy wormhole if one exists, then in either case
/// clears the final-boss flag and resets all gems.
/// </summary>
public class Action_StabilizeWormhole : EventCinematicAction
{
  public Action_StabilizeWormhole() { }

  public override void Trigger()
  {
    if (!happened) return;

    if (Singleton<MapManager>.instance.galaxy.wormhole != null)
    {
      Singleton<MapManager>.instance.galaxy.wormhole.Stabilize();
    }
    MonoSingletonMultiScene<GameManager>.instance.finalBossActive = false;
    MonoSingletonMultiScene<GameManager>.instance.gems.ResetAllGems();
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_StabilizeWormhole clone = new Action_StabilizeWormhole();
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
