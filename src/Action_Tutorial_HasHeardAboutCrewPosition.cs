/// <summary>
/// When triggered, and only while the game is in the tutorial galaxy, sets TutorialManager's
/// hasHeardAboutCrewPosition flag to true. Outside the tutorial it does nothing.
/// </summary>
public class Action_Tutorial_HasHeardAboutCrewPosition : EventCinematicAction
{
    public Action_Tutorial_HasHeardAboutCrewPosition()
    {
    }

    public override void Trigger()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.hasHeardAboutCrewPosition = true;
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_Tutorial_HasHeardAboutCrewPosition clone = new Action_Tutorial_HasHeardAboutCrewPosition();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
