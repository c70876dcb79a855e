/*
 * Host-side handling of entity and landing-party commands sent by clients. Parse reads one
 * sub-type byte and routes the rest of the packet to a matching handler. Each handler reads its
 * fields in the order the client wrote them, looks up the named entities and scene singletons, and
 * checks that the sender owns the character before acting. Some handlers change the host's game
 * state directly. Others pass the request to HostSend.EntitySync so it can be sent on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HostRecv
{
	public static class EntitySync
	{
		/// <summary>
		/// Entry point for every entity-sync packet from one client; `player` is the sender and is
		/// used for all ownership and party lookups below.
		/// </summary>
		public static void Parse(NetPlayer player, NetPacket p)
		{
			EntitySyncPacket packetType = (EntitySyncPacket)p.ReadByte();
			NetworkManager netManager = MonoSingletonMultiScene<NetworkManager>.instance;
			// Everything is dropped while any player is in the ship builder, and the rest of the
			// packet is left unread. Sub-types with no matching case also fall through without any
			// effect.
			if (netManager.host.IsSomeoneInShipBuilder()) return;
			switch (packetType)
			{
				case EntitySyncPacket.worldSnapshotAck: WorldSnapshotAck(player, p); break;
				case EntitySyncPacket.removeStatusEffectByClicking: RemoveStatusEffectByClicking(player, p); break;
				case EntitySyncPacket.combatRevive: CombatRevive(player, p); break;
				case EntitySyncPacket.setToolTarget: SetToolTarget(player, p); break;
				case EntitySyncPacket.setToolTargetPosition: SetToolTargetPosition(player, p); break;
				case EntitySyncPacket.setToolMode: SetToolMode(player, p); break;
				case EntitySyncPacket.requestUseAbility: RequestUseAbility(player, p); break;
				case EntitySyncPacket.activateHacking: ActivateHacking(player, p); break;
				case EntitySyncPacket.activatePainSuppression: ActivatePainSuppression(player, p); break;
				case EntitySyncPacket.activateTractorBeam: ActivateTractorBeam(player, p); break;
				case EntitySyncPacket.activateEMP: ActivateEMP(player, p); break;
				case EntitySyncPacket.activateSmokeBomb: ActivateSmokeBomb(player, p); break;
				case EntitySyncPacket.activateTranquilizerDart: ActivateTranquilizerDart(player, p); break;
				case EntitySyncPacket.activateGrenadeDoorOpen: ActivateGrenadeDoorOpen(player, p); break;
				case EntitySyncPacket.activateAssaultFrameDoorOpen: ActivateAssaultFrameDoorOpen(player, p); break;
				case EntitySyncPacket.activateAssaultFrameEnemyCharge: ActivateAssaultFrameEnemyCharge(player, p); break;
				case EntitySyncPacket.activateOrbitalBeam: ActivateOrbitalBeam(player, p); break;
				case EntitySyncPacket.useConsumable: UseConsumable(player, p); break;
				case EntitySyncPacket.usePlaceableConsumable: UsePlaceableConsumable(player, p); break;
				case EntitySyncPacket.selectCharacters: SelectCharacters(player, p); break;
				case EntitySyncPacket.setLeader: SetLeader(player, p); break;
				case EntitySyncPacket.moveToPosition: MoveToPosition(player, p); break;
				case EntitySyncPacket.moveToControl: MoveToControl(player, p); break;
				case EntitySyncPacket.moveToNPC: MoveToNPC(player, p); break;
				case EntitySyncPacket.moveToPlatform: MoveToPlatform(player, p); break;
				case EntitySyncPacket.attackTarget: AttackTarget(player, p); break;
				case EntitySyncPacket.attackObject: AttackObject(player, p); break;
				case EntitySyncPacket.requestFormation: RequestFormation(player, p); break;
				case EntitySyncPacket.requestEntityMovementFlag: RequestEntityMovementFlag(player, p); break;
				case EntitySyncPacket.toggleSprint: ToggleSprint(player, p); break;
			}
		}

		/// <summary>
		/// Passes the client's acknowledged snapshot number to SyncManager when one exists; if not,
		/// the index is read and discarded.
		/// </summary>
		static void WorldSnapshotAck(NetPlayer player, NetPacket p)
		{
			uint snapshotIndex = p.ReadUInt();
			if(SyncManager.instance != null)
				SyncManager.instance.PlayerAcknowledgeSnapshot(player, snapshotIndex);
		}

		/// <summary>
		/// Aims a tool at an entity for its owner.
		/// </summary>
		static void SetToolTarget(NetPlayer player, NetPacket p)
		{
			GameEntity toolOwner = p.ReadEntity();
			GameEntity target = p.ReadEntity();
			Character ownerCharacter = toolOwner as Character;
			// The cast gives null when the tool owner is not a Character, so the ownership check
			// only applies to characters.
			if (ownerCharacter && !ownerCharacter.IsOwnedByPlayer(player)) return;
			if (toolOwner && target)
			{
				// When the tool is in manual use, clearing control tasks and resetting
				// stopAllTasks lets the new target take over from earlier orders; automatic tool
				// use keeps its tasks.
				if (!toolOwner.usingToolAutomatically)
				{
					toolOwner.RemoveAllControlTasks();
					toolOwner.stopAllTasks = false;
				}
				toolOwner.SetToolTarget(target);
			}
		}

		/// <summary>
		/// Removes a status effect when its owner clicks it off. The effect is looked up by its
		/// type byte and then removed through the handler for beneficial buffs.
		/// </summary>
		static void RemoveStatusEffectByClicking(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<IMap>.instance) return;
			Character character = p.ReadEntity() as Character;
			byte type = p.ReadByte();
			if (character && character.IsOwnedByPlayer(player))
			{
				StatusEffect statusEffect = character.actualStatics.FindStatusEffect(type);
				if(statusEffect != null) character.actualStatics.RemoveBeneficialBuffEffectByRightClickingIcon(statusEffect);
			}
		}

		/// <summary>
		/// Revives a character by placing a clone at a room and position, which only happens when
		/// the character has a button in the landing-party grid.
		/// </summary>
		static void CombatRevive(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<IMap>.instance) return;
			Character character = p.ReadEntity() as Character;
			ushort roomId = p.ReadUShort();
			Vector3 spawnPosition = p.ReadVector3();
			Room room = MonoSingleton<IMap>.instance.GetRoom(roomId);
			if (character && room && character.IsOwnedByPlayer(player))
			{
				UILandingPartyGridButton button = MonoSingleton<LandingPartyGrid>.instance.GetCharacterButton(character);
				if (button) character.CombatTeleportClone(room, spawnPosition, button);
			}
		}

		/// <summary>
		/// Same flow as SetToolTarget, but with a 2D map point instead of an entity and only while
		/// a map exists.
		/// </summary>
		static void SetToolTargetPosition(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<IMap>.instance) return;
			GameEntity toolOwner = p.ReadEntity();
			Vector2 target = p.ReadVector2();
			Character ownerCharacter = toolOwner as Character;
			if (ownerCharacter && !ownerCharacter.IsOwnedByPlayer(player)) return;
			if (toolOwner)
			{
				if (!toolOwner.usingToolAutomatically)
				{
					toolOwner.RemoveAllControlTasks();
					toolOwner.stopAllTasks = false;
				}
				toolOwner.SetToolTarget(target);
			}
		}

		/// <summary>
		/// A signed tool index selects the tool slot. The false argument passed to SetMode goes
		/// along with every request from this path.
		/// </summary>
		static void SetToolMode(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			sbyte toolIndex = p.ReadSByte();
			byte mode = p.ReadByte();
			if (owner && owner.IsOwnedByPlayer(player))
			{
				ToolUsageHandler tool = owner.GetToolUsage(toolIndex);
				if (tool != null) tool.SetMode(mode, false);
			}
		}

		/// <summary>
		/// The second entity is read only to move past it in the packet; the ability is looked up
		/// and used by its index on the first character.
		/// </summary>
		static void RequestUseAbility(NetPlayer player, NetPacket p)
		{
			Character ownerCharacter = p.ReadEntity() as Character;
			GameEntity ownerEntity = p.ReadEntity();
			byte abilityIndex = p.ReadByte();
			// This handler and several below check ownership through crewMember.owner rather than
			// IsOwnedByPlayer.
			if (ownerCharacter && ownerCharacter.crewMember.owner == player)
			{
				CharacterAbilityHandler ability = ownerCharacter.GetAbility(abilityIndex);
				if (ability != null) ownerCharacter.UseAbility(abilityIndex);
			}
		}

		/// <summary>
		/// The hackable target has its own packet format read by NetUtils. The ability is given the
		/// target before it is activated, so the two calls must stay in that order.
		/// </summary>
		static void ActivateHacking(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			IHackable hackable = NetUtils.ReadHackableFromPacket(p);
			if (owner && owner.crewMember.owner == player)
			{
				HackingAbility ability = owner.GetAbility<HackingAbility>();
				if (ability != null && hackable != null)
				{
					ability.SetHackable(hackable);
					ability.Activate(owner);
				}
			}
		}


		/// <summary>
		/// Each targeted ability below follows one pattern: check ownership, get the ability by
		/// type, set its target, then Activate with the owner.
		/// </summary>
		static void ActivatePainSuppression(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			Character targetCharacter = p.ReadEntity() as Character;
			if (owner && owner.crewMember.owner == player && targetCharacter)
			{
				PainSuppressionAbility ability = owner.GetAbility<PainSuppressionAbility>();
				if (ability != null)
				{
					ability.SetTargetCharacter(targetCharacter);
					ability.Activate(owner);
				}
			}
		}

		static void ActivateTractorBeam(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			GameEntity target = p.ReadEntity();
			if (owner && owner.crewMember.owner == player && target)
			{
				TractorBeamAbility ability = owner.GetAbility<TractorBeamAbility>();
				if (ability != null)
				{
					ability.SetTargetEntity(target);
					ability.Activate(owner);
				}
			}
		}

		/// <summary>
		/// EMP and smoke bomb take a 2D landing point rather than an entity target.
		/// </summary>
		static void ActivateEMP(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			Vector2 target = p.ReadVector2();
			if (owner && owner.IsOwnedByPlayer(player))
			{
				EmpAbility ability = owner.GetAbility<EmpAbility>();
				if (ability != null)
				{
					ability.SetGrenadeTarget(target);
					ability.Activate(owner);
				}
			}
		}

		static void ActivateSmokeBomb(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			Vector2 target = p.ReadVector2();
			if (owner && owner.IsOwnedByPlayer(player))
			{
				SmokeBombAbility ability = owner.GetAbility<SmokeBombAbility>();
				if (ability != null)
				{
					ability.SetGrenadeTarget(target);
					ability.Activate(owner);
				}
			}
		}

		static void ActivateTranquilizerDart(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			GameEntity target = p.ReadEntity();
			if (owner && owner.crewMember.owner == player && target)
			{
				TranquilizerDartAbility ability = owner.GetAbility<TranquilizerDartAbility>();
				if (ability != null)
				{
					ability.SetTargetEntity(target);
					ability.Activate(owner);
				}
			}
		}

		/// <summary>
		/// The door is read as an int id and looked up on the map. The grenade tool must exist and
		/// be off cooldown before the door-open action runs.
		/// </summary>
		static void ActivateGrenadeDoorOpen(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<IMap>.instance) return;
			Character owner = p.ReadEntity() as Character;
			Door door = MonoSingleton<IMap>.instance.GetDoor(p.ReadInt());
			if (owner && owner.crewMember.owner == player && door != null)
			{
				Grenades grenade = owner.GetToolUsage<Grenades>();
				if (grenade != null && !grenade.IsInCooldown()) grenade.ActivateGrenadeDoorOpen(owner, door);
			}
		}

		static void ActivateAssaultFrameDoorOpen(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<IMap>.instance) return;
			Character owner = p.ReadEntity() as Character;
			Door door = MonoSingleton<IMap>.instance.GetDoor(p.ReadInt());
			if (owner && owner.crewMember.owner == player && door != null)
			{
				AssaultFrame assaultFrame = owner.GetToolUsage<AssaultFrame>();
				if (assaultFrame != null && !assaultFrame.IsInCooldown()) assaultFrame.ActivateAssaultFrameDoorOpen(owner, door);
			}
		}

		/// <summary>
		/// Charges an enemy outside combat using the assault frame. It needs both a live target
		/// reference and the tool being off cooldown.
		/// </summary>
		static void ActivateAssaultFrameEnemyCharge(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<IMap>.instance) return;
			Character owner = p.ReadEntity() as Character;
			GameEntity target = p.ReadEntity();
			if (owner && owner.crewMember.owner == player && target)
			{
				AssaultFrame assaultFrame = owner.GetToolUsage<AssaultFrame>();
				if (assaultFrame != null && !assaultFrame.IsInCooldown())
					assaultFrame.ActivateAssaultFrameChargeOnEnemyOffCombat(owner, target);
			}
		}

		/// <summary>
		/// Unlike the door actions, this one does not need a map, only a LaserScope tool that is
		/// off cooldown.
		/// </summary>
		static void ActivateOrbitalBeam(NetPlayer player, NetPacket p)
		{
			Character owner = p.ReadEntity() as Character;
			Vector2 target = p.ReadVector2();
			if (owner && owner.crewMember.owner == player)
			{
				LaserScope laser = owner.GetToolUsage<LaserScope>();
				if (laser != null && !laser.IsInCooldown()) laser.ActivateOrbitalBeam(owner, target);
			}
		}

		/// <summary>
		/// Consumable use is not applied here; after the ownership check it is handed to
		/// HostSend.EntitySync.
		/// </summary>
		static void UseConsumable(NetPlayer player, NetPacket p)
		{
			Character character = p.ReadEntity() as Character;
			ConsumableType type = (ConsumableType)p.ReadByte();
			if (character && character.IsOwnedByPlayer(player))
			{
				HostSend.EntitySync.UseConsumable(player, character, type);
			}
		}

		static void UsePlaceableConsumable(NetPlayer player, NetPacket p)
		{
			Character character = p.ReadEntity() as Character;
			ConsumableType type = (ConsumableType)p.ReadByte();
			Vector2 target = p.ReadVector2();
			if (character && character.IsOwnedByPlayer(player))
			{
				HostSend.EntitySync.UsePlaceableConsumable(player, character, type, target);
			}
		}

		/// <summary>
		/// Packet layout: a count byte, a 'current' flag, and then that many entities. All entities
		/// are read even if some fail the ownership check, so only owned characters are added to
		/// the group. If none pass, nothing is selected.
		/// </summary>
		static void SelectCharacters(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance) return;
			byte count = p.ReadByte();
			bool current = p.ReadBool();
			// A count of zero ends the handler before the list and party lookup.
			if (count == 0) return;
			List<Character> group = new List<Character>();
			for (int i = 0; i < count; i++)
			{
				Character character = p.ReadEntity() as Character;
				if (character && character.IsOwnedByPlayer(player)) group.Add(character);
			}
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party != null && group.Count > 0) party.SelectMembers(group, current);
		}

		/// <summary>
		/// Makes the given character the leader of the sender's party.
		/// </summary>
		static void SetLeader(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance) return;
			Character character = p.ReadEntity() as Character;
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (character && party != null) party.SetLeader(character);
		}

		/// <summary>
		/// The 2D point becomes a Vector3 with z = 0.
		/// </summary>
		static void MoveToPosition(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance || !LandingPartyControlUI.instance) return;
			Vector3 position = p.ReadVector2();
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party == null) return;
			Vector3 target = position;
			Character leader = party.formation.leader as Character;
			// A leader with the lossOfDirection debuff makes the party go to a point mirrored
			// through Utils, not the clicked one. The order is only issued while landing-party
			// controls are active.
			if (leader && leader.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
				target = Utils.GetMirroredPositionFromEntity(leader, position);
			if (LandingPartyControlUI.instance.controlsActive) party.MoveToPosition(target);
		}

		/// <summary>
		/// The room id and a control index byte pick the room control to walk to.
		/// </summary>
		static void MoveToControl(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance || !MonoSingleton<IMap>.instance || !LandingPartyControlUI.instance) return;
			ushort roomId = p.ReadUShort();
			byte target = p.ReadByte();
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party == null) return;
			Room room = MonoSingleton<IMap>.instance.GetRoom(roomId);
			Character leader = party.formation.leader as Character;
			// When no leader is set, the selected members are first gathered into the group so a
			// leader exists. After that, the leader is read again.
			if (leader == null)
			{
				party.MoveSelectedMembersToGroup();
				leader = party.formation.leader as Character;
			}
			if (!leader || !room) return;
			RoomControl control = room.GetRoomControl(target);
			if (!control) return;
			if (LandingPartyControlUI.instance.controlsActive) party.MoveToControl(control);
		}

		/// <summary>
		/// Same leader recovery as MoveToControl, but the party walks toward an entity.
		/// </summary>
		static void MoveToNPC(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance || !LandingPartyControlUI.instance) return;
			GameEntity target = p.ReadEntity();
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party == null) return;
			Character leader = party.formation.leader as Character;
			if (leader == null)
			{
				party.MoveSelectedMembersToGroup();
				leader = party.formation.leader as Character;
			}
			if (!leader || !target) return;
			if (LandingPartyControlUI.instance.controlsActive) party.MoveToNPC(target);
		}

		/// <summary>
		/// The room at the point is cast to ElevatorShaft, so platform is null when the point is
		/// not in a shaft.
		/// </summary>
		static void MoveToPlatform(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance || !MonoSingleton<IMap>.instance || !LandingPartyControlUI.instance) return;
			Vector3 position = p.ReadVector2();
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party == null) return;
			Vector3 target = position;
			Character leader = party.formation.leader as Character;
			ElevatorShaft platform = MonoSingleton<IMap>.instance.GetRoom(target) as ElevatorShaft;
			// Under lossOfDirection the platform move is replaced by a plain move to the mirrored
			// point, and the handler returns early.
			if (leader && leader.actualStatics.HasDebuffOfType(StatusEffectType.lossOfDirection))
			{
				target = Utils.GetMirroredPositionFromEntity(leader, position);
				if (LandingPartyControlUI.instance.controlsActive) party.MoveToPosition(target);
				return;
			}
			if (LandingPartyControlUI.instance.controlsActive) party.MoveToPlatform(platform, target);
		}

		/// <summary>
		/// Dead targets and targets with canbeAttacked false are ignored.
		/// </summary>
		static void AttackTarget(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance) return;
			GameEntity target = p.ReadEntity();
			if (!target || target.dead) return;
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party != null && target.canbeAttacked) party.SetTarget(target);
		}

		/// <summary>
		/// The destroyable object is found by room id and then by its index within that room. If
		/// either lookup fails, the handler stops.
		/// </summary>
		static void AttackObject(NetPlayer player, NetPacket p)
		{
			if (!MonoSingleton<LandingPartyHandler>.instance || !MonoSingleton<IMap>.instance) return;
			ushort roomid = p.ReadUShort();
			byte index = p.ReadByte();
			Room room = MonoSingleton<IMap>.instance.GetRoom(roomid);
			if (!room) return;
			DestroyableObject target = room.GetDestroyableObject(index);
			if (!target) return;
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party != null) party.SetTargetObject(target);
		}

		/// <summary>
		/// The formation type and spread are read and forwarded without checks, except that nothing
		/// happens in map view mode.
		/// </summary>
		static void RequestFormation(NetPlayer player, NetPacket p)
		{
			if (!MonoSingletonMultiScene<GameManager>.instance || MonoSingletonMultiScene<GameManager>.instance.mapViewMode) return;
			byte formationType = p.ReadByte();
			float formationSpread = p.ReadFloat();
			HostSend.EntitySync.SetFormation(player, formationType, formationSpread);
		}

		/// <summary>
		/// Applies a movement flag to one entity, or to the whole party when the entity reference
		/// is null, and then passes the change on.
		/// </summary>
		static void RequestEntityMovementFlag(NetPlayer player, NetPacket p)
		{
			if (!MonoSingletonMultiScene<GameManager>.instance || !MonoSingleton<LandingPartyHandler>.instance ||
				MonoSingletonMultiScene<GameManager>.instance.mapViewMode) return;
			GameEntity entity = p.ReadEntity();
			byte movementFlag = p.ReadByte();
			bool value = p.ReadBool();
			ClientSend.EntitySync.MovementFlag flag = (ClientSend.EntitySync.MovementFlag)movementFlag;
			Character character = entity as Character;
			if (character && !character.IsOwnedByPlayer(player)) return;
			LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);
			if (party == null) return;
			FormationGroup formation = party.formation;
			if (formation == null) return;
			if (entity != null)
			{
				// holdPosition sets the state and also clears control tasks. stopAllTasks toggles
				// the current value and ignores `value`. attackMyTarget makes the entity's living
				// target the party's global target.
				if (flag == ClientSend.EntitySync.MovementFlag.holdPosition)
				{
					entity.SetState(Entity.State.holdPosition, value);
					entity.RemoveAllControlTasks();
				}
				else if (flag == ClientSend.EntitySync.MovementFlag.stopAllTasks) entity.stopAllTasks = !entity.stopAllTasks;
				else if (flag == ClientSend.EntitySync.MovementFlag.attackMyTarget)
				{
					Entity target = entity.target;
					if (target != null && !target.dead) party.SetGlobalTarget(target);
				}
				else if (flag == ClientSend.EntitySync.MovementFlag.automaticTool) entity.usingToolAutomatically = value;
			}
			else
			{
				// With no entity, only holdPosition (for selected members) and stopMovement have
				// an effect.
				if (flag == ClientSend.EntitySync.MovementFlag.holdPosition) party.SetHoldPositionForSelected(value);
				else if (flag == ClientSend.EntitySync.MovementFlag.stopMovement) party.StopMovement(value);
			}
			// This is reached for every flag that passes the earlier checks, even a flag that
			// changed nothing above.
			HostSend.EntitySync.SetEntityMovementFlag(player, entity, flag, value);
		}

		/// <summary>
		/// Sets sprinting for the sender through the control UI when it exists, then passes the
		/// toggle to HostSend. Map view mode blocks both steps.
		/// </summary>
		static void ToggleSprint(NetPlayer player, NetPacket p)
		{
			if (!MonoSingletonMultiScene<GameManager>.instance ||
				MonoSingletonMultiScene<GameManager>.instance.mapViewMode) return;
			bool sprinting = p.ReadBool();
			if (LandingPartyControlUI.instance) LandingPartyControlUI.instance.SetSprinting(player, sprinting);
			HostSend.EntitySync.ToggleSprint(player, sprinting);
		}
	}
}
