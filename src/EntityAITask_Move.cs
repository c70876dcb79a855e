/*
 * Moves an entity along a grid path toward a target position, one frame at a time. Callers set the
 * destination with SetTargetPosition, and each Process call then runs ProcessTask. ProcessTask
 * first checks waiting conditions: a failed-path halt, closed doors, bulkheads, incapacitation, a
 * snare, a moving elevator platform, or avoidMovement. It then rebuilds the path through
 * GeneratePath when ShouldPathBeGenerated asks for it, and steps through the nodes with
 * MoveToDirection. The path list, currentNode, target and the blocking flags are shared across
 * these methods and persist between frames.
 */
using System.Collections.Generic;
using UnityEngine;

//Controls the movement of an entity towards a target position
public class EntityAITask_Move : EntityAITask
{
	/// <summary>
	/// Seconds that movement stays halted after a failed path generation.
	/// </summary>
	const float maxUpdateInterval = 2.0f;
    /// <summary>
    /// The minimum sets the completion distance (less hysteresis); the maximum sets the radius
    /// where the task stops before it starts, and is checked while waiting at doors.
    /// </summary>
    protected float targetDistanceMin, targetDistanceMax;
    protected Entity movementSpeedTarget;
    protected float movementSpeedMultiplier;
    float overrideFloorOffset = 0;
    RoomCollidableElement blockingObject;
    protected bool ignoreObjects;
    /// <summary>
    /// wasMovingLeft and nextDirectionChange debounce facing changes in GetMovementDirection.
    /// </summary>
    bool wasMovingLeft;
    protected bool isMoving;
    float nextDirectionChange;
    protected bool ignoreClosedDoors;
    /// <summary>
    /// While either flag is set, ProcessTask only rechecks the blockage and does not move.
    /// </summary>
    protected bool routeBlockedByDoors, routeBlockedByShit;
    /// <summary>
    /// Door checks are throttled to one every 0.5 seconds using this time.
    /// </summary>
    float nextClosedDoorCheck;
    Entity entity;
    protected Transform myTransform;
    bool movingLeft, movingRight, reachedTargt;
    /// <summary>
    /// target.x is a world x but target.y is a floor offset, not a height; actualTarget is the
    /// world point (floor height plus that offset), and targetOld is the target at the last path
    /// generation.
    /// </summary>
    protected Vector2 target, targetOld, actualTarget;
    Room targetRoom;
    bool targetChanged;
    bool pathGenerated, pathIsMonotonic;
    protected Room pathRoom;
    /// <summary>
    /// Set when clamping the floor offset stopped vertical motion; distance checks then ignore
    /// height.
    /// </summary>
    bool reachedVerticalLimit;
    List<Vector2> path;
    /// <summary>
    /// Index into path, walked downward toward 0; a negative value means the path has been used up.
    /// </summary>
    int currentNode;
    protected bool isPathDirty;
    bool wasUnableToGeneratePath;
    float generationFailureHaltTimer;

    public EntityAITask_Move(EntityAI ai, float minDistance = 0,float maxDistance = 0) : base(ai){
        entity = ai.entity;
        myTransform = entity.transform;
        taskType = AITask.move;
        targetDistanceMin = minDistance;
        targetDistanceMax = maxDistance;
        movementSpeedTarget = entity;
        movementSpeedMultiplier = 1;
        // A maximum below the minimum is raised to it, so (2, 1) becomes (2, 2).
        if(maxDistance < minDistance)
            targetDistanceMax = minDistance;
    }

    public override string GetDescription(){
        return "Moving";
    }

    public override bool Process(){
        return ProcessTask();
    }

    public override void DoHaltCleanup(){
        StopMovement();
    }

    public override void Destroy(){
        // Clears the walk state but keeps the current facing.
        if(entity != null)
            entity.ToggleWalkState(false, entity.walkingLeft);
        isMoving = false;
    }

