/*
 * Decodes world-state messages received by the client and applies each one to the running game.
 * Parse reads a one-byte WorldSyncPacket code and passes the same NetPacket to a private handler,
 * which reads its own fields in a fixed order and then finds its target. Map targets come from
 * MapManager, while rooms, doors and elevators come from the IMap singleton. Projectiles, dynamic
 * objects and traps come from NetObjectManager registries keyed by a byte id, and random events
 * come from RandomEvent.GetByEventID. Create handlers register new objects under the received id
 * so that later sync, trigger and destroy messages can find them. When a lookup fails, most
 * handlers do nothing, while the elevator handlers show an on-screen error instead.
 */
using System;
using UnityEngine;

namespace ClientRecv
{
	public static class WorldSync
	{
		/// <summary>
		/// Entry point for one world-sync message. The first byte of p must be the subtype code,
		/// and the chosen handler reads the remaining fields. A code with no matching case is
		/// ignored, and nothing further is read from p.
		/// </summary>
		public static void Parse(NetPacket p)
		{
			// Reading this byte advances p, so each handler starts at its first payload field.
			// Every handler must read fields in exactly the order the sender wrote them, or all
			// later values shift.
			WorldSyncPacket worldSyncPacket = (WorldSyncPacket)p.ReadByte();
			switch (worldSyncPacket)
			{
			case WorldSyncPacket.galaxyMap:
				WorldSync.GalaxyMap(p);
				break;
			case WorldSyncPacket.addMapQuest:
				WorldSync.AddMapQuest(p);
				break;
			case WorldSyncPacket.markQuestAsOld:
				WorldSync.MarkQuestAsOld(p);
				break;
			case WorldSyncPacket.activateBoss:
				WorldSync.ActivateBoss(p);
				break;
			case WorldSyncPacket.shipState:
				WorldSync.ShipState(p);
				break;
			case WorldSyncPacket.shipMovement:
				WorldSync.ShipMovement(p);
				break;
			case WorldSyncPacket.shipStopped:
				WorldSync.ShipStopped(p);
				break;
			case WorldSyncPacket.toggleDoor:
				WorldSync.ToggleDoor(p);
				break;
			case WorldSyncPacket.toggleHatch:
				WorldSync.ToggleHatch(p);
				break;
			case WorldSyncPacket.toggleElevatorDoors:
				WorldSync.ToggleElevatorDoors(p);
				break;
			case WorldSyncPacket.moveElevator:
				WorldSync.MoveElevator(p);
				break;
			case WorldSyncPacket.moveElevatorToFloor:
				WorldSync.MoveElevatorToFloor(p);
				break;
			case WorldSyncPacket.queueElevatorCall:
				WorldSync.QueueElevatorCall(p);
				break;
			case WorldSyncPacket.elevatorUpdate:
				WorldSync.ElevatorUpdate(p);
				break;
			case WorldSyncPacket.elevatorBlocked:
				WorldSync.ElevatorBlocked(p);
				break;
			case WorldSyncPacket.hackingProcess:
				WorldSync.HackingProcess(p);
				break;
			case WorldSyncPacket.destroyableObjectHealth:
				WorldSync.DestroyableObjectHealth(p);
				break;
			case WorldSyncPacket.destroyableObjectDeath:
				WorldSync.DestroyableObjectDeath(p);
				break;
			case WorldSyncPacket.blowUpLockedDoor:
				WorldSync.BlowUpLockedDoor(p);
				break;
			case WorldSyncPacket.createExplosion:
				WorldSync.CreateExplosion(p);
				break;
			case WorldSyncPacket.createProjectile:
				WorldSync.CreateProjectile(p);
				break;
			case WorldSyncPacket.createWeaponProjectile:
				WorldSync.CreateWeaponProjectile(p);
				break;
			case WorldSyncPacket.projectileSync:
				WorldSync.ProjectileSync(p);
				break;
			case WorldSyncPacket.projectileTargetMarker:
				WorldSync.ProjectileTargetMarker(p);
				break;
			case WorldSyncPacket.destroyProjectile:
				WorldSync.DestroyProjectile(p);
				break;
			case WorldSyncPacket.createDynamicObject:
				WorldSync.CreateDynamicObject(p);
				break;
			case WorldSyncPacket.destroyDynamicObject:
				WorldSync.DestroyDynamicObject(p);
				break;
			case WorldSyncPacket.dynamicObjectSync:
				WorldSync.DynamicObjectSync(p);
				break;
			case WorldSyncPacket.createTrap:
				WorldSync.CreateTrap(p);
				break;
			case WorldSyncPacket.triggerTrap:
				WorldSync.TriggerTrap(p);
				break;
			case WorldSyncPacket.setTrapPosition:
				WorldSync.SetTrapPosition(p);
				break;
			case WorldSyncPacket.destroyTrap:
				WorldSync.DestroyTrap(p);
				break;
			case WorldSyncPacket.disarmTrap:
				WorldSync.DisarmTrap(p);
				break;
			case WorldSyncPacket.openLootContainer:
				WorldSync.OpenLootContainer(p);
				break;
			case WorldSyncPacket.spawnLootInSequence:
				WorldSync.SpawnLootInSequence(p);
				break;
			case WorldSyncPacket.spawnSpinningLootItem:
				WorldSync.SpawnSpinningLootItem(p);
				break;
			case WorldSyncPacket.spawnBonusChest:
				WorldSync.SpawnBonusChest(p);
				break;
			case WorldSyncPacket.bonusTypeSelected:
				WorldSync.BonusTypeSelected(p);
				break;
			case WorldSyncPacket.bonusCollected:
				WorldSync.BonusCollected(p);
				break;
			case WorldSyncPacket.displayQuestWindow:
				WorldSync.DisplayQuestWindow(p);
				break;
			case WorldSyncPacket.placeAbyssGem:
				WorldSync.PlaceAbyssGem(p);
				break;
			case WorldSyncPacket.pickupAbyssGem:
				WorldSync.PickupAbyssGem(p);
				break;
			case WorldSyncPacket.setGemOnGround:
				WorldSync.SetGemOnGround(p);
				break;
			case WorldSyncPacket.triggerEvent:
				WorldSync.TriggerEvent(p);
				break;
			case WorldSyncPacket.triggerStage:
				WorldSync.TriggerStage(p);
				break;
			case WorldSyncPacket.triggerGlobalTrigger:
				WorldSync.TriggerGlobalTrigger(p);
				break;
			case WorldSyncPacket.triggerEventEnding:
				WorldSync.TriggerEventEnding(p);
				break;
			case WorldSyncPacket.completeEvent:
				WorldSync.CompleteEvent(p);
				break;
			case WorldSyncPacket.startCutscene:
				WorldSync.StartCutscene(p);
				break;
			case WorldSyncPacket.cutsceneAction:
				WorldSync.CutsceneAction(p);
				break;
			case WorldSyncPacket.stopCutscene:
				WorldSync.StopCutscene(p);
				break;
			case WorldSyncPacket.startEndscene:
				WorldSync.StartEndscene(p);
				break;
			case WorldSyncPacket.stopEndscene:
				WorldSync.StopEndscene(p);
				break;
			case WorldSyncPacket.addBlockingEvent:
				WorldSync.AddBlockingEvent(p);
				break;
			case WorldSyncPacket.removeBlockingEvent:
				WorldSync.RemoveBlockingEvent(p);
				break;
			case WorldSyncPacket.pickUpQuestItem:
				WorldSync.PickUpQuestItem(p);
				break;
			case WorldSyncPacket.pickUpEnvironmentSample:
				WorldSync.PickUpEnvironmentSample(p);
				break;
			case WorldSyncPacket.createMinimapRoommarker:
				WorldSync.CreateMinimapRoomMarker(p);
				break;
			}
		}

