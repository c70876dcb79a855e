/*
 * Runs the distress-call flow on the galaxy map for host and clients. Turning the signal on shows
 * the distress box and starts a random wait. Update animates the waiting text and, when not a
 * client, calls ResolveDistress once the wait runs out; ResolveDistress picks a ship event, builds
 * its map, passes it to GameManager and sends it to clients. Accepting goes through
 * OnTeamSelectButtonPressed to the team tab, and ignoring goes through IgnoreDistressEvent.
 * inDistress, callResolved, callAccepted and shipEvent are shared by these paths, and inDistress
 * is cleared only by DeactivateBlockerLater, after the fade-out.
 */
using UnityEngine;
using System.Collections;

public class DistressHandler : MonoSingleton<DistressHandler>
{
  public GameObject distressRoot;

  public UIPlayTween alphaTween;
  public TweenAlpha distressAlpha;

  public UILabel messageLabel;
  public UILabel titleLabel;
  public GameObject uiBlocker;

  public GameObject distressBox;
  public UIPanel distressPanel;
  public GameObject deactivateButton;
  public GameObject teamSelectionButton;
  public GameObject denyButton;
  public UILabel denyButtonLabel;
  public UILabel distressTextLabel;
  public UILabel distressTitleLabel;

  public UICamera uiCamera;

  GameObject distressMapEffect;

  bool inDistress = false;
  /// <summary>
  /// Particle start size captured when the effect is registered; SetDistressSignal multiplies it by
  /// the map's current zoom amount.
  /// </summary>
  float initialSize = 0;

  /// <summary>
  /// Uses activeInHierarchy, so it reads false while any parent of the box is inactive.
  /// </summary>
  public bool distressWindowVisible { get { return distressBox.activeInHierarchy; } }

  public bool distress { get { return inDistress; } }
  /// <summary>
  /// In this class it is only read by IgnoreDistressEvent, where it decides whether a client that
  /// closes the window goes on to the team tab.
  /// </summary>
  [System.NonSerialized] public bool hostHasConfirmedDistress;
  [System.NonSerialized] public bool clientHasClosedDistressWindow;
  /// <summary>
  /// Read by IgnoreDistressEvent to decide whether a client still closes the box and clears the
  /// labels; reset whenever a new signal starts.
  /// </summary>
  [System.NonSerialized] public bool hostHasIgnoredDistress;

  /// <summary>
  /// Seconds to wait, from RandomizeDistressCallLength, before a non-client resolves the call;
  /// compared against curCallLength.
  /// </summary>
  float distressTime = 0f;

  ShipEvent shipEvent = null;

  /// <summary>
  /// curTime wraps every second to animate the dots, while curCallLength adds up the whole wait.
  /// </summary>
  float curTime = 0f;
  float curCallLength = 0f;
  /// <summary>
  /// Set once an event is chosen or received; while it is false and inDistress is true, Update
  /// keeps counting.
  /// </summary>
  bool callResolved = false;
  public bool resolved { get { return callResolved; } }

  bool callAccepted = false;
  public bool accepted { get { return callAccepted; } set { callAccepted = value; } }

  /// <summary>
  /// Needs to be called for the effect to show, because the other methods skip it while it is null.
  /// The effect is turned toward the UI camera and hidden until a signal starts.
  /// </summary>
  public void SetDistressMapEffect(GameObject effect)
  {
    distressMapEffect = effect;
    distressMapEffect.transform.LookAt(uiCamera.transform);
    initialSize = distressMapEffect.GetComponent<ParticleSystem>().startSize;
    distressMapEffect.SetActive(false);
  }

  float RandomizeDistressCallLength()
  {
    // Four random factors are multiplied, then one is subtracted and the result halved, giving
    // seconds. The smallest factors give (3.06 - 1) / 2 ≈ 1.03 s, the largest (48.28 - 1) / 2 ≈
    // 23.6 s, and mid-range factors about 7.2 s. Multiplying several draws makes values near the
    // extremes rarer than values in the middle.
    return (UnityEngine.Random.Range(1.25f, 2.65f) * UnityEngine.Random.Range(1.25f, 2.65f) * UnityEngine.Random.Range(1.35f, 2.50f) * UnityEngine.Random.Range(1.45f, 2.75f) - 1.0f) / 2f;
  }

