/// <summary>
/// When triggered, and only while the game is in the tutorial galaxy, sets TutorialManager's
/// hasHeardAboutFormationChange flag to true. Outside the tutorial it does nothing.
/// </summary>
public class Action_Tutorial_HasHeardAboutFormationChange : EventCinematicAction
{
    public Action_Tutorial_HasHeardAboutFormationChange()
    {
    }

    public override void Trigger()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
        {
            TutorialManager.instance.hasHeardAboutFormationChange = true;
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_Tutorial_HasHeardAboutFormationChange clone = new Action_Tutorial_HasHeardAboutFormationChange();
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
