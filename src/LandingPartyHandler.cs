/*
 * Tracks every character in the landing party on the current map, across the local party and, in
 * multiplayer, one party per remote player. Characters enter through AddMember, which subscribes
 * to their room-change and death events; those handlers drive minimap reveal, event preparation,
 * death and game-over checks. Update runs each frame to time the beam-out, follow the leader's
 * room, clear forced targets once fighting settles and mirror the stop-movement button. Teleport
 * permission, reward-choice state, revive-by-clone countdowns and level data for other systems all
 * read the shared lists and flags kept here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using Pathfinding;
using UnityEngine;

public class LandingPartyHandler:MonoSingleton<LandingPartyHandler>
{
	public const int MaxLandingPartyMembers = 8;
	public const int MaxLandingPartyMembersInMP = 8;
	public const int MaxMembersOfSameClassPerLandingParty = 3;
	private const float transporterEffectTime = 1f;

	public delegate void OnRoomChangeCB(Room oldRoom, Room newRoom);

	public enum TransporterState
	{
		idle,
		beamingIn,
		beamingOut
	}

	public int aliveMembersCount => aliveMembers.Count;
	public GameObject lootDiablog = null;
	public List<Character> crew => landingParty;
	public Character leader => localParty.leader;
	public Room room => currentRoom;
	public LandingParty party => localParty;
	/// <summary>
	/// Characters whose crew member has no owner belong to the local party. Owned characters are
	/// looked up by owner, and null comes back when that owner has no registered party.
	/// </summary>
	public LandingParty GetParty(Character character)
	{
		if (character.crewMember.owner == null)
		{
			return localParty;
		}
		if (landingParties.ContainsKey(character.crewMember.owner))
		{
			return landingParties[character.crewMember.owner];
		}
		return null;
	}
	/// <summary>
	/// A null player means the local party. Any other player is read straight from the dictionary,
	/// so it must already have a party registered in Awake and not yet removed on disconnect.
	/// </summary>
	public LandingParty GetParty(NetPlayer player)
	{
		if (player == null)
		{
			return localParty;
		}
		return landingParties[player];
	}
	public Dictionary<NetPlayer,LandingParty> parties => landingParties;
	public bool landingPartyDead => crewDead;
	public bool isEveryCharacterDeadEvenOtherPlayersCharacters => isMultiplayerCrewDead;
	/// <summary>
	/// In multiplayer this is true only when no character in any party is alive; in single player
	/// only the local party counts.
	/// </summary>
	public bool isEveryoneDead
	{
		get
		{
			if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
			{
				return isMultiplayerCrewDead;
			}
			return crewDead;
		}
	}
	public TransporterState teleportState => transporterState;
	public bool isTeleporting => transporterState != TransporterState.idle;
	public bool teleportingAllowed => isTeleportingAllowed;
	public bool rewardsBeingChosen => rewardsAreBeingChosen;
	public int crewMemberTotalCount => landingPartyMemberTotalCount;

	/// <summary>
	/// Sums, not multiplies, each living member's loot-drop multiplier, so members with 0.1 and 0.2
	/// give 0.3. With no living members the result is 0.
	/// </summary>
	public float totalLootDropChanceIncreaseMultiplier
	{
		get
		{
			float materialMultiplierBonus = 0;
			foreach (var character in aliveMembers)
			{
				materialMultiplierBonus += character.actualStatics.TotalLootDropChanceMultiplier();
			}
			return materialMultiplierBonus;
		}
	}

	/// <summary>
	/// In single player only the player's own ship is checked; in multiplayer any connected
	/// player's ship with an armory module makes this true.
	/// </summary>
	public bool HasAnyoneArmory
	{
		get
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
			{
				return MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.armory);
			}

			foreach (var netPlayer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				if (netPlayer.ship.HasModuleOfType(MainShipRoomType.armory))
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool combatResurrectAvailable => isCombatResurrectAvailable;

	/// <summary>
	/// Every character added through AddMember from all parties, in order of addition, dead ones
	/// included; ReAddCharacter moves a character to the end.
	/// </summary>
	private List<Character> landingParty;
	/// <summary>
	/// Subset of landingParty that has not died since it was added or re-added; XP splits, random
	/// picks and the all-dead check read this list.
	/// </summary>
	private List<Character> aliveMembers;
	/// <summary>
	/// One list per character class, indexed by the class value cast to int; the array has 6 slots,
	/// so class values must stay in 0 to 5.
	/// </summary>
	private List<Character>[] landingPartyMembersByClass;
	private Room currentRoom;
	public Room lastVisitedCompletedRoom;
	public Room lastVisitedCompletedRoomNotElevatorOrSlope;
	private LandingParty localParty;
	private Dictionary<NetPlayer,LandingParty> landingParties;

	private bool crewDead;
	private bool isMultiplayerCrewDead;
	private TransporterState transporterState;
	private float transporterTime;
	private bool rewardsAreBeingChosen;
	private bool isLocalPlayerChoosingRewards;

	private bool overrideTargetHasBeenSet;
	private bool isTeleportingAllowed=true;
	private bool isCombatResurrectAvailable=true;

	/// <summary>
	/// Counts revives that are in progress; while it is above zero, teleporting is refused unless
	/// the local party is dead.
	/// </summary>
	private int numCharactersBeingCloned = 0;

	public Color selectedLeaderOutlineColor;
	public Color selectedLeaderGlowColor;
	[Range(0f, 10f)]
	public float selectedLeaderInnerGlowIntensity;
	[Range(0f, 10f)]
	public float selectedLeaderOuterGlowIntensity;
	public Color selectedMemberOutlineColor;
	public Color selectedMemberGlowColor;
	[Range(0f, 10f)]
	public float selectedMemberInnerGlowIntensity;
	[Range(0f, 10f)]
	public float selectedMemberOuterGlowIntensity;
	public Color incapacitatedMemberOutlineColor;
	public Color incapacitatedMemberGlowColor;
	[Range(0f, 10f)]
	public float incapacitatedMemberInnerGlowIntensity;
	[Range(0f, 10f)]
	public float incapacitatedMemberOuterGlowIntensity;
	public Color hoveredMemberOutlineColor;
	public Color hoveredMemberGlowColor;
	[Range(0f, 10f)]
	public float hoveredMemberInnerGlowIntensity;
	[Range(0f, 10f)]
	public float hoveredMemberOuterGlowIntensity;


	public event OnRoomChangeCB OnRoomChange;

	/// <summary>
	/// Builds the party table before any member can be added. The local party always takes index 0,
	/// and in multiplayer each non-local player found in the four slots gets the next index in slot
	/// order. For example, remote players in slots 1 and 3 get indices 1 and 2. Only the host
	/// applies remote players' formation settings to their parties.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		byte partyIndex = 0;
		landingParties = new Dictionary<NetPlayer, LandingParty>();
		localParty = new LandingParty(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer ? MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer : null, partyIndex++);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			// In multiplayer the local party is also stored in the dictionary under the local
			// player, so loops over landingParties include it.
			landingParties.Add(localParty.owner, localParty);

			for (int i = 0;i < 4;i++)
			{
				var player = MonoSingletonMultiScene<NetworkManager>.instance.peer.players[i];
				if (player == null)
				{
					continue;
				}
				if (!player.local)
				{
					LandingParty party = new LandingParty(player, partyIndex++);
					landingParties.Add(player, party);

					if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
					{
						party.formation.SetFormation(player.formation, player.formationTightness);
					}
				}
			}
		}

		landingParty = new List<Character>();
		aliveMembers = new List<Character>();
		currentRoom = null;
		landingPartyMembersByClass=new List<Character>[6];
		for(int i=0;i<landingPartyMembersByClass.Length;i++)
			landingPartyMembersByClass[i]=new List<Character>();

		// The local formation comes from saved settings, using the tightness stored for that
		// formation.
		localParty.formation.SetFormation(Singleton<SettingsManager>.instance.landingPartyFormation, Singleton<SettingsManager>.instance.GetFormationTightness(Singleton<SettingsManager>.instance.landingPartyFormation));
		landingPartyMemberTotalCount = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetTotalLandingPartySize();
	}

	/// <summary>
	/// Subscriptions made here are undone in OnDestroy; both lists must stay in step so no handler
	/// outlives this object.
	/// </summary>
	private void Start()
	{
		RandomEvent.OnTrigger += OnLandingPartyTriggerEvent;
		RandomEvent.OnTriggerStage += OnLandingPartyTriggerEventStage;
		RandomEvent.OnComplete += OnLandingPartyCompleteEvent;
		RandomEvent.OnCutscenePlay += OnEventCutscenePlay;

		MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect+=OnPlayerDisconnect;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		RandomEvent.OnTrigger -= OnLandingPartyTriggerEvent;
		RandomEvent.OnTriggerStage -= OnLandingPartyTriggerEventStage;
		RandomEvent.OnComplete -= OnLandingPartyCompleteEvent;
		RandomEvent.OnCutscenePlay -= OnEventCutscenePlay;

		// The network manager may already be destroyed during teardown, so its event is only
		// unhooked when it still exists.
		if (MonoSingletonMultiScene<NetworkManager>.instance != null)
			MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect -= OnPlayerDisconnect;
	}

	/// <summary>
	/// Runs for every member's room change. The leader-only part is separate, so any member walking
	/// into a room reveals it on the minimap and prepares nearby events.
	/// </summary>
	private void RoomChangeListener(Entity entity, Room oldRoom, Room newRoom)
	{
		if (newRoom != null)
		{
			// First visit ever: the room is added to the minimap once, together with only those
			// doors that still lead to at least one unvisited room.
			if (!newRoom.visited)
			{
				newRoom.visited = true;
				if (Singleton<MapManager>.instance != null &&
				    Singleton<MapManager>.instance.map != null)
				{
					if (!Singleton<MapManager>.instance.map.idToMinimapRoom.ContainsKey(newRoom.roomID))
						Singleton<MapManager>.instance.map.AddRoomToMiniMap(newRoom.roomID, newRoom.boundaries, newRoom.isOutsideRoom);
					foreach (Door d in newRoom.doors)
					{
						if (!d.getRooms[0].visited || !d.getRooms[1].visited)
							Singleton<MapManager>.instance.map.AddDoorToMiniMap(d.position, d.isVirtual);
					}
				}
			}
			
			// First visit in this session: each neighbouring room's event is prepared ahead of
			// arrival unless it is already completed or prepared. The flag is set after the loop,
			// so this happens once per room per session.
			if (!newRoom.visitedDuringThisSession)
			{
				foreach (var door in newRoom.doors)
				{
					var nextRoom = door.GetOtherRoom(newRoom);
					if (!nextRoom.randomEvent.completed && !nextRoom.randomEvent.prepared)
						nextRoom.randomEvent.Prepare();
				}
				newRoom.visitedDuringThisSession = true;
			}


		}

		// Only the leader's room changes update the last-visited rooms and raise OnRoomChange, and
		// only while something is subscribed; with no subscribers those two fields are not updated
		// here.
		if (entity == leader && OnRoomChange != null)
		{
			if (newRoom != null && newRoom.randomEvent != null && newRoom.randomEvent.completed == true)
				lastVisitedCompletedRoom = newRoom;

			if (newRoom != null && newRoom.randomEvent != null && newRoom.randomEvent.completed &&
			    newRoom.type != RoomType.elevator && newRoom.type != RoomType.slopeRoom)
				lastVisitedCompletedRoomNotElevatorOrSlope = newRoom;
			OnRoomChange(oldRoom, newRoom);
		}
	}

	private bool hasAutoSaveBeenTriggered = false;

	/// <summary>
	/// Handles the beam-out timeline, then tracks the leader's room, forced targets and the
	/// stop-movement button.
	/// </summary>
	private void Update()
	{
		if (transporterState != TransporterState.idle)
		{
			// Elapsed time is measured from transporterTime, which ReturnToShip sets when beaming
			// out starts.
			float timeElapsed = Time.time - transporterTime;
			// After 2.5 seconds the game autosaves and loads the next scene exactly once, guarded
			// by hasAutoSaveBeenTriggered. Between 1.1 and 2.5 seconds, living members still
			// active in the hierarchy are switched off each frame.
			if (timeElapsed > (1f+1.5f) && !hasAutoSaveBeenTriggered)
			{
				hasAutoSaveBeenTriggered = true;
				MonoSingletonMultiScene<GameManager>.instance.AutoSave();
				if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy == true &&
				    TutorialManager.instance.hasVisitedShipForTheFirstTime == false)
					MonoSingletonMultiScene<GameManager>.instance.LoadShipScene(MonoSingletonMultiScene<GameManager>.instance.ship.playerShip, false);
				else
					MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.metaGame, false);
			}
			else if(timeElapsed>1.1f)
			{
				foreach (Character character in landingParty)
				{
					if (character.dead || !character.gameObject.activeInHierarchy)
						continue;
					character.ToggleActive(false);
				}
			}
		}

		// Room tracking and input stop here once the local party is dead or has no leader.
		if (crewDead)
			return;
		if (leader == null)
			return;
		
		Vector3 leaderPosition = leader.transform.position;
		// The cached room is kept while the leader stays inside it and is looked up again from the
		// map only after the leader leaves it.
		if (currentRoom != null && !currentRoom.IsInRoom(leaderPosition))
			currentRoom = null;
		if (currentRoom == null)
			currentRoom = MonoSingleton<IMap>.instance.GetRoom(leaderPosition);

		// Once a forced target was set through SetTargetEntity, this waits for a frame where some
		// party is in combat and no living local member is still aggroing its threat. Then it
		// clears every party's forced target and recomputes each member's threat target.
		if (overrideTargetHasBeenSet)
		{
			// Despite its name, this ends true only when no living member is still aggroing.
			bool inCombat = true;
			foreach (Character character in landingParty)
			{
				if (character.dead || !character.threat.IsStillAggroing())
					continue;
				inCombat = false;
				break;
			}
			if (IsSomeoneInCombat() && inCombat)
			{
				overrideTargetHasBeenSet = false;
				ResetOverrideTargetForAllPlayers();
				foreach (Character character in landingParty)
				{
					character.threat.UpdateThreatEntity();
				}
			}
		}
		// The party's stop-movement state follows the button and is only changed on a mismatch, so
		// StopMovement is called once per press and once per release.
		bool pressed = Singleton<InputManager>.instance.GetButtonPressed(InputAction.stopMovement);
		if (localParty.stopMovement && !pressed)
		{
			localParty.StopMovement(false);
		}
		else if (!localParty.stopMovement && pressed)
		{
			localParty.StopMovement(true);
		}
	}

	public int minCrewmemberLevel
	{
		get
		{
			return minCrewLevel;
		}
	}

	public int maxCrewmemberLevel
	{
		get
		{
			return maxCrewLevel;
		}
	}

	/// <summary>
	/// Range of base levels seen by AddMember. The values only widen as members join and are not
	/// recalculated when members die or leave; before any member joins, min is 100 and max is 0.
	/// </summary>
	private int maxCrewLevel=0;
	private int minCrewLevel=100;

	/// <summary>
	/// Registers a character with its owner's party, or the local party when owner is null, and
	/// with every list here. It also hooks room-change and death events, which OnPlayerDisconnect
	/// unhooks.
	/// </summary>
	public void AddMember(Character character,NetPlayer owner=null)
	{
		// With no leader yet, the current room is taken from the first joining character's
		// position.
		if (leader == null)
		{
			currentRoom = MonoSingleton<IMap>.instance.GetRoom(character.transform.position);
		}

		LandingParty partyToJoin = localParty;
		if (owner != null)
			partyToJoin = landingParties[owner];

		partyToJoin.AddMember(character);

		if (character.actualStatics.baseStats.level < minCrewLevel)
			minCrewLevel = character.actualStatics.baseStats.level;
		if (character.actualStatics.baseStats.level > maxCrewLevel)
			maxCrewLevel = character.actualStatics.baseStats.level;

		landingParty.Add(character);
		aliveMembers.Add(character);

		character.OnRoomChange += RoomChangeListener;
		character.OnEntityDeath += OnLandingPartyMemberDeath;

		landingPartyMembersByClass[(int) character.stats.characterClass].Add(character);
	}

	/// <summary>
	/// Walks the formation group from last to first and returns the first living member found after
	/// the character itself, which means the nearest living member at a lower index. For example,
	/// with members A, B, C, C gets B, or A if B is dead; A gets null.
	/// </summary>
	public Character GetGuyInFront(Character character)
	{
		if (character.formation.group == null || character.formation.group.members.Count == 0)
		{
			return null;
		}
		bool foundSelf = false;
		List<FormationEntity> members = character.formation.group.members;
		for (int i = members.Count - 1; i >= 0; i--)
		{
			if (foundSelf && !members[i].entity.dead)
			{
				return members[i].entity as Character;
			}
			if (character == members[i].entity)
			{
				foundSelf = true;
			}
		}
		return null;
	}

	/// <summary>
	/// Hides the party control UI when any event triggers outside an elevator;
	/// OnLandingPartyCompleteEvent shows it again.
	/// </summary>
	private void OnLandingPartyTriggerEvent(RandomEvent e)
	{
		if (!e.eventRoom.IsElevator())
			LandingPartyControlUI.instance.ToggleVisible(false);
	}

	private void OnLandingPartyTriggerEventStage(RandomEvent e)
	{
		
	}

	private void OnLandingPartyCompleteEvent(RandomEvent e)
	{
		LandingPartyControlUI.instance.ToggleVisible(true);
		lastVisitedCompletedRoom = e.eventRoom;
	}

	private void OnEventCutscenePlay(RandomEvent e, bool playing)
	{
		if (playing)
		{
			return;
		}
	}

	/// <summary>
	/// The hit box is 0.2 wide, centred on the character's x, and runs 0.2 up from its feet; only x
	/// and y of the position are tested. The first living match in landingParty order wins.
	/// </summary>
	public Character GetCharacterAt(Vector3 position)
	{
		foreach (Character character in landingParty)
		{
			if (new Rect(character.transform.position.x - 0.1f, character.transform.position.y, 0.2f, 0.2f).Contains(position) && !character.dead)
			{
				return character;
			}
		}
		return null;
	}

	public Character GetFirstCharacterAlive()
	{
		foreach (Character character in crew)
		{
			if (!character.dead)
				return character;
		}
		return null;
	}

	/// <summary>
	/// Dead members are checked too, so their AI must also report idle for this to be true.
	/// </summary>
	public bool IsEveryoneIdling()
	{
		foreach (Character character in landingParty)
		{
			if (!character.ai.idle)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Dead members are ignored. Each living member must be assigned to the room and also safely
	/// inside its bounds. An empty party returns true.
	/// </summary>
	public bool IsEveryoneInRoom(Room room)
	{
		foreach (Character character in landingParty)
		{
			if (character.dead || (character.currentRoom == room && room.IsSafelyInsideRoom(character.transform.position)))
			{
				continue;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Keeps the death flags up to date and starts game over on the frame the party first counts as
	/// all dead.
	/// </summary>
	private void OnLandingPartyMemberDeath(Entity entity, Entity killer)
	{
		Character character = entity as Character;
		if (character.formation.group != null)
		{
			character.formation.group.Update();
		}
		if (aliveMembers.Contains(character))
			aliveMembers.Remove(character);

		// The old value is read before the flags change, so GameOver runs only on the transition
		// to all dead and not again on later deaths.
		bool wasEveryoneDead = isEveryoneDead;

		// aliveMembers holds characters of every party, so this is the all-parties check that
		// isEveryoneDead uses in multiplayer.
		isMultiplayerCrewDead = aliveMembers.Count == 0;

		// crew includes the dead, so 3 alive out of 5 gives 0.6 and sets the flag, while 4 of 5
		// gives 0.8 and does not.
		if ((float)aliveMembers.Count/crew.Count < 0.7f)
		{
			AudioHandler.instance.sadnessEncountered = true;
		}

		crewDead = localParty.IsEveryoneDead();
		if (isEveryoneDead && !wasEveryoneDead)
		{
			GameOver();
		}
		IsTeleportingAllowed();
	}

	/// <summary>
	/// On the main-ship map a specific named ship event shows the game-over text. Any other event
	/// there costs resources and sends the party home. All other maps show the game-over text.
	/// </summary>
	private void GameOver()
	{
		GameMap map = (GameMap) MonoSingleton<IMap>.instance;
		if (map.mapTarget.mapType == MapType.mainShip)
		{
			if (MonoSingletonMultiScene<GameManager>.instance.shipEventSet && MonoSingletonMultiScene<GameManager>.instance.shipEvent.name == "infested_company_ship_encounter")
			{
				MonoSingleton<CombatUI>.instance.DisplayGameOverText();
				return;
			}
			else
			{
				// Integer bounds make Random.Range exclude the maximum, so matter is 5 to 19, fuel
				// 3 to 7 and credits 200 to 499. Each is then clamped to what the ship holds; a
				// matter roll of 12 with 7 aboard becomes 7.
				float matterLost = UnityEngine.Random.Range(5, 20);
				float fuelLost = UnityEngine.Random.Range(3, 8);
				int moneyLost = UnityEngine.Random.Range(200, 500);

				matterLost = Mathf.Clamp(matterLost, 0f, MonoSingletonMultiScene<GameManager>.instance.ship.matter);
				fuelLost = Mathf.Clamp(fuelLost, 0f, MonoSingletonMultiScene<GameManager>.instance.ship.fuel);
				moneyLost = Mathf.Clamp(moneyLost, 0, MonoSingletonMultiScene<GameManager>.instance.ship.credits);

				// Runs only when the player confirms the dialog. It beams out the current room's
				// event entities, deducts the losses and calls ReturnToShip after a delay of 2.
				Action OnConfirm = () => {
					// The loop walks a copy, so it does not depend on the event's list staying
					// unchanged while entities teleport.
					List<Entity> entityClone = currentRoom.randomEvent.entities.Clone();
					foreach (GameEntity entity in entityClone)
						entity.Teleport(false, false, false, true, true);

					MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(matterLost);
					MonoSingletonMultiScene<GameManager>.instance.ship.RemoveFuel(fuelLost);
					MonoSingletonMultiScene<GameManager>.instance.ship.RemoveCredits(moneyLost);
					Utils.ExecuteAfter(ReturnToShip, 2);
				};

				string desc = string.Format("You have lost\n{0} matter\n{1} fuel\n{2} credits.", matterLost, fuelLost, moneyLost);
				CautionBox.instance.Display(Language.GetTranslationByOriginal("CREW IS DEAD"), desc, OnConfirm, "OK");
			}
		}
		else
		{
			MonoSingleton<CombatUI>.instance.DisplayGameOverText();
		}
	}

	/// <summary>
	/// Moves the character to the end of landingParty, counts it alive again and resets its AI. The
	/// AI gets a single formation task at priority 9: flying for jetpack users, walking otherwise.
	/// It is then set back to idle.
	/// </summary>
	public void ReAddCharacter(Character character)
	{
		landingParty.Remove(character);
		landingParty.Add(character);
		aliveMembers.Add(character);
		character.ai.RemoveAllTasks(false);
		character.ai.SetState(EntityAI.State.none);
		EntityAITask task;
		if (character.hasJetpack)
		{
			task = new HackerAITask_FlyInFormation(character.ai);
		}
		else
		{
			task = new GameEntityAITask_StayInFormation(character.ai, 0f, 0.075f);
		}
		character.ai.AddTask(task, 9, false);
		character.SetAIProfile();
		character.ai.SetState(EntityAI.State.idle);
	}

	/// <summary>
	/// Chooses only among living members, filtered by the predicate when one is given. Integer
	/// Random.Range excludes the upper bound, so the index is always 0 to count minus 1. Null comes
	/// back when nothing qualifies.
	/// </summary>
	public Character GetRandomMember(Predicate<Character> selectCondition = null)
	{
		List<Character> suitableMembers = selectCondition !=null ? aliveMembers.FindAll(selectCondition) : aliveMembers;
		int suitableCount = suitableMembers.Count;
		if (suitableCount == 0)
		{
			return null;
		}
		return suitableMembers[UnityEngine.Random.Range(0, suitableCount)];
	}

	public int GetLandingPartyMembersAlive()
	{
		int result = 0;
		foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if (!character.dead)
			{
				result++;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns crew-manager indices of living members; members the crew manager does not know
	/// (index -1) are left out.
	/// </summary>
	public List<int> GetIndexesOfCrewMembersAlive()
	{
		List<int> result = new List<int>();
		foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if (character.dead)
			{
				continue;
			}
			int index = Singleton<CrewManager>.instance.GetCrewMemberIndex(character.crewMember);
			if (index != -1)
			{
				result.Add(index);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns one row of levels per party. Before any character exists on the map, levels come
	/// from the instantiator's crew lists. Each level is capped at content level plus 2 and raised
	/// from 1 to 2. For example, with content level 3 the cap is 5, so levels 7, 4 and 1 become 5,
	/// 4 and 2.
	/// </summary>
	public int[][] GetCrewMemberLevels()
	{
		if (landingParty.Count == 0)
		{
			return PreMapFinishCrewMemberLevels();
		}

		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			// Rows follow playerList order and have one entry per crew member that the
			// instantiator lists for that player.
			int[][] result = new int[MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount][];
			int playerIndex = 0;
			foreach (NetPlayer netPlayer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				result[playerIndex] = new int[MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetLandingPartyList(netPlayer).Count];
				for (int i = 0; i < MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetLandingPartyList(netPlayer).Count; i++)
				{
					result[playerIndex][i] = Mathf.Min(Singleton<SettingsManager>.instance.GetContentLevel() + 2, MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetLandingPartyList(netPlayer)[i].stats.level);

					if (result[playerIndex][i] == 1)
					{
						// Level two is the minimum, since level 1 characters are pretty useless.
						result[playerIndex][i] = 2;
					}
				}
				playerIndex++;
			}
			return result;
		}
		else
		{
			return GetLocalCrewMemberLevels();
		}
	}

	/// <summary>
	/// Same cap of content level plus 2 as GetCrewMemberLevels, but without raising level 1 to 2.
	/// </summary>
	private int[][] PreMapFinishCrewMemberLevels()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			int[][] result = new int[MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount][];
			int playerIndex = 0;
			foreach (NetPlayer netPlayer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				List<CrewMember> partyMembers = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetLandingPartyList(netPlayer);
				result[playerIndex] = new int[partyMembers.Count];
				for (int i = 0; i < partyMembers.Count; i++)
				{
					result[playerIndex][i] = Mathf.Min(Singleton<SettingsManager>.instance.GetContentLevel() + 2, partyMembers[i].stats.level);
				}
				playerIndex++;
			}
			return result;
		}
		else
		{
			return GetLocalCrewMemberLevelsBeforeMapFinish();
		}
	}

	/// <summary>
	/// Returns a single row for the local crew list, with the same cap of content level plus 2.
	/// </summary>
	public int[][] GetLocalCrewMemberLevelsBeforeMapFinish()
	{
		List<CrewMember> partyMembers = MonoSingletonMultiScene<LandingPartyInstantiator>.instance.GetLandingPartyList(null);
		int[][] result = new int[1][];
		result[0] = new int[partyMembers.Count];
		for (int i = 0; i < partyMembers.Count; i++)
		{
			result[0][i] = Mathf.Min(Singleton<SettingsManager>.instance.GetContentLevel() + 2, partyMembers[i].stats.level);
		}
		return result;
	}

	public int[][] GetLocalCrewMemberLevels()
	{
		int[][] result = new int[1][];
		result[0] = new int[MonoSingletonMultiScene<LandingPartyInstantiator>.instance.localParty.Count];

		for (int i = 0; i < MonoSingletonMultiScene<LandingPartyInstantiator>.instance.localParty.Count; i++)
		{
			result[0][i] = Mathf.Min(Singleton<SettingsManager>.instance.GetContentLevel() + 2, MonoSingletonMultiScene<LandingPartyInstantiator>.instance.localParty[i].stats.level);

			if (result[0][i] == 1)
			{
				// Level two is the minimum, since level 1 characters are pretty useless.
				result[0][i] = 2;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns living, non-incapacitated members within aggro range of the entity, in landingParty
	/// order.
	/// </summary>
	public List<Character> GetLandingPartyMembersWithinExperienceRange(Entity entity)
	{
		List<Character> result = new List<Character>();
		foreach (Character character in landingParty)
		{
			if (character.dead || character.incapacitated)
			{
				continue;
			}
			if (character.IsWithinAggroRange(entity))
			{
				result.Add(character);
			}
		}
		return result;
	}

	/// <summary>
	/// Besides targeting, this sets the flag that Update watches to clear forced targets once
	/// fighting calms down. A non-null player must have a registered party.
	/// </summary>
	public void SetTargetEntity(Entity entity, NetPlayer player = null)
	{
		LandingParty party = player != null ? landingParties[player] : localParty;
		overrideTargetHasBeenSet = true;
		if (party != null)
		{
			party.SetTarget(entity);
		}
	}

	public void SetTargetObject(NetPlayer player, DestroyableObject destroyable)
	{
		LandingParty party = player != null ? landingParties[player] : localParty;
		if (party != null)
		{
			party.SetTargetObject(destroyable);
		}
	}

	private void ResetOverrideTargetForAllPlayers()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			foreach (KeyValuePair<NetPlayer, LandingParty> party in landingParties)
			{
				party.Value.ResetTarget();
			}
		}
		else
		{
			localParty.ResetTarget();
		}
	}

	public void SetCombatResurrectAvailable(bool active)
	{
		isCombatResurrectAvailable = active;
	}

	/// <summary>
	/// Any living member in combat inside a room, or a leader standing on a moving elevator
	/// platform, blocks the return.
	/// </summary>
	public bool CanTeleportBack()
	{
		foreach (Character character in landingParty)
		{
			if (!character.dead && character.inCombat && character.currentRoom != null)
			{
				return false;
			}
		}
		if (leader != null)
		{
			Room currentRoom = leader.currentRoom;
			if (currentRoom != null && currentRoom.IsElevator() && ((ElevatorShaft) currentRoom).IsPlatformMoving())
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Negative amounts are ignored. Otherwise the amount is split evenly among living members, so
	/// 90 XP with 3 alive gives 30 each; with nobody alive the loop does nothing.
	/// </summary>
	public void GainXP(float amount)
	{
		if (amount < 0f)
		{
			return;
		}
		float quota = amount / aliveMembers.Count;
		foreach (Character character in aliveMembers)
		{
			character.OnGainXP(quota);
		}
	}

	/// <summary>
	/// Checks run in a fixed order, and the first match decides. Beaming in progress blocks. The
	/// cheat flag allows. An active conversation blocks while the party lives. Having no game
	/// manager, or map view while unpaused, allows. Tutorial gates block. A clone in progress
	/// blocks while the party lives. A dead party allows when no countdown runs. The main-ship map,
	/// and then all other maps, have their own rules below.
	/// </summary>
	public bool IsTeleportingAllowed()
	{
		if (transporterState != TransporterState.idle)
		{
			return false;
		}
		if (Haxx.Enabled)
		{
			return true;
		}
		if (MonoSingleton<ConversationManager>.instance != null &&
		    MonoSingleton<ConversationManager>.instance.HasConversation &&
		    !landingPartyDead)
		{
			return false;
		}
		if (MonoSingletonMultiScene<GameManager>.instance == null || (!MonoSingletonMultiScene<GameManager>.instance.paused && MonoSingletonMultiScene<GameManager>.instance.mapViewMode))
		{
			return true;
		}
		GameMap map = (GameMap) MonoSingleton<IMap>.instance;
		bool countdownInProgress = MonoSingleton<CombatPopupWindow>.instance != null &&  MonoSingleton<CombatPopupWindow>.instance.countdownInProgress;
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy == true &&
		    TutorialManager.instance.hasDinged && !TutorialManager.instance.hasGainedDevice)
			return false;
		if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy == true &&
		    TutorialManager.instance.teleportEnabled == false)
			return false;

		if (numCharactersBeingCloned != 0 && !landingPartyDead)
		{
			return false;
		}
		if (landingPartyDead && !countdownInProgress)
		{
			return true;
		}
		if (map == null || map.mapTarget == null)
		{
			return false;
		}
		// On the main-ship map the SetTeleportingAllowed flag is not read. Combat only blocks
		// while a leader exists, and leaving also needs the map claimed or a cancellable ship
		// event.
		if (map.mapTarget.mapType == MapType.mainShip)
		{
			if (MonoSingletonMultiScene<GameManager>.instance.paused || (IsSomeoneInCombat() && leader != null) || countdownInProgress)
			{
				return false;
			}
			return map.MapClaimed() || (MonoSingletonMultiScene<GameManager>.instance.shipEventSet && MonoSingletonMultiScene<GameManager>.instance.shipEvent.isCancellable);
		}
		if (!isTeleportingAllowed)
		{
			return false;
		}
		return !MonoSingletonMultiScene<GameManager>.instance.paused && !IsSomeoneInCombat() && !countdownInProgress;
	}

	public void SetTeleportingAllowed(bool allowed)
	{
		isTeleportingAllowed = allowed;
	}

	/// <summary>
	/// Marks the local player, and in multiplayer every player, as choosing rewards;
	/// IsSomeoneChoosingRewards later finds out when all are done.
	/// </summary>
	public void SetRewardsAreBeingChosen()
	{
		rewardsAreBeingChosen = true;
		isLocalPlayerChoosingRewards = true;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			foreach (NetPlayer netPlayer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				netPlayer.SetState(NetPlayer.State.choosingReward, true);
			}
		}
	}

	/// <summary>
	/// Clears only the local flag and reports to the other peers, as host or as client; in single
	/// player nothing is sent.
	/// </summary>
	public void LocalPlayerHasChosenRewards()
	{
		isLocalPlayerChoosingRewards = false;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.GameState.RewardsChosen(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
		}
		else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.GameState.RewardsChosen();
		}
	}

	/// <summary>
	/// The local player choosing returns true with a null player. Otherwise the first remote player
	/// still in the choosing state is returned. When nobody is choosing, the shared flag is cleared
	/// on the spot, so later calls return false straight away.
	/// </summary>
	public bool IsSomeoneChoosingRewards(out NetPlayer player)
	{
		player = null;
		if (!rewardsAreBeingChosen)
		{
			return false;
		}
		if (isLocalPlayerChoosingRewards)
		{
			return true;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			foreach (NetPlayer netPlayer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				if (netPlayer.HasReachedState(NetPlayer.State.choosingReward))
				{
					player = netPlayer;
					return true;
				}
			}
		}
		rewardsAreBeingChosen = false;
		return false;
	}

	/// <summary>
	/// Off the main ship and outside map view, this starts the beam-out that Update finishes.
	/// Anywhere else it saves and loads the next scene at once. In single player, combat blocks the
	/// return unless no leader exists.
	/// </summary>
	public void ReturnToShip()
	{
		if (transporterState != TransporterState.idle)
		{
			return;
		}
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
		{
			if (!CanTeleportBack() && leader != null)
			{
				return;
			}
			if (IsSomeoneInCombat())
			{
				return;
			}
		}
		rewardsAreBeingChosen = false;
		LandingPartyControlUI.instance.ToggleActive(false);
		MonoSingleton<CombatUI>.instance.UnselectCrewMember();
		if (!MonoSingletonMultiScene<GameManager>.instance.mapViewMode && ((GameMap) MonoSingleton<IMap>.instance).mapTarget.mapType != MapType.mainShip)
		{
			transporterState = TransporterState.beamingOut;
			transporterTime = Time.time;
			// Living members teleport out with their status effects cleared. Dead members are sent
			// back by clone-teleport instead, and only then can gear be stripped.
			bool anyoneAlive = false;
			foreach (Character character in landingParty)
			{
				if (!character.dead)
				{
					character.Teleport(false, false, false, true, true);
					anyoneAlive = true;
					if (character.actualStatics.statusEffects.Count > 0)
					{
						character.actualStatics.RemoveAllStatusEffects();
					}
				}
				else
				{
					character.CombatTeleportClone(null, Vector3.zero, null, true);
					// On hard difficulty a dead member loses every equipped slot. Each item other
					// than the empty placeholder goes to the shared inventory, so nothing is lost,
					// only unequipped.
					if (MonoSingletonMultiScene<GameManager>.instance.difficulty == Difficulty.hard)
					{
						var weapInv = character.crewMember.weapon;
						character.crewMember.weapon = InventoryWeaponItem.empty;
						if (weapInv!=null && weapInv!=InventoryWeaponItem.empty)
							Singleton<InventoryManager>.instance.AddToInventory(weapInv);
						var secondWeapInv = character.crewMember.secondaryWeapon;
						if (character.crewMember.secondaryWeapon != InventoryWeaponItem.empty)
						{
							character.crewMember.secondaryWeapon = InventoryWeaponItem.empty;
						}
						if (secondWeapInv!=null && secondWeapInv!=InventoryWeaponItem.empty)
							Singleton<InventoryManager>.instance.AddToInventory(secondWeapInv);
						var toolInv = character.crewMember.tool;
						character.crewMember.tool = InventoryToolItem.empty;
						if (toolInv!=null && toolInv!=InventoryToolItem.empty)
							Singleton<InventoryManager>.instance.AddToInventory(toolInv);
						var helmetInv = character.crewMember.helmet;
						character.crewMember.helmet = InventoryHelmetItem.empty;
						if (helmetInv!=null && helmetInv!=InventoryHelmetItem.empty)
							Singleton<InventoryManager>.instance.AddToInventory(helmetInv);

						var armorInv = character.crewMember.armor;
						character.crewMember.armor = InventoryArmorItem.empty;
						if (armorInv!=null && armorInv!=InventoryArmorItem.empty) {
							Singleton<InventoryManager>.instance.AddToInventory(armorInv);
						}
					}
				}
			}
			// The long transporter sound only plays when at least one living member beamed out.
			if (anyoneAlive)
			{
				AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
			}
		}
		else if (MonoSingletonMultiScene<GameManager>.instance != null)
		{
			MonoSingletonMultiScene<GameManager>.instance.AutoSave();
			if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy == true &&
			    TutorialManager.instance.hasVisitedShipForTheFirstTime == false)
				MonoSingletonMultiScene<GameManager>.instance.LoadShipScene(MonoSingletonMultiScene<GameManager>.instance.ship.playerShip, false);
			else
				MonoSingletonMultiScene<GameManager>.instance.LoadScene(GameManager.Scene.metaGame, false);
		}
	}

	/// <summary>
	/// The leaving player's characters are taken out of every list, unhooked, killed and hidden,
	/// along with their child entities, and the party leaves the grid and the dictionary.
	/// </summary>
	private void OnPlayerDisconnect(NetPlayer player)
	{
		LandingParty party = player.local ? localParty : landingParties[player];
		foreach (Character character in party.members)
		{
			landingParty.Remove(character);
			aliveMembers.Remove(character);
			character.OnRoomChange -= RoomChangeListener;
			character.OnEntityDeath -= OnLandingPartyMemberDeath;
			character.SetDead();
			character.Deactivate(1f, true);
			character.bleedTimeAfterDeath = 0;
			character.tintEntity.SetMinCloakAlpha(0);
			character.ApplyStealthEffect(true, false, false);
			foreach (GameEntity childEntity in character.childEntities)
			{
				childEntity.SetDead();
				childEntity.Deactivate(1f, true);
				childEntity.bleedTimeAfterDeath = 0;
				childEntity.tintEntity.SetMinCloakAlpha(0);
				childEntity.ApplyStealthEffect(true, false, false);
			}
		}
		MonoSingleton<LandingPartyGrid>.instance.Remove(party, true);
		if (landingParties.ContainsKey(player))
		{
			landingParties.Remove(player);
		}
		// Remaining remote parties are renumbered from 1 in slot order, leaving 0 to the local
		// party. For example, slots 1, 2 and 3 with slot 2 leaving end up as 1 and 2. Each party
		// is removed from the grid before its index changes.
		byte partyIndex = 1;
		for (int i = 0; i < 4; i++)
		{
			NetPlayer netPlayer = MonoSingletonMultiScene<NetworkManager>.instance.peer.players[i];
			if (netPlayer != null && netPlayer != player && !netPlayer.local)
			{
				LandingParty father = landingParties[netPlayer];
				MonoSingleton<LandingPartyGrid>.instance.Remove(father, false);
				father.SetPartyIndex(partyIndex++);
			}
		}
	}

	/// <summary>
	/// The clone counter rises even without a button, which keeps teleporting blocked. The
	/// countdown coroutine only starts when a button is given, and it lowers the counter again.
	/// </summary>
	public void ReviveAfterClone(UILandingPartyGridButton button, Character character, Room room, Vector3 position)
	{
		numCharactersBeingCloned++;
		if (button != null)
			StartCoroutine(ReviveAfterCloneCoroutine(button, character, room, position));
	}

	/// <summary>
	/// Shows a 10 second countdown on the button, revives the character, waits 2 more seconds and
	/// then clears its incapacitated state.
	/// </summary>
	private IEnumerator ReviveAfterCloneCoroutine(UILandingPartyGridButton button, Character character, Room room, Vector3 position)
	{
		float timeElapsed = 0;
		const float resTime = 10f;
		
		// Starting at 12, a value the countdown never shows, makes the first frame always write
		// the label.
		int lastInt = (int)resTime + 2;
		NGUITools.SetActive(button.resCountLabel.gameObject, true);
		NGUITools.SetActive(button.resSprite.gameObject, false);
		do
		{
			timeElapsed += Time.deltaTime;
			
			// The label shows remaining whole seconds rounded up. At 0.05 s elapsed it reads 10,
			// at 9.5 s it reads 1, and it reaches 0, which hides it, only once 10 seconds have
			// passed.
			int curInt = (int)(resTime - timeElapsed + 1);

			if (curInt != lastInt)
			{
				button.resCountLabel.text = curInt.ToString();
				button.resCountTweenPlayer.Play(true);
				lastInt = curInt;
				
				if (curInt == 0)
					NGUITools.SetActive(button.resCountLabel.gameObject, false);
			}
			// If the whole party dies mid-countdown, the revive is dropped and the counter is
			// released, so teleporting is no longer blocked by it.
			if (isEveryoneDead)
			{
				NGUITools.SetActive(button.resCountLabel.gameObject, false);
				numCharactersBeingCloned--;
				yield break;
			}

			yield return null;
		}while(timeElapsed < resTime);

		NGUITools.SetActive(button.resCountLabel.gameObject, false);

		character.ReviveAfterClone(room, position);
		timeElapsed = 0;
		
		do
		{
			timeElapsed += Time.deltaTime;

			yield return null;
		}while(timeElapsed < 2);
		
		character.SetState(Entity.State.incapacitated, false);
		numCharactersBeingCloned--;

		// When the revived character is the local player's only living member, it is selected, so
		// the player has control again.
		if (character.IsOwnedByLocalPlayer() && localParty.GetNumberOfAliveMembers() == 1)
		{
			List<Character> selection = new List<Character>();
			selection.Add(character);
			localParty.SelectMembers(selection, true);
		}
	}

	/// <summary>
	/// In multiplayer the local party sits in the dictionary too, so it is checked twice, which
	/// does not change the result.
	/// </summary>
	public bool IsSomeoneInCombat()
	{
		if (localParty.inCombat)
		{
			return true;
		}
		foreach (KeyValuePair<NetPlayer, LandingParty> pair in landingParties)
		{
			if (pair.Value.inCombat)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only medic-class members are checked. True means a living healer other than excludeHealer
	/// is healing this entity with a matching heal type.
	/// </summary>
	public bool IsEntityBeingHealed(GameEntity entity, GameEntity excludeHealer = null, HealingTool.HealType healType = HealingTool.HealType.any)
	{
		foreach (Character character in landingPartyMembersByClass[(int)CharacterClass.medic])
		{
			if (character.dead || character.incapacitated)
				continue;

			HealingTool tool = character.tool as HealingTool;
			if (tool != null && tool.healTarget == entity)
			{
				if (healType == HealingTool.HealType.any || healType == tool.healType)
				{
					// This stops at the first matching healer. If that healer is the excluded one,
					// the result is false even if another medic is also healing.
					return character != excludeHealer;
				}
			}
		}
		return false;
	}

	int landingPartyMemberTotalCount;

	/// <summary>
	/// Gives 5 percent of the amount to each living crew member outside the local landing party, so
	/// 200 XP gives 10 to each crew member left aboard.
	/// </summary>
	public void ShareExperienceWithOthers(Character character, float xpAmount)
	{
		float quota = 0.05f * xpAmount;

		foreach (CrewMember crew in Singleton<CrewManager>.instance.crew)
		{
			if (crew.dead)
			{
				continue;
			}
			if (MonoSingleton<LandingPartyHandler>.instance.party.HasMember(crew))
			{
				continue;
			}
			crew.stats.GainXP(quota);
		}
	}
}