    //Processes the task
    protected bool ProcessTask(){
        // The distances are sampled before any movement this frame; the sub-steps below recompute
        // distance after moving.
        Room r = entity.currentRoom;
        // With a hysteresis of 0.1 and a minimum of 1, minRange is 0.9; with a minimum of 0 it is
        // still 0.1.
        float minRange = Mathf.Max(hysteresis,targetDistanceMin-hysteresis);
        // A maximum of 0 still gives a 0.1 stop radius before the task has activated.
        float maxRange = Mathf.Max(.1f,targetDistanceMax);
        float distance = Vector2.Distance(myTransform.position,actualTarget);
        // Horizontal only; used when the path ends in the target room.
        float xDistance = Mathf.Abs(myTransform.position.x-target.x);

        if(r == null)
            return false;

        // For two seconds after a failed generation, every frame stops and returns false;
        // afterwards the flag is cleared and pathing may retry.
        if(wasUnableToGeneratePath && Time.time < generationFailureHaltTimer){
            StopMovement();
            return false;
        }else
            wasUnableToGeneratePath = false;

        if(routeBlockedByDoors){
            // If the entity is already horizontally within the maximum distance, the task
            // completes instead of waiting for the door.
            if(IsWithinTargetRange()){
                routeBlockedByDoors = false;
                Complete();
                StopMovement();
                return true;
            }else if(Time.time > nextClosedDoorCheck){
                routeBlockedByDoors = IsRouteBlockedByDoors();
                nextClosedDoorCheck = Time.time+0.5f;
            }
            return false;
        }else if(routeBlockedByShit){
            // Bulkheads are rechecked every frame, without the door throttle.
            routeBlockedByShit = IsRouteBlockedByBulkheads();
            return false;
        }

        //if the entity was disabled for whatever reason, don't do anything
        if(entity.GetState(Entity.State.incapacitated) || entity.inAir || entity.incapacitated){
            // Airborne for under 0.1 seconds keeps the task running without clearing the walk
            // state.
            if(entity.inAir && entity.timeInAir < 0.1f)
                return true;
            StopMovement();
            return false;
        }

        if(entity.GetState(Entity.State.snare)){
            //Entity is snared and is within range of it's target
            if(IsWithinTargetRange()){
                // A snared entity within range completes, but the frame still reports false.
                Complete();
            }
            StopMovement();
            return false;
        }

        if(entity.onPlatform && r.IsElevator() && ((ElevatorShaft)r).IsPlatformMoving()){
            StopMovement();
            return true;
        }

        if(entity.GetState(Entity.State.avoidMovement)){
            StopMovement();
            return true;
        }

        // GeneratePath creates the list before pathfinding, so a failed search leaves an empty
        // list and is handled by the empty-path branch below.
        if(ShouldPathBeGenerated()){
            GeneratePath(entity.currentRoom);
            if(path == null){
                Complete();
                return false;
            }
        }

        if(path == null || path.Count == 0){
            //Path doesn't exist or is empty, move to the next task
            StopMovement();
            Complete();
            return true;
        }

        // Before activation, an entity already inside maxRange completes without ever moving.
        if(distance < maxRange && !executing){
            StopMovement();
            Complete();
            return false;
        }

        if(!executing){
            Activate();
        }
        ((GameEntity)entity).targetPosition = target;

        //normalizes NPCs speeds to the players
        int updateMultiplier = entity.isNPC ? 1 : 2;
        // Players take two half-length sub-steps, for example 0.02 s becomes two 0.01 s steps,
        // while NPCs take a single step.
        float updateFrametime = Time.deltaTime/updateMultiplier;
        bool broke = false;

        for(int c = 0; c < updateMultiplier; ++c){
            if(broke)
                break;

            // Nodes remain while currentNode is zero or more; otherwise the path is rebuilt from
            // the current room.
            if(currentNode >= 0){
                if(IsRouteBlockedByBulkheads()){
                    if(entity.walking)
                        StopMovement();
                    routeBlockedByShit = true;
                    return false;
                }
                // The checkpoint lies past the left boundary or the right inner wall, so the step
                // would leave the room; this is allowed only into an existing neighbour through an
                // open door.
                if((movingLeft && path[currentNode].x < r.boundaries.x) ||
                    (movingRight && path[currentNode].x > r.boundaries.x + r.boundaries.width - r.thicknessOfWalls)){
                    // In shafts without a full-size platform, the neighbour depends on the floor
                    // height at the entity's position.
                    bool altRoomRequired = r.IsElevator() && !((ElevatorShaft)r).fullSizePlatform;
                    Room r2 = null;
                    if(altRoomRequired){
                        Vector3 pos = entity.transform.position;
                        r2 = r.GetRoomAtDirection(movingLeft,true,true,r.FloorHeight(pos.x,pos.y));
                    }else
                        r2 = r.GetRoomAtDirection(movingLeft);
                    if(r2 == null || !r.IsDoorBetweenRoomsOpen(r2)){
                        if(entity.walking)
                            StopMovement();
                        return false;
                    }
                }
                // A true result means the checkpoint's x was reached, so the index moves to the
                // next node.
                if(MoveToDirection(r,path[currentNode],updateFrametime)){
                    currentNode--;
                    if(currentNode < 0){
                        //end of path reached
                        if(r == targetRoom){
                            //Done
                            if(xDistance > maxRange){
                                GeneratePath(r);
                                return true;
                            }
                            StopMovement();
                            Complete();
                            broke = true;
                            return true;
                        }else{
                            //generate a new path if not in the same room as the target, since reaching the destination requires a change in floor
                            float level = r.IsElevator() ? ((ElevatorShaft)r).GetFloorHeightForFloorWhichIsRelativelyClose(myTransform.position.y, true) : r.boundaries.y;
                            Room roomDir = r.GetRoomAtDirection(target.x<myTransform.position.x,true,true,level);
                            GeneratePath(roomDir);
                            if(currentNode < 0){
                                StopMovement();
                                return false;
                            }
                        }
                    }else{
                        reachedVerticalLimit = false;
                    }
                }
                // After hitting the vertical limit, only the x distance counts, since the target
                // height cannot be reached.
                distance = (reachedVerticalLimit) ? Mathf.Abs(myTransform.position.x-target.x) : Vector2.Distance(myTransform.position,actualTarget);
                if(distance < minRange){
                    StopMovement();
                    Complete();
                    broke = true;
                }else if(!ignoreClosedDoors && Time.time > nextClosedDoorCheck){
                    // A blocked door sets routeBlockedByDoors, so later frames take the waiting
                    // branch at the top.
                    nextClosedDoorCheck = Time.time+0.5f;
                    if(IsRouteBlockedByDoors()){
                        routeBlockedByDoors = true;
                        return false;
                    }
                }
            }else
                GeneratePath(entity.currentRoom);
        }
        return true;
    }

