using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the landing party of every player and spawns either the away team on a map or the whole
/// crew aboard the ship. The local player's team lives in localTeam; other players' teams live in
/// multiplayerTeams, indexed by player id.
/// </summary>
class LandingPartyInstantiator : MonoSingletonMultiScene<LandingPartyInstantiator>
{
    public GameObject characterPrefab;

    List<CrewMember> localTeam; // The selected landing party a player will be transported with.
    /// <summary>
    /// Crew the client has asked the host to add but the host has not confirmed yet. They count
    /// toward the matter cost so repeated requests cannot overspend.
    /// </summary>
    List<CrewMember> localTeamWaitingToBeAdded;
    /// <summary>
    /// Four slots, indexed by NetPlayer.id, so a player id must stay in 0..3. The local player's
    /// own slot is never used because GetLandingPartyList returns localTeam for local players.
    /// </summary>
    List<CrewMember>[] multiplayerTeams;

    /// <summary>
    /// While true, UpdateUI does nothing. SelectAll uses this to batch many additions into one
    /// refresh, and it also blocks a second deferred refresh from being scheduled.
    /// </summary>
    private bool updateUI;
    private bool isOrderingLocked = false;
    public bool orderingLocked { get { return isOrderingLocked; } }

    public Vector2? overrideStartPosition = null;

    public List<CrewMember> localParty
    {
        get { return localTeam; }
    }

    #region Mono
    protected override void Awake()
    {
        base.Awake();
        Clear();
    }

    void Start()
    {
        Singleton<CrewManager>.instance.OnCrewMemberUpdate += UpdateCrewMember;
        MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect += OnPlayerDisconnect;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(Singleton<CrewManager>.instance != null)
            Singleton<CrewManager>.instance.OnCrewMemberUpdate -= UpdateCrewMember;

        if(MonoSingletonMultiScene<NetworkManager>.instance != null)
            MonoSingletonMultiScene<NetworkManager>.instance.OnPlayerDisconnect -= OnPlayerDisconnect;
    }
    #endregion

    /// <summary>
    /// Resets all teams. It must run before any lookup, since GetLandingPartyList indexes
    /// multiplayerTeams directly.
    /// </summary>
    public void Clear()
    {
        localTeam = new List<CrewMember>();
        localTeamWaitingToBeAdded = new List<CrewMember>();
        multiplayerTeams = new List<CrewMember>[4];
        for(int i = 0; i < 4; i++)
        {
            multiplayerTeams[i] = new List<CrewMember>();
        }
    }

    /// <summary>
    /// Adds the specified crew member to the local party list.
    /// </summary>
    /// <param name="member">Character to add.</param>
    /// <returns>Returns True if the character was successfully added. Returns False if the character could not be added (already in the party or the party is full).</returns>
    public bool AddMember(CrewMember member, bool isSynced = false)
    {
        NetPlayer player = member.owner;

        bool isMine = member.IsOwnedByLocalPlayer();

        // Fails when the member is not owned by its own owner field, as IsOwnedByPlayer judges it.
        if(!member.IsOwnedByPlayer(player))
            return false;

        if(member.dead)
            return false;

        if(IsLandingPartyFull(player))
            return false; // you can NOT add any more members

        if(IsInLandingParty(member))
            return false; // character is already in party, this shouldn't happen.

        // Class and matter are only checked once the game has loaded, so crew restored while
        // loading is not rejected for lack of matter.
        if(MonoSingletonMultiScene<GameManager>.instance.loaded && !isSynced)
        {
            if(!CanLandingPartyFitClass(member))
            {
                MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage("Class limit for landing party is full!", false);
                return false; // class limit is full, we can NOT add any more members
            }

            if(!CanWeAffordAddingMember(member))
            {
                MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage("Not enough matter for transporting!", false);
                return false;
            }
        }

        if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            // A client never changes its list directly. It queues the request, returns false, and
            // adds the member only when the host echoes it back with isSynced set.
            if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                if(!isSynced)
                {
                    if(isMine && !localTeamWaitingToBeAdded.Contains(member))
                        localTeamWaitingToBeAdded.Add(member);

                    ClientSend.GameState.RequestAddLandingPartyMember(member);
                    return false;
                }
                else
                {
                    // If we've got it saved in temp list, remove it.
                    if(isMine && localTeamWaitingToBeAdded.Contains(member))
                        localTeamWaitingToBeAdded.Remove(member);
                }
            }

