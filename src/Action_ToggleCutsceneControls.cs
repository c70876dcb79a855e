/// <summary>
/// When triggered, sets the current cutscene's lockControls to the opposite of the constructor
/// flag, so true unlocks player controls and false locks them; nothing happens if no cutscene is
/// playing.
/// </summary>
public class Action_ToggleCutsceneControls : EventCinematicAction
{
  private bool controlsEnabled = false;

  public Action_ToggleCutsceneControls(bool enable)
  {
    controlsEnabled = enable;
  }

  public override void Trigger()
  {
    if (!happened) return;

    if (randomEvent.currentlyPlayedCutscene != null)
    {
      randomEvent.currentlyPlayedCutscene.lockControls = !controlsEnabled;
    }
  }

  public override EventAction Clone(RandomEvent myEvent)
  {
    Action_ToggleCutsceneControls clone = new Action_ToggleCutsceneControls(controlsEnabled);
    clone.CloneFrom(this, myEvent);
    return clone;
  }
}