		/// <summary>
		/// Builds a fresh GalaxyMapData from four count-prefixed lists of map targets, followed by
		/// two single targets. List entries that decode to null are not added. Example: counts 3,
		/// 1, 0 and 2 give 3+1+0+2 = 6 list reads, then the two trailing reads, for eight target
		/// reads in all.
		/// </summary>
		private static void GalaxyMap(NetPacket p)
		{
			GalaxyMapData galaxyMapData = new GalaxyMapData();
			int planetCount = p.ReadInt();
			for (int i = 0; i < planetCount; i++)
			{
				MapTarget planet = NetUtils.ReadMapTargetFromPacket(p, galaxyMapData);
				if (planet != null)
				{
					galaxyMapData.AddTarget(planet);
				}
			}
			int strongholdCount = p.ReadInt();
			for (int j = 0; j < strongholdCount; j++)
			{
				MapTarget stronghold = NetUtils.ReadMapTargetFromPacket(p, galaxyMapData);
				if (stronghold != null)
				{
					galaxyMapData.AddTarget(stronghold);
				}
			}
			int enemyShipCount = p.ReadInt();
			for (int k = 0; k < enemyShipCount; k++)
			{
				MapTarget enemyShip = NetUtils.ReadMapTargetFromPacket(p, galaxyMapData);
				if (enemyShip != null)
				{
					galaxyMapData.AddTarget(enemyShip);
				}
			}
			int marketStationCount = p.ReadInt();
			for (int l = 0; l < marketStationCount; l++)
			{
				MapTarget marketStation = NetUtils.ReadMapTargetFromPacket(p, galaxyMapData);
				if (marketStation != null)
				{
					galaxyMapData.AddTarget(marketStation);
				}
			}
			// Two targets follow the lists without a count prefix; this first one goes straight to
			// AddTarget.
			galaxyMapData.AddTarget(NetUtils.ReadMapTargetFromPacket(p, galaxyMapData));
			// The second trailing target is used only when it is a MarketStationTarget. It is
			// stored through SetShipMarket rather than AddTarget; null or any other type is
			// dropped.
			MarketStationTarget marketStationTarget = NetUtils.ReadMapTargetFromPacket(p, galaxyMapData) as MarketStationTarget;
			if (marketStationTarget != null)
			{
				galaxyMapData.SetShipMarket(marketStationTarget);
			}
			// The map is always kept in the static NetState, even when no MapManager instance
			// exists. A live instance, if present, also receives it right away through
			// SetOverrideGalaxy.
			MapManager.NetState.overrideGalaxy = galaxyMapData;
			if (Singleton<MapManager>.instance != null)
			{
				Singleton<MapManager>.instance.SetOverrideGalaxy(galaxyMapData);
			}
		}

