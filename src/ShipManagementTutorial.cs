/*
 * Tracks the ship management tutorial. The public flags record its progress, and
 * hasSelectedAllTeamMembers enables the start button and queues the next team tab message when
 * set. Update, called per frame, enables the start button in the tutorial galaxy's meta game only
 * when every crew member is on the team grid. That means Update overrides whatever value the
 * setter last applied.
 */
using System;

public class ShipManagementTutorial
{
	public bool isGalaxyMapIntroduced;

	public bool hasMovedNearTheFirstPlanet;

    public bool hasSeenTeamTab;

    private bool selectedAllTeamMembers;
    public bool tutorialFinished;

    public bool hasSelectedAllTeamMembers
    {
        get
        {
            return selectedAllTeamMembers;
        }
        set
        {
            selectedAllTeamMembers = value;
            // Turning this off also disables the start button, until Update recomputes it.
            QuestScreen.instance.actualStartButton.isEnabled = value;

            if (value)
                TutorialManager.instance.AddTutorialMessage(TutorialMessage.teamTab3, false);
        }
    }

    public void Update()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.scene != GameManager.Scene.metaGame)
            return;

        if (!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
            return;

        // Check if all team members are selected every frame
        if (QuestScreen.instance.teamGrid.GetChildList().Count == Singleton<CrewManager>.instance.crew.Count)
            QuestScreen.instance.actualStartButton.isEnabled = true;
        else
            QuestScreen.instance.actualStartButton.isEnabled = false;
    }
}
