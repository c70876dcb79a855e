/*
 * Spawns and runs the quest reward. Once the quest's room event completes, the host or single
 * player picks a room near the leader and places a chest and a giver bot from a seeded chest
 * record. A coroutine then plays the bot's dialogue and waits for choices. Reward choice and chest
 * collection are tracked locally and, on the host, per player. Clients report to the host through
 * ClientSend, and the host latches the everyone-done flags and broadcasts them with HostSend. The
 * map target's reward chest record keeps the choice and opened state, which
 * SpawnRewardChestDuringMapGeneration reapplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

public class QuestRewardHandler : MonoSingleton<QuestRewardHandler>
{
	public GameObject questChestsPrefab;

	/// <summary>
	/// Set once a chest is placed and never cleared in this class, so OnRoomEventComplete cannot
	/// spawn a second chest.
	/// </summary>
	private bool isRewardSpawned;

	/// <summary>
	/// Set by ForceRewardChestToCurrentRoom so HasPlayerCompletedQuest skips the quest checks.
	/// </summary>
	private bool forceRewardChest;

	/// <summary>
	/// Only assigned when SpawnRewardChestImmediately is asked to spawn a bot, so it stays unset
	/// after restoring a chest that was already used.
	/// </summary>
	private CompanyBot rewardBot;

	private QuestChest rewardChest;

	private bool hasLocalPlayerChosenRewards;

	private bool hasLocalPlayerOpenedChest;

	/// <summary>
	/// Multiplayer latch read by hasEveryoneChosenRewards; set by OnPlayerSelectRewardType on the
	/// host or through the setter.
	/// </summary>
	private bool rewardTypeSelectedByEveryone;

	/// <summary>
	/// Host-side list of players who have chosen a reward type, kept free of duplicates and
	/// compared against the host's player count.
	/// </summary>
	private List<NetPlayer> rewardedPlayers;

	/// <summary>
	/// Multiplayer latch for collection; once true, the getter below stops recomputing.
	/// </summary>
	private bool rewardCollectedByEveryone;

	private List<NetPlayer> playersWhoHaveCollectedReward;

	public QuestChest RewardChest
	{
		get
		{
			return rewardChest;
		}
	}

	public bool rewardAvailable
	{
		get
		{
			return isRewardSpawned;
		}
	}

	public bool localPlayerChosenReward
	{
		get
		{
			return hasLocalPlayerChosenRewards;
		}
	}

	public bool localPlayerOpenedChest
	{
		get
		{
			return hasLocalPlayerOpenedChest;
		}
	}

	/// <summary>
	/// With no quest on the map nothing blocks, so this reads true. In multiplayer it reads the
	/// shared latch, and otherwise the local choice. InstantiateRewardChest polls it every frame.
	/// </summary>
	public bool hasEveryoneChosenRewards
	{
		get
		{
			if (((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest == null)
			{
				return true;
			}
			if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
			{
				return rewardTypeSelectedByEveryone;
			}
			return hasLocalPlayerChosenRewards;
		}
		set
		{
			rewardTypeSelectedByEveryone = true;
		}
	}

	/// <summary>
	/// Unlike the choice flag, this recomputes in multiplayer: every player must have collected
	/// unless their party is missing or entirely dead. On success it latches and sends
	/// BonusCollected, so merely reading the property can send a network message.
	/// </summary>
	public bool hasEveryoneCollectedRewards
	{
		get
		{
			if (((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest == null)
			{
				return true;
			}
			if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
			{
				if (rewardCollectedByEveryone)
				{
					return true;
				}
				// Example: with three players where one party is all dead, collection by the other
				// two is enough.
				foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
				{
					LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
					if (!playersWhoHaveCollectedReward.Contains(player) && party != null && !party.IsEveryoneDead())
					{
						return false;
					}
				}
				if (!rewardCollectedByEveryone)
				{
					rewardCollectedByEveryone = true;
					HostSend.WorldSync.BonusCollected();
				}
				return rewardCollectedByEveryone;
			}
			return hasLocalPlayerOpenedChest;
		}
		set
		{
			rewardCollectedByEveryone = true;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		rewardedPlayers = new List<NetPlayer>();
		playersWhoHaveCollectedReward = new List<NetPlayer>();
	}

	private void Start()
	{
		// OnDestroy removes the same method, keeping the static list free of stale handlers.
		RandomEvent.OnComplete += OnRoomEventComplete;
		MonoSingleton<QuestWindow>.instance.OnSelectOption += OnSelectRewardType;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		RandomEvent.OnComplete -= OnRoomEventComplete;
	}

	/// <summary>
	/// The event argument is never read, which lets ForceRewardChestToCurrentRoom pass null.
	/// </summary>
	private void OnRoomEventComplete(RandomEvent e)
	{
		if (!isRewardSpawned)
		{
			MapTarget mapTarget = Singleton<MapManager>.instance.map;
			// Clients return here, so chest creation stays with the host or single player;
			// tutorial, abyss and asteroid maps get no quest chest.
			if (MonoSingletonMultiScene<NetworkManager>.instance.isClient || MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy || mapTarget.mapType == MapType.abyss || mapTarget.mapType == MapType.asteroid)
			{
				return;
			}
			if (HasPlayerCompletedQuest())
			{
				isRewardSpawned = true;
				MapTarget.RewardChest chest = mapTarget.rewardChest;
				// An existing record on the map target is reused so its seed and room stay the
				// same. A new one stores the quest giver (QuestGiverType.theCompany when there is
				// no quest), the chosen room and the current Random.seed, which later drives
				// placement and loot counts.
				if (chest == null)
				{
					chest = new MapTarget.RewardChest(QuestRewardType.notSelected, (mapTarget.quest != null) ? mapTarget.quest.questGiver : QuestGiverType.theCompany, FindClosestAvailableRoomForRewardChest().roomID, false, UnityEngine.Random.seed);
					mapTarget.SetRewardChest(chest);
				}
				// Delayed path: the chest and bot appear only after combat ends.
				SpawnRewardChest(chest, false);
			}
		}
	}

	/// <summary>
	/// A forced chest skips all checks. Otherwise the map's quest event must exist and be
	/// completed, and if it carries a quest, that quest's parent must be completed too.
	/// </summary>
	private bool HasPlayerCompletedQuest()
	{
		if (forceRewardChest)
		{
			return true;
		}
		RandomEvent questEvent = ((GameMap)MonoSingleton<IMap>.instance).questEvent;
		if (questEvent != null)
		{
			if (questEvent.quest != null && !questEvent.quest.parent.completed)
			{
				return false;
			}
			if (!questEvent.completed)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes the leader's room if it is not an elevator or slope room, without requiring its event
	/// to be completed. Otherwise it steps outward up to three rooms on each side, accepting only
	/// completed rooms of other types, and stops after the first step that finds one. If nothing
	/// qualifies, it falls back to the last visited completed non-elevator, non-slope room, then to
	/// the leader's room.
	/// </summary>
	private Room FindClosestAvailableRoomForRewardChest()
	{
		Room room = MonoSingleton<LandingPartyHandler>.instance.leader.currentRoom;
		Room leaderRoom = room;
		bool found = IsValidRewardRoom(room, true);
		if (room != null && !found)
		{
			Room leftRoom = room;
			Room rightRoom = room;
			// Example: the leader is in an elevator, one step left is an uncompleted room and one
			// step right a completed one, so the first pass returns the right room.
			for (int i = 0; i < 3; i++)
			{
				if (leftRoom != null)
				{
					leftRoom = leftRoom.GetRoomAtDirection(true, false, false);
					if (IsValidRewardRoom(leftRoom))
					{
						room = leftRoom;
						found = true;
					}
				}
				if (rightRoom != null)
				{
					rightRoom = rightRoom.GetRoomAtDirection(false, false, false);
					if (IsValidRewardRoom(rightRoom))
					{
						// If the left neighbour at this same step also qualified, GetCloserRoom
						// decides; otherwise the right room is taken.
						room = ((leftRoom == null || !found) ? rightRoom : GetCloserRoom(leaderRoom, leftRoom, rightRoom));
						found = true;
					}
				}
				if (found)
				{
					break;
				}
			}
		}
		if (!found)
		{
			room = null;
		}
		if (room == null)
		{
			Debug.Log("Unable to find a valid room for quest reward chest, falling back to lastVisitedCompletedRoomNotElevatorOrSlope");
			room = MonoSingleton<LandingPartyHandler>.instance.lastVisitedCompletedRoomNotElevatorOrSlope ?? MonoSingleton<LandingPartyHandler>.instance.leader.currentRoom;
		}
		return room;
	}

	/// <summary>
	/// ignoreCompletion is passed as true only for the leader's own room.
	/// </summary>
	private bool IsValidRewardRoom(Room room, bool ignoreCompletion = false)
	{
		if (room == null)
		{
			return false;
		}
		if (!ignoreCompletion && !room.IsRandomEventCompleted())
		{
			return false;
		}
		if (room.type == RoomType.elevator || room.type == RoomType.slopeRoom)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A room for which DoorsOpenToRoom returns that room is preferred when only one of the two
	/// passes. Otherwise horizontal centre distance decides and a tie goes to r2. Example: source
	/// centre x 10, r1 centre 4, r2 centre 16 gives 6 against 6, so r2 is returned.
	/// </summary>
	private Room GetCloserRoom(Room source, Room r1, Room r2)
	{
		bool r1Open = source.DoorsOpenToRoom(r1) == r1;
		bool r2Open = source.DoorsOpenToRoom(r2) == r2;
		if (r1Open && !r2Open)
		{
			return r1;
		}
		if (!r1Open && r2Open)
		{
			return r2;
		}
		float sourceCentre = source.boundaries.x + source.boundaries.width / 2f;
		float r1Centre = r1.boundaries.x + r1.boundaries.width / 2f;
		float r2Centre = r2.boundaries.x + r2.boundaries.width / 2f;
		return (!(Mathf.Abs(sourceCentre - r1Centre) < Mathf.Abs(sourceCentre - r2Centre))) ? r2 : r1;
	}

	/// <summary>
	/// Both paths end in the full InstantiateRewardChest sequence, including the host broadcast;
	/// spawnImmediately only skips the combat wait and the one-second pause.
	/// </summary>
	public void SpawnRewardChest(MapTarget.RewardChest chest, bool spawnImmediately)
	{
		if (spawnImmediately)
		{
			StartCoroutine(InstantiateRewardChest(chest));
		}
		else
		{
			StartCoroutine(InstantiateRewardChestSometimeInTheFutureWhenTheRoomIsSafe(chest));
		}
	}

	/// <summary>
	/// Rebuilds a chest from a saved record without any dialogue. The bot is spawned only if no
	/// reward type was chosen yet, a used chest has its type reapplied, and an opened chest is
	/// forced open. SpawnRewardChestImmediately must run first because it assigns rewardChest.
	/// </summary>
	public void SpawnRewardChestDuringMapGeneration(MapTarget.RewardChest chest)
	{
		isRewardSpawned = true;
		if (chest.used)
		{
			hasLocalPlayerChosenRewards = true;
		}
		SpawnRewardChestImmediately(chest, !chest.used);
		if (chest.used)
		{
			rewardChest.SetRewardType(chest.rewardType, chest.questGiver, true);
		}
		if (chest.opened)
		{
			rewardChest.ForceContainerOpen();
			hasLocalPlayerOpenedChest = true;
		}
	}

	/// <summary>
	/// Polls each frame while anyone in the landing party is in combat, then waits one more second.
	/// </summary>
	private IEnumerator InstantiateRewardChestSometimeInTheFutureWhenTheRoomIsSafe(MapTarget.RewardChest chest)
	{
		while (MonoSingleton<LandingPartyHandler>.instance.IsSomeoneInCombat())
		{
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(InstantiateRewardChest(chest));
	}

	/// <summary>
	/// Order: the host broadcasts the chest, the chest is placed and an arrow points at the bot,
	/// and the congratulation line plays. Teams with no living member are then offered the choice
	/// window, and the coroutine waits for every choice. A company giver then shows a self-destruct
	/// line, the closing line follows, and the bot leaves by teleport for the stranger or by a
	/// death animation otherwise.
	/// </summary>
	private IEnumerator InstantiateRewardChest(MapTarget.RewardChest chest)
	{
		isRewardSpawned = true;
		bool isStrangerQuest = chest.questGiver == QuestGiverType.primordialAgent;
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.WorldSync.SpawnBonusChest(chest);
		}
		int seed = chest.seed;
		SpawnRewardChestImmediately(chest, true);
		PointyArrow arrow = PointyArrowSystem.instance.PointAt(rewardBot.gameObject);
		arrow.Offset = new Vector2(0f, 0.4f);
		arrow.RotationMode = PointyArrow.RotationModes.Top;
		arrow.minScale = 1f;
		// Random.seed is saved before each wait and restored after it, so random draws made
		// elsewhere during the wait do not shift the sequence seen by the code that follows.
		seed = UnityEngine.Random.seed;
		yield return new WaitForSeconds(2f);
		UnityEngine.Random.seed = seed;
		bool bubbleFadedOut = false;
		Color color;
		DialogueLine lineData;
		string quote = DialogueManager.instance.GetLine(DialogueClass.common, isStrangerQuest ? "stranger_bot_congratulate" : "company_bot_congratulate", out color, out lineData);
		Vector3 messagePos = Camera.main.WorldToScreenPoint(rewardBot.transform.position - new Vector3(0f, 0f, 6f));
		MessageDisplay.MessageBubble bubble = MessageDisplay.instance.AddBubble(quote, rewardBot.transform, messagePos, 0.05f, 0.55f, Color.white);
		bubble.OnBubbleTextDisplayed += delegate
		{
			bubbleFadedOut = true;
		};
		seed = UnityEngine.Random.seed;
		while (!bubbleFadedOut)
		{
			yield return null;
		}
		UnityEngine.Random.seed = seed;
		// Only the host or a single player runs this; the host reaches remote players through
		// HostSend.WorldSync.DisplayQuestWindow.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			DisplayRewardWindowForDeadTeams();
		}
		seed = UnityEngine.Random.seed;
		// With no quest on the map this passes at once.
		while (!hasEveryoneChosenRewards)
		{
			yield return null;
		}
		yield return new WaitForSeconds(4f);
		if (!isStrangerQuest)
		{
			UnityEngine.Random.seed = seed;
			quote = DialogueManager.instance.GetLine(DialogueClass.common, "company_bot_message_destruct", out color, out lineData);
			messagePos = Camera.main.WorldToScreenPoint(rewardBot.transform.position - new Vector3(0f, 0f, 6f));
			MessageDisplay.instance.AddBubble(quote, rewardBot.transform, messagePos, 0.05f, 0.55f, Color.white);
			seed = UnityEngine.Random.seed;
			yield return new WaitForSeconds(4f);
		}
		UnityEngine.Random.seed = seed;
		bubbleFadedOut = false;
		quote = DialogueManager.instance.GetLine(DialogueClass.common, isStrangerQuest ? "stranger_bot_profound" : "company_bot_profound", out color, out lineData);
		messagePos = Camera.main.WorldToScreenPoint(rewardBot.transform.position - new Vector3(0f, 0f, 6f));
		bubble = MessageDisplay.instance.AddBubble(quote, rewardBot.transform, messagePos, 0.05f, 0.55f, Color.white);
		bubble.OnBubbleTextDisplayed += delegate
		{
			bubbleFadedOut = true;
		};
		while (!bubbleFadedOut)
		{
			yield return null;
		}
		if (isStrangerQuest)
		{
			yield return new WaitForSeconds(2f);
			// The stranger bot is deactivated, not destroyed, half a second after the transport
			// effect starts.
			UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.transportPrefab, rewardBot.transform.position, Quaternion.identity);
			AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
			Utils.ExecuteAfter(delegate
			{
				rewardBot.gameObject.SetActive(false);
			}, 0.5f);
		}
		else
		{
			rewardBot.animator.SetTrigger("death");
		}
	}

	/// <summary>
	/// Reseeding from chest.seed first makes the loot-count rolls here repeat for the same record.
	/// The bot goes at room point (0.5, 0.3) and the chest at floor point (0.5, 0.25) shifted 0.35
	/// right. Both are attached to the platform when the room is an elevator shaft.
	/// </summary>
	private void SpawnRewardChestImmediately(MapTarget.RewardChest chest, bool spawnBot)
	{
		int seed = chest.seed;
		UnityEngine.Random.seed = seed;
		Room room = MonoSingleton<IMap>.instance.GetRoom(chest.room);
		ElevatorShaft elevatorShaft = room as ElevatorShaft;
		if (spawnBot)
		{
			bool isStranger = chest.questGiver == QuestGiverType.primordialAgent;
			GameObject bot = ((GameMap)MonoSingleton<IMap>.instance).SpawnProp(room, isStranger ? "Stranger bot" : "Company bot", new Vector2(0.5f, 0.3f));
			rewardBot = bot.GetComponent<CompanyBot>();
			UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.transportINPrefab, bot.transform.position, Quaternion.identity);
			AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
			if (elevatorShaft != null)
			{
				elevatorShaft.elevatorPlatform.AddStaticObjectToPlatform(bot);
			}
		}
		Vector3 floorPosition = room.GetFloorPosition(new Vector2(0.5f, 0.25f));
		floorPosition += new Vector3(0.35f, 0f, 0f);
		GameObject chestObject = UnityEngine.Object.Instantiate(questChestsPrefab, floorPosition, Quaternion.identity) as GameObject;
		rewardChest = chestObject.GetComponent<QuestChest>();
		if (elevatorShaft != null)
		{
			elevatorShaft.elevatorPlatform.AddStaticObjectToPlatform(chestObject);
		}
		MapTargetQuest quest = Singleton<MapManager>.instance.map.quest;
		// Only quests naming a reward table get overrides. The company and stranger containers
		// roll one item per party member plus one, so 4 for a three-member party. Matter and fuel
		// use Random.Range(3, 6), an int from 3 to 5.
		if (quest != null && chest != null && !string.IsNullOrEmpty(quest.data.quest.RewardTableName))
		{
			rewardChest.companyContainer.lootTable = quest.data.quest.RewardTableName;
			rewardChest.strangerContainer.lootTable = quest.data.quest.RewardTableName;
			rewardChest.companyContainer.SetOverrideLootCount(MonoSingleton<LandingPartyHandler>.instance.party.members.Count + 1);
			rewardChest.strangerContainer.SetOverrideLootCount(MonoSingleton<LandingPartyHandler>.instance.party.members.Count + 1);
			rewardChest.matterContainer.SetOverrideLootCount(UnityEngine.Random.Range(3, 6));
			rewardChest.fuelContainer.SetOverrideLootCount(UnityEngine.Random.Range(3, 6));
		}
		// The chest's child elements are registered with the room before the nav grid is rebuilt,
		// so the walkability check accounts for them.
		RoomEventElement[] componentsInChildren = chestObject.GetComponentsInChildren<RoomEventElement>(true);
		componentsInChildren.ForEach(delegate(RoomEventElement elem)
		{
			room.AddPreviouslyInstantiatedRoomCollidableElementToCollidableElementList(elem);
		});
		room.GenerateNavGrid();
		// If the chest blocks every path, chest and bot move to 0.75 of the room's width, then to
		// 0.25, and the grid is rebuilt each time. If all three spots block, an error is logged
		// and the last spot is kept.
		if (!room.IsNavGridWalkable())
		{
			Vector2 rightSpot = room.GetFloorPosition(new Vector2(0.75f, 0.35f));
			Vector2 leftSpot = room.GetFloorPosition(new Vector2(0.25f, 0.35f));
			if (spawnBot)
			{
				rewardBot.transform.position = new Vector3(rightSpot.x, rewardBot.transform.position.y, rewardBot.transform.position.z);
				rewardBot.GetComponentInChildren<RoomCollidableElement>().room = room;
			}
			chestObject.transform.position = new Vector3(rightSpot.x + 0.35f, chestObject.transform.position.y, chestObject.transform.position.z);
			foreach (RoomEventElement roomEventElement in componentsInChildren)
			{
				roomEventElement.room = room;
			}
			room.GenerateNavGrid();
			if (!room.IsNavGridWalkable())
			{
				if (spawnBot)
				{
					rewardBot.transform.position = new Vector3(leftSpot.x, rewardBot.transform.position.y, rewardBot.transform.position.z);
					rewardBot.GetComponentInChildren<RoomCollidableElement>().room = room;
				}
				chestObject.transform.position = new Vector3(leftSpot.x + 0.35f, chestObject.transform.position.y, chestObject.transform.position.z);
				foreach (RoomEventElement roomEventElement2 in componentsInChildren)
				{
					roomEventElement2.room = room;
				}
				room.GenerateNavGrid();
				if (!room.IsNavGridWalkable())
				{
					Debug.LogError("Tried to relocate reward chest, but other props are making it impossible without blocking all walkable paths.");
				}
			}
		}
		// A boss in the room pushes the chest out of its trigger width plus 0.2, toward the room
		// centre. Example: boss at x 5, clearance 1.2, chest at 5.5, room centre 8. The boss is
		// left of centre, so shift = 6.2 − 5.5 = 0.7, and chest and bot both move right by 0.7.
		Entity entity = room.entities.Find((Entity e) => e is Boss);
		if ((bool)entity)
		{
			float clearance = entity.collisionEntity.entityTriggerCollider.size.x + 0.2f;
			float shift = 0f;
			Vector3 position = entity.transform.position;
			Vector3 chestPosition = chestObject.transform.position;
			if (chestPosition.x >= position.x - clearance && chestPosition.x <= position.x + clearance)
			{
				shift = ((!(position.x < room.boundaries.x + room.boundaries.width / 2f)) ? ((position.x - clearance) - chestPosition.x) : ((position.x + clearance) - chestPosition.x));
				chestPosition.x += shift;
				chestObject.transform.position = chestPosition;
				if (rewardBot != null)
				{
					Vector3 botPosition = rewardBot.transform.position;
					botPosition.x += shift;
					rewardBot.transform.position = botPosition;
				}
			}
			room.GenerateNavGrid();
		}
	}

	/// <summary>
	/// Still subject to the guards in OnRoomEventComplete: it does nothing once a chest exists, on
	/// clients, in the tutorial, or on abyss and asteroid maps.
	/// </summary>
	public void ForceRewardChestToCurrentRoom()
	{
		forceRewardChest = true;
		OnRoomEventComplete(null);
	}

	/// <summary>
	/// Handler for QuestWindow.OnSelectOption; it expects the map to have both a reward chest
	/// record and a quest. Credits are paid on every peer, while XP for the party size is granted
	/// only by the host or a single player. The host counts its own local player directly, and a
	/// client reports to the host.
	/// </summary>
	private void OnSelectRewardType(QuestRewardType type)
	{
		hasLocalPlayerChosenRewards = true;
		MapTarget mapTarget = Singleton<MapManager>.instance.map;
		mapTarget.rewardChest.rewardType = type;
		mapTarget.rewardChest.used = true;
		MonoSingletonMultiScene<GameManager>.instance.ship.AddCredits(mapTarget.quest.questCompletionCredits);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			MonoSingleton<LandingPartyHandler>.instance.party.GainXP(mapTarget.quest.QuestCompletionXP(MonoSingleton<LandingPartyHandler>.instance.party.members.Count));
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			OnPlayerSelectRewardType(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
		}
		else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.WorldSync.BonusTypeSelected();
		}
		rewardChest.SetRewardType(type, mapTarget.rewardChest.questGiver, false);
	}

	/// <summary>
	/// The opened state and its record are marked only for a character owned by the local player.
	/// The host credits the character's owner, or its own local player when the owner is null,
	/// while a client sends the host a message that names no player.
	/// </summary>
	public void OnRewardContainerOpened(RoomControl control, Entity user)
	{
		Character character = user as Character;
		if ((bool)character && character.IsOwnedByLocalPlayer())
		{
			hasLocalPlayerOpenedChest = true;
			((GameMap)MonoSingleton<IMap>.instance).mapTarget.rewardChest.opened = true;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			if ((bool)character)
			{
				NetPlayer netPlayer = character.crewMember.owner ?? MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer;
				OnPlayerCollectReward(netPlayer);
			}
		}
		else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			ClientSend.WorldSync.BonusCollected();
		}
	}

	/// <summary>
	/// Host side: repeats from one player are ignored, and once the number of distinct choosers
	/// reaches the host's player count, the latch is set and BonusTypeSelected is sent.
	/// </summary>
	public void OnPlayerSelectRewardType(NetPlayer player)
	{
		Singleton<MapManager>.instance.map.rewardChest.used = true;
		if (!rewardedPlayers.Contains(player))
		{
			rewardedPlayers.Add(player);
		}
		if (rewardedPlayers.Count >= MonoSingletonMultiScene<NetworkManager>.instance.host.playerCount)
		{
			rewardTypeSelectedByEveryone = true;
			HostSend.WorldSync.BonusTypeSelected();
		}
	}

	/// <summary>
	/// Same rule as hasEveryoneCollectedRewards: a player whose party is missing or entirely dead
	/// need not collect. The message goes out only on the call that flips the latch.
	/// </summary>
	public void OnPlayerCollectReward(NetPlayer player)
	{
		if (!playersWhoHaveCollectedReward.Contains(player))
		{
			playersWhoHaveCollectedReward.Add(player);
		}
		foreach (NetPlayer otherPlayer in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
		{
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(otherPlayer);
			if (!playersWhoHaveCollectedReward.Contains(otherPlayer) && party != null && !party.IsEveryoneDead())
			{
				return;
			}
		}
		if (!rewardCollectedByEveryone)
		{
			rewardCollectedByEveryone = true;
			HostSend.WorldSync.BonusCollected();
		}
	}

	/// <summary>
	/// The local player's choice comes from the local flag, and any other owner is looked up in
	/// rewardedPlayers.
	/// </summary>
	public bool HasPlayerChosenRewardType(Character character)
	{
		if (character.IsOwnedByLocalPlayer())
		{
			return hasLocalPlayerChosenRewards;
		}
		return rewardedPlayers.Contains(character.crewMember.owner);
	}

	/// <summary>
	/// On the host, for each player whose whole party is dead, it opens the window on the bot for
	/// the local player if it has not chosen yet. A remote player not yet in rewardedPlayers is
	/// sent DisplayQuestWindow instead. Otherwise, which here means single player because the only
	/// caller skips clients, it opens the window when the local party is dead.
	/// </summary>
	private void DisplayRewardWindowForDeadTeams()
	{
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.host.playerList)
			{
				LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
				// A player with no party is skipped, as in the collection checks.
				if (party == null || !party.IsEveryoneDead())
				{
					continue;
				}
				if (player.local)
				{
					if (rewardBot != null && !hasLocalPlayerChosenRewards)
					{
						rewardBot.DisplayQuestWindow();
					}
				}
				else if (!rewardedPlayers.Contains(player))
				{
					HostSend.WorldSync.DisplayQuestWindow(player);
				}
			}
		}
		else if (MonoSingleton<LandingPartyHandler>.instance.party.IsEveryoneDead() && rewardBot != null)
		{
			rewardBot.DisplayQuestWindow();
		}
	}
}