		/// <summary>
		/// Attaches a quest to an existing map target found by its ushort code. All six fields are
		/// read before the lookup, so an unknown code still leaves this message fully consumed. The
		/// questType byte is cast to QuestGiverType before SetRandomQuest.
		/// </summary>
		private static void AddMapQuest(NetPacket p)
		{
			ushort code = p.ReadUShort();
			string quest_ID = p.ReadString();
			int repeatedCount = p.ReadInt();
			byte creatorFormat = p.ReadByte();
			bool displayNew = p.ReadBool();
			byte questType = p.ReadByte();
			MapTarget mapTarget = Singleton<MapManager>.instance.GetMapTarget(code, false);
			if (mapTarget != null)
			{
				mapTarget.SetRandomQuest(quest_ID, (QuestGiverType)questType, repeatedCount, creatorFormat, displayNew);
				// The quest icon is refreshed only when the target actually holds a quest after
				// SetRandomQuest and a GalaxyMap UI instance exists.
				if (mapTarget.quest != null && global::GalaxyMap.instance != null)
				{
					global::GalaxyMap.instance.RefreshMapTargetQuestIcon(mapTarget);
				}
			}
		}

		/// <summary>
		/// Marks the target's current quest as old. Targets without a quest are left alone, and the
		/// icon refresh is skipped when no GalaxyMap instance is live.
		/// </summary>
		private static void MarkQuestAsOld(NetPacket p)
		{
			ushort code = p.ReadUShort();
			MapTarget mapTarget = Singleton<MapManager>.instance.GetMapTarget(code, false);
			if (mapTarget != null && mapTarget.quest != null)
			{
				mapTarget.quest.MarkAsOld();
				if (global::GalaxyMap.instance != null)
				{
					global::GalaxyMap.instance.RefreshMapTargetQuestIcon(mapTarget);
				}
			}
		}

		private static void ActivateBoss(NetPacket p)
		{
			ushort code = p.ReadUShort();
			MapTarget mapTarget = Singleton<MapManager>.instance.GetMapTarget(code, false);
			if (mapTarget != null)
			{
				mapTarget.ActivateBoss();
			}
		}

		/// <summary>
		/// Position and fuel are always written to Ship.NetState first. They are then applied to
		/// the live ship only when both GameManager and its ship exist, so a message arriving with
		/// no ship present still updates NetState.
		/// </summary>
		private static void ShipState(NetPacket p)
		{
			float x = p.ReadFloat();
			float y = p.ReadFloat();
			float fuel = p.ReadFloat();
			Ship.NetState.x = x;
			Ship.NetState.y = y;
			Ship.NetState.fuel = fuel;
			if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.ship != null)
			{
				MonoSingletonMultiScene<GameManager>.instance.ship.ForcePosition(x, y);
				MonoSingletonMultiScene<GameManager>.instance.ship.SetFuel(fuel);
			}
		}

		/// <summary>
		/// Start position, direction and fuel delta are read in that order and passed unchanged to
		/// SetPath on the GameManager's ship.
		/// </summary>
		private static void ShipMovement(NetPacket p)
		{
			Vector2 searchPositionStart = p.ReadVector2();
			Vector2 dir = p.ReadVector2();
			float deltaFuel = p.ReadFloat();
			MonoSingletonMultiScene<GameManager>.instance.ship.SetPath(searchPositionStart, dir, deltaFuel);
		}

		/// <summary>
		/// Velocity arrives as two separate floats, x then y, between the rotation and the fuel.
		/// All five values go to StopShip in the order they were read.
		/// </summary>
		private static void ShipStopped(NetPacket p)
		{
			Vector2 pos = p.ReadVector2();
			float rot = p.ReadFloat();
			float velX = p.ReadFloat();
			float velY = p.ReadFloat();
			float fuel = p.ReadFloat();
			MonoSingletonMultiScene<GameManager>.instance.ship.StopShip(pos, rot, velX, velY, fuel);
		}

		/// <summary>
		/// Doors are addressed by an int index on the current map, while rooms use a ushort id. The
		/// open flag is passed as the state for ToggleState, and a missing map or door leaves the
		/// message without effect.
		/// </summary>
		private static void ToggleDoor(NetPacket p)
		{
			int index = p.ReadInt();
			bool open = p.ReadBool();
			if (MonoSingleton<IMap>.instance != null)
			{
				Door door = MonoSingleton<IMap>.instance.GetDoor(index);
				if (door != null)
				{
					door.ToggleState(open);
				}
			}
		}

		/// <summary>
		/// Hatches need two keys: the room id and a byte hatch id looked up within that room's
		/// hatches. The map, room and hatch are each null-checked, so a message for a room that is
		/// not found does nothing.
		/// </summary>
		private static void ToggleHatch(NetPacket p)
		{
			ushort id = p.ReadUShort();
			byte hatchID = p.ReadByte();
			bool open = p.ReadBool();
			if (MonoSingleton<IMap>.instance != null)
			{
				Room room = MonoSingleton<IMap>.instance.GetRoom((int)id);
				if (room != null)
				{
					RoomHatch hatchByID = room.hatches.GetHatchByID(hatchID);
					if (hatchByID != null)
					{
						hatchByID.ToggleHatch(open, true);
					}
				}
			}
		}

