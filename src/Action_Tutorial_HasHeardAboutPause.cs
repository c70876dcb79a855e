/// <summary>
/// When triggered, and only while the game is in the tutorial galaxy, sets TutorialManager's
/// hasLearnedAboutTacticalMode flag to true. Outside the tutorial it does nothing.
/// </summary>
public class Action_Tutorial_HasHeardAboutPause : EventCinematicAction
{
    public Action_Tutorial_HasHeardAboutPause()
    {
    }

    public override void Trigger()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.hasLearnedAboutTacticalMode = true;
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_Tutorial_HasHeardAboutPause clone = new Action_Tutorial_HasHeardAboutPause();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
