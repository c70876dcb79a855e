/*
 * Manages one player's landing party: its members, the current selection and leader, its formation
 * group, its combat state, and the commands (move, target, hold, stop) sent to the selected
 * members. SelectMembers builds the selection and stores it as a pending list. Each command then
 * calls MoveSelectedMembersToGroup first, which turns that pending list into a fresh
 * FormationGroup before any tasks are given out. A client only sends its commands to the server
 * through ClientSend.EntitySync, while a host or single-player game adds the AI tasks directly.
 * OnCharacterCombatStateChange recalculates the party's combat flag from its members, and that
 * flag then changes how later move commands handle the members who are not the leader.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandingParty
{
    /// <summary>
    /// Raised only when the party-wide combat flag actually flips, with the new value.
    /// </summary>
    public delegate void OnCombatStateChangeCB(bool inCombat);
    public event OnCombatStateChangeCB OnCombatStateChange;

    // VARIABLES ///////////////////////////////////////////////////////////////
    private byte partyIndex;

    /// <summary>
    /// A null owner is treated as local by ownedByLocal, so a party without a NetPlayer behaves as
    /// single-player.
    /// </summary>
    private NetPlayer partyOwner;

    // members
    private List<Character> partyMembers;
    /// <summary>
    /// Selected members with the leader, if selected, at index 0; dead characters are never added
    /// by SelectMembers.
    /// </summary>
    private List<Character> selectedMembers;
    public int tabSelectedCharactersIndex = 0;
    /// <summary>
    /// Filled in the same order as selectedMembers by SelectMembers;
    /// GetNext/GetPreviousSelectedCharacter only check whether it is empty.
    /// </summary>
    public List<Character> tabSelectedCharacters = new List<Character>();
    /// <summary>
    /// Set by the first AddMember call or by SetLeader; it stays null for an empty party.
    /// </summary>
    private Character partyLeader;
    private FormationGroup partyFormation;
    /// <summary>
    /// Pending selection that the next command turns into a new formation group; null once
    /// MoveSelectedMembersToGroup has used it.
    /// </summary>
    private List<Character> membersToBeSelected;

    // status
    private bool stoppedMovement;
    private bool isInCombat;

    ///////////////////////////////////// INIT /
    public LandingParty(NetPlayer player, byte groupIndex)
    {
        this.partyOwner = player;
        this.partyIndex = groupIndex;
        this.partyMembers = new List<Character>();
        this.selectedMembers = new List<Character>();
        this.partyLeader = null;
        this.partyFormation = new FormationGroup(groupIndex);
        this.partyFormation.player = player;
    }

    // PROPS ///////////////////////////////////////////////////////////////////
    public byte index { get { return partyIndex; } }

    public NetPlayer owner { get { return partyOwner; } }
    /// <summary>
    /// True for parties with no owner as well as for parties owned by the local player.
    /// </summary>
    public bool ownedByLocal { get { return partyOwner == null || partyOwner.local; } }

    public List<Character> members { get { return partyMembers; } }
    public List<Character> selected { get { return selectedMembers; } }
    public int SelectedMembersCount { get { return selected.Count; } }

    public Character leader { get { return partyLeader; } }
    public FormationGroup formation { get { return partyFormation; } }

    public bool stopMovement { get { return stoppedMovement; } }
    public bool inCombat { get { return isInCombat; } }

    // GET AND SET //////////////////////////////////////////////////////////////
    public bool IsSelected(Character character)
    {
        foreach (Character selChar in selectedMembers)
            if (selChar == character)
                return true;

        return false;
    }

    /// <summary>
    /// Besides storing the index, this passes it to the formation and has the grid lay out the
    /// members again with Formation.none.
    /// </summary>
    public void SetPartyIndex(byte groupIndex)
    {
        partyIndex = groupIndex;
        partyFormation.SetGroupIndex(partyIndex);

        LandingPartyGrid.instance.SetGridFormation(partyMembers, partyFormation, Formation.none);
    }

    public void AddMember(Character character)
    {
        // The first member added becomes leader; later additions never replace it.
        if (partyLeader == null)
            partyLeader = character;

        partyMembers.Add(character);
    }

    public bool HasMember(CrewMember member)
    {
        // Matches by crew member id rather than by Character reference, so a different Character
        // object for the same crew member still counts.
        return partyMembers.Find(x => x.crewMember.id == member.id) != null;
    }

    /// <summary>
    /// Returns true for an empty party, because the loop never finds a living member.
    /// </summary>
    public bool IsEveryoneDead()
    {
        foreach (Character character in partyMembers)
            if (!character.dead)
                return false;

        return true;
    }

    public int GetNumberOfAliveMembers()
    {
        int result = 0;

        foreach (Character character in partyMembers)
            if (!character.dead)
                result++;

        return result;
    }

    // COMMAND
    public void SelectAll()
    {
        SelectMembers(members, false);
    }

    public void SelectMembers(Character character, bool changeCameraTarget)
    {
        List<Character> list = new List<Character>();
        list.Add(character);
        SelectMembers(list, changeCameraTarget);
    }


    /// <summary>
    /// A null or empty list is ignored, so the previous selection stays unchanged.
    /// </summary>
    public void SelectMembers(List<Character> characters, bool changeCameraTarget = true)
    {
        if (characters == null || characters.Count == 0)
            return;

        // unselect previously selected characters
        foreach (Character character in selectedMembers)
        {
            // Every previously selected member is un-highlighted and flagged unselected before the
            // lists are cleared, so no outline or selected flag is left behind.
            if (character.HealthBar != null)
                character.HealthBar.SetSelected(false);

            character.ToggleOutline(false);
            character.selected = false;
        }

        selectedMembers.Clear();
        tabSelectedCharacters.Clear();
        tabSelectedCharactersIndex = 0;
        bool leaderIsInTheList = false;

        Character lastSelectedCharacter = CombatUI.instance.selectedCharacter;

        // client: always use order made by server
        //         (must always pick the required character, even if they are not owned by this client)
        List<Character> charactersInOrder;
        // A remote owner means this side is replaying a selection the server already ordered, so
        // the given list is used as it stands, even for characters this client does not own.
        if (owner != null && !owner.local)
        {
            charactersInOrder = characters;
        }
        // host, local: pick all required characters
        else
        {
            // search all characters in party, since character.party.member is not sorted like shown on screen!
            charactersInOrder = LandingPartyGrid.instance.GetCharactersInOrder(false);

            // only keep the characters that we need
            for (int i = charactersInOrder.Count - 1; i >= 0; --i)
            {
                // Walks backwards so RemoveAt does not shift the indices still to be checked; the
                // result keeps the on-screen grid order but only the requested characters. For
                // example, grid A,B,C,D and request D,B gives B,D.
                if (!characters.Contains(charactersInOrder[i]))
                    charactersInOrder.RemoveAt(i);
            }
        }

        foreach (Character character in charactersInOrder)
        {
            // Dead characters are skipped, so a request made only of dead members clears the
            // selection and leaves it empty.
            if (character.dead)
                continue;

            if (character.IsOwnedByLocalPlayer())
                character.HealthBar.SetSelected(true);

            // The leader is held back here and inserted at index 0 afterwards, so both lists
            // always start with the leader when the leader is selected.
            if (leader != character)
            {
                selectedMembers.Add(character);
                tabSelectedCharacters.Add(character);
            }
            else
            {
                leaderIsInTheList = true;
            }
        }

        if (leaderIsInTheList)
        {
            selectedMembers.Insert(0, leader);
            tabSelectedCharacters.Insert(0, leader);
        }

        // visuals: highlight the newly selected members
        foreach (Character character in selectedMembers)
        {
            if (character.IsOwnedByLocalPlayer())
            {
                character.ToggleOutline(true);
                character.SetOutlineValues(GameEntity.OutlineValuesType.Selected);
            }

            character.selected = true;
        }

        // remember the new selection in case we issued a new command this frame
        membersToBeSelected = selectedMembers;

        // update the leader based on the new selection
        if (ownedByLocal)
        {
            // The grid order is saved first so that the sort by crewMember.order below reflects
            // the order currently shown on screen.
            LandingPartyGrid.instance.SaveLandingPartyOrderToCrewManager();

            partyMembers.Sort(delegate(Character x, Character y)
            {
                return x.crewMember.order.CompareTo(y.crewMember.order);
            });

            // The UI keeps its current character if it was part of this request (even if it is
            // dead); otherwise it moves to the new first selected member, which is the leader when
            // the leader was selected. With an empty selection the old UI character is passed
            // again.
            if (charactersInOrder.Contains(lastSelectedCharacter) || selectedMembers.Count == 0)
                CombatUI.instance.SelectCrewMember(lastSelectedCharacter, false);
            else
                CombatUI.instance.SelectCrewMember(selectedMembers[0], false);

            // tell the server to update our selection
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                ClientSend.EntitySync.SelectCharacters(charactersInOrder, changeCameraTarget);
        }
    }

    // if characters are not selected because a previous move command has not been forwarded bu the server,
    // this function will select members for executing that move command
    public void MoveSelectedMembersToGroup()
    {
        // Does nothing unless a selection is pending, so calling it several times per frame only
        // rebuilds the group once.
        if (membersToBeSelected == null)
            return;

        // remove members from current formation.group
        RemoveReferencesToSelectedMembers();

        // create a new formation.group for selected members
        FormationGroup newGroup = new FormationGroup(partyIndex);
        // The new group copies the old group's formation and tightness, so splitting off a
        // selection does not change the formation type.
        newGroup.player = partyOwner;
        newGroup.SetFormation(partyFormation.formation, partyFormation.tightness);
        partyFormation = newGroup;

        foreach (Character character in membersToBeSelected)
        {
            // remove all previous control tasks
            character.RemoveAllControlTasks();

            // insert into formation
            partyFormation.AddMember(character);
        }

        partyFormation.Update();

        // Clearing the pending list marks the selection as used; only the next SelectMembers or
        // SetLeader refills it.
        membersToBeSelected = null;
    }

    /// <summary>
    /// Any party member whose formation follows one of the members being moved loses that
    /// formation, so nobody keeps following a character that has left their group.
    /// </summary>
    private void RemoveReferencesToSelectedMembers()
    {
        foreach (Character character1 in membersToBeSelected)
        {
            // clear formation stuff
            foreach (Character character2 in partyMembers)
            {
                if (character2.formation.target == character1)
                    character2.formation.SetFormation(null, 0f, 0f);
            }
        }
    }

    /// <summary>
    /// First searches the list from GetCharactersInOrder(true), then falls back to
    /// GetCharactersInOrder(false), and returns null when every member is dead or incapacitated.
    /// </summary>
    public Character GetFirstCharacterInLine()
    {
        List<Character> charactersInOrder = LandingPartyGrid.instance.GetCharactersInOrder(true);

        foreach (Character character in charactersInOrder)
        {
            if (!character.dead && !character.incapacitated)
            {
                return character;
            }
        }

        charactersInOrder = LandingPartyGrid.instance.GetCharactersInOrder(false);

        foreach (Character character in charactersInOrder)
        {
            if (!character.dead && !character.incapacitated)
            {
                return character;
            }
        }

        return null;
    }

    /// <summary>
    /// The index is found by scanning the ordered list for the UI's current character and then
    /// moving one past it, wrapping to 0. With four characters and the current one at index 3, the
    /// index becomes 4 and wraps to 0. If the current character is not in the list, the scan ends
    /// at Count and the index also wraps to 0.
    /// </summary>
    public Character GetNextSelectedCharacter()
    {
        if (tabSelectedCharacters.Count == 0)
            return null;

        tabSelectedCharactersIndex = 0;
        List<Character> charactersInOrder = LandingPartyGrid.instance.GetCharactersInOrder(true);

        foreach (Character character in charactersInOrder)
        {
            if (CombatUI.instance.selectedCharacter == character)
                break;

            tabSelectedCharactersIndex++;
        }

        tabSelectedCharactersIndex++;

        if (tabSelectedCharactersIndex >= charactersInOrder.Count)
            tabSelectedCharactersIndex = 0;

        return charactersInOrder[tabSelectedCharactersIndex];
    }

    /// <summary>
    /// Mirror of GetNextSelectedCharacter: moving back from index 0 gives -1, which wraps to the
    /// last entry. If the current character is not found, the index starts at Count and lands on
    /// the last entry.
    /// </summary>
    public Character GetPreviousSelectedCharacter()
    {
        if (tabSelectedCharacters.Count == 0)
            return null;

        tabSelectedCharactersIndex = 0;
        List<Character> charactersInOrder = LandingPartyGrid.instance.GetCharactersInOrder(true);

        foreach (Character character in charactersInOrder)
        {
            if (CombatUI.instance.selectedCharacter == character)
                break;

            tabSelectedCharactersIndex++;
        }

        tabSelectedCharactersIndex--;

        if (tabSelectedCharactersIndex < 0)
            tabSelectedCharactersIndex = charactersInOrder.Count - 1;

        return charactersInOrder[tabSelectedCharactersIndex];
    }

    /// <summary>
    /// Prefers the pending selection's first entry, which is the leader when the leader was
    /// selected, and falls back to the formation's leader once the pending selection has been used.
    /// </summary>
    public Character GetControlledCharacter()
    {
        return (membersToBeSelected != null && membersToBeSelected.Count > 0)
            ? membersToBeSelected[0]
            : formation.leader as Character;
    }

    /// <summary>
    /// The character is removed and re-inserted at index 0 of the selection whether or not it was
    /// there before, and the selection is marked pending again so the next command rebuilds the
    /// group around the new leader.
    /// </summary>
    public void SetLeader(Character character)
    {
        partyLeader = character;

        if (tabSelectedCharacters.Count > 0)
        {
            // selected characters are always transmitted with 0 being the leader in this implementation
            // make sure we keep these consistent
            this.selected.Remove(character);
            this.selected.Insert(0, character);

            membersToBeSelected = this.selected;
        }

        // Only clients send the change; on a host the local state set above is the authoritative
        // one.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            ClientSend.EntitySync.SetLeader(character);
    }

    /// <summary>
    /// The pending selection must become a formation group first, so the target is set on the group
    /// that the selected members actually belong to.
    /// </summary>
    public void SetTarget(Entity entity)
    {
        // first formation group has to be instantiated in case the party has issued an order in the last frame
        MoveSelectedMembersToGroup();

        // target killed or interiorized while chasing enemy objects?
        if (partyFormation.destroyable != null)
            SetTargetObject(null);

        // set target
        partyFormation.target = entity;

        // apply for each member
        foreach (Character character in selectedMembers)
        {
            if (character.dead)
                continue;

            // stop control task because target has been overwritten - also, stop sneaking,  peace has been broken
            character.RemoveAllControlTasks();
            character.stopAllTasks = false;

            // A new entity is added to the threat list and aggroed. An entity already known is
            // only aggroed again when automatic target acquiring is off, because otherwise the
            // threat system picks targets itself.
            if (!character.threat.IsThreatening(entity))
            {
                character.threat.AddEntity(entity);
                character.threat.AggroUs(entity);
            }
            else if (!Threat.automaticCharacterTargetAcquiring)
            {
                character.threat.AggroUs(entity);
            }

            // Clears any attack-my-target entity and any targeted destroyable, so an explicit
            // entity target replaces both.
            character.SetAttackMyTarget(null);
            character.SetTargetedDestroyable(null);
            character.threat.UpdateThreatEntity();

            if (entity != null)
                character.SetTargetMarker(null);

            character.AddTargetedEntity((GameEntity) entity);
        }
    }

    /// <summary>
    /// Clears group targets for all party members, not only the selected ones, but leaves the
    /// target of a single-member group whose character is not targetable.
    /// </summary>
    public void ResetTarget()
    {
        foreach (Character character in partyMembers)
        {
            if (character.formation.group != null && character.formation.group.target != null)
            {
                if (character.formation.group.members.Count == 1 && !character.targetable)
                    continue;

                character.formation.group.target = null;
            }
        }
    }

    private void ForgetTarget()
    {
        GameEntity toBeForgotten = partyFormation.target as GameEntity;
        bool pArtyShouldForgetTarget = ShouldForgetTarget(toBeForgotten);

        // When the party is in combat the formation target is cleared even if ShouldForgetTarget
        // is false. Members then only drop a target that passes ShouldForgetTarget, because the
        // per-character overload ignores null.
        if (pArtyShouldForgetTarget || isInCombat)
        {
            partyFormation.target = null;

            foreach (var gameEntity in selectedMembers)
            {
                ForgetTarget(gameEntity, toBeForgotten);

                // Besides the group target, each selected member's own target is also dropped when
                // it qualifies on its own, so an individually chosen target does not survive a new
                // command.
                GameEntity characterTarget = (GameEntity) gameEntity.target;
                if (characterTarget != null && characterTarget != toBeForgotten && ShouldForgetTarget(characterTarget))
                {
                    ForgetTarget(gameEntity, characterTarget);
                }
            }
        }
    }

    /// <summary>
    /// True only for a non-null target when automatic acquiring is off, or when the target is dead,
    /// holding position, a critter or a dummy.
    /// </summary>
    private bool ShouldForgetTarget(GameEntity toBeForgotten)
    {
        return toBeForgotten != null
               && (!Threat.automaticCharacterTargetAcquiring || toBeForgotten.dead ||
                   toBeForgotten.HoldingPosition() || toBeForgotten.isCritter ||
                   toBeForgotten.IsType(GameEntityType.dummy));
    }

    private void ForgetTarget(Character character, GameEntity toBeForgotten)
    {
        if (toBeForgotten == null)
            return;

        character.SetOverrideTargetEntity(null);       // forget manually set overrideTarget
        // Aggro is always dropped, but the entity is removed from the threat list entirely only
        // for critters and dummies, or when automatic acquiring is off; otherwise it remains known
        // to the threat system.
        character.threat.DropAggroOn(toBeForgotten);   // always override enemy aggro for this character
        character.threat.UpdateThreatEntity();

        if (toBeForgotten.isCritter || toBeForgotten.IsType(GameEntityType.dummy) ||
            !Threat.automaticCharacterTargetAcquiring)
        {
            character.threat.RemoveEntity(toBeForgotten); // remove whole critter
        }
    }

    /// <summary>
    /// Null or dead entities are ignored. Unlike SetTarget, this applies to every living party
    /// member, selected or not.
    /// </summary>
    public void SetGlobalTarget(Entity entity)
    {
        if (entity == null || entity.dead)
            return;

        // all members are set to 'attack-my-target' mode - meaning that when a character attacks the target,
        // everyone else will switch to that target
        foreach (Character character in partyMembers)
        {
            if (character.dead)
                continue;

            character.SetAttackMyTarget(entity);
        }
    }

    public void SetTargetObject(DestroyableObject destroyable)
    {
        partyFormation.destroyable = destroyable;

        foreach (Character character in selectedMembers)
        {
            if (character.dead)
                continue;

            character.SetTargetedDestroyable(destroyable);

            if (destroyable != null)
                character.SetTargetMarker(null);
        }
    }

    private void InstantiateTargetMarkers(Vector3 targetPosition, bool targetIsAnObject)
    {
        // zones cannot use target markers!
        Room room = MonoSingleton<IMap>.instance.GetRoom(targetPosition);
        // Positions outside any room get no markers at all.
        if (room == null)
            return;

        // One marker is created per formation member, with flags telling it whether the group has
        // more than one member, whether the target is an object, and whether the room is an
        // elevator.
        foreach (FormationEntity formationEntity in partyFormation.members)
        {
            CharacterTargetMarker.Create(formationEntity.entity,
                room, targetPosition,
                partyFormation.members.Count > 1,
                targetIsAnObject,
                room.IsElevator());
        }
    }

    public void MoveToPosition(Vector3 position)
    {
        bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
        // Order matters here: the pending selection is turned into a group, old targets are
        // dropped, and platform riders are sent off before the formation leader is read.
        MoveSelectedMembersToGroup();
        ForgetTarget();
        MoveFromPlatformIfNecessary();

        Character leader = (Character) partyFormation.leader;
        // Without a formation leader (for example when no selection was ever turned into a group)
        // the command stops after the preparation steps.
        if (leader == null)
            return;

        // target killed or interiorized while chasing enemy objects?
        if (partyFormation.destroyable != null)
            SetTargetObject(null);

        // apply tasks
        foreach (Character character in selectedMembers)
        {
            if (character.dead)
                continue;

            character.RemoveAllControlTasks();
            character.stopAllTasks = false;

            character.SetState(GameEntity.State.holdPosition, false);

            // stay close to leader while moving in combat,
            // otherwise about 1/3rd of the squad won't join combat
            if (isInCombat && character != leader)
            {
                if (character.hasJetpack)
                    character.ai.AddTask(new HackerAITask_FlyInCombatFormation(character.ai, position), EntityAITasks.Priority.control, true);
                else
                    character.ai.AddTask(new GameEntityAITask_CombatFormation(character.ai, position), EntityAITasks.Priority.control, true);
            }
        }

        // send move command
        if (isClient)
        {
            ClientSend.EntitySync.MoveToPosition(position);
        }
        else
        {
            if (leader.hasJetpack)
                leader.ai.AddTask(new HackerAITask_FlyToPosition(leader.ai, position, isInCombat), EntityAITasks.Priority.control, true);
            else
                leader.ai.AddTask(new CharacterAITask_MoveToPosition(leader.ai, position, isInCombat, 0f, 0f), EntityAITasks.Priority.control, true);
        }

        // update formation group
        partyFormation.SetMovementDirection(position);

        // create target markers
        if (ownedByLocal)
        {
            InstantiateTargetMarkers(position, false);
        }
    }

    public void MoveToPlatform(ElevatorShaft elevator, Vector3 position)
    {
        // No elevator, a full-size platform, or a position not on the platform all fall back to a
        // plain MoveToPosition.
        if (elevator == null || elevator.fullSizePlatform || !elevator.IsOnPlatform(position))
        {
            MoveToPosition(position);
            return;
        }

        bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
        MoveSelectedMembersToGroup();
        ForgetTarget();

        Character leader = (Character) partyFormation.leader;
        if (leader == null)
            return;

        // target killed or interiorized while chasing enemy objects?
        if (partyFormation.destroyable != null)
            SetTargetObject(null);

        // apply tasks
        int leaderFloor = elevator.GetFloor(leader.transform.position.y, true);

        foreach (Character character in selectedMembers)
        {
            if (character.dead)
                continue;

            character.RemoveAllControlTasks();
            character.stopAllTasks = false;

            character.SetState(GameEntity.State.holdPosition, false);

            // stay close to leader while moving in combat,
            // otherwise about 1/3rd of the squad won't join combat
            if (isInCombat && character != leader)
            {
                // only stay close to leader if on the same floor
                if (elevator.GetFloor(character.transform.position.y, true) == leaderFloor)
                {
                    if (character.hasJetpack)
                        character.ai.AddTask(new HackerAITask_FlyInCombatFormation(character.ai, position), EntityAITasks.Priority.control, true);
                    else
                        character.ai.AddTask(new GameEntityAITask_CombatFormation(character.ai, position), EntityAITasks.Priority.control, true);
                }
            }
        }

        // send move command
        if (isClient)
        {
            ClientSend.EntitySync.MoveToPlatform(position);
        }
        else
        {
            // Unlike the other move commands, every living selected member on the leader's floor
            // gets its own platform task, not just the leader.
            foreach (Character character in selectedMembers)
            {
                // entity cannot get off elevator unless its on the same floor!
                if (!character.dead && elevator.GetFloor(character.transform.position.y, true) == leaderFloor)
                {
                    character.ai.AddTask(new CharacterAITask_MoveToPlatform(character.ai, elevator, position), EntityAITasks.Priority.control, true);
                }
            }
        }

        // update formation group
        partyFormation.SetMovementDirection(position);
    }

    /// <summary>
    /// Same steps as MoveToPosition, but aimed at the NPC's current position, and the non-jetpack
    /// leader task gets 0.35f for the two values that MoveToPosition passes as 0f.
    /// </summary>
    public void MoveToNPC(GameEntity npc)
    {
        MoveSelectedMembersToGroup();
        ForgetTarget();
        MoveFromPlatformIfNecessary();

        Character leader = (Character) partyFormation.leader;
        if (leader == null)
            return;

        // target killed or interiorized while chasing enemy objects?
        if (partyFormation.destroyable != null)
            SetTargetObject(null);

        // apply tasks
        foreach (Character character in selectedMembers)
        {
            if (character.dead)
                continue;

            character.RemoveAllControlTasks();
            character.stopAllTasks = false;

            character.SetState(GameEntity.State.holdPosition, false);

            // stay close to leader while moving in combat,
            // otherwise about 1/3rd of the squad won't join combat
            if (isInCombat && character != leader)
            {
                if (character.hasJetpack)
                    character.ai.AddTask(new HackerAITask_FlyInCombatFormation(character.ai, npc.transform.position), EntityAITasks.Priority.control, true);
                else
                    character.ai.AddTask(new GameEntityAITask_CombatFormation(character.ai, npc.transform.position), EntityAITasks.Priority.control, true);
            }
        }

        // send move command
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.MoveToNPC(npc);
        }
        else
        {
            if (leader.hasJetpack)
                leader.ai.AddTask(new HackerAITask_FlyToNPC(leader.ai, npc, isInCombat), EntityAITasks.Priority.control, true);
            else
                leader.ai.AddTask(new CharacterAITask_MoveToNPC(leader.ai, npc, isInCombat, 0.35f, 0.35f), EntityAITasks.Priority.control, true);
        }

        // update formation group
        partyFormation.SetMovementDirection(npc.transform.position);

        // create target markers
        if (ownedByLocal)
        {
            InstantiateTargetMarkers(npc.transform.position, true);
        }
    }

    public void MoveToControl(RoomControl control)
    {
        MoveSelectedMembersToGroup();
        ForgetTarget();

        // playing pacman?
        ElevatorButton elevatorButton = control.GetComponent<ElevatorButton>();
        // A button that controls a special platform changes the command: members stay on their
        // platform and are first sent onto that elevator's platform.
        bool controlsSpecialPlatform = elevatorButton != null && elevatorButton.ControlsSpecialPlatform();

        // not if controlling special elevator
        if (!controlsSpecialPlatform)
            MoveFromPlatformIfNecessary();

        ElevatorShaft elevator = null;
        if (controlsSpecialPlatform)
            elevator = elevatorButton.elevator;

        Character leader = (Character) partyFormation.leader;
        if (leader == null)
            return;

        // target killed or interiorized while chasing enemy objects?
        if (partyFormation.destroyable != null)
            SetTargetObject(null);

        // apply tasks
        int leaderFloor = elevator != null ? elevator.GetFloor(leader.transform.position.y, true) : 0;

        foreach (Character character in selectedMembers)
        {
            if (character.dead)
                continue;

            character.RemoveAllControlTasks();
            character.stopAllTasks = false;

            character.SetState(GameEntity.State.holdPosition, false);

            // playing pac-man? first move to to the platform (wait for entire squad there)
            if (controlsSpecialPlatform)
            {
                // Only members on the leader's floor get the platform task, at priority reaction +
                // 5 rather than control.
                if (elevator.GetFloor(character.transform.position.y, true) == leaderFloor)
                    character.ai.AddTask(new CharacterAITask_MoveToPlatform(character.ai, elevatorButton.elevator, elevatorButton.transform.position), EntityAITasks.Priority.reaction + 5, true);
            }

            // stay close to leader while moving in combat,
            // otherwise about 1/3rd of the squad won't join combat
            if (isInCombat && character != leader)
            {
                if (character.hasJetpack)
                    character.ai.AddTask(new HackerAITask_FlyInCombatFormation(character.ai, control.position), EntityAITasks.Priority.control, true);
                else
                    character.ai.AddTask(new GameEntityAITask_CombatFormation(character.ai, control.position), EntityAITasks.Priority.control, true);
            }
        }

        // send move command
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            ClientSend.EntitySync.MoveToControl(control);
        }
        else
        {
            if (leader.hasJetpack)
                leader.ai.AddTask(new HackerAITask_FlyToControl(leader.ai, control, inCombat), EntityAITasks.Priority.control, true);
            else
                leader.ai.AddTask(new CharacterAITask_MoveToControl(leader.ai, control, inCombat, 0f, 0f), EntityAITasks.Priority.control, true);
        }

        // update formation group
        partyFormation.SetMovementDirection(control.position);

        // create target markers
        if (ownedByLocal && !controlsSpecialPlatform)
        {
            InstantiateTargetMarkers(control.position, true);
        }
    }

    private void MoveFromPlatformIfNecessary()
    {
        // only host (multiplayer) or local (single player) can move to platform!
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        foreach (Character character in selectedMembers)
        {
            if (character.dead || !character.onPlatform)
                continue;

                // A member on a platform is only sent off it when standing on a special platform
                // area or when its specialPlatform is set; other platform riders are left alone.
                if (!character.currentRoom.IsOnSpecialPlatform(character.transform.position) &&
                    character.specialPlatform == null)
                    continue;

                character.ai.AddTask(new CharacterAITask_MoveFromPlatform(character.ai),
                    EntityAITasks.Priority.reaction + 5, true);
        }
    }

    public void StopMovement(bool stop)
    {
        // Repeating the current value does nothing, so no network request or state reset is sent
        // for it.
        if (stop == stoppedMovement)
            return;

        stoppedMovement = stop;

        // prevent situations where character stream from GameEntity.stoppedMovement is different from game logic
        MoveSelectedMembersToGroup();

        // update visuals
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // The null entity together with the flag is what the client sends for this request;
            // the host then applies the flag.
            ClientSend.EntitySync.RequestEntityMovementFlag(null, ClientSend.EntitySync.MovementFlag.stopMovement, stop);
        }
        else
        {
            // reset all
            foreach (Character character in members)
                character.SetState(GameEntity.State.stopMovement, false);

            // then stop ...
            if (stop)
            {
                // ... some
                foreach (Character character in selectedMembers)
                {
                    if (character.dead)
                        continue;

                    character.SetState(GameEntity.State.stopMovement, true);
                }
            }
        }
    }

    /// <summary>
    /// The party flag is recalculated from all members rather than taken from the parameter, so the
    /// party stays in combat while any living member is still fighting.
    /// </summary>
    public void OnCharacterCombatStateChange(Character character, bool combatStarted)
    {
        bool doesAnyCharacterCombat = false;

        // at least one member needs to be in combat, for the landing party to be considered "in combat"
        foreach (Character member in partyMembers)
        {
            if (member.dead || !member.inCombat)
                continue;

            doesAnyCharacterCombat = true;
            break;
        }

        // if the combat status of the character give in the parameters changes the
        // combat status of the party, we need to update the GUI and the camera
        if (isInCombat != doesAnyCharacterCombat)
        {
            isInCombat = doesAnyCharacterCombat;

            // sound
            if (combatStarted && ownedByLocal)
            {
                AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.combatStart);

                // if enabled, pause
                if (Singleton<SettingsManager>.instance.autoPause &&
                    !MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer &&
                    !MonoSingletonMultiScene<GameManager>.instance.paused)
                {
                    // pause, but not if it's just critters...
                    if (character.target == null || !character.target.isCritter)
                        MonoSingletonMultiScene<GameManager>.instance.SetPaused(true);
                }
            }

            if (OnCombatStateChange != null)
                OnCombatStateChange(isInCombat);
        }
    }

    /// <summary>
    /// Negative amounts are ignored, and XP is split equally among members who are neither dead nor
    /// incapacitated. For example, 90 XP with 3 eligible members gives each 30. With no eligible
    /// members the XP is dropped.
    /// </summary>
    public void GainXP(float amount)
    {
        if (amount < 0)
            return;

        List<Character> aliveMembers = members.FindAll(c => !c.dead && !c.incapacitated);

        if (aliveMembers.Count == 0)
            return;

        float share = amount / aliveMembers.Count;
        foreach (Character character in aliveMembers)
        {
            character.OnGainXP(share);
        }
    }

    /// <summary>
    /// True as soon as any selected, non-null member holds position.
    /// </summary>
    public bool SelectionHasHoldPosition
    {
        get
        {
            if (selected == null)
                return false;

            if (selected.Count == 0)
                return false;

            foreach (Character character in selected)
            {
                if (character != null && character.GetState(GameEntity.State.holdPosition))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// With a mixed selection, where one member is holding, the toggle releases everyone; hold is
    /// only applied to all when nobody was holding.
    /// </summary>
    public void ToggleHoldPositionForSelected()
    {
        if (SelectionHasHoldPosition)
        {
            SetHoldPositionForSelected(false);
        }
        else
        {
            SetHoldPositionForSelected(true);
        }
    }

    /// <summary>
    /// Dead members are skipped, so their hold-position state is left as it was.
    /// </summary>
    public void SetHoldPositionForSelected(bool value)
    {
        foreach (Character character in selected)
        {
            if (character.dead)
                continue;

            character.SetState(GameEntity.State.holdPosition, value);
        }
    }
}
