/*
 * Drives one tutorial popup. SetMessage binds it to a TutorialMessage and a scene, and then
 * CloseWindow or HideWindow hands that message back to the TutorialManager singleton before
 * destroying the window. On close, the message is confirmed, and for many messages the next
 * message in a chain is queued, or a manager flag or tutorial state is set instead, so the
 * tutorial moves forward one popup per close. Hiding re-adds the same message instead of
 * confirming it. The window also destroys itself once GameManager.instance is gone.
 */
using UnityEngine;

public class TutorialWindowController : MonoBehaviour {
	
	public UIDragObject dragger;
	public UILabel messageLabel;
	
	private TutorialMessage message;
	private GameManager.Scene scene;

	void Start () {
		TutorialManager.instance.EvadeFlashing(gameObject);
	}
	
	/// <summary>
	/// Returns the scene that was passed to SetMessage.
	/// </summary>
	public GameManager.Scene availableInScene { get { return scene; }}	
	
	/// <summary>
	/// Must run before either close method: until then message and scene hold their enum default
	/// values, and a close would act on those.
	/// </summary>
	public void SetMessage(TutorialMessage messa, GameManager.Scene inScene) {
		message = messa;
		scene = inScene;
	}
	
	public void CloseWindow() {
		// Confirmation comes before the switch, so the manager already has this message confirmed
		// when its follow-up is added.
		TutorialManager.instance.ConfirmMessage(message);

		// Each case maps a closed message to its follow-up. Messages with no case, such as
		// teamTab4, replicator2, crewScreen3 or shipYard, queue nothing. Example: closing
		// galaxyMap queues galaxyMap2, each of galaxyMap2 to galaxyMap5 queues the next, and
		// closing galaxyMap6 sets isGalaxyMapIntroduced instead of queueing.
		switch(message) {
		case TutorialMessage.intro:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.walk);
			break;
		
		case TutorialMessage.walk:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.basic_inter);
			break;
		
		case TutorialMessage.galaxyMap:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.galaxyMap2);
			break;
		case TutorialMessage.galaxyMap2:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.galaxyMap3);
			break;
		case TutorialMessage.galaxyMap3:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.galaxyMap4);
			break;
		case TutorialMessage.galaxyMap4:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.galaxyMap5);
			break;
		case TutorialMessage.galaxyMap5:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.galaxyMap6);
			break;
		case TutorialMessage.galaxyMap6:
			TutorialManager.instance.shipManagementTutorial.isGalaxyMapIntroduced = true;
			break;
			
		//uusi tutoriaali
		
		case TutorialMessage.teamTab:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.teamTab2);
			break;
		case TutorialMessage.teamTab2:
			// Closing teamTab2 only switches the tutorial state; teamTab3 is not queued from here.
			TutorialManager.instance.tutorialState = TutorialManager.TutorialStates.SelectCrew;
			break;
		case TutorialMessage.teamTab3:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.teamTab4);
			break;
		
		case TutorialMessage.gotoItemResearch:
			TutorialManager.instance.tutorialState = TutorialManager.TutorialStates.ItemResearch;
			break;
		case TutorialMessage.itemResearch:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.itemResearch2);
			break;
		case TutorialMessage.itemResearch2:
			TutorialManager.instance.hasSeenIdentifyTab = true;
			break;
		case TutorialMessage.itemResearch3:
			TutorialManager.instance.hasSeenResearchTab = true;
			break;
		case TutorialMessage.itemResearch4:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.itemResearch5);
			break;
		case TutorialMessage.itemResearch5:
			// Closing itemResearch5 returns the state to SelectCrew, the same state teamTab2 sets,
			// and also marks the archive tab as seen.
			TutorialManager.instance.tutorialState = TutorialManager.TutorialStates.SelectCrew;
			TutorialManager.instance.hasSeenArchiveTab = true;
			break;
			
		case TutorialMessage.replicator:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.replicator2);
			break;
		case TutorialMessage.replicator3:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.replicator4);
			break;
		case TutorialMessage.replicator4:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.replicator5);
			// Besides queueing replicator5, this case raises a manager flag and writes a debug log
			// line.
			TutorialManager.instance.hasBeenToldToCallKent=true;
			Debug.Log("meepä kentin luo lol");
			break;
		
		case TutorialMessage.distressSignal:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.distressSignal2);
			break;
				
		case TutorialMessage.crewScreen:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen2);
			break;
		case TutorialMessage.crewScreen2:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen3);
			break;
		case TutorialMessage.crewScreen6:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen7);
			break;
		case TutorialMessage.crewScreen8:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen9);
			break;
		case TutorialMessage.crewScreen10:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen11);
			break;
		case TutorialMessage.crewScreen11:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.crewScreen12);
			break;
		
		case TutorialMessage.scienceLab1:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab2);
			break;
		case TutorialMessage.scienceLab2:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab3);
			break;
		case TutorialMessage.scienceLab3:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab4);
			break;
		case TutorialMessage.scienceLab4:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab5);
			break;
		case TutorialMessage.scienceLab5:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab6);
			break;
		case TutorialMessage.scienceLab6:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.scienceLab7);
			break;
		case TutorialMessage.scienceLab8:
			// scienceLab8 jumps to tutorialFinished. scienceLab7 has no case of its own, so
			// closing it queues nothing.
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.tutorialFinished);
			break;
			
		case TutorialMessage.gotoScienceLab:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.gotoScienceLab2);
			break;
		case TutorialMessage.gotoScienceLab2:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.gotoScienceLab3);
			break;
        case TutorialMessage.tutorialFinished:
            // Closing the last message marks the ship management tutorial as finished rather than
            // queueing anything.
            TutorialManager.instance.shipManagementTutorial.tutorialFinished = true;
            break;
			
		case TutorialMessage.startOfNewGame1:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.startOfNewGame2);
			break;
		case TutorialMessage.startOfNewGame2:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.startOfNewGame3);
			break;
		case TutorialMessage.startOfNewGame3:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.startOfNewGame4);
			break;
		case TutorialMessage.startOfNewGame4:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.startOfNewGame5);
			break;
		
		// Both company encounter messages fall through to one step that queues shipModule, and
		// closing shipModule then queues shipYard.
		case TutorialMessage.companyEncounterStorageModule:
		case TutorialMessage.companyEncounterNewShip:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.shipModule);
			break;
		case TutorialMessage.shipModule:
			TutorialManager.instance.AddTutorialMessage(TutorialMessage.shipYard);
			break;
		}
		
		// Every close, whether or not the message had a case, unregisters the window from the
		// manager and then destroys it.
		TutorialManager.instance.RemoveWindow(gameObject);
		NGUITools.Destroy(gameObject);
	}

	public void HideWindow() {
		// The same message goes back to AddTutorialMessage with true instead of being confirmed,
		// and no follow-up is queued.
		TutorialManager.instance.AddTutorialMessage(message, true);
		
		TutorialManager.instance.RemoveWindow(gameObject);
		NGUITools.Destroy(gameObject);
	}
	
	void Update () {
		// When GameManager.instance is null the window destroys itself, without the RemoveWindow
		// call the close methods make.
		if(GameManager.instance == null) {
			NGUITools.Destroy(gameObject);
		}
	}
}