    /// <summary>
    /// Moves one step toward the checkpoint, adjusting floorOffset for vertical travel and x for
    /// horizontal travel. Returns whether the checkpoint x was reached.
    /// </summary>
    bool MoveToDirection(Room room, Vector2 checkpoint, float frameTime){
        Vector3 pos = myTransform.position;
        // For example, 0.01 s at speed 3 with multiplier 1 gives a step of 0.03.
        float moveDist = frameTime * movementSpeedTarget.GetMovementSpeed() * movementSpeedMultiplier;
        // The floor height at the target x plus the target floor offset; the current offset is
        // used when the target offset is 0.
        float y = room.FloorHeight(target.x,pos.y)+(entity.targetFloorOffset != 0 ? entity.targetFloorOffset : entity.floorOffset);
        bool reachedX = true;
        float offsettedHysteresis = hysteresis;

        // Inside elevators, the checkpoint height is moved to the platform or to the floor the
        // entity is on. Elsewhere it is snapped up to y when y lies within one tile above it.
        if(room.IsElevator()){
            ElevatorShaft shaft = room as ElevatorShaft;
            if(entity.onPlatform)
                checkpoint.y = room.FloorHeight(checkpoint.x,checkpoint.y,true)+entity.targetFloorOffset;
            else
                checkpoint.y += shaft.GetFloorHeight(shaft.GetFloor(pos.y,true)) - shaft.BaseFloorHeight(checkpoint.x);
        }else if(y > checkpoint.y && y < checkpoint.y+room.navGrid.tileHeight)
            checkpoint.y = y;

        bool wasFacingLeft = entity.IsFacingLeft();

        float targetDX = target.x-pos.x;
        float distToTargetX = Mathf.Abs(targetDX);
        float distToCheckpointX = checkpoint.x-pos.x;
        float distToCheckpoint = Mathf.Abs(distToCheckpointX);

        pathIsMonotonic = false;

        if(pathIsMonotonic){
            movingLeft = targetDX < 0 && (distToTargetX > 0.025f || wasFacingLeft);
            movingRight = targetDX > 0 && (distToTargetX > 0.025f || !wasFacingLeft);
        }else{
            // Within 0.025 of the checkpoint, the entity keeps moving only if already facing that
            // way. A checkpoint 0.01 to the left while facing right sets neither flag, so there is
            // no jitter.
            movingLeft = distToCheckpointX < 0 && (distToCheckpoint > 0.025f || wasFacingLeft);
            movingRight = distToCheckpointX > 0 && (distToCheckpoint > 0.025f || !wasFacingLeft);
        }

        // Outside slope rooms the step is scaled by 0.707 and the vertical change is half of that,
        // so 0.03 gives 0.0212 horizontal and 0.0106 vertical; slope rooms use the full step for
        // both.
        if(!Utils.FloatEquals(pos.y,checkpoint.y,offsettedHysteresis) && !reachedVerticalLimit){
            bool isSlopeRoom = room.type == RoomType.slopeRoom;
            if(!isSlopeRoom)
                moveDist *= 0.707f;
            float changeInFloorDist = (isSlopeRoom ? 1 : 0.5f) * moveDist;
            float y2 = pos.y;
            // reachedX starts from MoveAlong's result, so the x arrival below is reported only
            // together with it.
            reachedX = Utils.MoveAlong(ref y2, checkpoint.y + entity.offsetOffset ,changeInFloorDist);
            float minFloorOffset, maxFloorOffset;
            room.FloorBoundaries(pos.x,pos.y,entity.onPlatform,out minFloorOffset,out maxFloorOffset);
            float range = maxFloorOffset - minFloorOffset;
            float newFloorOffset = entity.floorOffset;
            newFloorOffset += y2-pos.y;
            if(!room.IsOnSpecialPlatform(pos))
                entity.floorOffset = Mathf.Clamp(newFloorOffset,0,range);
            // This compares the stored offset with the computed one, so a clamp, or a skipped
            // update on a special platform, flags the vertical limit.
            if(entity.floorOffset != newFloorOffset)
                reachedVerticalLimit = true;

            entity.ToggleWalkState(true,wasFacingLeft);
        }

        float pathIsMonoX = pathIsMonotonic ? target.x : checkpoint.x;
        float activeDistToCheckpointX = pathIsMonotonic ? distToTargetX : distToCheckpoint;

        if(movingLeft){
            float newX = pos.x - moveDist;
            // An overshoot is trimmed to land exactly on the checkpoint: at x 5 with the
            // checkpoint at 4.98 and a step of 0.03, the new x is 4.98.
            if(newX < pathIsMonoX)
                newX = pos.x-activeDistToCheckpointX;
            pos.x = newX;
            // Arrival also counts when the remaining gap was smaller than one step.
            reachedX = reachedX && (pos.x <= pathIsMonoX || activeDistToCheckpointX < moveDist);
            entity.ToggleWalkState(true,GetMovementDirection(true));
        }else if(movingRight){
            float newX = pos.x + moveDist;
            if(newX > pathIsMonoX)
                newX = pos.x+activeDistToCheckpointX;
            pos.x = newX;
            reachedX = reachedX && (pos.x >= pathIsMonoX || activeDistToCheckpointX < moveDist);
            entity.ToggleWalkState(true,GetMovementDirection(false));
        }

        // y is rebuilt every step from the floor height at the new x plus the offset, so the
        // entity follows the floor contour.
        pos.y = room.FloorHeight(pos.x,pos.y,entity.onPlatform)+entity.floorOffset+MonoSingletonMultiScene<NetworkManager>.instance.entityMagicConstant;
        myTransform.position = pos;

        return reachedX;
    }

