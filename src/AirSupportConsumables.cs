/*
 * Two placeable consumables with a global cooldown, a drone swarm and an air strike. Each one
 * checks usability against the landing party and its cooldown, and checks the target against the
 * user's room or a room reachable through open doors. Use calls UseConsumable on every peer. On a
 * non-client it then starts a coroutine on the GameManager that spawns entities over time around
 * targetPosition. The swarm spawns ten assault drones near the target floor and syncs them to
 * clients when hosting. The air strike lays twelve staggered floor targets and fires one missile
 * at a randomly picked target every 0.2 s.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

    public class Consumable_DroneSwarm : ConsumableHandler {
        public Consumable_DroneSwarm()
        {
            consumableHandlerType = ConsumableType.droneSwarm;
            hasTarget = false;
            cooldownTime = 30f;
            hasGlobalCooldown = true;
            isPlaceable = true;
        }
  
  	/// <summary>
  	/// Checks run in order and the first failure sets a translated error. On success error stays
  	/// null.
  	/// </summary>
  	public override bool IsUsableBy(Character character, out string error){
  		error = null;
  		LandingParty landingParty = MonoSingleton<LandingPartyHandler>.instance.party;
  		if(landingParty.GetNumberOfAliveMembers() == 0){
  			error = Language.GetTranslationByOriginal("Entire landing party is dead");
  			return false;
  		}
  		if(IsConsumableInCooldown(character)){
  			error = Language.GetTranslationByOriginal("Drone teleporter is in cooldown");
  			return false;
  		}
  		return true;
  	}
  
  	/// <summary>
  	/// A point inside the user's current room is accepted at once. Any other point must lie in a
  	/// map room that DoorsOpenToRoom, given 6, returns as that same room.
  	/// </summary>
  	public override bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error){
  		Room userRoom = user.currentRoom;
  		error = null;
  		if(userRoom.IsInRoom(position))
  			return true;
  		Room roomByPos = MonoSingleton<IMap>.instance.GetRoom(position);
  		// The null test must come first, because the door check dereferences the looked-up room.
  		if(roomByPos == null || userRoom.DoorsOpenToRoom(roomByPos, 6) != roomByPos){
  			error = Language.GetTranslationByOriginal("Target position is not accessible");
  			return false;
  		}
  		return true;
  	}
  
  	/// <summary>
  	/// The consumable is consumed even when the room lookup fails and nothing spawns. Clients stop
  	/// after UseConsumable and receive the drones through the host's spawn and teleport messages.
  	/// </summary>
  	public override void Use(GameEntity user){
  		UseConsumable(user);
  		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
  			return;
  		Room room = MonoSingleton<IMap>.instance.GetRoom(targetPosition);
  		if(room == null)
  			return;
  		MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(TeleportDroneSwarm(user, room, targetPosition));
  	}
  
  	/// <summary>
  	/// Runs ten iterations with a 0.2 s wait in each, so the swarm arrives over about 2 seconds.
  	/// </summary>
  	private System.Collections.IEnumerator TeleportDroneSwarm(GameEntity user, Room room, Vector3 position){
  		int spawnedCount = 0;
          while (spawnedCount < 10) {
              Vector3 dronePosition = position;
              float floorMinY;
              float floorMaxY;

              // The floor band is read at the unjittered target, and only floorMinY is used below.
              // The drone is then placed 0.4 to 0.6 above the bottom of the floor.
              room.FloorBoundaries(dronePosition.x, dronePosition.y, false, out floorMinY, out floorMaxY);

              dronePosition.x += UnityEngine.Random.Range(-0.5f, 0.5f);
              var pos = floorMinY + UnityEngine.Random.Range(0.4f, 0.6f);
              dronePosition.y = pos;

              // Only x is corrected, to the closest safe point within 2.5, so the drone keeps its
              // floor height.
              if (!room.IsSafelyInsideRoom(dronePosition))
                  dronePosition.x = room.GetClosestSafePositionInsideRoom(dronePosition, 2.5f).x;

              var drone = SpawnSwarmDrone(user, room, dronePosition);
              if (drone != null)
                  drone.Teleport(true, true, false, true, false);

              // The host sends the teleport to clients with the same first three flags it used
              // locally.
              if (drone != null && MonoSingletonMultiScene<NetworkManager>.instance.isHost) {
                  HostSend.EntitySync.Teleport(drone, true, true, false);
              }

              yield return new WaitForSeconds(0.2f);

              spawnedCount += 1;
          }
          
          yield break;
      }
  
  	/// <summary>
  	/// The seed is read before Drone.Spawn and sent with the spawn message, so it is the random
  	/// state from before the spawn. A null return means the spawn failed, and the caller checks for
  	/// it.
  	/// </summary>
  	private Drone SpawnSwarmDrone(GameEntity user, Room room, Vector3 position){
  		int currentSeed = UnityEngine.Random.seed;
  		string id = "assault_drone";
  		Drone spawnedDrone = Drone.Spawn(id, user, 0f, 65535);
  		if(spawnedDrone != null){
  			// Depth z is derived from the room's floor offset at this x and y, taking the drone's
  			// onPlatform into account.
  			position.z = room.CalculateZFromFloorOffset(position.x, room.CalculateFloorOffset(position.x, position.y, spawnedDrone.onPlatform, true), false);
  			spawnedDrone.transform.position = position;
  			if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
  				HostSend.EntitySync.SpawnDrone(id, spawnedDrone.id, position, spawnedDrone.floorOffset, currentSeed, user, 0f, false);
  			EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile("drone_assault", null);
  			if(profile != null)
  				spawnedDrone.ai.SetProfile(profile);
  			spawnedDrone.ForceRoomUpdate(null);
  			// When the user is not idle, the drone joins the room's threats. It also takes on each
  			// living threat of the user that it isn't already threatening, with the link added in
  			// both directions.
  			if(user.ai.state != EntityAI.State.idle){
  				user.currentRoom.RegisterThreatEntity(spawnedDrone, false);
  				foreach(Threat.ThreatEntity threat in user.threat.threatEntityList){
  					if(!threat.entity.dead && !spawnedDrone.threat.IsThreatening(threat.entity)){
  						spawnedDrone.threat.AddEntity(threat.entity);
  						threat.entity.threat.AddEntity(spawnedDrone);
  					}
  				}
  			}
  		}
  		return spawnedDrone;
  	}
    }

    public class Consumable_AirStrike : ConsumableHandler {
        /// <summary>
        /// CarpetRadius is where the target row starts, left of the aim point. With a 0.1 spacing,
        /// 12 targets run from x − 0.55 to x + 0.55.
        /// </summary>
        private const int MaxMissiles = 12;
        private const float CarpetRadius = 0.55f;
  
  	public Consumable_AirStrike()
        {
            consumableHandlerType = ConsumableType.airStrike;
            hasTarget = false;
            hasGlobalCooldown = true;
            isPlaceable = true;
        }
  
  	/// <summary>
  	/// Unlike the drone swarm, this also requires the party to be in combat, and that check comes
  	/// first.
  	/// </summary>
  	public override bool IsUsableBy(Character character, out string error){
  		error = null;
  		LandingParty landingParty = MonoSingleton<LandingPartyHandler>.instance.party;
  		if(!landingParty.inCombat){
  			error = Language.GetTranslationByOriginal("Can't be used while out of combat");
  			return false;
  		}
  		if(landingParty.GetNumberOfAliveMembers() == 0){
  			error = Language.GetTranslationByOriginal("Entire landing party is dead");
  			return false;
  		}
  		if(IsConsumableInCooldown(character)){
  			error = Language.GetTranslationByOriginal("Air Strike is in cooldown");
  			return false;
  		}
  		return true;
  	}

    /// <summary>
    /// The door check runs even when the target is in the user's own room. The resolved room must
    /// also be of type outside.
    /// </summary>
    public override bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error)
    {
        var userRoom = user.currentRoom;
        var targetRoom = userRoom;

        error = null;

        if (!userRoom.IsInRoom(position))
            targetRoom = MonoSingleton<IMap>.instance.GetRoom(position);

        if (targetRoom == null || userRoom.DoorsOpenToRoom(targetRoom, 6) != targetRoom)
        {
            error = Language.GetTranslationByOriginal("Target position is not accessible");
            return false;
        }

        if(targetRoom.type != RoomType.outside)
        {
			error = Language.GetTranslationByOriginal("Air Strike is only usable outdoors");
  			return false;
  		}
  		return true;
  	}
  
  	public override void Use(GameEntity user){
  		UseConsumable(user);
  		if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
  			return;
  		Room room = MonoSingleton<IMap>.instance.GetRoom(targetPosition);
  		if(room == null)
  			return;
  		MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(SpawnMissiles(user, room, targetPosition));
  	}
  
  	/// <summary>
  	/// Damage per missile is 50 + 80 × level, so level 3 gives 290.
  	/// </summary>
  	private System.Collections.IEnumerator SpawnMissiles(GameEntity user, Room room, Vector3 position){
  		float damage = 50f + 80f * user.stats.level;
  		Vector3 spawnPosition = position;
  		// The spawn side follows the target's half of the room. A target right of centre gives
  		// spawnFromLeft true.
  		bool spawnFromLeft = spawnPosition.x > room.boundaries.x + room.boundaries.width / 2f;
  		// Missiles start just under the ceiling, two wall thicknesses below the top, at a fixed
  		// depth of −5.
  		spawnPosition.y = room.boundaries.y + room.boundaries.height - 2f * room.thicknessOfWalls;
  		spawnPosition.z = -5f;
  		List<Vector3> targets = new List<Vector3>();
  		float x = position.x - CarpetRadius;
  		float y = position.y;
  		AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.airstrikeRocketWooshing);
  		for(int i = 0; i < MaxMissiles; i++){
  			float targetSpacing = 0.1f;
              float floorMinY;
              float floorMaxY;
              // x and y never change in this loop, so every target uses the same floor band.
              room.FloorBoundaries(x, y, false, out floorMinY, out floorMaxY);
              // Even indices sit at 25% of the floor depth and odd ones at 75%. For example, i = 0
              // lands at x − 0.55 low and i = 1 at x − 0.45 high.
              Vector3 target = new Vector3(x + (float)i * targetSpacing, floorMinY + (((i & 1) != 0) ? 0.75f : 0.25f) * (floorMaxY - floorMinY));
              target.z = room.CalculateZFromFloorOffset(target.x, room.CalculateFloorOffset(target.x, target.y, false, true), false);
              targets.Add(target);
          }
          {
              for (int i = 0; i < MaxMissiles; ++i)
              {
                  // Each of the twelve missiles takes its target from GetRandom over the list.
                  Vector3 target = targets.GetRandom<Vector3>(true);
                  // This reduces to target.x ∓ 0.5. With spawnFromLeft true and a target at 10.2,
                  // the missile starts at 9.7, then is clamped to within 1.5 of a safe point if
                  // needed.
                  spawnPosition.x = position.x + (!spawnFromLeft ? 1f : -1f) * 0.5f - (position.x - target.x);
                  if (!room.IsSafelyInsideRoom(spawnPosition))
                      spawnPosition.x = room.GetClosestSafePositionInsideRoom(spawnPosition, 1.5f).x;
                  Projectile projectile = Projectile.Spawn(user, ProjectileModel.airStrikeMissile, spawnPosition, false);
                  if (projectile != null)
                      projectile.FireMissile(user, target, damage, true);
                  yield return new WaitForSeconds(0.2f);
              }
              yield break;
          }
      }
    }
