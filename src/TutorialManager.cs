/*
 * Tracks tutorial progress in one persistent manager and turns tutorial message ids into on-screen
 * icons, a guidance arrow and hidden menu buttons. AddTutorialMessage looks up the message text,
 * spawns an icon and records the id in tutorialPosted. ConfirmMessage marks the id in the
 * confirmed array, after which it is never posted again. On each GameManager scene change, every
 * icon and registered window is destroyed, and any message that was posted but not confirmed is
 * rebuilt through the hidden path. Update lays the icons out in columns of six and, inside the
 * tutorial galaxy, moves one shared arrow according to tutorialState and the visible screen;
 * DisableTabs and ShouldRoomBeComplete read the public progress flags to decide which buttons and
 * rooms are reachable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Game code reaches the manager through the static instance. Awake keeps the first copy and
/// destroys any later one.
/// </summary>
public class TutorialManager : MonoBehaviour {
	/* if set true teleportation to and from combat is enabled */
	public bool teleportEnabled = true;
	
	/* if set true crew will be incapacitanted if their health goes below zero */
	public bool incapacitationEnabled = true;
	
	/// <summary>
	/// One copy is created per posted message, as a child of the object named "UI Tutorial". Each
	/// copy is expected to carry a TutorialIconController.
	/// </summary>
	public GameObject tutorialIconPrefab;
	
	/// <summary>
	/// The first instance's Awake marks this object to survive scene loads, and OnLevelWasLoaded
	/// destroys it when level 0 loads.
	/// </summary>
	public GameObject uiTutorial;
	
	/// <summary>
	/// Awake replaces this with a fresh instance, and Update ticks it every frame. DisableTabs
	/// reads its tutorialFinished flag to decide whether to hide buttons.
	/// </summary>
	public ShipManagementTutorial shipManagementTutorial;

	/// <summary>
	/// Set by the first Awake and cleared when level 0 loads. While it is set, any later
	/// TutorialManager destroys itself.
	/// </summary>
	private static TutorialManager myInstance;

	public static TutorialManager instance {
		get {
			return myInstance;
		}
	}
	
	/// <summary>
	/// These are progress flags for the tutorial steps. DisableTabs and ShouldRoomBeComplete read
	/// the capacitor, device, ding, Kent and transported flags, but this class never writes any of
	/// them, so other code must set them as the player advances.
	/// </summary>
	public bool hasVisitedShipForTheFirstTime;
	public bool hasLearnedAboutTacticalMode;
	public bool hasPausedTheGame;
	public bool hasSelectedDifferentCharacter;
	public bool hasHeardAboutFormationChange;
	public bool hasChangedFormation;
	public bool hasHeardAboutCrewPosition;
	public bool hasChangedCrewPosition;
	public bool hasTeleportedWithCapacitor;
	public bool hasIdentifiedCapacitor;
	public bool hasTeleportedWithDevice;
	public bool hasDinged;
	public bool hasGainedDevice;
	public bool hasRunOutOfMatter;
	public bool hasBeenToldToCallKent;
	public bool hasClickedTrainingTab;
	public bool hasAllocatedTrainingPoints;
	public bool hasChangedCharClass;
	public bool hasDevicesBeenReplicated;
	public bool hasDevicesBeenTransported;
	
	public bool hasTutorialStarted;

	public bool hasUsedPanicBar;
	
	public bool privateerRevived;
	
	/// <summary>
	/// numMatterPacketsPurchased gates the crew screen button in DisableTabs. While it is 0, the
	/// button is hidden.
	/// </summary>
	public int numDevicesReplicated;
	public int numMatterPacketsInInventory;
	public int numMatterPacketsPurchased;
	
	/// <summary>
	/// These drive the item research arrow through the tabs in order: identify, then research, then
	/// archive. UpdateMetaGameArrow reads them, but this class never sets them.
	/// </summary>
	public bool hasSeenIdentifyTab;
	public bool hasSeenResearchTab;
	public bool hasSeenArchiveTab;

	/// <summary>
	/// Holds the live tutorial icons in spawn order. An icon's index decides its grid slot in
	/// Update, and the list is emptied on every scene change.
	/// </summary>
	private List<GameObject> iconList;
	
	/// <summary>
	/// Holds UI windows registered through AddWindow, so they can all be destroyed together on the
	/// next scene change.
	/// </summary>
	private List<GameObject> windowList;
	
	/// <summary>
	/// Both arrays hold 72 entries indexed by (int)TutorialMessage, so every message value must be
	/// below 72 or the indexing throws. Confirmed means the message was acknowledged for good;
	/// posted means an icon was created for it at least once.
	/// </summary>
	private bool[] isTutorialConfimed;
	private bool[] tutorialPosted;
	
	/// <summary>
	/// Returns the array itself, not a copy, so a caller writing into it changes the manager's
	/// confirmation state directly.
	/// </summary>
	public bool[] tutorialConfirmed {
		get {
			return isTutorialConfimed;
		}
	}
	
	/// <summary>
	/// Maps a message id to its display text. Most strings pass through
	/// Language.GetTranslationByOriginal, using the English text as the lookup key. NYI and any
	/// value without a case fall out of the switch and get the fallback sentence at the end.
	/// </summary>
	string GetTutorialMessage(TutorialMessage message) {
		switch(message) {
			case TutorialMessage.intro:
				return Language.GetTranslationByOriginal("Alright recruits, listen up. As you know, the Pixel Empire has hired our mercenary company to establish a foothold in this new sector. It'll be hard work but if we manage to expand, our company's holdings will soon expand throughout the entire starsystem and we'll be much richer!");
			case TutorialMessage.walk:
				return Language.GetTranslationByOriginal("Alright scumbag, you know how to walk right? GET TO IT THEN! MARCH RIGHT UP TO THAT DOOR! (Left click to move)");
			case TutorialMessage.basic_inter:
				return Language.GetTranslationByOriginal("LISTEN HERE MAGGOT, LEFT CLICK ON THE GLOWING DOOR CONTROL TO OPEN THE BUNKER DOOR. This same command serves many contextual purposes so commit it to your memory.");
			case TutorialMessage.basic_attack:
				return Language.GetTranslationByOriginal("Oh crap! They promised this holobunker was clear of the SY-Bork avatars before we got here. Use this time-shift tactical mode to plan your actions. FRAG THOSE ABOMINATIONS! (Left click to attack, space to toggle the tactical mode)");
			case TutorialMessage.medikit:
				return Language.GetTranslationByOriginal("OH YOU WHINER, IT'S ONLY A FLESH... O WAIT THAT'S YOUR JUGULAR SPLURTING BLOOD EVERYWHERE... uhm. You should use a medkit on the double and forget I chastised you. That geniunely looks awful! (Medkits are found on the left side of character panel. To access character panel click on the squad member icon on the squad panel on the top left corner of the screen.)");
			case TutorialMessage.elevator:
				return Language.GetTranslationByOriginal("ALLRIGHT, YOU KNOW HOW TO INTERACT RIGHT? Then interact your way down this elevator numbnuts. (Left click on the button)");
			case TutorialMessage.transport:
				return Language.GetTranslationByOriginal("By the way, if you ever need to go back to the ship just transport your squad there by clicking the R-button below the minimap on the top right corner of the screen. Be warned that you won't have access to this training area thereafter.");
			case TutorialMessage.itemResearch:
				return "When you collect unidentified items or research artifacts, they appear here. Common items that do not require identifying go directly to the crew inventory.";
			case TutorialMessage.itemResearch2:
				return "Alien artifacts automatically start being researched when you find them. Unidentified items need to be clicked to start the indentifying process. Identifying items consumes research points while researching artifacts yields them. Click on the Research tab.";
			case TutorialMessage.itemResearch3:
				return "Here you can see any artifacts currently being researched. Once an artifact has been thoroughly researched, it will be archived (recorded and converted to matter). Click the Archive tab.";
			case TutorialMessage.itemResearch4:
				return Language.GetTranslationByOriginal("The Archive stores all the research data you have accumulated so far. As well as being recorded here, the artifacts will be automatically converted to matter.");
			case TutorialMessage.itemResearch5:
				return Language.GetTranslationByOriginal("Let's return to the surface where we met the researchers after the research has completed .");
			case TutorialMessage.techScreen:
				return Language.GetTranslationByOriginal("Here, you can use the Research Points obtained in the ITEM RESEARCH panel to investigate new technologies.\n\nAvailable Technologies have Technology Tree requirements (Chemistry, Biology, etc) and will offer new passive stat gains to different character classes or traits to your crew or the ship, or even unlock new parts of your ship!\n\nIt might be a great idea for example to unlock the cloning chamber, to keep your the most promising crew member's genetics safe.");
			case TutorialMessage.galaxyMap:
				return Language.GetTranslationByOriginal("Welcome to the ship's management screen. I've temporarily disabled most of the controls because it might be a bit overwhelming otherwise.");
			case TutorialMessage.galaxyMap2:
				return Language.GetTranslationByOriginal("This part of the interface is the galaxy map. It displays the surrounding space through the ship's radars. Makes you feel kinda small, don't it?");
			case TutorialMessage.galaxyMap3:
				return Language.GetTranslationByOriginal("You can travel to empty grid points by double clicking the map. Moving the ship uses fuel. Fuel reserves and other resources are shown at the bottom.");
			case TutorialMessage.galaxyMap4:
				return Language.GetTranslationByOriginal("You can select locations by left-clicking them. Interactions like beaming down are only available if your ship is right next to the location.");
			case TutorialMessage.galaxyMap5:
				return Language.GetTranslationByOriginal("Now that you've completed basic training, you have a choice to make. Some captains like to jump straight in and learn as they go, others prefer advanced training.");
			case TutorialMessage.galaxyMap6:
				return Language.GetTranslationByOriginal("If you feel you are ready to start exploring, take your ship through the wormhole. Otherwise, transport your crew down to that planet and we'll go over advanced topics.");
			case TutorialMessage.selectLocation:
				return Language.GetTranslationByOriginal("Now that we are close to the planet you should select the planet from the galaxy map view. To transport away team to the planet click the 'select location' button.");
			case TutorialMessage.teamTab:
				return Language.GetTranslationByOriginal("Here you can select the privaters that you want on your away team. The transporter can fit up to eight (8) crew members at once.");
			case TutorialMessage.teamTab2:
				return Language.GetTranslationByOriginal("Let's beam down to that planet. Select all your privateers for the landing party.");
			case TutorialMessage.teamTab3:
				return Language.GetTranslationByOriginal("The bigger your landing party is, the more matter it will cost you to transport them. If you don't have the required matter, you can't use the transporter.");
			case TutorialMessage.teamTab4:
				return Language.GetTranslationByOriginal("Click the 'start mission' button to transport your away team to the surface. I'll meet you down there!");
			case TutorialMessage.gotoItemResearch:
				return Language.GetTranslationByOriginal("Now we need to go identify the capacitor at the item research facility. Click the Item Research button.");
			case TutorialMessage.gotoReplicator:
				return Language.GetTranslationByOriginal("Replicating items can be easily done with ship's replicator system. Click the Replicator button.");
			case TutorialMessage.replicator:
				return Language.GetTranslationByOriginal("The replicator uses the selected item as a template and produces a new copy of the item. This procedure uses matter and the process can sometimes fail. Since transporting characters to the surface also uses matter you should be aware of your matter resources at all times.");
			case TutorialMessage.replicator2:
				return Language.GetTranslationByOriginal("You should now replicate at least three copies of the spectrometer we received from the researcher. When the replication succeeds, the new item will be automatically added to the ship's inventory.");
			case TutorialMessage.replicator3:
				return Language.GetTranslationByOriginal("Heh, unfortunately we ran out of matter. Hmm, I wonder what we should do now...");
			case TutorialMessage.replicator4:
				return Language.GetTranslationByOriginal("Ah! I know, let's call Kent! He knows all about scrap and matter, he's also a very nice person. Whenever you have problems like this, broadcast the distress signal and hope the right person picks it up first.");
			case TutorialMessage.replicator5:
				return Language.GetTranslationByOriginal("Let's go to the galaxy screen and see if the distress signal broadcasting system is active.");
			case TutorialMessage.distressSignal:
				return Language.GetTranslationByOriginal("Ok, so distress signals are a way for you to get some help if you get stuck on your journey for some reason. Beware though, broadcasting the signal will render your ship's cloaking system useless. So you might invite some unwanted guests.");
			case TutorialMessage.distressSignal2:
				return Language.GetTranslationByOriginal("Activate the distress signal broadcaster by clicking the Distress button next to the Choose Team button");
			case TutorialMessage.gotoCrewScreen:
				return Language.GetTranslationByOriginal("The matter crates you received from Kent are now in the ship's inventory. They can be found in the crew window. Let's go see what you can do there by pressing the Crew button on top of the ship management window.");
			case TutorialMessage.crewScreen:
				return Language.GetTranslationByOriginal("In the Crew screen you can manage your characters, their equipment and training, use fuel and matter items and destroy items for matter.");
			case TutorialMessage.crewScreen2:
				return Language.GetTranslationByOriginal("Your crew members are listed on the list on the left. Notice how they have a green blinking indicator? That means they have gained a level.");
			case TutorialMessage.crewScreen3:
				return Language.GetTranslationByOriginal("Each time they level, characters will earn 3 training points which you can spend on the training tab of that character. Select a character and click the training tab on top of the inventory view.");
			case TutorialMessage.crewScreen4:
				return Language.GetTranslationByOriginal("This is the training panel. You can hover over the different stats to see how they affect the character. Allocate some stats points and click confirm to make the training permanent.");
			case TutorialMessage.crewScreen5:
				return Language.GetTranslationByOriginal("Good, let's go back to the character tab.");
			case TutorialMessage.crewScreen6:
				return Language.GetTranslationByOriginal("You are able to change a character's class by changing the tool the character has equipped.");
			case TutorialMessage.crewScreen7:
				return Language.GetTranslationByOriginal("Let's change the class of a character to a scout by changing their equipped tool to a Target Marker. You can do that by right-clicking the tool in the ship inventory or dragging it to the character's tool slot.");
			case TutorialMessage.crewScreen8:
				return Language.GetTranslationByOriginal("Great! The class of the character affects the abilities the character can use in combat.");
			case TutorialMessage.crewScreen9:
				return Language.GetTranslationByOriginal("Now locate the matter crates in your ship's inventory. As you hover the crates you'll notice a text explaining how you can inject the matter to the ship's matter reserves. Inject all the crates to the ship's matter conversion system now.");
			case TutorialMessage.crewScreen10:
				return Language.GetTranslationByOriginal("Awesome! You can also gain matter by disintegrating items. You can do so in most screens with an inventory list. Click the disintegrate button below the list to enter disintegrate mode.");
			case TutorialMessage.crewScreen11:
				return Language.GetTranslationByOriginal("If you now click an item it'll be destroyed and you'll get small amount of matter based on the item's weight.");
			case TutorialMessage.crewScreen12:
				return Language.GetTranslationByOriginal("Now that we can generate enough matter, let's go back to replication screen and replicate those spectrometers.");
			case TutorialMessage.devicesReplicated:
				return Language.GetTranslationByOriginal("Woohhoo! The researchers will be really happy to gain access to these babies! Let's transport back to surface to deliver these to them and to see if they need anything else.");
			case TutorialMessage.gotoScienceLab:
				return Language.GetTranslationByOriginal("The reason why the Company is sending all these privateers to other galaxies it to gain new technology and sell that information in our own galaxy.");
			case TutorialMessage.gotoScienceLab2:
				return Language.GetTranslationByOriginal("The researcher gave us research points. These points represent available opportunities to gain new insight on new technologies.");
			case TutorialMessage.gotoScienceLab3:
				return Language.GetTranslationByOriginal("You already have used the points to identify strange items but there are other uses as well. Click the Science lab button.");
			case TutorialMessage.scienceLab1:
				return Language.GetTranslationByOriginal("So, this is the science lab. Technologies are divided into tiers and clusters. Hover the cursor over technologies to learn their benefits and requirements.");
			case TutorialMessage.scienceLab2:
				return Language.GetTranslationByOriginal("Click on any available technology to prime it for research. The total cost of the current research selection is shown next to the confirm button.");
			case TutorialMessage.scienceLab3:
				return Language.GetTranslationByOriginal("Notice how science clusters consist of a major technology and several minor ones. You need to research cluster's major technology before any minor technologies.");
			case TutorialMessage.scienceLab4:
				return Language.GetTranslationByOriginal("You need to always research at least one minor technology inside the science cluster of a major technology before researching a new major technology from a new science cluster.");
			case TutorialMessage.scienceLab5:
				return Language.GetTranslationByOriginal("Once you have selected one or more desired technology, click the confirm button to activate those techs for immediate benefit to your ship and your crew.");
			case TutorialMessage.scienceLab6:
				return Language.GetTranslationByOriginal("You can also click the reset button to start over with your current choices. No RP is actually used before you confirm your choices.");
			case TutorialMessage.scienceLab7:
				return Language.GetTranslationByOriginal("Research at least one new technology now. Remember to confirm your selection!");
			case TutorialMessage.scienceLab8:
				return Language.GetTranslationByOriginal("Now that's why we do this! Awesome!");
			case TutorialMessage.tutorialFinished:
				return Language.GetTranslationByOriginal("Alright I think your training is now complete. When ready, use the galaxy map screen to travel through the wormhole and begin your assignment!");
			case TutorialMessage.startOfNewGame1:
				return Language.GetTranslationByOriginal("Hello? Can you read me? Please respond.");
			case TutorialMessage.startOfNewGame2:
				return Language.GetTranslationByOriginal("Phew... what a relief. You see, I lost your ship on our subspace radars for quite some time. You probably didn't notice anything strange, but the wormhole isn't acting quite like it should.");
			case TutorialMessage.startOfNewGame3:
				return Language.GetTranslationByOriginal("We will not be able to send you any backup until the wormhole is somehow stabilized. We'll only be able to communicate with you and send small care packages. But anything larger than that will just disintegrate.");
			case TutorialMessage.startOfNewGame4:
				return Language.GetTranslationByOriginal("We pinpointed the source of the destabilization effect on a nearby destroyed planetoid field. I marked it with a '!' mark on your galaxy map. You should investigate the area and report any anomalies you might find.");
			case TutorialMessage.startOfNewGame5:
				return Language.GetTranslationByOriginal("You'll also be able to request for more missions from Company's mission control by clicking the Request Missions button on the bottom left corner of the galaxy map screen. Good luck!");
			case TutorialMessage.finalBossActive:
				return Language.GetTranslationByOriginal("Hey, you remember that desolate planet near the wormhole? We're getting some very strange energy fluctuation readings from the surface. Can you and your crew go check it out?");
			case TutorialMessage.stableWormhole:
				return Language.GetTranslationByOriginal("Wow, whatever you did on the planet seems to have stabilized the wormhole enough to let a ship through it. This might be your only chance to return to the home galaxy!");
			case TutorialMessage.companyEncounterStorageModule:
				return Language.GetTranslationByOriginal("You've received a new ship module! This Storage Room module offers additional inventory space when installed.");
			case TutorialMessage.companyEncounterNewShip:
				return Language.GetTranslationByOriginal("You've received a new ship! This ship model comes with four rooms. One of the rooms is buildable and has a Storage Room module pre-installed.");
			case TutorialMessage.shipModule:
				return Language.GetTranslationByOriginal("Ship modules are rooms which can be installed on ships with buildable rooms. Each module type offers different perks.\n\nIf your ship has buildable rooms, you can install new ship modules by visiting a ship yard and using the ship builder there.");
			case TutorialMessage.shipYard:
				return Language.GetTranslationByOriginal("You can also purchase new ships from ship yards. There are different kinds of models available, each of them offering different layouts and configurability.");
			case TutorialMessage.newGamePlus:
				return Language.GetTranslationByOriginal("Huh, what just happened? Could this be a different timeline of the same galaxy perhaps? Let's investigate.");
			case TutorialMessage.NYI:
			default:
				break;
		}
		
		return "With great regrets I must inform you of the fact that this tutorial message has not been implemented yet.";
	}
	
	/// <summary>
	/// Creates the icon for a message unless that message was already confirmed. A normal call is
	/// also ignored once the message has been posted, but isBeingHidden skips that check so
	/// OnSceneChange can rebuild icons for pending messages. Example: walk is posted, never
	/// confirmed, and a scene change follows. OnSceneChange then passes isBeingHidden true, and a
	/// new icon is made even though tutorialPosted is already set.
	/// </summary>
	public void AddTutorialMessage(TutorialMessage message, bool isBeingHidden = false) {
		if (isTutorialConfimed[(int)message]) { //if we tried adding an already confirmed tutorial message
			return;
		}
		if (!isBeingHidden && tutorialPosted[(int)message]) { //tried to enable the same tutorial message twice
			return;
		}

		

		
		// The parent is looked up by name on every call, so an object named "UI Tutorial" must
		// exist when this runs. The posted flag is set straight afterwards, so repeats are blocked
		// even when the setup below is skipped.
		GameObject tutorialIcon = NGUITools.AddChild(GameObject.Find("UI Tutorial"), tutorialIconPrefab);
		tutorialPosted[(int)message] = true;
		
		// The icon goes into the list before setup, so Update positions it from then on and
		// OnSceneChange can destroy it.
		iconList.Add(tutorialIcon);

		// When rebuilding after a scene change, the second flag passed to SetupMessage is always
		// false. The first flag is true only for galaxyMap, the startOfNewGame messages,
		// distressSignal and the goto messages. Those, along with the four screen intros, use
		// metaGame, and every other message uses combatMode.
		if(isBeingHidden){

			switch(message){
				case TutorialMessage.crewScreen:
				case TutorialMessage.replicator:
				case TutorialMessage.itemResearch:
				case TutorialMessage.techScreen: 
					tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, false,false,GameManager.Scene.metaGame);
				break;
				case TutorialMessage.galaxyMap:
				case TutorialMessage.startOfNewGame1:
				case TutorialMessage.startOfNewGame2:
				case TutorialMessage.startOfNewGame3:
				case TutorialMessage.startOfNewGame4:
				case TutorialMessage.startOfNewGame5:
				case TutorialMessage.distressSignal:
				case TutorialMessage.gotoCrewScreen:
				case TutorialMessage.gotoScienceLab:
				case TutorialMessage.gotoScienceLab2:
				case TutorialMessage.gotoScienceLab3:
				case TutorialMessage.gotoItemResearch:
				case TutorialMessage.gotoReplicator:
				tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, true,false,GameManager.Scene.metaGame);
				break;
				default:
				tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, false,false,GameManager.Scene.combatMode);
				break;
			}

		} else{
			// For fresh posts, basic_attack is the only message that passes true for both flags. A
			// message with no case here falls to default: it still gets an icon in iconList, but
			// SetupMessage is never called for it.
			switch(message) {
				case TutorialMessage.NYI:
				case TutorialMessage.walk:
				case TutorialMessage.basic_inter:
				case TutorialMessage.medikit:
				case TutorialMessage.elevator:
					//either always available or not in this test state, do not show
					tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, false,false,GameManager.Scene.combatMode);
				break;
				case TutorialMessage.intro:
				case TutorialMessage.transport:
				case TutorialMessage.companyEncounterStorageModule:
				case TutorialMessage.companyEncounterNewShip:
				case TutorialMessage.shipModule:
				case TutorialMessage.shipYard:
					//information that requires confirmation in combat mode
					tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, true,false,GameManager.Scene.combatMode);
				break;
				case TutorialMessage.basic_attack:
					tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, true,true, GameManager.Scene.combatMode);
				break;
				case TutorialMessage.crewScreen:
				case TutorialMessage.replicator:
				case TutorialMessage.itemResearch:
				case TutorialMessage.techScreen:
				case TutorialMessage.galaxyMap:
				case TutorialMessage.galaxyMap2:
				case TutorialMessage.galaxyMap3:
				case TutorialMessage.selectLocation:
				case TutorialMessage.teamTab:
				case TutorialMessage.teamTab2:
				case TutorialMessage.teamTab3:
				case TutorialMessage.teamTab4:
				case TutorialMessage.gotoItemResearch:
				case TutorialMessage.itemResearch2:
				case TutorialMessage.itemResearch3:
				case TutorialMessage.itemResearch4:
				case TutorialMessage.itemResearch5:
				case TutorialMessage.gotoReplicator:
				case TutorialMessage.replicator2:
				case TutorialMessage.replicator3:
				case TutorialMessage.replicator4:
				case TutorialMessage.replicator5:
				case TutorialMessage.distressSignal:
				case TutorialMessage.distressSignal2:
				case TutorialMessage.gotoCrewScreen:
				case TutorialMessage.crewScreen2:
				case TutorialMessage.crewScreen3:
				case TutorialMessage.crewScreen4:
				case TutorialMessage.crewScreen5:
				case TutorialMessage.crewScreen6:
				case TutorialMessage.crewScreen7:
				case TutorialMessage.crewScreen8:
				case TutorialMessage.crewScreen9:
				case TutorialMessage.crewScreen10:
				case TutorialMessage.crewScreen11:
				case TutorialMessage.crewScreen12:
				case TutorialMessage.devicesReplicated:
				case TutorialMessage.gotoScienceLab:
				case TutorialMessage.gotoScienceLab2:
				case TutorialMessage.gotoScienceLab3:
				case TutorialMessage.scienceLab1:
				case TutorialMessage.scienceLab2:
				case TutorialMessage.scienceLab3:
				case TutorialMessage.scienceLab4:
				case TutorialMessage.scienceLab5:
				case TutorialMessage.scienceLab6:
				case TutorialMessage.scienceLab7:
				case TutorialMessage.scienceLab8:
				case TutorialMessage.tutorialFinished:
				case TutorialMessage.startOfNewGame1:
				case TutorialMessage.startOfNewGame2:
				case TutorialMessage.startOfNewGame3:
				case TutorialMessage.startOfNewGame4:
				case TutorialMessage.startOfNewGame5:
				case TutorialMessage.finalBossActive:
				case TutorialMessage.stableWormhole:
				case TutorialMessage.newGamePlus:
				case TutorialMessage.galaxyMap4:
				case TutorialMessage.galaxyMap5:
				case TutorialMessage.galaxyMap6:
					//information that requires confirmation in management mode
					tutorialIcon.GetComponent<TutorialIconController>().SetupMessage(GetTutorialMessage(message), message, true,false, GameManager.Scene.metaGame);
				break;
				default:
				break;
			}

		}
		
		// The off-screen spot only lasts until Update next lays out iconList and moves the icon
		// into its grid slot.
		tutorialIcon.transform.localPosition = new Vector3(Screen.width * 1000, Screen.height *1000,0);//Rather than have it stay where it originally was, put it far away
	}
	
	/// <summary>
	/// Only drops the reference from iconList; the GameObject itself is not destroyed here. Icons
	/// after it move down one grid slot on the next Update.
	/// </summary>
	public void RemoveIcon(GameObject icon) {
		if(iconList.Contains(icon)) {
			iconList.Remove(icon);
		}
	}
	
	
	/// <summary>
	/// Loading level 0 tears down the tutorial UI and clears the singleton. The next
	/// TutorialManager to wake then becomes the instance, with new all-false posted and confirmed
	/// arrays.
	/// </summary>
	void OnLevelWasLoaded(int level){
		if(level == 0) {
			Destroy(uiTutorial);
			myInstance = null;
		}
	}

	/// <summary>
	/// Registered windows are destroyed and forgotten in OnSceneChange.
	/// </summary>
	public void AddWindow(GameObject window) {
		windowList.Add(window);
	}
	
	/// <summary>
	/// List.Remove returns false without error, so removing a window that was never added does
	/// nothing.
	/// </summary>
	public void RemoveWindow(GameObject window) {
		windowList.Remove(window);
	}
	
	/// <summary>
	/// A duplicate destroys its whole GameObject at once and returns before touching any state.
	/// Only the surviving first instance creates the progress arrays and keeps uiTutorial across
	/// loads.
	/// </summary>
	void Awake () {
		if (myInstance != null) {
			DestroyImmediate(gameObject);
			return;
		}

		if (instance == null) {
			myInstance = this;
			DontDestroyOnLoad(uiTutorial);
			isTutorialConfimed = new bool[72];
			tutorialPosted = new bool[72];
		}

		// The icon and window lists and the ship management tutorial start empty for the surviving
		// instance.
		iconList = new List<GameObject>();
		
		windowList = new List<GameObject>();

		shipManagementTutorial = new ShipManagementTutorial();
	}
	
	/// <summary>
	/// Runs on every GameManager scene change. Windows and icons from the previous scene are
	/// destroyed first. Then each message that was posted but not confirmed is re-added with
	/// isBeingHidden true, which bypasses the posted check and rebuilds its icon.
	/// </summary>
	public void OnSceneChange(GameManager.Scene scene){
		foreach(GameObject window in windowList){
			NGUITools.Destroy(window);
		}
		windowList.Clear();
		
		foreach(GameObject icon in iconList){
			NGUITools.Destroy(icon);
		}
		iconList.Clear();

		// The bound of 72 must match the array size set in Awake.
		for(int i = 0; i < 72; i++) {
			if( !isTutorialConfimed[i] && tutorialPosted[i]) {
				AddTutorialMessage((TutorialMessage)i, isBeingHidden: true);	
			}
		}
	}

	/// <summary>
	/// Subscribing in Start rather than Awake means a duplicate destroyed during Awake never
	/// registers the handler.
	/// </summary>
	void Start(){
		MonoSingletonMultiScene<GameManager>.instance.OnSceneChange += OnSceneChange;
	}

	
	/// <summary>
	/// The unsubscribe is guarded, so a GameManager that is already gone does not cause a null
	/// reference here.
	/// </summary>
	void OnDestroy() {
		if(MonoSingletonMultiScene<GameManager>.instance != null){
			MonoSingletonMultiScene<GameManager>.instance.OnSceneChange -= OnSceneChange;
		}
	}
	
	/// <summary>
	/// Each frame, icon i goes in column i/6 and row i%6, counted from the bottom right with 100
	/// units between slots. Example with i = 7: (7 - 1)/6 = 1, so x = Screen.width/2 - 200 and y =
	/// -Screen.height/2 + 300.
	/// </summary>
	void Update () {
		for (int i=0; i < iconList.Count; i ++) {
			iconList[i].transform.localPosition = new Vector3(Screen.width/2f - 100 * (1 + (i - i%6)/6), -Screen.height/2f + 200 + 100* (i%6), 0);
		}
		
		//for debug
		if(Input.GetKeyUp(KeyCode.T)) {
			AddTutorialMessage(TutorialMessage.NYI);
		}

		// The ship management tutorial is ticked every frame whatever the scene. The arrow logic
		// below runs only in the tutorial galaxy, and only while a GameManager exists.
		shipManagementTutorial.Update();

		if(MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
			UpdateMetaGameArrow();
		}
	}
	
	
	/// <summary>
	/// Moves or clears the single guidance arrow based on tutorialState and which screen and tab
	/// are visible. In SelectCrew, the arrow leads from the galaxy map tab to the quest start
	/// button, then to select-all-party-members, and finally to the actual start button. Any state
	/// other than SelectCrew and ItemResearch clears the arrow.
	/// </summary>
	void UpdateMetaGameArrow() {
		if(tutorialState == TutorialStates.SelectCrew) {
			if(MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.questScreenPanel) {
				if(QuestScreen.instance.curTab == QuestScreen.Tab.crew) {
					// The party is treated as complete when the team grid has as many children as
					// the crew has members.
					if(QuestScreen.instance.teamGrid.GetChildList().Count == Singleton<CrewManager>.instance.crew.Count) {
						PointMetagameArrowAt(QuestScreen.instance.actualStartButton.gameObject, PointyArrow.RotationModes.Bottom);
					} else {
						PointMetagameArrowAt(QuestScreen.instance.selectAllPartyMembersButton.gameObject, PointyArrow.RotationModes.Bottom);
					}
				} else {
					PointMetagameArrowAt(QuestScreen.instance.startButton.gameObject, PointyArrow.RotationModes.Bottom);
				}
			} else {
				PointMetagameArrowAt(MainScreenHandler.instance.galaxyMapTab.gameObject, PointyArrow.RotationModes.Top);
			}
		}
		else if(tutorialState == TutorialStates.ItemResearch) {
			if(MonoSingleton<MetaGameHandler>.instance.visibleScreen == MonoSingleton<MetaGameHandler>.instance.itemResearchScreenPanel) {
				if(!hasSeenIdentifyTab) {
					if(ItemResearchScreen.instance.DisplayedTab != ItemResearchScreen.CurrentTabs.Identify) {
						PointMetagameArrowAt(ItemResearchScreen.instance.unidentifiedTab.gameObject, PointyArrow.RotationModes.Top);
					} else {
						ClearMetagameArrow();
					}
				} else if(hasSeenIdentifyTab && !hasSeenResearchTab) {
					if(ItemResearchScreen.instance.DisplayedTab != ItemResearchScreen.CurrentTabs.Research) {
						PointMetagameArrowAt(ItemResearchScreen.instance.artifactTab.gameObject, PointyArrow.RotationModes.Top);
					} else {
						ClearMetagameArrow();
					}
				} else if(hasSeenIdentifyTab && hasSeenResearchTab && !hasSeenArchiveTab) {
					if(ItemResearchScreen.instance.DisplayedTab != ItemResearchScreen.CurrentTabs.Archive) {
						PointMetagameArrowAt(ItemResearchScreen.instance.archivesTab.gameObject, PointyArrow.RotationModes.Top);
					} else {
						ClearMetagameArrow();
					}
				} else {
					ClearMetagameArrow();
				}
			} else {
				PointMetagameArrowAt(MainScreenHandler.instance.itemResearchButton.gameObject, PointyArrow.RotationModes.Top);
			}
		} else {
			ClearMetagameArrow();
		}
	}
	
	/// <summary>
	/// Creates the arrow on first use and afterwards only retargets it, so this manager tracks at
	/// most one arrow at a time.
	/// </summary>
	void PointMetagameArrowAt(GameObject target, PointyArrow.RotationModes rotationMode) {
		if(metaGameArrow == null) {
			metaGameArrow = PointyArrowSystem.instance.PointAt(target, null, rotationMode);
		} else {
			metaGameArrow.SetTarget(target, null);
		}
	}
	
	/// <summary>
	/// Setting DeleteMe leaves the actual removal to the arrow system. Dropping the reference makes
	/// the next PointMetagameArrowAt create a new arrow.
	/// </summary>
	void ClearMetagameArrow() {
		if(metaGameArrow != null) {
			metaGameArrow.DeleteMe = true;
			metaGameArrow = null;
		}
	}
	
	/// <summary>
	/// Hides the object for about 0.05 seconds of real time, then shows it again. The coroutine
	/// runs on this manager.
	/// </summary>
	public void EvadeFlashing(GameObject obj) {
		StartCoroutine(EvadeFlashingInTheScreen(obj));
	}
	
	/// <summary>
	/// Uses Time.realtimeSinceStartup, so the pause is measured in real time and is not scaled by
	/// Time.timeScale. Yielding 0 waits one frame between checks.
	/// </summary>
	IEnumerator EvadeFlashingInTheScreen(GameObject o) {
		NGUITools.SetActive(o,false);
		float pauseEndTime = Time.realtimeSinceStartup + 0.05f;
        while (Time.realtimeSinceStartup < pauseEndTime)
        {
            yield return 0;
        }
		NGUITools.SetActive(o,true);
	}
	
	/// <summary>
	/// Selects which guidance branch UpdateMetaGameArrow follows; None clears the arrow.
	/// </summary>
	public enum TutorialStates {
		None, SelectCrew, ItemResearch
	}
	
	public TutorialStates tutorialState;
	
	/// <summary>
	/// The one arrow this manager currently owns, or null when none is shown.
	/// </summary>
	PointyArrow metaGameArrow;

	/// <summary>
	/// Only marks the message; any icon already on screen is not removed here. From then on,
	/// AddTutorialMessage ignores the message and OnSceneChange no longer rebuilds it.
	/// </summary>
	public void ConfirmMessage(TutorialMessage message) {
		isTutorialConfimed[(int)message] = true;
	}
	
	/// <summary>
	/// The door and movement arguments are not used. Repeated calls are harmless because
	/// AddTutorialMessage blocks a second post of basic_attack.
	/// </summary>
	public void FirstDoorOpen(Door door, bool open, bool movementStarted) {
		AddTutorialMessage(TutorialMessage.basic_attack);
	}
	
	/// <summary>
	/// Outside combat, posts the medkit hint as soon as any landing party member is below total max
	/// health, stopping at the first one found. Once the hint is confirmed, the loop is skipped
	/// entirely.
	/// </summary>
	public void FirstWound(bool inCombat) {
		if(inCombat) return;
		if(isTutorialConfimed[(int)TutorialMessage.medikit]) return;
		
		foreach(Character crew in MonoSingleton<LandingPartyHandler>.instance.crew) {
			if(crew.actualStatics.health < crew.actualStatics.TotalMaxHealth(false)) {
				AddTutorialMessage(TutorialMessage.medikit);	
				break;
			}
		}
	}

	/// <summary>
	/// Hides management buttons the tutorial has not reached yet. A client always loses the quest
	/// giver, request missions and distress buttons, then returns before the tutorial checks.
	/// Otherwise nothing happens unless tutorials are enabled in settings and the game is in the
	/// tutorial galaxy. This method only deactivates buttons; it never shows one again.
	/// </summary>
	public void DisableTabs() {
		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
			NGUITools.SetActive (QuestScreen.instance.QuestGiversButtonObject, false);
			NGUITools.SetActive (QuestScreen.instance.QuestGiversActualButtonObjectBecauseSomeoneDecidedToTrollWithTheOtherObject, false);
			NGUITools.SetActive (QuestScreen.instance.RequestMissionsButtonObject, false);
			NGUITools.SetActive (QuestScreen.instance.distreassButton.gameObject, false);
			return;
		}
		
		if(!Singleton<SettingsManager>.instance.tutorials ||!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy ) return;
			
		// Until the ship management tutorial finishes, the cloning lab, shipyard, market, ship and
		// quest giver buttons stay hidden. The remaining screens unlock one by one as their flag
		// or counter is reached.
		if(!shipManagementTutorial.tutorialFinished) {
			NGUITools.SetActive (MainScreenHandler.instance.cloningLabButton.gameObject, false);
			NGUITools.SetActive (MainScreenHandler.instance.shipyardButton.gameObject, false);
			NGUITools.SetActive (MainScreenHandler.instance.marketButton.gameObject, false);
			NGUITools.SetActive (MainScreenHandler.instance.shipButton.gameObject, false);
			
			NGUITools.SetActive (QuestScreen.instance.QuestGiversButtonObject, false);
			NGUITools.SetActive (QuestScreen.instance.RequestMissionsButtonObject, false);
			NGUITools.SetActive (QuestScreen.instance.QuestGiversActualButtonObjectBecauseSomeoneDecidedToTrollWithTheOtherObject, false);
			
			// Example: while numMatterPacketsPurchased is still 0 and hasTeleportedWithCapacitor
			// is false, each call hides both the crew and item research buttons.
			if(numMatterPacketsPurchased == 0) {
				NGUITools.SetActive (MainScreenHandler.instance.crewScreenButton.gameObject, false);
			} 
			if(!hasTeleportedWithCapacitor) {
				NGUITools.SetActive (MainScreenHandler.instance.itemResearchButton.gameObject, false);
			} 
			if(!hasTeleportedWithDevice) {
				NGUITools.SetActive (MainScreenHandler.instance.replicatorButton.gameObject, false);
			} 
			if(!hasDevicesBeenTransported) {
				NGUITools.SetActive (MainScreenHandler.instance.scienceLabButton.gameObject, false);
			}
			if(!hasBeenToldToCallKent) {
				NGUITools.SetActive (QuestScreen.instance.distreassButton.gameObject, false);
			}
		}
		
		
	}
	
	/// <summary>
	/// Outside the tutorial galaxy, every room counts as complete. Inside it, room 1 is incomplete
	/// from the capacitor being identified until hasDinged is set. Room 2 is incomplete from
	/// teleporting with the device until the devices are transported. Every other case returns
	/// true.
	/// </summary>
	public bool ShouldRoomBeComplete(Room room) {
		if(MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
			if(instance.hasIdentifiedCapacitor && !instance.hasDinged && room.roomID == 1) { //if capacitor has been identified but crew is not yet level 2
				return false;
			} else if(instance.hasTeleportedWithDevice && !instance.hasDevicesBeenTransported && room.roomID == 2) {
				return false;
			}
		}
		
		return true;
	}
}