  public void ToggleDistressSignal()
  {
    if (inDistress == false)
    {
      // On a host, a player still in the ship builder blocks activation with a caution box; anyone
      // not hosting goes straight to enabling.
      if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && MonoSingletonMultiScene<NetworkManager>.instance.host.IsSomeoneInShipBuilder())
        CautionBox.instance.Display(Language.GetTranslationByOriginal("UNABLE TO ACTIVATE SIGNAL"), Language.GetTranslationByOriginal("Can't activate distress signal while a player is still docked with the market station"), null, Language.GetTranslationByOriginal("OK"));
      else
        SetDistressSignal(true);
    }
    else
    {
      SetDistressSignal(false);
    }
  }
  public void SetDistressSignal(bool enabled)
  {
    bool host = MonoSingletonMultiScene<NetworkManager>.instance.isHost;
    bool client = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
    // Both branches act only on a change of state, so repeating the current request does nothing.
    if (enabled && !inDistress)
    {
      inDistress = true;
      // A fresh call starts unaccepted, and this value is passed to clients in the host message
      // below.
      callAccepted = false;

      // For host map focus & distress particle effect
      if (distressMapEffect != null)
      {
        distressMapEffect.SetActive(true);
        distressMapEffect.GetComponent<ParticleSystem>().startSize = initialSize * GalaxyMap.instance.currentZoomAmount;
      }

      // Focus on the ship
      GalaxyMap.instance.FocusMapOnShip();

      NGUITools.SetActive(distressBox, true);
      NGUITools.SetActive(uiBlocker, true);
      alphaTween.Play(true);

      // Only non-clients get the deactivate button; team-selection and deny stay hidden until an
      // event is shown.
      NGUITools.SetActive(deactivateButton, (client) ? false : true);
      NGUITools.SetActive(teamSelectionButton, false);
      NGUITools.SetActive(denyButton, false);

      titleLabel.text = Language.GetTranslationByOriginal("Broadcasting Distress Signal");

      // Sets a new wait and zeroes the elapsed time. callResolved becoming false is what lets
      // Update start counting; curTime is not reset, so the dots keep their phase.
      distressTime = RandomizeDistressCallLength();
      curCallLength = 0;
      callResolved = false;

      // Host sends the signal state to the clients
      if (host)
      {
        HostSend.GameState.ToggleDistressSignal(true, callAccepted);
      }

      // Reset booleans
      clientHasClosedDistressWindow = false;
      hostHasIgnoredDistress = false;
    }
    else if (!enabled && inDistress)
    {
      // Passes false, so the current ship event is kept; only IgnoreDistressEvent passes true.
      DisableDistressSignal(false);

      // If host, send the call disabled message to clients
      if (host)
      {
        HostSend.GameState.ToggleDistressSignal(false, callAccepted);
      }
    }
  }

  /// <summary>
  /// Shows or hides the box without touching inDistress or the timers; the fade replays only when
  /// showing.
  /// </summary>
  public void SetDistressWindowVisible(bool visible)
  {
    NGUITools.SetActive(distressBox, visible);
    NGUITools.SetActive(uiBlocker, visible);
    if (visible)
      alphaTween.Play(true);
  }

  public void IgnoreDistressEvent()
  {
    // Non-clients always close the box and clear the ship event. A client closes it only if the
    // host has not already ignored the call, and never clears the event here.
    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient || !hostHasIgnoredDistress)
      DisableDistressSignal(!MonoSingletonMultiScene<NetworkManager>.instance.isClient);

    // When the host has already ignored the call, the labels are left as they are.
    if (!hostHasIgnoredDistress)
    {
      messageLabel.text = string.Empty;
      titleLabel.text = string.Empty;
    }

    if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
    {
      clientHasClosedDistressWindow = true;
      // A client that closes the window after the host has accepted goes straight to the team tab.
      if (hostHasConfirmedDistress)
        DisplayGalaxyMapTeamTab();
    }
    else
    {
      if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
      {
        HostSend.GameState.IgnoreDistressEvent();
      }

      // Zeroes the ship's random-encounter values after an ignored call.
      if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        MonoSingletonMultiScene<GameManager>.instance.ship.SetRandomEncounterValues(0.0f); // Reset random encounter generation
    }
  }

  /// <summary>
  /// The box hides at once, but the blocker and inDistress wait for the fade in
  /// DeactivateBlockerLater, so input stays blocked during the fade.
  /// </summary>
  void DisableDistressSignal(bool resetEvent)
  {
    NGUITools.SetActive(distressBox, false);
    alphaTween.Play(false);

    if (distressMapEffect != null)
      distressMapEffect.SetActive(false);

    StartCoroutine(DeactivateBlockerLater());

    if (resetEvent)
      MonoSingletonMultiScene<GameManager>.instance.SetShipEvent(null, null);
  }

  /// <summary>
  /// Shows an event chosen elsewhere, rebuilding its map from the given seed and level. On a client
  /// it also installs the ship and the event in GameManager.
  /// </summary>
  public void SetDistressEvent(ShipEvent shipEvent, ShipData ship, int seed, int level)
  {
    bool client = MonoSingletonMultiScene<NetworkManager>.instance.isClient;

    // Focus on the ship
    GalaxyMap.instance.FocusMapOnShip();

    NGUITools.SetActive(distressBox, true);
    NGUITools.SetActive(uiBlocker, true);
    alphaTween.Play(true);

    string mapName = ship.name;
    if (shipEvent.mapType != MapType.mainShip)
    {
      // Seeding Unity's generator first makes the planet name depend only on seed, so equal seeds
      // give equal names; it also affects every later Random draw.
      UnityEngine.Random.seed = seed;
      mapName = NameGenerator.instance.GetPlanetName();
    }

    // The event's own map seed wins when nonzero; otherwise the passed seed is used.
    MapTarget map = MapTarget.CreateRandom(mapName, shipEvent.mapType, level, shipEvent.mapSeed != 0 ? shipEvent.mapSeed : seed);
    Singleton<MapManager>.instance.SetCurrentMap(map);
    if (shipEvent.mapType == MapType.mainShip)
    {
      map.SetAsVisited();
    }

    NGUITools.SetActive(deactivateButton, false);
    NGUITools.SetActive(teamSelectionButton, (client) ? false : true);
    // A client always gets the deny button, which Update labels Close; elsewhere it depends on
    // canBeIgnored.
    NGUITools.SetActive(denyButton, client || shipEvent.canBeIgnored);

    // Has to come before the message is built, because the message reads currentShip.name for
    // %ship%.
    if (client)
      MonoSingletonMultiScene<GameManager>.instance.SetCurrentShip(ship);

    string message = shipEvent.description.Replace("%ship%", MonoSingletonMultiScene<GameManager>.instance.currentShip.name);
    // Matches the two characters backslash and n in the event text and turns them into real line
    // breaks.
    message = message.Replace("\\n", System.Environment.NewLine);
    messageLabel.text = message;
    titleLabel.text = shipEvent.title;

    inDistress = true;
    // Marks the call resolved, so Update stops waiting and does not call ResolveDistress for it.
    callResolved = true;
    this.shipEvent = shipEvent;

    if (client)
      MonoSingletonMultiScene<GameManager>.instance.SetShipEvent(shipEvent, ship);
  }

  /// <summary>
  /// Reuses the distress box for plain text with all three buttons hidden; inDistress and the
  /// timers are left alone.
  /// </summary>
  public void ShowDistressText(string title, string message)
  {
    // Focus on the ship
    GalaxyMap.instance.FocusMapOnShip();

    NGUITools.SetActive(distressBox, true);
    NGUITools.SetActive(uiBlocker, true);
    alphaTween.Play(true);

    NGUITools.SetActive(deactivateButton, false);
    NGUITools.SetActive(teamSelectionButton, false);
    NGUITools.SetActive(denyButton, false);

    messageLabel.text = message;
    titleLabel.text = title;
  }

  IEnumerator DeactivateBlockerLater()
  {
    // Waits the length of the alpha fade before removing the blocker.
    yield return new WaitForSeconds(distressAlpha.duration);

    NGUITools.SetActive(uiBlocker, false);

    // The only place inDistress becomes false, so SetDistressSignal(true) can start a new call
    // only after this delay.
    inDistress = false;

    // Re-enable distress button in story map
    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
      QuestScreen.instance.distreassButton.isEnabled = true;
  }

  /// <summary>
  /// Chooses and shows the event, in this order: tutorial galaxy uses tutorialDistress; a random
  /// encounter uses an available storyline event, else "encounters"; on normal difficulty with low
  /// fuel or matter and distress_kent not visited, lowOnMatterFuelDistress; otherwise "distress".
  /// Random tables are drawn at the current crew level.
  /// </summary>
  public void ResolveDistress(bool randomEncounterEvent = false)
  {
    ShipData ship = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip;

    // Set first so Update stops calling this method while the call is handled.
    callResolved = true;

    if (distressMapEffect != null)
      distressMapEffect.SetActive(false);

    int crewLevel = Singleton<CrewManager>.instance.GetCrewLevel();
    // The integer range runs from 1 to int.MaxValue - 1, so the seed is never zero and the
    // map-seed fallback below never receives 0.
    int seed = UnityEngine.Random.Range(1, int.MaxValue);

    if (!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy)
    {
      if (randomEncounterEvent)
      {
        // Story lines take priority for encounters
        if (MonoSingleton<ProgressManager>.instance.IsShipEventAvailable())
        {
          ProgressManager.Event storyLineEvent = MonoSingleton<ProgressManager>.instance.GetAvailableEvent();
          shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetEvent(storyLineEvent.shipEvent);
          ship = MonoSingletonMultiScene<GameManager>.instance.ship.playerShip;

          if (shipEvent == null)
            Debug.LogError("[DistressHandler] Unable to find storyline event '" + storyLineEvent.shipEvent + "'!");

        }
        else
        {
          shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetRandomEvent("encounters", crewLevel);
        }
      }
      else
      {
        if (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.normal
          && (MonoSingletonMultiScene<GameManager>.instance.ship.lowFuel || MonoSingletonMultiScene<GameManager>.instance.ship.lowMatter)
          && !MonoSingletonMultiScene<GameManager>.instance.DistressKentVisited)
        {
          shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetRandomEvent("lowOnMatterFuelDistress", crewLevel);
        }
        else
        {
          // Otherwise get a random distress
          shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetRandomEvent("distress", crewLevel);
        }
      }
    }
    else
    {
      shipEvent = MonoSingletonMultiScene<ShipEventHandler>.instance.GetRandomEvent("tutorialDistress", crewLevel);
    }


    // An event that carries its own ship data replaces the player's ship as the target.
    if (shipEvent.shipData != null)
      ship = shipEvent.shipData;

    string mapName = ship.name;
    if (shipEvent.mapType != MapType.mainShip)
    {
      UnityEngine.Random.seed = seed;
      mapName = NameGenerator.instance.GetPlanetName();
    }

    MapTarget map = MapTarget.CreateRandom(mapName, shipEvent.mapType, crewLevel, shipEvent.mapSeed != 0 ? shipEvent.mapSeed : seed);
    Singleton<MapManager>.instance.SetCurrentMap(map);
    if (shipEvent.mapType == MapType.mainShip)
    {
      map.SetAsVisited();
    }

    // Trigger distress & show window
    MonoSingletonMultiScene<GameManager>.instance.SetShipEvent(shipEvent, ship);

    // Only encounters open the box here; a distress call already opened it in SetDistressSignal.
    if (randomEncounterEvent)
    {
      inDistress = true;

      NGUITools.SetActive(distressBox, true);
      NGUITools.SetActive(uiBlocker, true);
      alphaTween.Play(true);
    }

    NGUITools.SetActive(deactivateButton, false);
    NGUITools.SetActive(teamSelectionButton, true);
    NGUITools.SetActive(denyButton, shipEvent.canBeIgnored);

    string message = shipEvent.description.Replace("%ship%", MonoSingletonMultiScene<GameManager>.instance.currentShip.name);
    message = message.Replace("\\n", System.Environment.NewLine);

    if (QuestScreen.instance.mapBorder.activeInHierarchy)
      NGUITools.SetActive(QuestScreen.instance.mapBorder, false);

    messageLabel.text = message;
    titleLabel.text = shipEvent.title;

    // Send resolve
    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
    {
      // Sends the event name together with the seed, crew level and ship used above, so the same
      // map can be rebuilt from them.
      HostSend.GameState.ResolveDistress(shipEvent.name, seed, crewLevel, ship);
    }

    // Disallow distress signal while a distress situation is in progress
    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
      QuestScreen.instance.distreassButton.isEnabled = false;
  }

  /// <summary>
  /// Ends the signal, which does nothing if it is already off. Opens the world map unless the quest
  /// screen is showing, then hides the map border and minimap and opens the team tab.
  /// </summary>
  public void DisplayGalaxyMapTeamTab()
  {
    SetDistressSignal(false);
    if (MonoSingleton<MetaGameHandler>.instance.visibleScreen != MonoSingleton<MetaGameHandler>.instance.questScreenPanel)
      MonoSingleton<MetaGameHandler>.instance.DisplayScreen(MetaGameScreen.Screen.worldMap, null);

    // Remove quest selection screen if it's visible
    if (QuestScreen.instance.mapBorder.activeInHierarchy)
      NGUITools.SetActive(QuestScreen.instance.mapBorder, false);

    GalaxyMapMinimapHandler.instance.DeactivateMinimap();
    QuestScreen.instance.ActuallyProcessTeamTab(true);
    LandingPartyClassUI.instance.Refresh();
  }

  public void OnTeamSelectButtonPressed()
  {
    // Setting inDistress first makes the SetDistressSignal(false) call inside
    // DisplayGalaxyMapTeamTab take its disable branch. That closes the box, starts the blocker
    // fade and, on a host, sends the signal-off message.
    inDistress = true;

    // Below, DistressKentVisited becomes true only when distress_kent is accepted and false for
    // any other event; ResolveDistress checks it before offering the low-fuel table.
    callAccepted = true;

    GalaxyMap.instance.DeselectCurrentInspected();

    // On client we only switch screen when the host accepts
    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient || !distressWindowVisible)
      DisplayGalaxyMapTeamTab();

    // Remember whether the 'distress_kent' event was accepted
    if (shipEvent.name == "distress_kent")
      MonoSingletonMultiScene<GameManager>.instance.DistressKentVisited = true;
    else
      MonoSingletonMultiScene<GameManager>.instance.DistressKentVisited = false;

    // Fills the labels shown with the team tab, with the same %ship% and line-break handling as
    // the distress box.
    string message = shipEvent.description.Replace("%ship%", MonoSingletonMultiScene<GameManager>.instance.currentShip.name);
    message = message.Replace("\\n", System.Environment.NewLine);
    distressTextLabel.text = message;
    distressTitleLabel.text = shipEvent.title;

    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
      HostSend.GameState.AcceptDistressEvent();
  }

  void Update()
  {
    // Set every frame, without translation, so the deny button follows the current network role.
    if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
      denyButtonLabel.text = "Close";
    else
      denyButtonLabel.text = "Ignore";

    // In the tutorial, enable the distress button when the ship is low on matter and no matter packets are in the inventory
    if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy == true)
    {
      // For example, matter 40 with no packets enables the button, while matter 45 or any packet
      // disables it.
      if (MonoSingletonMultiScene<GameManager>.instance.ship.matter < 45 && TutorialManager.instance.numMatterPacketsInInventory == 0)
      {
        if (!QuestScreen.instance.distreassButton.isEnabled)
        {
          QuestScreen.instance.distreassButton.isEnabled = true;
        }
      }
      else if (QuestScreen.instance.distreassButton.isEnabled == true)
      {
        QuestScreen.instance.distreassButton.isEnabled = false;
      }
    }

    // Runs only while a signal is waiting; once the call is resolved or the signal is off, nothing
    // below runs.
    if (inDistress == true && callResolved == false)
    {

      if (distressMapEffect != null)
      {
        distressMapEffect.transform.LookAt(uiCamera.transform);
      }

      // Counter is here to more realistically calculate a random number of 'distress signals' before someone shows up on the other side
      curTime += Time.deltaTime;
      curCallLength += Time.deltaTime;

      // Wrapping at one second loops the dots: below 0.25 none, below 0.5 one, below 0.75 two,
      // otherwise three; at 0.6 the text ends in "..".
      if (curTime > 1f)
      {
        curTime = 0f; // Start over
      }

      // Update message text
      messageLabel.text = Language.GetTranslationByOriginal("Awaiting response") + ((curTime < 0.25f) ? "" : (curTime < 0.5f) ? "." : (curTime < 0.75f) ? ".." : "...");

      // Only non-clients resolve the call; a client only animates here.
      if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
      {
        if (curCallLength > distressTime)
        {
          ResolveDistress();
        }
      }
    }

  }
}