    protected void StopMovement(){
        entity.ToggleWalkState(false,entity.walkingLeft);
        isMoving = false;
    }

    /// <summary>
    /// Facing may flip at most once per 0.2 seconds. For example, left at t=1.0 switches, right at
    /// 1.1 still returns left, and right at 1.21 switches.
    /// </summary>
    bool GetMovementDirection(bool targetDirection){
        if(wasMovingLeft != targetDirection && Time.time > nextDirectionChange){
            wasMovingLeft = targetDirection;
            nextDirectionChange = Time.time+0.2f;
        }
        return wasMovingLeft;
    }

    //Checks if the path is blocked by a door between rooms
    bool IsRouteBlockedByDoors(){
        if(path.Count == 0)
            return false;
        Room room = entity.currentRoom;
        Vector3 pos = entity.transform.position;
        Vector3 checkpoint = path[currentNode];
        bool movingLeft = pos.x > checkpoint.x;
        checkpoint.x += movingLeft ? -0.05f : 0.05f;
        checkpoint.x = !movingLeft ? (checkpoint.x > actualTarget.x ? actualTarget.x : checkpoint.x) + entity.entityWidth : (checkpoint.x < actualTarget.x ? actualTarget.x : checkpoint.x) - entity.entityWidth;
        checkpoint.y = pos.y;
        bool doorBlockingPath = room.IsUnderDoor(checkpoint, true);
        if(!room.IsInRoom(checkpoint) || doorBlockingPath){
            checkpoint.y = room.FloorHeight(checkpoint.x,checkpoint.y)+entity.targetFloorOffset;
            Room probeRoom = MonoSingleton<IMap>.instance.GetRoom(checkpoint);
            if(!doorBlockingPath && probeRoom != null){
                if(room == probeRoom || room.IsDoorBetweenRoomsOpen(probeRoom))
                    return false;
            }
            StopMovement();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The direction comes from checkpoint versus target, not from the entity's position, and the
    /// probe is not widened by the entity width.
    /// </summary>
    bool IsRouteBlockedByBulkheads(){
        Room room = entity.currentRoom;
        if(room.bulkheads.Count == 0 || entity.ignoreBulkheads)
            return false;
        Vector3 pos = entity.transform.position;
        Vector3 checkpoint = path[currentNode];
        bool movingLeft = checkpoint.x > target.x;
        checkpoint.x += movingLeft ? -0.05f : 0.05f;
        checkpoint.x = !movingLeft ? checkpoint.x > actualTarget.x ? actualTarget.x : checkpoint.x : checkpoint.x < actualTarget.x ? actualTarget.x : checkpoint.x;
        return room.IsBulkheadBlockingPath(pos,checkpoint);
    }

    /// <summary>
    /// A change of target x alone never triggers regeneration, because only target.y (the floor
    /// offset) is compared, and only while the path was built in the current room.
    /// </summary>
    bool ShouldPathBeGenerated(){
        if(path == null)
            return true;
        if(wasHalted)
            return true;
        if(isPathDirty && !entity.inAir)
            return true;
        if(!targetChanged)
            return false;
        if(pathRoom != entity.currentRoom)
            return false;
        if(Mathf.Abs(target.y-targetOld.y) > 0.025f)
            return true;
        return false;
    }

    //Generates a new path towards the target
    void GeneratePath(Room room){
        if(room == null)
            return;
        isPathDirty = false;
        reachedVerticalLimit = false;
        targetChanged = false;
        targetOld = target;
        pathRoom = room;
        // Both endpoints use the room's base floor height plus an offset, so pathing works in flat
        // base coordinates even in slope rooms.
        Vector2 end = new Vector2(target.x,room.BaseFloorHeight(target.x)+target.y);
        Vector3 pos = entity.transform.position;
        pos.y = room.BaseFloorHeight(pos.x)+entity.floorOffset;

        PathFinding.Heuristic heuristic = null;
        //use a unique heuristic for slope rooms to account for slop
        if(room.type == RoomType.slopeRoom){
            heuristic = GetPathFindingHeuristicForSlopes;
        }
        path = new List<Vector2>();
        //ignore target if it's not reachable
        if(!Singleton<PathFinding>.instance.GeneratePath(room.navGrid,pos,end,path,heuristic)){
            wasUnableToGeneratePath = true;
            // The halt window lets ProcessTask stop retrying for maxUpdateInterval seconds.
            generationFailureHaltTimer = Time.time+maxUpdateInterval;
            ((GameEntity)entity).ForcePositionValidation();
            OnPathGenerationFailure();
            return;
        }

        if(path == null || path.Count == 0){
            Complete();
            return;
        }

        GridNode destinationNode = room.navGrid.WorldToGrid(end);
        // If the destination tile in the target room is not walkable, the target moves to path[0]
        // and its y is converted back to an offset.
        if(room == targetRoom && !room.navGrid.IsAllowed(destinationNode)){
            target.x = path[0].x;
            target.y = path[0].y-room.BaseFloorHeight(target.x);
        }

        // The path is walked from its end toward index 0, starting one entry in from the end: five
        // nodes start at index 3 and finish at 0, and a single node starts at 0.
        currentNode = path.Count > 1 ? path.Count-2 : path.Count-1;
    }

    public void SetTargetPosition(Vector2 pos, bool generateNewPath = false){
        // A position outside every room is ignored and leaves the old target unchanged.
        targetRoom = MonoSingleton<IMap>.instance.GetRoom(pos);
        if(targetRoom == null)
            return;
        target = new Vector2(pos.x,entity.targetFloorOffset != 0 ? entity.targetFloorOffset : entity.floorOffset);
        actualTarget = new Vector2(pos.x,targetRoom.FloorHeight(pos.x,pos.y,entity.onPlatform)+target.y);
        targetChanged = true;
        // Otherwise regeneration waits for ShouldPathBeGenerated on the next ProcessTask.
        if(generateNewPath || isPathDirty && !entity.inAir)
            GeneratePath(entity.currentRoom);
    }

    protected virtual void UpdateTargetPosition(Entity target, bool generateNewPath = false){
        Vector3 tPos = target.transform.position;
        Vector3 mPos = myTransform.position;
        // The point is pulled toward this entity by the target's hitRadius: a target at 10 with
        // radius 0.5 and self at 8 gives 9.5.
        if(tPos.x < mPos.x)
            tPos.x += target.stats.hitRadius;
        else
            tPos.x -= target.stats.hitRadius;
        SetTargetPosition(tPos,generateNewPath);
    }

    protected bool IsTargetInActualRange(Entity target, float range){
        Vector3 tPos = target.transform.position;
        Vector3 mPos = myTransform.position;
        if(tPos.x < mPos.x)
            tPos.x += target.stats.hitRadius;
        else
            tPos.x -= target.stats.hitRadius;
        // Uses the same edge adjustment as UpdateTargetPosition; the comparison is horizontal only
        // and strict.
        float x = Mathf.Abs(tPos.x-mPos.x);
        return x < range;
    }

    protected virtual int GetHeuristic(EntityAITask.AStarNode node1, EntityAITask.AStarNode node2, Vector2 pathStart, Vector2 pathEnd){
        //cost of nodes to their target are determined based on their respective lengths from the line of end to start
        return (int)(100f*Utils.DistToSegment(pathRoom.navGrid.GridToWorld(new GridNode(node2.x,node2.y)),pathStart,pathEnd));
    }

    protected bool IsWithinTargetRange(){
        // Uses target.x, which GeneratePath may have moved onto a walkable tile; the comparison is
        // inclusive.
        float distance = Mathf.Abs(target.x-myTransform.position.x);
        return distance <= targetDistanceMax;
    }

    /// <summary>
    /// Multiplies the difference in height above the floor, in tiles, by the Manhattan grid
    /// distance to the end node. For example, a 2-tile difference and 3+1 steps give 8. Nodes at
    /// the end's height above the floor cost 0 at any distance.
    /// </summary>
    float GetPathFindingHeuristicForSlopes(GridNode node){
        GridNode end = Singleton<PathFinding>.instance.endNode;
        INavGrid navGrid = pathRoom.navGrid;
        Vector2 n1w = navGrid.GridToWorld(node);
        Vector2 n2w = navGrid.GridToWorld(end);
        float baseY = pathRoom.boundaries.y;
        float y1 = pathRoom.FloorHeight(n1w.x,n1w.y) - baseY;
        float y2 = pathRoom.FloorHeight(n2w.x,n2w.y) - baseY;
        float h1 = n1w.y - y1;
        float h2 = n2w.y - y2;
        float hDiff = Mathf.Abs(h2-h1) / navGrid.tileHeight;
        float fDiff = Mathf.Abs(end.x-node.x) + Mathf.Abs(end.y-node.y);
        return hDiff*fDiff;
    }

    /// <summary>
    /// The path is rebuilt on the next grounded ProcessTask, or on a SetTargetPosition call made
    /// while grounded.
    /// </summary>
    public void SetPathDirty(){
        isPathDirty = true;
    }

    /// <summary>
    /// Called after the failure halt has been armed; the base does nothing.
    /// </summary>
    protected virtual void OnPathGenerationFailure(){
        
    }
}