		/// <summary>
		/// Elevators are rooms whose object is an ElevatorShaft. Both a missing room and a room of
		/// another type give null from the as-cast, which shows a red on-screen error for 3 seconds
		/// instead of skipping silently.
		/// </summary>
		private static void ToggleElevatorDoors(NetPacket p)
		{
			ushort id = p.ReadUShort();
			bool doorState = p.ReadBool();
			float availableHeigth = p.ReadFloat();
			ElevatorShaft elevatorShaft = MonoSingleton<IMap>.instance.GetRoom((int)id) as ElevatorShaft;
			if (elevatorShaft == null)
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("The elevator is invalid and will desync. This is unfortunate", Color.red, 3f, false);
				return;
			}
			// A true doorState opens the doors leading to the platform using the received
			// available height. A false doorState closes them, and the height is read but not
			// used.
			if (doorState)
			{
				elevatorShaft.OpenDoorsLeadingToPlatform(true, availableHeigth);
				return;
			}
			elevatorShaft.CloseDoors();
		}

		/// <summary>
		/// The passenger flag and floor are set on the platform before StartMoving. This way,
		/// movement in the goUp direction begins with the floor forced to the sender's value.
		/// </summary>
		private static void MoveElevator(NetPacket p)
		{
			ushort id = p.ReadUShort();
			bool goUp = p.ReadBool();
			bool hasPassengers = p.ReadBool();
			byte passengerFloor = p.ReadByte();
			ElevatorShaft elevatorShaft = MonoSingleton<IMap>.instance.GetRoom((int)id) as ElevatorShaft;
			if (elevatorShaft == null)
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("The elevator is invalid and will desync. This is unfortunate", Color.red, 3f, false);
				return;
			}
			elevatorShaft.elevatorPlatform.SetHasPassengers(hasPassengers);
			elevatorShaft.elevatorPlatform.ForceFloor(passengerFloor);
			elevatorShaft.elevatorPlatform.StartMoving(goUp);
		}

		/// <summary>
		/// Works like MoveElevator but moves toward an explicit target floor. When isSpecialFloor
		/// is true, the passenger floor is still read but not forced. Example: isSpecialFloor
		/// false, passengerFloor 2 and targetFloor 5 give ForceFloor(2), then StartMoving(5).
		/// </summary>
		private static void MoveElevatorToFloor(NetPacket p)
		{
			ushort id = p.ReadUShort();
			byte targetFloor = p.ReadByte();
			bool hasPassengers = p.ReadBool();
			byte passengerFloor = p.ReadByte();
			bool isSpecialFloor = p.ReadBool();
			ElevatorShaft elevatorShaft = MonoSingleton<IMap>.instance.GetRoom((int)id) as ElevatorShaft;
			if (elevatorShaft == null)
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("The elevator is invalid and will desync. This is unfortunate", Color.red, 3f, false);
				return;
			}
			if (!isSpecialFloor)
			{
				elevatorShaft.elevatorPlatform.ForceFloor(passengerFloor);
			}
			elevatorShaft.elevatorPlatform.SetHasPassengers(hasPassengers);
			elevatorShaft.elevatorPlatform.StartMoving((int)targetFloor);
		}

		/// <summary>
		/// Only forwards the called floor to the platform's QueueCall; this handler starts no
		/// movement itself.
		/// </summary>
		private static void QueueElevatorCall(NetPacket p)
		{
			ushort id = p.ReadUShort();
			byte calledFloor = p.ReadByte();
			ElevatorShaft elevatorShaft = MonoSingleton<IMap>.instance.GetRoom((int)id) as ElevatorShaft;
			if (elevatorShaft == null)
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("The elevator is invalid and will desync. This is unfortunate", Color.red, 3f, false);
				return;
			}
			elevatorShaft.elevatorPlatform.QueueCall(calledFloor);
		}

		/// <summary>
		/// Hands the received height and floor byte to ElevatorPositionSync on the shaft's
		/// platform.
		/// </summary>
		private static void ElevatorUpdate(NetPacket p)
		{
			ushort id = p.ReadUShort();
			float height = p.ReadFloat();
			byte floor = p.ReadByte();
			ElevatorShaft elevatorShaft = MonoSingleton<IMap>.instance.GetRoom((int)id) as ElevatorShaft;
			if (elevatorShaft == null)
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("The elevator is invalid and will desync. This is unfortunate", Color.red, 3f, false);
				return;
			}
			elevatorShaft.elevatorPlatform.ElevatorPositionSync(height, floor);
		}

		/// <summary>
		/// Carries only the shaft id. The blocked reaction is left entirely to OnElevatorBlocked.
		/// </summary>
		private static void ElevatorBlocked(NetPacket p)
		{
			ushort id = p.ReadUShort();
			ElevatorShaft elevatorShaft = MonoSingleton<IMap>.instance.GetRoom((int)id) as ElevatorShaft;
			if (elevatorShaft == null)
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("The elevator is invalid and will desync. This is unfortunate", Color.red, 3f, false);
				return;
			}
			elevatorShaft.OnElevatorBlocked();
		}

		/// <summary>
		/// Relays one step of a hack. The entity, the state byte and the hackable are all read
		/// before any check, so the packet is fully consumed even when the hackable is not found.
		/// </summary>
		private static void HackingProcess(NetPacket p)
		{
			GameEntity initiatingEntity = p.ReadEntity();
			HackingState hackingState = (HackingState)p.ReadByte();
			IHackable hackable = NetUtils.ReadHackableFromPacket(p);
			if (hackable == null)
			{
				return;
			}
			// Each of the four HackingState values maps to one callback on the hackable, called
			// with the initiating entity. Any other state value is ignored.
			switch (hackingState)
			{
			case HackingState.started:
				hackable.OnHackStart(initiatingEntity);
				return;
			case HackingState.succeeded:
				hackable.OnHack(initiatingEntity);
				return;
			case HackingState.failed:
				hackable.OnHackFailed(initiatingEntity);
				return;
			case HackingState.cancelled:
				hackable.OnHackCancelled(initiatingEntity);
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Destroyable objects are addressed by room id plus a byte id looked up within that room.
		/// The new health is applied through SetHealth.
		/// </summary>
		private static void DestroyableObjectHealth(NetPacket p)
		{
			byte id = p.ReadByte();
			ushort roomID = p.ReadUShort();
			float newHealth = p.ReadFloat();
			p.ReadEntity();
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			if (room != null)
			{
				DestroyableObject destroyableObject = room.GetDestroyableObject(id);
				if (destroyableObject != null)
				{
					destroyableObject.SetHealth(newHealth);
				}
			}
		}

		/// <summary>
		/// Same addressing as DestroyableObjectHealth. The entity read from the packet is passed to
		/// Kill as the one responsible.
		/// </summary>
		private static void DestroyableObjectDeath(NetPacket p)
		{
			byte id = p.ReadByte();
			ushort roomID = p.ReadUShort();
			GameEntity initiatingEntity = p.ReadEntity();
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			if (room != null)
			{
				DestroyableObject destroyableObject = room.GetDestroyableObject(id);
				if (destroyableObject != null)
				{
					destroyableObject.Kill(initiatingEntity);
				}
			}
		}

		private static void BlowUpLockedDoor(NetPacket p)
		{
			// The leading entity field is read only to move past it, so the door index and flag
			// that follow it line up.
			p.ReadEntity();
			int id = p.ReadInt();
			bool destroyDoor = p.ReadBool();
			if (MonoSingleton<IMap>.instance != null)
			{
				Door door = MonoSingleton<IMap>.instance.GetDoor(id);
				// Only doors with an automatic component can be blown up. destroyDoor is forwarded
				// as BlowUp's first argument.
				if (door != null && door.automatic != null)
				{
					door.automatic.BlowUp(destroyDoor, true);
				}
			}
		}

		/// <summary>
		/// The explosion type is read as a signed byte, unlike the other enums here. hitSpot is
		/// passed before expType, the reverse of the read order, and 100f is a fixed argument that
		/// the packet does not carry.
		/// </summary>
		private static void CreateExplosion(NetPacket p)
		{
			GameEntity owner = p.ReadEntity();
			Vector3 expPosition = p.ReadVector3();
			float radius = p.ReadFloat();
			ExplosionType expType = (ExplosionType)p.ReadSByte();
			ExplosionDamageSpot hitSpot = (ExplosionDamageSpot)p.ReadByte();
			DamageType dmgType = (DamageType)p.ReadByte();
			float minDamagePercent = p.ReadFloat();
			float theoreticalMaxDamage = p.ReadFloat();
			bool makeNoise = p.ReadBool();
			MonoSingleton<ExplosionHandler>.instance.CreateExplosion(owner, expPosition, hitSpot, expType, 100f, radius, dmgType, minDamagePercent, theoreticalMaxDamage, makeNoise, true, false);
		}

		/// <summary>
		/// Spawns a projectile locally and registers it under the sender's byte id. Later
		/// projectileSync, projectileTargetMarker and destroyProjectile messages resolve it through
		/// GetObject(id). A failed spawn registers nothing.
		/// </summary>
		private static void CreateProjectile(NetPacket p)
		{
			GameEntity owner = p.ReadEntity();
			Vector3 position = p.ReadVector3();
			ProjectileModel model = (ProjectileModel)p.ReadByte();
			byte id = p.ReadByte();
			Projectile projectile = Projectile.Spawn(owner, model, position, true);
			if (projectile != null)
			{
				Singleton<NetObjectManager<Projectile>>.instance.Add(projectile, id);
			}
		}

		private static void CreateWeaponProjectile(NetPacket p)
		{
			GameEntity gameEntity = p.ReadEntity();
			Vector3 position = p.ReadVector3();
			byte weaponIndex = p.ReadByte();
			byte id = p.ReadByte();
			if (gameEntity != null)
			{
				// The weapon is chosen by index into the owner's weapons list, and an index at or
				// past Count yields null. Example: with 2 weapons, index 1 picks the second
				// weapon, while index 2 falls through to the error log.
				Weapon weapon = (int)weaponIndex < gameEntity.weapons.Count ? gameEntity.weapons[(int)weaponIndex] : null;
				if (weapon != null)
				{
					Projectile projectile = Projectile.SpawnWeaponProjectile(gameEntity, weapon, position, true);
					if (projectile != null)
					{
						Singleton<NetObjectManager<Projectile>>.instance.Add(projectile, id);
					}
					// The method returns once a weapon is found, even if SpawnWeaponProjectile
					// gave null.
					return;
				}
			}
			// Reached only when the entity is null or the weapon index is out of range.
			Debug.LogError("Could not spawn projectile for some frakking reason!");
		}

		private static void ProjectileSync(NetPacket p)
		{
			// The projectile registry parses the whole snapshot itself, so this handler reads
			// nothing else from p.
			Singleton<NetObjectManager<Projectile>>.instance.ReadSnapshot(p);
		}

		private static void ProjectileTargetMarker(NetPacket p)
		{
			byte id = p.ReadByte();
			Vector3 spawnPoint = p.ReadVector3();
			// The id must be one registered earlier by CreateProjectile or CreateWeaponProjectile.
			// Unknown ids leave the message without effect.
			Projectile @object = Singleton<NetObjectManager<Projectile>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.InstantiateTarketMarker(spawnPoint);
			}
		}

		private static void DestroyProjectile(NetPacket p)
		{
			byte id = p.ReadByte();
			Projectile @object = Singleton<NetObjectManager<Projectile>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.KillMe();
			}
		}

		/// <summary>
		/// The field order here differs from CreateProjectile: the id comes first and the owner
		/// last. The object is registered under that id only when DynamicObject.Create succeeds.
		/// </summary>
		private static void CreateDynamicObject(NetPacket p)
		{
			byte id = p.ReadByte();
			Vector2 position = p.ReadVector2();
			string prefabName = p.ReadString();
			GameEntity owner = p.ReadEntity();
			DynamicObject dynamicObject = DynamicObject.Create(position, prefabName, owner);
			if (dynamicObject != null)
			{
				Singleton<NetObjectManager<DynamicObject>>.instance.Add(dynamicObject, id);
			}
		}

		private static void DestroyDynamicObject(NetPacket p)
		{
			byte id = p.ReadByte();
			DynamicObject @object = Singleton<NetObjectManager<DynamicObject>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.DestroySelf();
			}
		}

		private static void DynamicObjectSync(NetPacket p)
		{
			// As with projectiles, the dynamic-object registry reads its own snapshot from the
			// rest of p.
			Singleton<NetObjectManager<DynamicObject>>.instance.ReadSnapshot(p);
		}

		/// <summary>
		/// The trap level travels as a byte and is widened to int for Trap.Create. The id is the
		/// last field, after level and quality.
		/// </summary>
		private static void CreateTrap(NetPacket p)
		{
			GameEntity owner = p.ReadEntity();
			Vector3 position = p.ReadVector3();
			string prefabName = p.ReadString();
			byte level = p.ReadByte();
			ItemQuality quality = (ItemQuality)p.ReadByte();
			byte id = p.ReadByte();
			Trap trap = Trap.Create(prefabName, (int)level, quality, position, owner, true);
			if (trap != null)
			{
				trap.transform.position = position;
				Singleton<NetObjectManager<Trap>>.instance.Add(trap, id);
				return;
			}
			// Logged when Trap.Create returns null; no id is registered in that case.
			Debug.LogError("Could not spawn trap! Obviously this is a bad thing!");
		}

		/// <summary>
		/// Traps are found by the byte id given in CreateTrap. The entity that set off the trap is
		/// passed to Trigger together with a true flag.
		/// </summary>
		private static void TriggerTrap(NetPacket p)
		{
			byte id = p.ReadByte();
			GameEntity trigger = p.ReadEntity();
			Trap @object = Singleton<NetObjectManager<Trap>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.Trigger(trigger, true);
			}
		}

		/// <summary>
		/// Moves an already registered trap to the received position through SetPosition; unknown
		/// ids are ignored.
		/// </summary>
		private static void SetTrapPosition(NetPacket p)
		{
			byte id = p.ReadByte();
			Vector3 position = p.ReadVector3();
			Trap @object = Singleton<NetObjectManager<Trap>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.SetPosition(position);
			}
		}

		/// <summary>
		/// DestroyTrap and DisarmTrap both look up the trap by id and call with a true flag;
		/// neither message carries more than the id.
		/// </summary>
		private static void DestroyTrap(NetPacket p)
		{
			byte id = p.ReadByte();
			Trap @object = Singleton<NetObjectManager<Trap>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.DestroySelf(true);
			}
		}

		private static void DisarmTrap(NetPacket p)
		{
			byte id = p.ReadByte();
			Trap @object = Singleton<NetObjectManager<Trap>>.instance.GetObject(id);
			if (@object != null)
			{
				@object.Disarm(true);
			}
		}

		/// <summary>
		/// Opening a loot container means calling Use on the room control, found by room id and
		/// control byte, with the entity read from the packet.
		/// </summary>
		private static void OpenLootContainer(NetPacket p)
		{
			GameEntity entity = p.ReadEntity();
			ushort roomID = p.ReadUShort();
			byte controlID = p.ReadByte();
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			if (room != null)
			{
				RoomControl roomControl = room.GetRoomControl(controlID);
				if (roomControl != null)
				{
					roomControl.Use(entity);
				}
			}
		}

		private static void SpawnLootInSequence(NetPacket p)
		{
			Vector2 pos = p.ReadVector2();
			// This float is read only to skip it, so that the loot count that follows is read
			// correctly.
			p.ReadFloat();
			byte lootCount = p.ReadByte();
			var lootToSpawn = new System.Collections.Generic.List<InventoryItem>();
			// Items that decode to null are dropped, so the list can be shorter than lootCount.
			for (int i = 0; i < lootCount; i++)
			{
				InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
				if (item != null)
				{
					lootToSpawn.Add(item);
				}
			}
			// Spawning runs as a coroutine on the NetworkManager instance. The room is found from
			// the position converted to Vector3, which gives z = 0.
			MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, lootToSpawn, pos, MonoSingleton<IMap>.instance.GetRoom((Vector3)pos), 0f));
		}

		private static void SpawnSpinningLootItem(NetPacket p)
		{
			ushort roomID = p.ReadUShort();
			byte containerID = p.ReadByte();
			byte lootCount = p.ReadByte();
			var lootToSpawn = new System.Collections.Generic.List<InventoryItem>();
			// All lootCount items are read so that the packet is consumed, even though only the
			// first one is used below.
			for (int i = 0; i < (int)lootCount; i++)
			{
				InventoryItem item = NetUtils.ReadInventoryItemFromPacket(p);
				if (item != null)
				{
					lootToSpawn.Add(item);
				}
			}
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			if (room != null)
			{
				// The container is the first entry in the room's lootContainers whose id equals
				// the received container byte.
				RoomLootContainer roomLootContainer = room.lootContainers.Find((RoomLootContainer x) => x.id == containerID);
				if (roomLootContainer != null)
				{
					roomLootContainer.SpawnSpinningLootItem(lootToSpawn[0]);
				}
			}
		}

		private static void SpawnBonusChest(NetPacket p)
		{
			ushort roomID = p.ReadUShort();
			int money = p.ReadInt();
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			// This test uses Unity's object-to-bool conversion, which is false for a null or
			// destroyed room.
			if (room)
			{
				// The chest starts as QuestRewardType.notSelected and uses the quest giver of the
				// current map's quest. It is stored on the map with SetRewardChest before
				// QuestRewardHandler spawns it.
				MapTarget.RewardChest rewardChest = new MapTarget.RewardChest(QuestRewardType.notSelected, Singleton<MapManager>.instance.map.quest.questGiver, roomID, false, money);
				Singleton<MapManager>.instance.map.SetRewardChest(rewardChest);
				MonoSingleton<QuestRewardHandler>.instance.SpawnRewardChest(rewardChest, true);
			}
		}

		/// <summary>
		/// BonusTypeSelected and BonusCollected carry no payload. Each only sets one flag on
		/// QuestRewardHandler, and only when that handler exists.
		/// </summary>
		private static void BonusTypeSelected(NetPacket p)
		{
			if (MonoSingleton<QuestRewardHandler>.instance != null)
			{
				MonoSingleton<QuestRewardHandler>.instance.hasEveryoneChosenRewards = true;
			}
		}

		private static void BonusCollected(NetPacket p)
		{
			if (MonoSingleton<QuestRewardHandler>.instance != null)
			{
				MonoSingleton<QuestRewardHandler>.instance.hasEveryoneCollectedRewards = true;
			}
		}

		/// <summary>
		/// Carries no payload and only asks CompanyBot to show its quest window when an instance
		/// exists.
		/// </summary>
		private static void DisplayQuestWindow(NetPacket p)
		{
			if (MonoSingleton<CompanyBot>.instance != null)
			{
				MonoSingleton<CompanyBot>.instance.DisplayQuestWindow();
			}
		}

		/// <summary>
		/// Activates the gem on a room control found by room id and control byte. The control must
		/// carry an AbyssGem component; controls without one are ignored.
		/// </summary>
		private static void PlaceAbyssGem(NetPacket p)
		{
			ushort roomID = p.ReadUShort();
			byte controlID = p.ReadByte();
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			if (room != null)
			{
				RoomControl roomControl = room.GetRoomControl(controlID);
				if (roomControl != null)
				{
					AbyssGem component = roomControl.GetComponent<AbyssGem>();
					if (component != null)
					{
						component.ToggleGemActive(true);
					}
				}
			}
		}

		private static void PickupAbyssGem(NetPacket p)
		{
			// The gem type byte is cast to AbyssGemMiscItem.Type and reported to GameManager's
			// gems.
			AbyssGemMiscItem.Type gem = (AbyssGemMiscItem.Type)p.ReadByte();
			MonoSingletonMultiScene<GameManager>.instance.gems.OnGemPickedUp(gem);
		}

		/// <summary>
		/// Carries no payload and only sets the dropped-gem flag on the current map, which is cast
		/// to GameMap.
		/// </summary>
		private static void SetGemOnGround(NetPacket p)
		{
			((GameMap)MonoSingleton<IMap>.instance).hasGemBeenDropped = true;
		}

		/// <summary>
		/// Unknown event ids are ignored, and this message carries nothing beyond the id.
		/// </summary>
		private static void TriggerEvent(NetPacket p)
		{
			RandomEvent randomEvent = RandomEvent.GetByEventID(p.ReadUShort());
			if (randomEvent != null)
			{
				randomEvent.Trigger();
			}
		}

		private static void TriggerStage(NetPacket p)
		{
			ushort id = p.ReadUShort();
			byte stage = p.ReadByte();
			int seed = p.ReadInt();
			RandomEvent byEventID = RandomEvent.GetByEventID(id);
			if (byEventID != null)
			{
				// The seed is assigned after BeginRandom and before ExecuteStage. Any
				// UnityEngine.Random draws made by the stage therefore start from the received
				// seed, and EndRandom closes the bracket after the stage.
				Utils.BeginRandom();
				UnityEngine.Random.seed = seed;
				byEventID.ExecuteStage(stage);
				Utils.EndRandom();
			}
		}

		/// <summary>
		/// Uses the same seeding bracket as TriggerStage, but the stage byte is widened to int and
		/// passed to TriggerGlobalTrigger.
		/// </summary>
		private static void TriggerGlobalTrigger(NetPacket p)
		{
			ushort id = p.ReadUShort();
			byte stage = p.ReadByte();
			int seed = p.ReadInt();
			RandomEvent byEventID = RandomEvent.GetByEventID(id);
			if (byEventID != null)
			{
				Utils.BeginRandom();
				UnityEngine.Random.seed = seed;
				byEventID.TriggerGlobalTrigger((int)stage);
				Utils.EndRandom();
			}
		}

		private static void TriggerEventEnding(NetPacket p)
		{
			// The event id is read before the ending byte, and both are read even when the event
			// is unknown.
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			byte ending = p.ReadByte();
			if (byEventID != null)
			{
				byEventID.TriggerEnding(ending);
			}
		}

		private static void CompleteEvent(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				byEventID.Complete();
			}
		}

		/// <summary>
		/// StartCutscene is called with null as its only argument.
		/// </summary>
		private static void StartCutscene(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				byEventID.StartCutscene(null);
			}
		}

		/// <summary>
		/// The action id and extra int are always read. They reach TriggerAction only when the
		/// event exists and currently has a cutscene playing.
		/// </summary>
		private static void CutsceneAction(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			byte actionID = p.ReadByte();
			int extraData = p.ReadInt();
			if (byEventID != null && byEventID.currentlyPlayedCutscene != null)
			{
				byEventID.currentlyPlayedCutscene.TriggerAction(actionID, extraData);
			}
		}

		private static void StopCutscene(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				byEventID.EndCutscene();
			}
		}

		private static void StartEndscene(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				byEventID.StartEndscene();
			}
		}

		private static void StopEndscene(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				byEventID.EndEndscene();
			}
		}

		/// <summary>
		/// AddBlockingEvent and RemoveBlockingEvent register and unregister the event on
		/// GameManager; unknown ids change nothing.
		/// </summary>
		private static void AddBlockingEvent(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				MonoSingletonMultiScene<GameManager>.instance.AddBlockingEvent(byEventID);
			}
		}

		private static void RemoveBlockingEvent(NetPacket p)
		{
			RandomEvent byEventID = RandomEvent.GetByEventID(p.ReadUShort());
			if (byEventID != null)
			{
				MonoSingletonMultiScene<GameManager>.instance.RemoveBlockingEvent(byEventID);
			}
		}

		/// <summary>
		/// The byte index is forwarded only when the current map, taken as GameMap, has a quest
		/// event with an item handler.
		/// </summary>
		private static void PickUpQuestItem(NetPacket p)
		{
			byte questItemIndex = p.ReadByte();
			GameMap gameMap = MonoSingleton<IMap>.instance as GameMap;
			if (gameMap.questEvent != null && gameMap.questEvent.itemHandler != null)
			{
				gameMap.questEvent.itemHandler.OnItemCollected(questItemIndex);
			}
		}

		/// <summary>
		/// Uses the same guard as PickUpQuestItem, but reports an environment sample index instead
		/// of a quest item index.
		/// </summary>
		private static void PickUpEnvironmentSample(NetPacket p)
		{
			byte sampleIndex = p.ReadByte();
			GameMap gameMap = MonoSingleton<IMap>.instance as GameMap;
			if (gameMap.questEvent != null && gameMap.questEvent.itemHandler != null)
			{
				gameMap.questEvent.itemHandler.OnEnvironmentSampleCollected(sampleIndex);
			}
		}

		/// <summary>
		/// The marker type, room id and color are read in that order. The marker is attached to the
		/// room's GameObject, and rooms not found on the current map get no marker.
		/// </summary>
		private static void CreateMinimapRoomMarker(NetPacket p)
		{
			CombatMiniMapMarker.MarkerType markerType = (CombatMiniMapMarker.MarkerType)p.ReadByte();
			ushort roomID = p.ReadUShort();
			Color col = p.ReadColor();
			Room room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
			if (room != null)
			{
				CombatMiniMap.instance.CreateMarker(room.gameObject, col, markerType);
			}
		}
	}
}
