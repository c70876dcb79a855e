/// <summary>
/// When triggered, records a storyline event as completed in the progress manager, skipping the
/// notSet and numEvents values.
/// </summary>
public class Action_SetStoryEventCompleted : EventCinematicAction
{
    private StoryLineEvent storyLineEvent;

    public Action_SetStoryEventCompleted(StoryLineEvent e)
    {
        storyLineEvent = e;
    }

    public override void Trigger()
    {
        if (!happened)
            return;

        if (storyLineEvent != StoryLineEvent.notSet && storyLineEvent != StoryLineEvent.numEvents)
        {
            // Completing finalBossActive also removes the NPC given as ShipNPC.numBarPatrons from
            // the player's ship, before the completion flag is set.
            if (storyLineEvent == StoryLineEvent.finalBossActive)
            {
                MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.RemoveNPC(ShipNPC.numBarPatrons);
            }
            MonoSingleton<ProgressManager>.instance.SetEventCompleted(storyLineEvent, true);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        var clone = new Action_SetStoryEventCompleted(storyLineEvent);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
