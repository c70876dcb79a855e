/*
 * Moves an elevator platform between the floors of its ElevatorShaft. The platform is driven by
 * one Process call per frame. The public StartMoving overloads set a target height in nextLevel
 * and start a ride. Each frame, Process updates the speed, steps the height and carries passengers
 * and attached objects along. When the height reaches or passes nextLevel, StopMovement snaps it
 * there. QueueCall forces braking mid-ride, and once the speed drops to 0.1 the queued floor is
 * started from where the platform is. The halt flags stop a ride carrying player characters midway
 * between floors until ReleaseElevator runs. While moving, the host broadcasts the position, and
 * ElevatorPositionSync corrects a drifting copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions;

public class Platform
{
    public delegate void OnStartMovingCB(bool up);
    public event OnStartMovingCB OnStartMoving;
    public delegate void OnStopMovingCB();
    public event OnStopMovingCB OnStopMoving;
    public event Action<Vector3> OnMove;

    /// <summary>
    /// Seconds between host ElevatorUpdate messages during a ride; Process adds deltaTime to
    /// timeSinceLastPositionSync, sends once it reaches 0.25 and resets it, and each new ride also
    /// resets it.
    /// </summary>
    private const float MultiplayerSyncInterval = 0.25f;
    /// <summary>
    /// The height gap (world units) a sync must exceed before snapping.
    /// </summary>
    private const float MaxElevatorDrift = 0.5f;
    /// <summary>
    /// Floor to ride to once the current ride has braked, or -1 for none; QueueCall sets it,
    /// CalculateSpeed and ReleaseElevator consume it, and the private StartMoving clears it unless
    /// the ride is being halted.
    /// </summary>
    private int queuedFloor = -1;

    public Platform(ElevatorShaft parentRoom, float yCoord, float size)
    {
        room = parentRoom;
        isMovingUp = true;
        isIdle = true;
        isMoving = false;
        isDecelerating = false;
        platformHeight = yCoord;
        platformSize = size;
        nextLevel = 0;
        platformMaxSpeed = 1.5f;
        // Acceleration equals the top speed, so reaching top speed from rest always takes one
        // second: with passengers 1.5 units/s at 1.5 units/s², without them 7.5 at 7.5.
        platformAcceleration = platformMaxSpeed;
        platformSpeed = 0;
        motionBlurTimeout = 0;
        platformLevel = 0;
        objectsOnPlatform = new List<GameObject>();
        entitiesOnPlatform = new List<Entity>();
    }

    public bool isSpecialPlatform => !room.fullSizePlatform;

    /// <summary>
    /// On clients this reports whatever SetHasPassengers last stored. Elsewhere a partial-size
    /// platform counts only entities registered through AddEntityToPlatform, while a full-size one
    /// counts every entity in the shaft, dead ones included.
    /// </summary>
    public bool hasPassengers
    {
        get
        {
            if (NetworkManager.instance.isClient)
                return hasPassengersOverride;
            return isSpecialPlatform ? entitiesOnPlatform.Count != 0 : room.entities.Count != 0;
        }
    }

    /// <summary>
    /// Counts living non-NPC entities; unlike hasPassengers, it has no client override.
    /// </summary>
    public bool hasPlayerCharacterPassengers
    {
        get
        {
            if (isSpecialPlatform)
                return entitiesOnPlatform.FindAll(e => !e.isNPC && !e.dead).Count != 0;

            return room.entities.FindAll(e => !e.isNPC && !e.dead).Count != 0;
        }
    }

    /// <summary>
    /// An empty platform moves five times faster and accelerates five times harder (7.5 instead of
    /// 1.5), which shortens trips for calls to an empty car.
    /// </summary>
    private float actualMaxSpeed => (hasPassengers ? 1f : 5f) * platformMaxSpeed;
    private float actualAcceleration => (hasPassengers ? 1f : 5f) * platformAcceleration;

    /// <summary>
    /// A requested halt only takes effect while a living player character is aboard; otherwise
    /// StartMoving and StopMovement behave as if no halt was requested.
    /// </summary>
    private bool shouldBeHaltedBetweenFloors => haltElevatorBetweenFloors && hasPlayerCharacterPassengers;

    //exposing the 3x variables
    public bool idle => isIdle;
    public bool moving => isMoving;
    public float height => platformHeight;
    public float size => platformSize;
    public int level => platformLevel;
    /// <summary>
    /// True only after a ride has actually started under the halt, because the private StartMoving
    /// sets elevatorStartedMovingAfterHalt at that point.
    /// </summary>
    public bool halted => shouldBeHaltedBetweenFloors && elevatorStartedMovingAfterHalt;

    public void InitPlatform(int layer)
    {
        platformLayer = layer;
        display = room.display;
        if (display != null)
        {
            // The display is one-based, so level 0 shows as 1.
            display.SetValue(platformLevel + 1);
        }
    }

    /// <summary>
    /// Places the platform without moving passengers, so callers such as ForceFloor and
    /// ElevatorPositionSync shift them afterwards; with the default floor of -1 the display shows
    /// 0.
    /// </summary>
    public void SetPlatformHeight(float height, int floor = -1)
    {
        platformHeight = height;
        platformLevel = floor;
        room.SetLayerHeight(platformLayer, platformHeight);
        if (display != null)
        {
            display.SetValue(floor + 1);
        }
    }

    /// <summary>
    /// While stopped, it only expires the motion-blur timer and ends a halt once no player
    /// character is aboard: clients just clear the flags, while the host or an offline game calls
    /// ReleaseElevator, which resumes the ride.
    /// </summary>
    public void Process()
    {
        if (!isMoving)
        {
            if (motionBlurTimeout != 0 && motionBlurTimeout < Time.time)
                motionBlurTimeout = 0;
            if (haltElevatorBetweenFloors && elevatorStartedMovingAfterHalt && !hasPlayerCharacterPassengers)
            {
                if (NetworkManager.instance.isClient)
                {
                    haltElevatorBetweenFloors = false;
                    elevatorStartedMovingAfterHalt = false;
                }
                else
                    ReleaseElevator();
            }
            return;
        }

        float heightAdded = 0;
        // Runs before the height step; when braking for a queued floor, CalculateSpeed may already
        // start the new ride here, so this frame's step uses the new nextLevel and direction.
        CalculateSpeed();
        ProcessElevatorOneLiners();

        //start with longer calculation
        if (isMovingUp)
        {
            heightAdded = Time.deltaTime * platformSpeed;
            platformHeight += heightAdded;
            // One frame can step past nextLevel; StopMovement snaps back. StartMoving(int) presets
            // platformLevel one short of the floor so this increment lands on it. A halted stop at
            // the midpoint also increments it, and ReleaseElevator's StartMoving(int) later
            // recomputes it.
            if (platformHeight >= nextLevel)
            {
                platformLevel++;
                if (display != null)
                    display.SetValue(platformLevel + 1);
                StopMovement();
                return;
            }
        }
        else
        {
            heightAdded = -Time.deltaTime * platformSpeed;
            platformHeight += heightAdded;
            if (platformHeight <= nextLevel)
            {
                platformLevel--;
                if (display != null)
                    display.SetValue(platformLevel + 1);
                StopMovement();
                return;
            }
        }
        //just set -- reason is for above, since it can pass it the destination level, set the final height before updating
        room.SetLayerHeight(platformLayer, platformHeight);
        // Entities are set to platformHeight directly, while static objects and OnMove listeners
        // receive this frame's offset.
        MovePassengers(new Vector3(0, heightAdded, 0));

        if (NetworkManager.instance.isHost)
        {
            timeSinceLastPositionSync += Time.deltaTime;
            if (timeSinceLastPositionSync >= MultiplayerSyncInterval)
            {
                timeSinceLastPositionSync = 0f;
                HostSend.WorldSync.ElevatorUpdate(room);
            }
        }
    }
    /// <summary>
    /// Plays the stop sound and refreshes collisions of living entities in this room. It keeps
    /// motion blur for 0.5 s, then snaps to nextLevel and moves passengers by the leftover
    /// distance. A halted stop raises the elevator-stopped event condition instead of OnStopMoving.
    /// </summary>
    private void StopMovement()
    {
        var elevatorPlatform = room.GetObjectOnLayer(0, platformLayer);

        var soundContainer = elevatorPlatform.GetComponent<ElevatorSoundContainer>();
        if (soundContainer != null)
        {
            AudioHandler.instance.ElevatorStopSound(soundContainer.stopSound);
        }
        else
        {
            AudioHandler.instance.ElevatorStopSound(CombatSoundContainer.instance.soundAssets[(int)CombatSound.elevatorEnd]);
        }

        //update all collisions
        foreach (Entity test in room.entities)
        {
            if (test.dead || test.currentRoom != room)
                continue;
            test.collisionEntity.ForceUpdate();
        }
        motionBlurTimeout = Time.time + 0.5f;
        platformSpeed = 0;
        isMoving = false;

        // Negative after an overshoot: reaching 10.03 with nextLevel 10 gives -0.03, pulling
        // passengers back down with the platform.
        float heightTraveled = nextLevel - platformHeight;
        platformHeight = nextLevel;
        room.SetLayerHeight(platformLayer, platformHeight);
        MovePassengers(new Vector3(0, heightTraveled, 0));

        if (OnStopMoving != null && !shouldBeHaltedBetweenFloors)
        {
            OnStopMoving();
        }

        if (shouldBeHaltedBetweenFloors)
        {
            EventCondition_ElevatorStopped.TriggerCondition(room);
            isMoving = false; 	//Moved after deceleration; this keeps Process from blocking controls after collision with another entity
        }
    }
    /// <summary>
    /// Only plays the stop sound when a queued call redirects a ride; the ride state is then set up
    /// by the private StartMoving.
    /// </summary>
    private void StopMovementInOrderToChangeDirection()
    {
        var elevatorPlatform = room.GetObjectOnLayer(0, platformLayer);

        var soundContainer = elevatorPlatform.GetComponent<ElevatorSoundContainer>();
        if (soundContainer != null)
        {
            AudioHandler.instance.ElevatorStopSound(soundContainer.stopSound);
        }
        else
        {
            AudioHandler.instance.ElevatorStopSound(CombatSoundContainer.instance.soundAssets[(int)CombatSound.elevatorEnd]);
        }
    }

    /// <summary>
    /// On a partial-size platform, the host and offline games move only registered entities, while
    /// clients and full-size platforms use every shaft entity. Entities count only when they are in
    /// this room and flagged onPlatform, and they keep their x and z.
    /// </summary>
    private void MovePassengers(Vector3 offset)
    {
        var passengerList = isSpecialPlatform && !NetworkManager.instance.isClient ? entitiesOnPlatform : room.entities;
        passengerList.ForEach(entity =>
        {
            var pos = entity.transform.position;
            if (entity.currentRoom != room)
                return;
            if (!entity.onPlatform)
                return;
            pos.y = platformHeight;
            entity.UpdatePositionOnPlatform(pos);

            entity.collisionEntity.ForceUpdate();
        });
        foreach (GameObject test in objectsOnPlatform)
        {
            Vector3 pos = test.transform.position;
            pos += offset;
            test.transform.position = pos;
        }
        OnMove?.Invoke(offset);
    }

    private void CalculateSpeed()
    {
        // Braking distance v²/(2a): at speed 1.5 and acceleration 1.5 it is 0.75, so braking
        // starts once less than 0.75 remains. The flag stays set until the next StartMoving clears
        // it.
        float distanceToStop = (platformSpeed * platformSpeed) / (2f * actualAcceleration);
        var distanceToTravel = Mathf.Abs(platformHeight - nextLevel);
        //start sub-model
        if (!isDecelerating && distanceToTravel < distanceToStop)
        {
            isDecelerating = true;
        }
        //end sub-model
        if (isDecelerating)
        {
            platformSpeed -= Time.deltaTime * actualAcceleration;
            // The speed is floored at 0.1 so the platform creeps to nextLevel instead of stalling
            // short. With a queued floor and no halt, the ride stops here instead; off clients the
            // queued ride starts at once, while on clients it stays stopped until the next
            // StartMoving call.
            if (platformSpeed <= 0.1f)
            {
                if (queuedFloor >= 0 && !haltElevatorBetweenFloors)
                {
                    isMoving = false;
                    if (!NetworkManager.instance.isClient)
                        StartMoving(queuedFloor);
                }
                else
                {
                    platformSpeed = 0.1f;
                }
            }
        }
        else if (platformSpeed < actualMaxSpeed)
        {
            // Clamped so the speed never overshoots the current cap.
            platformSpeed += Time.deltaTime * actualAcceleration;
            if (platformSpeed > actualMaxSpeed)
                platformSpeed = actualMaxSpeed;
        }
    }
    /// <summary>
    /// Once per ride (StartMoving resets oneLinerSaid), a random crew member who is not talking
    /// speaks when less than half the start-to-target floor distance remains. A coin flip picks a
    /// room-specific line or the generic one. For room types missing from the switch, the specific
    /// branch says nothing, but the flag is still set.
    /// </summary>
    private void ProcessElevatorOneLiners()
    {
        float distanceToStop = (platformSpeed * platformSpeed) / (2f * actualAcceleration);
        var distanceToTravel = Mathf.Abs(platformHeight - nextLevel);
        var distanceBetweenTwoFloors = Mathf.Abs(startFloorHeight - targetFloorHeight);
        //start sub-model
        if (distanceToTravel < distanceBetweenTwoFloors / 2f && !oneLinerSaid)
        {
            List<GameEntity> crewMembers = new List<GameEntity>();
            foreach (var entity in room.entities)
            {
                if (entity is GameEntity)
                {
                    GameEntity enemy = entity as GameEntity;
                    if (enemy.IsType(GameEntityType.crewMember) && !enemy.IsTalking)
                        crewMembers.Add(enemy);
                }
            }
            if (crewMembers.Count > 0)
            {
                oneLinerSaid = true;
                var speaker = crewMembers.GetRandom();

                if (Utils.FlipCoin(0.5f))
                {
                    switch (room.insideRoomType)
                    {
                        case InsideRoomType.cyborgBunker:
                        case InsideRoomType.cyborgBunkerBlue:
                        case InsideRoomType.cyborgBunkerGreen:
                        case InsideRoomType.cyborgBunkerRed:
                            speaker.SayLine("elevator_ride_one_liners_cyborg");
                            break;
                        case InsideRoomType.mine:
                            speaker.SayLine("elevator_ride_one_liners_mine");
                            break;
                        case InsideRoomType.templeBunkerWarm:
                        case InsideRoomType.templeBunkerCool:
                            speaker.SayLine("elevator_ride_one_liners_temple");
                            break;
                        case InsideRoomType.pacifierBunker:
                            speaker.SayLine("elevator_ride_one_liners_pacifier");
                            break;
                        case InsideRoomType.gloriousCave:
                        case InsideRoomType.gloriousBunker:
                        case InsideRoomType.gloriousBunkerGreen:
                        case InsideRoomType.gloriousBunkerPurple:
                            speaker.SayLine("elevator_ride_one_liners_glorious");
                            break;
                    }
                }
                else
                    speaker.SayLine("elevator_ride_one_liners");
            }
        }
    }
    /// <summary>
    /// Ignored while already moving. The public overloads must set nextLevel and the direction
    /// first; only a halt replaces nextLevel here. It plays the start sound, drops the control
    /// tasks of player characters and resets each living entity's platform position before the ride
    /// begins.
    /// </summary>
    private void StartMoving()
    {
        if (isMoving) return;

        var elevatorPlatform = room.GetObjectOnLayer(0, platformLayer);

        var soundContainer = elevatorPlatform.GetComponent<ElevatorSoundContainer>();
        if (soundContainer != null)
        {
            AudioHandler.instance.ElevatorStartSound(elevatorPlatform, soundContainer.loopSound, soundContainer.startSound);
        }
        else
        {
            AudioHandler.instance.ElevatorStartSound(elevatorPlatform, CombatSoundContainer.instance.soundAssets[(int)CombatSound.elevatorRideLoop], CombatSoundContainer.instance.soundAssets[(int)CombatSound.elevatorStart]);
        }

        //Unstick all collisions; clear char tasks if any present
        bool hasCharacters = false;
        foreach (Entity test in room.entities)
        {
            if (test.dead || test.currentRoom != room)
                continue;
            if (!test.isNPC)
            {
                hasCharacters = true;
                var character = (Character)test;
                character.RemoveAllControlTasks();
            }
            test.ResetPositionOnPlatform();
        }
        if (hasCharacters)
            motionBlurTimeout = 0; //turn off motion blur instantly to not break the elevator gif
        isMoving = true;
        OnStartMoving?.Invoke(isMovingUp);
        isDecelerating = false;
        timeSinceLastPositionSync = 0f;
        // These two heights only feed the one-liner timing check.
        startFloorHeight = room.GetFloorHeight(platformLevel);
        var level = platformLevel + (isMovingUp ? 1 : -1);
        targetFloorHeight = room.GetFloorHeight(level);
        oneLinerSaid = false;

        if (!shouldBeHaltedBetweenFloors)
        {
            queuedFloor = -1;
        }
        else
        {
            level = platformLevel + (isMovingUp ? 1 : -1);
            // A halt aims at the midpoint of the current and next floor heights: floors at 0 and 6
            // while going up give nextLevel 3.
            nextLevel = (room.GetFloorHeight(platformLevel) + room.GetFloorHeight(level)) / 2;
            elevatorStartedMovingAfterHalt = true;
        }
    }

    /// <summary>
    /// On clients a new command overrides a ride in progress by zeroing its speed, while the host
    /// and offline games ignore it during a ride. GetNextDoorHeight may change both isMovingUp and
    /// targetFloor through their refs, and the host broadcasts the direction after that change.
    /// </summary>
    public void StartMoving(bool up)
    {
        if (NetworkManager.instance.isClient && isMoving)
        {
            platformSpeed = 0;
            isMoving = false;
        }
        if (isMoving) return;

        isMovingUp = up;
        nextLevel = room.GetNextDoorHeight(platformLevel, ref isMovingUp, ref targetFloor);
        if (NetworkManager.instance.isHost)
            HostSend.WorldSync.MoveElevator(room, isMovingUp);
        StartMoving();
    }

    /// <summary>
    /// Direction comes from comparing the current height with the floor's door height. If the
    /// heights are equal it counts as down: platformLevel becomes floor+1, and the first Process
    /// stops it at once and decrements the level back to floor.
    /// </summary>
    public void StartMoving(int floor)
    {
        if (NetworkManager.instance.isClient && isMoving)
        {
            platformSpeed = 0;
            isMoving = false;
        }
        if (isMoving) return;

        if (NetworkManager.instance.isHost)
            HostSend.WorldSync.MoveElevatorToFloor(room, floor, queuedFloor >= 0 && !shouldBeHaltedBetweenFloors);

        nextLevel = room.GetDoorHeight(floor);
        isMovingUp = platformHeight < nextLevel;
        platformLevel = isMovingUp ? floor - 1 : floor + 1;
        targetFloor = floor;
        if (queuedFloor >= 0 && !shouldBeHaltedBetweenFloors)
        {
            StopMovementInOrderToChangeDirection();
        }

        StartMoving();
    }

    /// <summary>
    /// The host and offline games ignore calls while stopped and calls for the floor already
    /// targeted (door heights within 0.1); clients always accept them. Braking starts immediately,
    /// and a later call overwrites an earlier queued floor.
    /// </summary>
    public void QueueCall(int floor)
    {
        var isClient = NetworkManager.instance.isClient;

        if (!isClient && !isMoving)
            return;

        if (!isClient && Mathf.Abs(nextLevel - room.GetDoorHeight(floor)) < 0.1f)
            return;

        queuedFloor = floor;
        isDecelerating = true;
        if (NetworkManager.instance.isHost)
            HostSend.WorldSync.QueueElevatorCall(room, floor);
    }

    public void HaltElevatorBetweenFloors()
    {
        // Only sets the flag; it applies at the next ride start, and only while a player character
        // is aboard.
        haltElevatorBetweenFloors = true;
    }

    /// <summary>
    /// Does nothing unless a halt was requested. Otherwise it resumes toward the queued floor if
    /// one exists, or else toward the floor the halted ride was heading to.
    /// </summary>
    public void ReleaseElevator()
    {
        if (haltElevatorBetweenFloors)
        {
            haltElevatorBetweenFloors = false;
            elevatorStartedMovingAfterHalt = false;
            StartMoving(queuedFloor < 0 ? targetFloor : queuedFloor);
        }
    }

    /// <summary>
    /// Duplicates are ignored; listed objects are shifted by each movement offset.
    /// </summary>
    public void AddStaticObjectToPlatform(GameObject staticObject)
    {
        if (!objectsOnPlatform.Contains(staticObject))
            objectsOnPlatform.Add(staticObject);
    }

    public void RemoveStaticObjectFromPlatform(GameObject staticObject)
    {
        if (objectsOnPlatform.Contains(staticObject))
            objectsOnPlatform.Remove(staticObject);
    }
    
    /// <summary>
    /// Gives the entity a back-reference to this platform, which RemoveEntityFromPlatform clears
    /// again.
    /// </summary>
    public void AddEntityToPlatform(Entity entity)
    {
        if (!entitiesOnPlatform.Contains(entity))
        {
            entitiesOnPlatform.Add(entity);
            entity.specialPlatform = this;
        }
    }

    public void RemoveEntityFromPlatform(Entity entity)
    {
        if (entitiesOnPlatform.Contains(entity))
        {
            entitiesOnPlatform.Remove(entity);
            entity.specialPlatform = null;
        }
    }

    /// <summary>
    /// The stored value is only read on clients, by hasPassengers.
    /// </summary>
    public void SetHasPassengers(bool hasPassengers)
    {
        hasPassengersOverride = hasPassengers;
    }

    /// <summary>
    /// The platform height is the floor height minus the shaft's door Y offset, and passengers move
    /// by the difference. This does not end a ride in progress.
    /// </summary>
    public void ForceFloor(int floor)
    {
        var nextHeight = room.GetFloorHeight(floor) - room.GetDoorPositionY();
        var lastHeight = platformHeight;
        SetPlatformHeight(nextHeight, floor);
        MovePassengers(new Vector3(0, nextHeight - lastHeight, 0));
    }

    /// <summary>
    /// Snaps only when the drift exceeds 0.5: a local height of 3.2 against 3.9 moves the platform
    /// and passengers by +0.7, while 3.6 is left alone.
    /// </summary>
    public void ElevatorPositionSync(float actualHeight, byte actualFloor)
    {
        if (Mathf.Abs(platformHeight - actualHeight) > MaxElevatorDrift)
        {
            var lastHeight = platformHeight;
            SetPlatformHeight(actualHeight, actualFloor);
            MovePassengers(new Vector3(0, actualHeight - lastHeight, 0));
        }
    }

    private ElevatorShaft room;
    private int platformLayer;
    private bool isMovingUp;
    private bool isIdle;
    private bool isMoving;
    private bool isDecelerating;
    private float platformHeight;
    private float platformSize;
    /// <summary>
    /// A height in world units, not a floor index.
    /// </summary>
    private float nextLevel;
    private float platformMaxSpeed;
    private float platformAcceleration;
    private float platformSpeed;
    private float motionBlurTimeout;
    /// <summary>
    /// Floor index; the display shows it plus one.
    /// </summary>
    private int platformLevel;
    private PlatformDisplay display;
    private List<GameObject> objectsOnPlatform;
    private List<Entity> entitiesOnPlatform;
    private float timeSinceLastPositionSync;
    private bool hasPassengersOverride;
    private bool haltElevatorBetweenFloors;
    private bool elevatorStartedMovingAfterHalt;
    private int targetFloor;
    private float startFloorHeight;
    private float targetFloorHeight;
    private bool oneLinerSaid;
}