            if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                // A null owner stands for the host's own crew, so the message is sent under the
                // host's local player.
                if(player == null)
                    player = MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;

                HostSend.GameState.AddLandingPartyMember(player, member);
            }
        }

        List<CrewMember> team = GetLandingPartyList(player);
        team.Add(member);

        UpdateUI();
        return true;
    }

    /// <summary>
    /// Removes the specified crew member from the local party list.
    /// </summary>
    /// <param name="member">Character to remove.</param>
    /// <returns>Returns True if the character was successfully removed. Returns False if the character could not be removed (not in the party, or we're not the owner of the character).</returns>
    public bool RemoveMember(CrewMember member, bool isSynced = false)
    {
        NetPlayer player = member.owner;

        if(!member.IsOwnedByPlayer(player))
            return false;

        if(!IsInLandingParty(member))
            return false;

        if(member.IsOwnedByLocalPlayer() && localTeamWaitingToBeAdded.Contains(member))
            localTeamWaitingToBeAdded.Remove(member);

        if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            if(MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced)
            {
                ClientSend.GameState.RemoveLandingPartyMember(member);
                return false;
            }

            if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                if(player == null)
                    player = MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;

                HostSend.GameState.RemoveLandingPartyMember(player, member.id);
            }
        }

        List<CrewMember> team = GetLandingPartyList(player);

        team.Remove(member);
        // 255 is the largest byte value. It puts the removed member after every ordered member
        // when teams are sorted by order.
        member.order = 255;

        UpdateUI();
        return true;
    }

    /// <summary>
    /// Removes the member from specified player's team.
    /// </summary>
    /// <param name="player">Player to remove member from.</param>
    /// <param name="memberID">Crew member's ID (not the same as roster ID!)</param>
    /// <returns>Returns True if crew member was successfully removed.</returns>
    public bool RemoveMember(NetPlayer player, byte memberID)
    {
        List<CrewMember> team = GetLandingPartyList(player);
        CrewMember member = team.Find(c => c.id == memberID);

        if(member == null)
            return false;

        return RemoveMember(member, true);
    }

    public CrewMember GetCrewMember(NetPlayer player, byte memberID)
    {
        List<CrewMember> team = GetLandingPartyList(player);
        CrewMember member = team.Find(c => c.id == memberID);
        return member;
    }

    /// <summary>
    /// Adds every living crew member that fits, in crew order. The loop stops at the first owner
    /// whose party is full. Warnings are shown once at the end instead of once per member.
    /// </summary>
    public void SelectAll()
    {
        // Stops the AddMember calls below from each scheduling their own UI refresh.
        updateUI = true;

        bool classesFull = false;
        bool notEnoughMatter = false;

        foreach(CrewMember member in Singleton<CrewManager>.instance.crew)
        {
            if(IsInLandingParty(member))
                continue; // already added

            if(member.dead)
                continue;

            if(IsLandingPartyFull(member.owner))
                break; // landing party is full

            if(!CanLandingPartyFitClass(member))
            {
                classesFull = true;
                continue; // class limit is full, we can NOT add any more members
            }

            if(!CanWeAffordAddingMember(member))
            {
                notEnoughMatter = true;
                continue;
            }

            AddMember(member);
        }

        if(classesFull)
            MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage("Class limit for landing party is full!", false);

        if(notEnoughMatter)
            MonoSingletonMultiScene<SystemMessageDisplay>.instance.ShowMessage("Not enough matter for transporting!", false);

        updateUI = false;

        UpdateUI(true);
    }

    public bool IsInLandingParty(CrewMember member)
    {
        List<CrewMember> team = GetLandingPartyList(member.owner);

        return !(team.Find(c => c.id == member.id) == null);
    }

    public bool IsLandingPartyFull(NetPlayer player)
    {
        // Outside multiplayer the only rule is a cap of 8 on the local team.
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && localTeam.Count >= 8)
            return true;

        if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            List<CrewMember> team = GetLandingPartyList(player);

            if(GetTotalLandingPartySize() >= 8)
                return true;

            // Make sure every player still has space for at least one member
            int maxSizeForPlayer = 8 - MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount + 1;
            if(team.Count >= maxSizeForPlayer)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Only the local player's crew is charged. Other players' members always pass here.
    /// </summary>
    public bool CanWeAffordAddingMember(CrewMember member)
    {
        if(!member.IsOwnedByLocalPlayer())
            return true;

        // Null-safe because some contexts like being inside a room kind of require that other stuff has been loaded.
        bool hasGameManager = MonoSingletonMultiScene<GameManager>.instance != null;

        bool isLoadingCargo = hasGameManager && MonoSingletonMultiScene<GameManager>.instance.shipEventSet;

        if(!hasGameManager || isLoadingCargo)
            return true; // event set

        float cost = 0;
        List<CrewMember> team = GetLandingPartyList(member.owner);

        foreach(CrewMember m in team)
        {
            cost += m.GetTeleportCost();
        }

        // On a client, pending additions are priced in as well, so the check covers everything
        // already requested.
        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient && member.IsOwnedByLocalPlayer())
        {
            foreach(CrewMember m in localTeamWaitingToBeAdded)
            {
                cost += m.GetTeleportCost();
            }
        }

        cost += member.GetTeleportCost();

        // Adding is allowed when the scaled cost exactly equals the matter the ship holds. It
        // fails only when the cost is strictly greater.
        if(GetTeleportCostMultiplier() * cost > MonoSingletonMultiScene<GameManager>.instance.ship.matter)
            return false;

        return true;
    }

    /// <summary>
    /// Allows the member while its owner's party holds fewer than MaxMembersOfSameClassPerLandingParty
    /// of its class. A member without a class (no tool, e.g. a fresh clone) is not limited.
    /// </summary>
    public bool CanLandingPartyFitClass(CrewMember member)
    {
        List<CrewMember> team = GetLandingPartyList(member.owner);

        return member.stats.characterClass == CharacterClass.none || team.FindAll(c => c.stats.characterClass == member.stats.characterClass).Count < LandingPartyHandler.MaxMembersOfSameClassPerLandingParty;
    }

    /// <summary>
    /// Tells if the player has anyone selected in his landing party.
    /// </summary>
    /// <param name="player">Player to ask about.</param>
    /// <returns>Returns True if player has at least one member in his landing party.</returns>
    public bool HasSelectedLandingParty(NetPlayer player)
    {
        List<CrewMember> team = GetLandingPartyList(player);

        return !(team.Count == 0);
    }

    /// <summary>
    /// Tells if everyone has at least one member selected in their landing party.
    /// </summary>
    /// <returns></returns>
    public bool HasEveryoneSelectedLandingParty()
    {
        // In single player only the local team matters, and null selects it.
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
            return HasSelectedLandingParty(null);

        foreach(NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
        {
            // A player who has not joined yet blocks readiness.
            if(!player.joined)
                return false;

            if(!HasSelectedLandingParty(player))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Get total number of crew members from all players.
    /// </summary>
    /// <returns>How many landing party members all players have selected.</returns>
    public int GetTotalLandingPartySize()
    {
        // Single player.
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
            return localTeam.Count;

        int total = 0;
        foreach(NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
        {
            if(!player.joined)
                continue;

            List<CrewMember> team = GetLandingPartyList(player);
            total += team.Count;
        }

        return total;
    }

    /// <summary>
    /// Gets the landing party team list.
    /// </summary>
    /// <param name="player">NetPlayer. If null, returns the local party.</param>
    /// <returns></returns>
    public List<CrewMember> GetLandingPartyList(NetPlayer player)
    {
        if(player == null || player.local)
            return localTeam;
        else
            return multiplayerTeams[(int)player.id];
    }

    /// <summary>
    /// Gets all the members of all parties. Note that this creates a new list!
    /// </summary>
    /// <returns>List with all members.</returns>
    public List<CrewMember> GetAllMultiplayerLandingPartyMembers()
    {
        List<CrewMember> allMembers = new List<CrewMember>();

        if(!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
            return allMembers; // there's no non-multiplayer landing party

        foreach(NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
        {
            if(!player.joined)
                continue;

            List<CrewMember> players = GetLandingPartyList(player);

            foreach(CrewMember m in players)
            {
                allMembers.Add(m);
            }
        }

        return allMembers;
    }

    public float GetTeleportCost()
    {
        float cost = 0;
        foreach(CrewMember member in localTeam)
        {
            cost += member.GetTeleportCost();
        }

        return GetTeleportCostMultiplier() * cost;
    }

    /// <summary>
    /// Applies the discounts one after another. For example, 40% completion of an inspected,
    /// visited target with the tech gives 0.6, and a transporter room halves that to 0.3.
    /// </summary>
    public float GetTeleportCostMultiplier()
    {
        float multiplier = 1f;

        if(TechTree.local != null && TechTree.local.general_XV.achieved && GalaxyMap.instance != null && GalaxyMap.instance.inspected != null && GalaxyMap.instance.inspected.previouslyVisited)
            multiplier *= (1f - GalaxyMap.instance.inspected.completion);

        // Half price with transporter
        if(MonoSingletonMultiScene<GameManager>.instance.ship != null && MonoSingletonMultiScene<GameManager>.instance.ship.playerShip != null && MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.transporterRoom))
            multiplier *= 0.5f;

        return multiplier;
    }

    #region Updates

    /// <summary>
    /// Defers the list refresh by one frame and refreshes the class UI at once. The flag keeps
    /// repeated calls in the same frame down to one coroutine.
    /// </summary>
    void UpdateUI(bool useCurrentOrder = false)
    {
        if(!updateUI)
        {
            StartCoroutine(UpdateUISometimeInTheFuture(useCurrentOrder));
            updateUI = true;

            LandingPartyClassUI.instance.Refresh();
        }
    }

    /// <summary>
    /// Waits a frame so roster changes settle before the lists are rebuilt.
    /// </summary>
    IEnumerator UpdateUISometimeInTheFuture(bool useCurrentOrder)
    {
        // Wait that all crew members have left the active roster
        yield return null;

        // Left out when the game was left meanwhile: its crew went with the game manager, its
        // screens with the scene.
        if(QuestScreen.instance != null && CrewManager.instance != null)
        {
            QuestScreen.instance.RefreshLists(useCurrentOrder); // doesn't order when adding/removing
        }

        updateUI = false;

        if(LandingPartyClassUI.instance != null)
            LandingPartyClassUI.instance.Refresh();
    }

    /// <summary>
    /// Any change to a local crew member takes that member out of the landing party.
    /// </summary>
    public void UpdateCrewMember(CrewMember member)
    {
        if(member.IsOwnedByLocalPlayer())
        {
            if(!IsInLandingParty(member))
                return;

            RemoveMember(member);
        }
    }

    private CrewMember FindCrewMember(NetPlayer player, byte memberID)
    {
        List<CrewMember> team = GetLandingPartyList(player);

        return team.Find(c => c.id == memberID);
    }
    #endregion

    #region Networking related code
    private void OnPlayerDisconnect(NetPlayer player)
    {
        // Drops the disconnected player's team. The crew objects themselves are not touched.
        multiplayerTeams[player.id] = new List<CrewMember>();

        UpdateUI();
    }

    public void SortLocalTeam()
    {
        SortTeam(localTeam);
    }

    public void SortTeam(NetPlayer player)
    {
        List<CrewMember> team = GetLandingPartyList(player);

        team.Sort(delegate (CrewMember x, CrewMember y)
        {
            return x.order.CompareTo(y.order);
        });
    }

    void SortTeam(List<CrewMember> list)
    {
        list.Sort(delegate (CrewMember x, CrewMember y)
        {
            return x.order.CompareTo(y.order);
        });
    }

    #endregion

    public void SetLandingPartyOrderingLocked(bool locked)
    {
        isOrderingLocked = locked;
    }

    public void InstantiateLandingParty()
    {
        #region Rooms and positions
        GameMap map = MonoSingleton<IMap>.instance as GameMap;

        Room startRoom = null;

        if(Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.previousRoom >= 0)
        {
            // The index must be strictly less than Count - 1, so the last room is also the
            // fallback for any out-of-range previous room.
            if(Singleton<MapManager>.instance.map.previousRoom < map.rooms.Count - 1)
                startRoom = map.GetRoom(Singleton<MapManager>.instance.map.previousRoom);
            else
                startRoom = map.GetRoom(map.rooms.Count - 1);
        }
        else
        {
            startRoom = map.startRoom;
        }
        if(startRoom == null)
        {
            Debug.LogError("Can't find a starting room!");
            return;
        }

        Vector3 position;
        if(overrideStartPosition != null)
        {
            position = startRoom.GetFloorPosition(overrideStartPosition.Value);
        }
        else if(startRoom.type == RoomType.outside && Singleton<MapManager>.instance.map.mapType == MapType.startingZone)
        {
            // Places the team about 1.5 to 3 units from the room's centre safe point, on the side
            // away from the first door. It assumes the room has at least one door.
            position = startRoom.GetClosestSafePositionInsideRoom(Vector3.zero, 2.5f) + new Vector3(((startRoom.doors[0].position.x < startRoom.boundaries.x + startRoom.boundaries.width / 2) ? 1f : -1f) * Random.Range(1.5f, 3f), 0f, characterPrefab.transform.position.z);
        }
        else
        {
            // Places the team at the horizontal middle of the room, less the wall thickness. The
            // small lift above the floor keeps them from sitting exactly on it.
            position = new Vector3(startRoom.boundaries.x + (startRoom.boundaries.width - startRoom.thicknessOfWalls) / 2f, startRoom.FloorHeight(startRoom.boundaries.x + (startRoom.boundaries.width - startRoom.thicknessOfWalls) / 2f, startRoom.boundaries.y) + 0.001f, characterPrefab.transform.position.z);
        }
        // The override applies to one spawn only.
        overrideStartPosition = null;

        Vector3 followPosition = position;
        followPosition.x += 3f;
        #endregion

        // Despite its name, this is false until the first member is placed. The negation marks
        // only that first member as leader.
        bool first = false;

        if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            // In multiplayer, teams spawn in player-slot order and keep their list order. Only
            // single player sorts by order first.
            for(int i = 0; i < 4; i++)
            {
                NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.players[i];
                if(player == null)
                    continue;

                List<CrewMember> partyList = GetLandingPartyList(player);

                foreach(CrewMember member in partyList)
                {
                    InstantiateLandingPartyMember(player, member, !first, position, startRoom);
                    first = true;
                }
            }
        }
        else
        {
            SortTeam(localTeam);

            foreach(CrewMember member in localTeam)
            {
                InstantiateLandingPartyMember(null, member, !first, position, startRoom);
                first = true;
            }
            
            MonoSingleton<LandingPartyGrid>.instance.SetGridFormation(MonoSingleton<LandingPartyHandler>.instance.party.members, MonoSingleton<LandingPartyHandler>.instance.party.formation);
        }

        if(map.mapTarget.mapType != MapType.mainShip)
            AudioHandler.instance.PlaySoundFromPosition(position, CombatSound.transportLong);

        SetLandingPartyOrderingLocked(false);
    }

    public void InstantiateShipCrew()
    {
        if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            for(int i = 0; i < 4; i++)
            {
                NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.players[i];
                if(player == null)
                    continue;

                foreach(CrewMember member in player.crew)
                {
                    if(!member.dead)
                        InstantiateShipCrewMember(member);
                }

                // The player's crew list is emptied once its members are spawned.
                player.crew.Clear();
            }
        }
        else
        {
            foreach(CrewMember member in Singleton<CrewManager>.instance.crew)
            {
                if(!member.dead)
                    InstantiateShipCrewMember(member);
            }
        }

        SetLandingPartyOrderingLocked(false);
    }

    /// <summary>
    /// Order matters here. Adding the character to LandingPartyHandler clears its equipment, so
    /// armour, helmet and tool must be set afterwards.
    /// </summary>
    private Character InstantiateLandingPartyMember(NetPlayer ownerPlayer, CrewMember member, bool isLeader, Vector3 spawnPos, Room startRoom)
    {
        Vector3 position = spawnPos + new Vector3(Random.Range(-0.45f, 0.45f), 0f, 0);

        GameObject newMemberInstance = (GameObject)Instantiate(characterPrefab, position, Quaternion.identity);
        Character newMember = newMemberInstance.GetComponent<Character>();

        // Assigns a network identification to the newly created object, which will then be synced between host and clients.
        SyncManager.instance.AddSyncObject(newMember, SyncManager.InvalidNetworkID);

        newMember.InitializeFromCrewMember(member);

        newMember.SetAsPC();
        MonoSingleton<LandingPartyHandler>.instance.AddMember(newMember, ownerPlayer);

        // landingParty.AddMember automatically clears armor/tool/helmet, re-add them again
        newMember.SetArmor((member.armor == null) ? InventoryArmorItem.empty : member.armor);
        newMember.SetHelmet(member.helmet ?? InventoryHelmetItem.empty);
        newMember.SetTool(member.tool ?? InventoryToolItem.empty);

        int weaponCount = 0;

        Weapon currentWeapon = null;

        Weapon currentSecondaryWeapon = null;

        if(member.weapon != InventoryWeaponItem.empty)
        {
            currentWeapon = newMember.AddWeapon(member.weapon);
            weaponCount++;
        }
        
        if(member.secondaryWeapon != InventoryWeaponItem.empty)
        {
            currentSecondaryWeapon = newMember.AddWeapon(member.secondaryWeapon);
            weaponCount++;
        }

        // With no weapon, a fists weapon is built from the template. If the template is missing,
        // AddWeapon gets null.
        if(weaponCount == 0)
        {
            // add default weapon
            InventoryWeaponItem fists = null;
            Loot fistTemplate = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate("Fist Melee Attack");
            if(fistTemplate != null)
            {
                fists = new InventoryWeaponItem("Fists", (WeaponItem)fistTemplate, newMember.stats.level);
                fists.CalculateActualStats();
            }

            currentWeapon = newMember.AddWeapon(fists);
            newMember.SetCurrentWeapon(currentWeapon);
        }
        else if (weaponCount == 1)
        {
            // When only the secondary slot was filled, that weapon becomes the current one.
            newMember.SetCurrentWeapon(currentWeapon == null ? currentSecondaryWeapon : currentWeapon);
        }
        else if (weaponCount == 2)
        {
            newMember.SetCurrentSecondaryWeapon(currentSecondaryWeapon);
            newMember.SetCurrentWeapon(currentWeapon);
        }

        // we want to force AI check right after we create a member so raycast has a correct height
        // we know terrain edges now, set random height in those edges
        newMember.defaultFloorOffset = Random.Range(0.1f, startRoom.floorBoundaries.height - 0.13f);

        // checks if there's any floor at character's feet
        newMember.transform.position = new Vector3(newMember.transform.position.x, newMember.transform.position.y + newMember.floorOffset, newMember.transform.position.z);

        EntityAITask task = null;

        if(newMember.hasJetpack)
        {
            task = new HackerAITask_FlyInFormation(newMember.ai);
        }
        else
        {
            task = new GameEntityAITask_StayInFormation(newMember.ai, 0f, 0.075f);
        }

        newMember.ai.AddTask(task, 9, false);

        newMember.SetAIProfile();
        newMember.ai.SetState(EntityAI.State.idle);
        newMember.InstantiateAbilities();

        MonoSingleton<LandingPartyGrid>.instance.AddCharacter(newMember);

        if(((GameMap)startRoom.parentMap).mapTarget.mapType != MapType.mainShip)
        {
            // Transport effect, if we're departing from other place than the main ship
            Instantiate(MonoSingleton<EffectContainer>.instance.transportINPrefab, newMember.transform.position, Quaternion.identity);

            newMember.tintEntity.ApplyTintOverTime(new Color(0f, 0f, 1f, 0f), 1.4f, true);

            // Arrivals from anywhere but the main ship stay incapacitated until the transport
            // coroutine frees them.
            newMember.SetState(Entity.State.incapacitated, true);
            newMember.StartCoroutine(newMember.FreeFromTransportationIncapacitation());
        }

        return newMember;
    }

    private Character InstantiateShipCrewMember(CrewMember member)
    {
        #region Rooms and positions
        // A random room, and a random x inside its walls. The floor offset is the height above the
        // floor at that x.
        Room startRoom = MonoSingleton<IMap>.instance.rooms[Random.Range(0, MonoSingleton<IMap>.instance.rooms.Count)]; // startingRoom
        float xValue = startRoom.boundaries.x + Random.Range(startRoom.thicknessOfWalls, startRoom.boundaries.width - 2f * startRoom.thicknessOfWalls);
        float heightValue = startRoom.FloorHeight(xValue, startRoom.boundaries.y) + Random.Range(0.1f, startRoom.floorBoundaries.height - 0.13f);
        Vector3 position = new Vector3(xValue, heightValue, characterPrefab.transform.position.z);
        #endregion

        GameObject newMemberInstance = (GameObject)Instantiate(characterPrefab, position, Quaternion.identity);
        Character newMember = newMemberInstance.GetComponent<Character>();

        // Assigns a network identification to the newly created object, which will then be synced between host and clients.
        SyncManager.instance.AddSyncObject(newMember, SyncManager.InvalidNetworkID);

        newMember.InitializeFromCrewMember(member);

        // landingParty.AddMember automatically clears armor/tool/helmet, re-add them again
        newMember.SetArmor(member.armor ?? InventoryArmorItem.empty);
        newMember.SetHelmet(member.helmet ?? InventoryHelmetItem.empty);
        // Aboard ship the tool is always empty, and AddWeapon gets null.
        newMember.SetTool(InventoryToolItem.empty);

        Weapon currentWeapon = newMember.AddWeapon(null);
        newMember.SetCurrentWeapon(currentWeapon);

        newMember.defaultFloorOffset = heightValue - startRoom.FloorHeight(xValue, heightValue);
        newMember.floorOffset = newMember.defaultFloorOffset;

        newMember.IntantiateShipAbilities();

        EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile("character_onboard_ship", TechTree.GetPlayerTechTree(member.owner));
        newMember.ai.SetProfile(profile);
        newMember.ai.SetState(EntityAI.State.idle);

        return newMember;
    }
}
