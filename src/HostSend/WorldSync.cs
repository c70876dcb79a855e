/*
 * Turns host-side world events into packets of the worldSync group and sends them to clients, with
 * one static method per event kind. A method that sends creates a NetPacket tagged with a
 * WorldSyncPacket kind, writes its fields in a fixed order, and passes the packet to
 * NetworkManager.instance.host. The receiving side must read the same fields in the same order and
 * at the same widths, so any change to a write here must be matched on the reading side. Delivery
 * takes one of three forms: a filtered broadcast to remote players that have reached
 * NetPlayer.State.loadedMetaGame, a broadcast to everyone except the local player, or a send to
 * one NetPlayer. Most in-ship events return early while GameManager.instance.shipBuilder is set,
 * so nothing is sent in that mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace HostSend
{

	/// <summary>
	/// Has no fields of its own. Each call reads the live game objects at the moment it runs, so
	/// values such as the ship's fuel or an elevator's height are whatever they are at that
	/// instant.
	/// </summary>
	public static class WorldSync
	{

		/// <summary>
		/// Sends the whole galaxy map. Pass a null player to broadcast it to every remote player
		/// that has loaded the meta game, or pass one player to send it only to that player
		/// whatever their state.
		/// </summary>
		public static void GalaxyMap(NetPlayer player, GalaxyMapData galaxy)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.galaxyMap, NetPacket.Reliability.reliable);
			// Each of the four lists goes out as an int count followed by that many targets, in
			// the order planets, strongholds, ships, market stations. For example, 3 planets and
			// no strongholds write 3, then three targets, then 0 with nothing after it.
			packet.Write(galaxy.planets.Count);
			foreach (PlanetTarget planet in galaxy.planets)
			{
				NetUtils.WriteMapTargetToPacket(packet, planet);
			}
			packet.Write(galaxy.strongholds.Count);
			foreach (StrongholdTarget stronghold in galaxy.strongholds)
			{
				NetUtils.WriteMapTargetToPacket(packet, stronghold);
			}
			packet.Write(galaxy.ships.Count);
			foreach (EnemyShipTarget enemyShip in galaxy.ships)
			{
				NetUtils.WriteMapTargetToPacket(packet, enemyShip);
			}
			packet.Write(galaxy.marketStations.Count);
			foreach (MarketStationTarget marketStation in galaxy.marketStations)
			{
				NetUtils.WriteMapTargetToPacket(packet, marketStation);
			}
			// The wormhole and the ship market are single targets with no count in front, so the
			// reader expects exactly one of each after the four lists.
			NetUtils.WriteMapTargetToPacket(packet, galaxy.wormhole);
			NetUtils.WriteMapTargetToPacket(packet, galaxy.shipMarket);
			// The broadcast filter skips the local player and anyone who has not reached
			// loadedMetaGame. The single-player branch does no such check.
			if (player == null)
			{
				NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
			}
			else
			{
				NetworkManager.instance.host.SendPacket(player, packet);
			}
		}

		/// <summary>
		/// Announces the quest attached to a map target to remote players that have loaded the meta
		/// game.
		/// </summary>
		public static void AddMapQuest(MapTarget target)
		{
			// A target with no quest sends nothing, so callers may pass any target.
			if (target.quest == null)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.addMapQuest, NetPacket.Reliability.reliable);
			// The ID is narrowed to a ushort, which keeps only the low 16 bits. An ID of 70000
			// would arrive as 4464.
			packet.Write((ushort)target.ID);
			packet.Write(target.quest.data.name);
			packet.Write(target.quest.questSeed);
			// Quest level and quest giver travel as one byte each. Values above 255 keep only
			// their low eight bits, so 300 arrives as 44.
			packet.Write((byte)target.quest.questLevel);
			packet.Write(target.quest.completed);
			packet.Write((byte)target.quest.questGiver);
			NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
		}

		/// <summary>
		/// Only the target ID is sent. The receiver must already know the quest from an earlier
		/// addMapQuest packet for that ID.
		/// </summary>
		public static void MarkQuestAsOld(MapTarget target)
		{
			if (target.quest == null)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.markQuestAsOld, NetPacket.Reliability.reliable);
			packet.Write((ushort)target.ID);
			NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
		}

		/// <summary>
		/// Unlike the other map broadcasts, this filter checks only that the player is remote.
		/// Players who have not yet reached loadedMetaGame receive it too.
		/// </summary>
		public static void ActivateBoss(MapTarget target)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.activateBoss, NetPacket.Reliability.reliable);
			packet.Write((ushort)target.ID);
			NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local);
		}

		/// <summary>
		/// Sends the ship's map coordinates and fuel, read from GameManager.instance.ship at call
		/// time. A null player means broadcast to loaded remote players; otherwise only the given
		/// player receives it.
		/// </summary>
		public static void ShipState(NetPlayer player)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.shipState, NetPacket.Reliability.reliable);
			Ship ship = GameManager.instance.ship;
			packet.Write(ship.mapX);
			packet.Write(ship.mapY);
			packet.Write(ship.fuel);
			if (player == null)
			{
				NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
			}
			else
			{
				NetworkManager.instance.host.SendPacket(player, packet);
			}
		}

		/// <summary>
		/// The two nodes come from the caller, while fuel is read from the ship itself, so the
		/// packet carries the fuel at the moment the movement starts.
		/// </summary>
		public static void ShipMovement(Vector2 currentNode, Vector2 nextNode)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.shipMovement, NetPacket.Reliability.reliable);
			Ship ship = GameManager.instance.ship;
			packet.Write(currentNode);
			packet.Write(nextNode);
			packet.Write(ship.fuel);
			NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
		}

		/// <summary>
		/// Payload order is the caller's position, then the ship's mapX and mapY, then its rotation
		/// and fuel. The reader depends on this order.
		/// </summary>
		public static void ShipStopped(Vector2 position)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.shipStopped, NetPacket.Reliability.reliable);
			Ship ship = GameManager.instance.ship;
			packet.Write(position);
			packet.Write(ship.mapX);
			packet.Write(ship.mapY);
			// Only the z Euler angle of the local rotation is sent, in degrees as Unity reports
			// them (0 to 360). Rotation about the other axes is not carried.
			packet.Write(ship.transform.localRotation.eulerAngles.z);
			packet.Write(ship.fuel);
			NetworkManager.instance.host.SendPacketToAll(packet, (NetPlayer plr) => !plr.local && plr.HasReachedState(NetPlayer.State.loadedMetaGame));
		}

		/// <summary>
		/// Door and hatch toggles go to every non-local player with no load-state filter. The
		/// ship-builder guard stops them in that mode.
		/// </summary>
		public static void ToggleDoor(Door door, bool open)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.toggleDoor, NetPacket.Reliability.reliable);
			// The door is identified only by its id, so door ids must be unique across the ship.
			packet.Write(door.id);
			packet.Write(open);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void ToggleHatch(RoomHatch hatch, bool open)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.toggleHatch, NetPacket.Reliability.reliable);
			// A hatch is addressed by its room's ID plus its own id within that room, so hatch ids
			// only need to be unique per room.
			packet.Write(hatch.room.roomID);
			packet.Write(hatch.id);
			packet.Write(open);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends the elevator room ID, the open flag, and the platform's current height together,
		/// so the receiver gets the platform position along with the door state.
		/// </summary>
		public static void ToggleElevatorDoors(ElevatorShaft elevator, bool open)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.toggleElevatorDoors, NetPacket.Reliability.reliable);
			packet.Write(elevator.roomID);
			packet.Write(open);
			packet.Write(elevator.elevatorPlatform.height);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends the move direction, whether the platform has passengers, and its current level.
		/// The level is narrowed to a byte, keeping only the low eight bits of the value.
		/// </summary>
		public static void MoveElevator(ElevatorShaft elevator, bool up)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.moveElevator, NetPacket.Reliability.reliable);
			packet.Write(elevator.roomID);
			packet.Write(up);
			packet.Write(elevator.elevatorPlatform.hasPassengers);
			packet.Write((byte)elevator.elevatorPlatform.level);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The target floor and current level are each written as one byte. The isQueuedCall flag
		/// comes last and tells the receiver whether this move serves an earlier queued call.
		/// </summary>
		public static void MoveElevatorToFloor(ElevatorShaft elevator, int floor, bool isQueuedCall)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.moveElevatorToFloor, NetPacket.Reliability.reliable);
			packet.Write(elevator.roomID);
			packet.Write((byte)floor);
			packet.Write(elevator.elevatorPlatform.hasPassengers);
			packet.Write((byte)elevator.elevatorPlatform.level);
			packet.Write(isQueuedCall);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends only the room ID and the floor byte. The movement itself is announced separately
		/// through moveElevatorToFloor.
		/// </summary>
		public static void QueueElevatorCall(ElevatorShaft elevator, int floor)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.queueElevatorCall, NetPacket.Reliability.reliable);
			packet.Write(elevator.roomID);
			packet.Write((byte)floor);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends a correction of the platform's height and level, read from the platform at call
		/// time.
		/// </summary>
		public static void ElevatorUpdate(ElevatorShaft elevator)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.elevatorUpdate, NetPacket.Reliability.reliable);
			packet.Write(elevator.roomID);
			packet.Write(elevator.elevatorPlatform.height);
			packet.Write((byte)elevator.elevatorPlatform.level);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Carries only the elevator's room ID. The packet kind alone says the elevator is blocked.
		/// </summary>
		public static void ElevatorBlocked(ElevatorShaft elevator)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.elevatorBlocked, NetPacket.Reliability.reliable);
			packet.Write(elevator.roomID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Writes the hacker entity and the state as a byte first. The hackable goes last through
		/// NetUtils.WriteHackableToPacket, so the reader decodes it after the state.
		/// </summary>
		public static void HackingProcess(GameEntity hacker, IHackable hackable, HackingState state)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.hackingProcess, NetPacket.Reliability.reliable);
			packet.Write(hacker);
			packet.Write((byte)state);
			NetUtils.WriteHackableToPacket(packet, hackable);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// A destroyable is addressed by its id plus its room's roomID. The new health value and
		/// the attacking entity follow.
		/// </summary>
		public static void DestroyableObjectHealth(DestroyableObject destroyable, GameEntity attacker)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.destroyableObjectHealth, NetPacket.Reliability.reliable);
			packet.Write(destroyable.id);
			packet.Write(destroyable.room.roomID);
			packet.Write(destroyable.health);
			packet.Write(attacker);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Unlike the health update, this has no ship-builder guard, so a death is sent in that
		/// mode as well.
		/// </summary>
		public static void DestroyableObjectDeath(DestroyableObject destroyable, GameEntity attacker)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.destroyableObjectDeath, NetPacket.Reliability.reliable);
			packet.Write(destroyable.id);
			packet.Write(destroyable.room.roomID);
			packet.Write(attacker);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends the entity, the door id, and the side flag. There is no ship-builder guard here.
		/// </summary>
		public static void BlowUpLockedDoor(GameEntity entity, Door door, bool explodeFromLeft)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.blowUpLockedDoor, NetPacket.Reliability.reliable);
			packet.Write(entity);
			packet.Write(door.id);
			packet.Write(explodeFromLeft);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Fields go out in a different order from the parameters: creator, position, radius, then
		/// type, spot, damage type, knockback, shake, and the friendly-fire flag. Keep the reader
		/// in this order, not in parameter order.
		/// </summary>
		public static void CreateExplosion(GameEntity creator, Vector3 position, ExplosionDamageSpot spot, ExplosionType type, float radius, DamageType dmgType, float knockback, float shake, bool friendlyFire)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.createExplosion, NetPacket.Reliability.reliable);
			packet.Write(creator);
			packet.Write(position);
			packet.Write(radius);
			// The explosion type is the only enum written as a signed byte, so negative values
			// from -128 to 127 survive (for example -1 stays -1). The other enums here are
			// unsigned bytes.
			packet.Write((sbyte)type);
			packet.Write((byte)spot);
			packet.Write((byte)dmgType);
			packet.Write(knockback);
			packet.Write(shake);
			packet.Write(friendlyFire);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The projectile id is a single byte chosen by the caller, so only 256 distinct ids exist
		/// at once on the wire.
		/// </summary>
		public static void CreateProjectile(GameEntity creator, Vector3 position, ProjectileModel model, byte id)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.createProjectile, NetPacket.Reliability.reliable);
			packet.Write(creator);
			packet.Write(position);
			packet.Write((byte)model);
			packet.Write(id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void CreateWeaponProjectile(GameEntity creator, Vector3 position, Weapon weapon, byte id)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.createWeaponProjectile, NetPacket.Reliability.reliable);
			packet.Write(creator);
			packet.Write(position);
			// The weapon is sent as its id narrowed to a byte, not as the whole object, so the
			// receiver must resolve it from its own weapon table.
			packet.Write((byte)weapon.id);
			packet.Write(id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends a snapshot of all networked projectiles with unreliableImmediate delivery, so a
		/// lost snapshot is not resent. The snapshot is written before the ship-builder check, and
		/// in that mode only the send is skipped.
		/// </summary>
		public static void ProjectileSync()
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.projectileSync, NetPacket.Reliability.unreliableImmediate);
			NetObjectManager<Projectile>.instance.WriteSnapshot(packet);
			if (!GameManager.instance.shipBuilder)
			{
				NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
			}
		}

		/// <summary>
		/// Sends the projectile's id and a target position, addressed by the same id given at
		/// creation.
		/// </summary>
		public static void ProjectileTargetMarker(Projectile projectile, Vector3 position)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.projectileTargetMarker, NetPacket.Reliability.reliable);
			packet.Write(projectile.id);
			packet.Write(position);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends only the projectile id. The receiver must match it to a projectile made by an
		/// earlier create packet.
		/// </summary>
		public static void DestroyProjectile(Projectile projectile)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.destroyProjectile, NetPacket.Reliability.reliable);
			packet.Write(projectile.id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The position is cast to Vector2, so z is dropped. The receiver gets id, x and y, the
		/// model name as a string, and the spawner.
		/// </summary>
		public static void CreateDynamicObject(DynamicObject obj)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.createDynamicObject, NetPacket.Reliability.reliable);
			packet.Write(obj.id);
			packet.Write((Vector2)obj.transform.position);
			packet.Write(obj.model.modelName);
			packet.Write(obj.spawner);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void DestroyDynamicObject(DynamicObject obj)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.destroyDynamicObject, NetPacket.Reliability.reliable);
			packet.Write(obj.id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Works the same way as the projectile sync: an unreliable snapshot of all networked
		/// dynamic objects, built every call and sent only outside ship-builder mode.
		/// </summary>
		public static void DynamicObjectSync()
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.dynamicObjectSync, NetPacket.Reliability.unreliableImmediate);
			NetObjectManager<DynamicObject>.instance.WriteSnapshot(packet);
			if (!GameManager.instance.shipBuilder)
			{
				NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
			}
		}

		/// <summary>
		/// The trap model travels as a string. Level and quality are one byte each, and the
		/// caller-chosen trapID byte comes last.
		/// </summary>
		public static void CreateTrap(GameEntity owner, Vector3 position, string model, int level, ItemQuality quality, byte trapID)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.createTrap, NetPacket.Reliability.reliable);
			packet.Write(owner);
			packet.Write(position);
			packet.Write(model);
			packet.Write((byte)level);
			packet.Write((byte)quality);
			packet.Write(trapID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The trap-related packets after creation all address a trap by the id it got in
		/// createTrap.
		/// </summary>
		public static void TriggerTrap(Trap trap, GameEntity entity)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.triggerTrap, NetPacket.Reliability.reliable);
			packet.Write(trap.id);
			packet.Write(entity);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void SetTrapPosition(Trap trap, Vector3 position)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.setTrapPosition, NetPacket.Reliability.reliable);
			packet.Write(trap.id);
			packet.Write(position);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void DestroyTrap(Trap trap)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.destroyTrap, NetPacket.Reliability.reliable);
			packet.Write(trap.id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void DisarmTrap(Trap trap)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.disarmTrap, NetPacket.Reliability.reliable);
			packet.Write(trap.id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The container is located through its roomControl: the room's roomID, then the control's
		/// id.
		/// </summary>
		public static void OpenLootContainer(GameEntity opener, RoomLootContainer container)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.openLootContainer, NetPacket.Reliability.reliable);
			packet.Write(opener);
			packet.Write(container.roomControl.room.roomID);
			packet.Write(container.roomControl.id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sent to a single player, not broadcast. The container here is addressed through
		/// container.room and container.id, not through roomControl as in OpenLootContainer.
		/// </summary>
		public static void SpawnSpinningLootItem(NetPlayer player, List<InventoryItem> items, RoomLootContainer container)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.spawnSpinningLootItem, NetPacket.Reliability.reliable);
			packet.Write(container.room.roomID);
			packet.Write(container.id);
			// The item count is written as one byte, followed by one record per item from
			// NetUtils.WriteInventoryItemToPacket. For example, 3 items write 3 and then three
			// item records.
			packet.Write((byte)items.Count);
			foreach (InventoryItem item in items)
			{
				NetUtils.WriteInventoryItemToPacket(packet, item);
			}
			NetworkManager.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// Also sent to a single player. The spawn position is narrowed to Vector2, and the delay
		/// float comes before the count-prefixed item list.
		/// </summary>
		public static void SpawnLootInSequence(NetPlayer player, List<InventoryItem> items, Vector3 spawnPosition, float delay)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.spawnLootInSequence, NetPacket.Reliability.reliable);
			packet.Write((Vector2)spawnPosition);
			packet.Write(delay);
			packet.Write((byte)items.Count);
			foreach (InventoryItem item in items)
			{
				NetUtils.WriteInventoryItemToPacket(packet, item);
			}
			NetworkManager.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// Sends the chest's room followed by its seed, and nothing else.
		/// </summary>
		public static void SpawnBonusChest(MapTarget.RewardChest chest)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.spawnBonusChest, NetPacket.Reliability.reliable);
			packet.Write(chest.room);
			packet.Write(chest.seed);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// This and BonusCollected carry no fields. The packet kind alone is the message, and
		/// neither is blocked in ship-builder mode.
		/// </summary>
		public static void BonusTypeSelected()
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.bonusTypeSelected, NetPacket.Reliability.reliable);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void BonusCollected()
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.bonusCollected, NetPacket.Reliability.reliable);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends an empty packet to one player, whatever their load state and even in ship-builder
		/// mode.
		/// </summary>
		public static void DisplayQuestWindow(NetPlayer player)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.displayQuestWindow, NetPacket.Reliability.reliable);
			NetworkManager.instance.host.SendPacket(player, packet);
		}

		/// <summary>
		/// The packet is created before the lookup. If the gem has no RoomControl component, the
		/// method returns and that packet is never sent.
		/// </summary>
		public static void PlaceAbyssGem(AbyssGem gem)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.placeAbyssGem, NetPacket.Reliability.reliable);
			RoomControl roomControl = gem.GetComponent<RoomControl>();
			if (roomControl == null)
			{
				return;
			}
			packet.Write(roomControl.room.roomID);
			packet.Write(roomControl.id);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends only the gem type as a byte. Neither pickup nor SetGemOnGround names which gem or
		/// room is involved.
		/// </summary>
		public static void PickupAbyssGem(AbyssGemMiscItem.Type gemType)
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.pickupAbyssGem, NetPacket.Reliability.reliable);
			packet.Write((byte)gemType);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void SetGemOnGround()
		{
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.setGemOnGround, NetPacket.Reliability.reliable);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The random-event packets below all identify the event by eventID. Any extra index is
		/// narrowed to a byte.
		/// </summary>
		public static void TriggerEvent(RandomEvent randomEvent)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.triggerEvent, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void TriggerStage(RandomEvent randomEvent, int stage, int seed)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.triggerStage, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			// The stage is one byte, while the seed stays a full int, so the receiver reads one
			// byte and then four.
			packet.Write((byte)stage);
			packet.Write(seed);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void TriggerGlobalTrigger(RandomEvent randomEvent, int trigger, int seed)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			// Same layout as triggerStage: event ID, a trigger index as a byte, and an int seed.
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.triggerGlobalTrigger, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			packet.Write((byte)trigger);
			packet.Write(seed);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void TriggerEventEnding(RandomEvent randomEvent, int ending)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			// The ending index is narrowed to a byte, so only endings 0 to 255 keep their value.
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.triggerEventEnding, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			packet.Write((byte)ending);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void CompleteEvent(RandomEvent randomEvent)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.completeEvent, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void StartCutscene(RandomEvent randomEvent)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.startCutscene, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// The action ID is narrowed to a byte, so an action ID of 256 would arrive as 0. The seed
		/// follows at full int width.
		/// </summary>
		public static void CutsceneAction(RandomEvent randomEvent, int actionID, int seed)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.cutsceneAction, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			packet.Write((byte)actionID);
			packet.Write(seed);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void StopCutscene(RandomEvent randomEvent)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.stopCutscene, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void StartEndscene(RandomEvent randomEvent)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.startEndscene, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void StopEndscene(RandomEvent randomEvent)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.stopEndscene, NetPacket.Reliability.reliable);
			packet.Write(randomEvent.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Adding and removing a blocking event send only the event ID. The packet kind tells the
		/// receiver which of the two to apply.
		/// </summary>
		public static void AddBlockingEvent(RandomEvent e)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.addBlockingEvent, NetPacket.Reliability.reliable);
			packet.Write(e.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void RemoveBlockingEvent(RandomEvent e)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.removeBlockingEvent, NetPacket.Reliability.reliable);
			packet.Write(e.eventID);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void PickUpQuestItem(InventoryQuestMiscItem item)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.pickUpQuestItem, NetPacket.Reliability.reliable);
			// The item's itemIndex is written at its own declared width, with no narrowing cast,
			// unlike the environment-sample index below.
			packet.Write(item.itemIndex);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		public static void PickUpEnvironmentSample(MapTargetQuest.MapTargetCollectible item)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.pickUpEnvironmentSample, NetPacket.Reliability.reliable);
			// The collectible index is narrowed to a byte, keeping only its low eight bits.
			packet.Write((byte)item.index);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}

		/// <summary>
		/// Sends the marker type as a byte, then the room's roomID, then the colour through the
		/// packet's Color overload.
		/// </summary>
		public static void CreateMinimapRoomMarker(CombatMiniMapMarker.MarkerType type, Room room, Color color)
		{
			if (GameManager.instance.shipBuilder)
			{
				return;
			}
			NetPacket packet = NetPacket.Create(PacketGroup.worldSync, WorldSyncPacket.createMinimapRoommarker, NetPacket.Reliability.reliable);
			packet.Write((byte)type);
			packet.Write(room.roomID);
			packet.Write(color);
			NetworkManager.instance.host.SendPacketToAllExceptLocal(packet);
		}
	}

}
