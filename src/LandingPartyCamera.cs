/*
 * Drives a side-view camera for a landing party. Update picks one of three modes each frame.
 * Override mode goes to a fixed point or a followed entity, with an optional linear transition.
 * Free-scroll mode (map view, or the RTS camera when it is not following) moves position directly
 * by keyboard or screen-edge velocity. Follow mode eases toward a target entity and adds a
 * player-controlled offset. All modes share position, actualPosition, the two speeds and the shake
 * state. SetCameraConstraints must run before boundaries mean anything. The Vector4 boundaries
 * hold left in x, bottom in y, right in z and top in w.
 */
using UnityEngine;
using System.Collections;

public class LandingPartyCamera : MonoBehaviour {

	/// <summary>
	/// Cap on both scroll speeds; at movementAcc of 20 units/s² a speed reaches this cap after 0.2
	/// s of held input.
	/// </summary>
	const float movementSpeed = 4f; // Units per second
	/// <summary>
	/// Used both to speed up while scrolling and to slow back to zero once input stops.
	/// </summary>
	const float movementAcc = 20; // Units per second^2
	
	/// <summary>
	/// Limits offsetX in follow mode. In RTS free scroll it is also how far the camera may go left
	/// or right of the selected character.
	/// </summary>
	const float maxOffsetX = 6.5f; // units
	const float maxOffsetY = 2f; // units
	/// <summary>
	/// Set in Awake, so the most recently awakened camera is the one that instance returns.
	/// </summary>
	private static LandingPartyCamera myInstance;

	public bool DrawDebugMapBoundaries = false;
	public GameObject aggroArrowPrefab;
	
	private Entity targetEntity;
	/// <summary>
	/// Camera position before shake. In follow mode it also excludes the player offset; in
	/// free-scroll mode it is the camera position itself. Its z is forced to -10 before it is
	/// written to the transform.
	/// </summary>
	private Vector3 position;
	/// <summary>
	/// Last position written to the transform, including offset and shake. Overrides use it as
	/// their start point, and SetTargetEntity uses it to rebuild offsets so the view does not jump.
	/// </summary>
	private Vector3 actualPosition;
	public bool UseOverrideBoundaries;
	private Vector4 mapBoundaries;
	private Vector4 overrideBoundaries;
	/// <summary>
	/// Absolute realtimeSinceStartup value at which the current shake ends, not a countdown.
	/// </summary>
	private float shakeTimer;
	private float shakeDuration;
	private float shakeIntensity;
	private bool shaking;
	
	/// <summary>
	/// Despite its name, this speed moves the camera along x: it feeds offsetX in follow mode and
	/// position.x in free scroll.
	/// </summary>
	private float verticalSpeed;
	/// <summary>
	/// Despite its name, this speed moves the camera along y: it feeds offsetY or position.y.
	/// </summary>
	private float horizontalSpeed;
	private float offsetX;
	private float offsetY;
    /// <summary>
    /// Frame timing uses realtimeSinceStartup, so scrolling and shakes ignore Time.timeScale.
    /// ResetOverride refreshes this value so the first frame after an override does not get one
    /// large delta.
    /// </summary>
    private float previousUpdate;
    private float deltaTime;
    private bool cameraMoving = false;

    //Used when we want to override the camera.
    private bool hasOverrideSet = false;
    private bool isTransitioning = false;
    private bool resetOverride = false;
    private float transitionTime = 0f;
    private float transitionFinishes;
    private Vector3 transitionPosition;
    private Vector3 overridePosition;
    private Entity overrideTarget;


    public static LandingPartyCamera instance
    {
        get { return myInstance; }
    }

    public Entity target
    {
        get
        {
            return targetEntity;
        }
    }

    public Vector4 OverrideBoundaries
    {
        get
        {
            return overrideBoundaries;
        }

        set
        {
            overrideBoundaries = value;
        }
    }

    /// <summary>
    /// The override rectangle, normally the start room, replaces the whole-map rectangle while
    /// UseOverrideBoundaries is set.
    /// </summary>
    public Vector4 boundaries
    {
        get
        {
            if(UseOverrideBoundaries)
            {
                return overrideBoundaries;
            }
            else
            {
                return mapBoundaries;
            }
        }
    }
    
    public bool isCameraMoving
    {
        get
        {
            return cameraMoving;
        }
    }

	void Awake()
	{
		myInstance = this;
	}

    void Start()
    {
        // The target is found later by ProcessCameraTarget, which takes the party leader on its
        // first successful frame.
        targetEntity = null;
		position = Vector3.zero;
		
		AudioHandler.instance.PlayDefaultCombatMusic();

        previousUpdate = Time.realtimeSinceStartup;
    }
	
	public void SetCameraConstraints()
	{
		// Picks the room to start in, then sets both boundary rectangles from it.
		GameMap gameMap = MonoSingleton<IMap>.instance as GameMap;
		// Get the start room and move the camera there.
        Room startRoom = null;
        // If the map manager has a previous room index of zero or more, it is used; larger indices
        // fall back to the last room. For example, with 5 rooms and previousRoom 7, room 4 is
        // used.
        if (Singleton<MapManager>.instance != null && Singleton<MapManager>.instance.map != null && Singleton<MapManager>.instance.map.previousRoom >= 0) {
            if (Singleton<MapManager>.instance.map.previousRoom < gameMap.rooms.Count - 1) {
                startRoom = gameMap.GetRoom(Singleton<MapManager>.instance.map.previousRoom);
            } else {
                startRoom = gameMap.GetRoom(gameMap.rooms.Count - 1);
            }
        } else {
            startRoom = gameMap.startRoom;
        }
		if(startRoom == null)
		{
			Debug.LogError("Can't find a starting room!");
			// Last resort when no start room resolves: the first room of the map.
			startRoom = MonoSingleton<IMap>.instance.rooms[0];
		}

        // Positioning is deferred to a coroutine because off the main ship the party leader may
        // not exist yet.
        StartCoroutine(SetCameraInitialPositionSometimeInTheFuture(startRoom));


        // Set the current boundaries to the one we have found.
        mapBoundaries = MonoSingleton<IMap>.instance.GetMapBoundaries();
        overrideBoundaries = MonoSingleton<IMap>.instance.GetRoomBoundaries(startRoom);
	}

    /// <summary>
    /// On the main ship, the camera centres on the start room's middle. Elsewhere it waits a frame
    /// at a time until a leader exists, then takes the leader's x. In both cases y is 0.3 above the
    /// floor height at the room centre and z is -10.
    /// </summary>
    private IEnumerator SetCameraInitialPositionSometimeInTheFuture(Room startRoom)
    {
        if (Singleton<MapManager>.instance.map.mapType == MapType.mainShip)
        {
            float floorOffset = startRoom.FloorHeight(startRoom.boundaries.x + startRoom.boundaries.width / 2f, startRoom.boundaries.y + startRoom.boundaries.height / 2f, false);
            position = new Vector3(startRoom.boundaries.center.x, 0.3f + floorOffset, -10f);
        }
        else
        {
            while (MonoSingleton<LandingPartyHandler>.instance.leader == null)
            {
                yield return null;
            }
            float floorOffset = startRoom.FloorHeight(startRoom.boundaries.x + startRoom.boundaries.width / 2f, startRoom.boundaries.y + startRoom.boundaries.height / 2f, false);
            position = new Vector3(MonoSingleton<LandingPartyHandler>.instance.leader.transform.position.x, 0.3f + floorOffset, -10f);
        }
    }

    /// <summary>
    /// Follow mode. It returns false while there is no usable target, which makes Update skip its
    /// final viewport step and the pixel-perfect update for that frame. It returns true once the
    /// transform has been written.
    /// </summary>
    bool ProcessCameraTarget()
    {
#region HANDLE INPUT
		// Check deltatime so that we can handle input properly.
		float newTime = Time.realtimeSinceStartup;
		deltaTime = newTime - previousUpdate;
		previousUpdate = newTime;

        // Check where the camera currently is. (viewport coordinates are left:0, right:1, bottom:0, top:1)
        Vector3 vp = Camera.main.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
        float deltaxCamera = Mathf.Abs(transform.position.x - vp.x);
        float deltayCamera = Mathf.Abs(transform.position.y - vp.y);

        // Scrolling needs a selected character. Held input speeds up by movementAcc·dt up to
        // movementSpeed. Any input in RTS mode stops the camera following its entity. If the view
        // edge already touches the boundary, the speed drops straight to zero.
        if (SkillBar.instance.character != null && (Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamRight) || MouseOverRightEdge) && offsetX < 4.875f)
        {
            verticalSpeed += deltaTime * movementAcc;
            verticalSpeed = Mathf.Min(verticalSpeed, movementSpeed);
            if (Singleton<SettingsManager>.instance.RTSCamera)
            {
                RTSCameraFollowingEntity = false;
            }
            if (position.x + offsetX + (ClampAtCameraEdges ? deltaxCamera : 0f) >= boundaries.z)
            {
                verticalSpeed = 0;
            }
        }
        else if (SkillBar.instance.character != null && (Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamLeft) || MouseOverLeftEdge) && offsetX > -4.875f)
        {
            verticalSpeed -= deltaTime * movementAcc;
            verticalSpeed = Mathf.Max(verticalSpeed, -movementSpeed);
            if (Singleton<SettingsManager>.instance.RTSCamera)
            {
                RTSCameraFollowingEntity = false;
            }
            if (position.x + offsetX - (ClampAtCameraEdges ? deltaxCamera : 0f) <= boundaries.x)
            {
                verticalSpeed = 0;
            }
        }
        else
        {
            // With no input, speed shrinks toward zero without overshooting. For example, speed 1
            // with dt 0.1 gives 1 − 2 = −1, which Max clamps to 0.
            if (verticalSpeed != 0)
            {
                if (verticalSpeed > 0)
                    verticalSpeed = Mathf.Max(0, verticalSpeed - deltaTime * movementAcc);
                else if (verticalSpeed < 0)
                    verticalSpeed = Mathf.Min(0, verticalSpeed + deltaTime * movementAcc);
            }
        }

        // Same scheme on y, driven by horizontalSpeed; the RTS-follow flag is not touched here.
        if (SkillBar.instance.character != null && (Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamUp) || MouseOverTopEdge) && offsetY < 1.5f)
        {
            horizontalSpeed += deltaTime * movementAcc;
            horizontalSpeed = Mathf.Min(horizontalSpeed, movementSpeed);
            if (position.y + offsetY + (ClampAtCameraEdges ? deltayCamera : 0f) >= boundaries.w)
            {
                horizontalSpeed = 0;
            }
        }
        else if (SkillBar.instance.character != null && (Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamDown) || MouseOverBottomEdge) && offsetY > -1.5f)
        {
            horizontalSpeed -= deltaTime * movementAcc;
            horizontalSpeed = Mathf.Max(horizontalSpeed, -movementSpeed);
            if (position.y + offsetY - (ClampAtCameraEdges ? deltayCamera : 0f) <= boundaries.y)
            {
                horizontalSpeed = 0;
            }
        }
        else
        {
            if (horizontalSpeed != 0)
            {
                if (horizontalSpeed > 0)
                    horizontalSpeed = Mathf.Max(0, horizontalSpeed - deltaTime * movementAcc);
                else if (horizontalSpeed < 0)
                    horizontalSpeed = Mathf.Min(0, horizontalSpeed + deltaTime * movementAcc);
            }
        }
#endregion

#region COMPUTE OFFSET
        if (verticalSpeed != 0)
        {
            // The offset only moves while the followed point plus offset is still inside the
            // boundary in the direction of travel. Hitting ±maxOffset also zeroes the speed.
            if ((verticalSpeed > 0 && position.x + offsetX < boundaries.z) || (verticalSpeed < 0 && position.x + offsetX > boundaries.x))
            {
                offsetX += deltaTime * verticalSpeed;
            }
            if (offsetX > maxOffsetX || offsetX < -maxOffsetX)
            {
                verticalSpeed = 0;
            }
            offsetX = Mathf.Clamp(offsetX, -maxOffsetX, maxOffsetX);
        }

        if (horizontalSpeed != 0)
        {
            if ((horizontalSpeed > 0 && position.y + offsetY < boundaries.w) || (horizontalSpeed < 0 && position.y + offsetY > boundaries.y))
            {
                offsetY += deltaTime * horizontalSpeed;
            }
            if (offsetY > maxOffsetY || offsetY < -maxOffsetY)
            {
                horizontalSpeed = 0;
            }
            offsetY = Mathf.Clamp(offsetY, -maxOffsetY, maxOffsetY);
        }

        // Keep the offset within the boundaries.
        if (ClampAtCameraEdges)
        {
            // Pulls the offset back so the view edge stays inside the boundary. For example, with
            // left boundary 0, position.x 2, margin 5 and offsetX −1: 2 − 1 − 5 = −4, which is
            // below 0, so offsetX becomes 0 − 2 + 5 = 3 and the view's left edge lands on 0.
            if (position.x + offsetX - deltaxCamera < boundaries.x)
            {
                offsetX = boundaries.x - position.x + deltaxCamera;
            }
            if (position.x + offsetX + deltaxCamera > boundaries.z)
            {
                offsetX = boundaries.z - position.x - deltaxCamera;
            }
        }
        else
        {
            if (position.x + offsetX > boundaries.z)
            {
                offsetX = boundaries.z - position.x;
            }
            if (position.x + offsetX < boundaries.x)
            {
                offsetX = boundaries.x - position.x;
            }
        }
#endregion

#region TARGET
		//If we don't have a target, find the leader of the party.
        if(targetEntity == null)
        {
            // On first acquisition, position snaps to the leader rather than easing there, and the
            // frame ends without moving the transform.
            targetEntity = MonoSingleton<LandingPartyHandler>.instance.leader;

            if(targetEntity == null)
            {
                //Still no target! Kick out of here, try again next frame.
                return false;
            }

            position = targetEntity.transform.position;
            return false;
        }
		
		// A dead target is replaced by the selected character; if that is missing or dead, the
		// party leader is used.
		if(targetEntity.dead)
		{
			targetEntity = MonoSingleton<CombatUI>.instance.selectedCharacter;
			if(targetEntity == null || targetEntity.dead)
			{
				// Cherry Pick another live entity in the party.
				targetEntity = MonoSingleton<LandingPartyHandler>.instance.leader;
			}
		}

		if(targetEntity == null)
		{
			// We have no target because it is dead!
			return false;
		}
		
		// Eases position toward the target by a per-frame fraction of 0.05. Past 0.25 units, the
		// fraction grows in proportion to distance. At distance 1 it is 0.2. At distance 5 or more
		// it reaches 1, which Vector3.Lerp clamps, so the camera lands on the target. Under 0.025
		// units the camera counts as still.
		float distance = Vector2.Distance(position, targetEntity.transform.position);
        if (distance > 0.025f)
        {
            float speedMultiplier = 0.05f;
            if (distance > 0.25f)
            {
                speedMultiplier *= (distance) / 0.25f;
            }
            position = Vector3.Lerp(position, targetEntity.transform.position, speedMultiplier);
            cameraMoving = true;
        }
        else
        {
            cameraMoving = false;
        }

        // Position the camera.
        position.z = -10f;

		// We need a shaking offset because we need to restore the position later!
		Vector3 shakingVector;
		
		
		if (shaking) {
			shakingVector = position;
			// Continue shaking.
			float time = newTime;
			if (time < shakeTimer) {
                // Despite its name, this is the elapsed fraction of the shake, from 0 up to 1. The
                // exp(−2·t) factor decays the amplitude from the full intensity to about 0.135 of
                // it by the end. The random angle scaled by t scatters the direction. The player
                // offset is added in both branches.
                float remainingTime = 1f - ((shakeTimer - time) / shakeDuration);
                shakingVector.x = position.x + (shakeIntensity * Mathf.Exp(-2f * remainingTime) * Mathf.Cos(Random.Range(0f, 20f) * remainingTime)) + offsetX;
                shakingVector.y = position.y + (shakeIntensity * Mathf.Exp(-2f * remainingTime) * Mathf.Sin(Random.Range(0f, 20f) * remainingTime)) + offsetY;
            } else {
                shakeTimer = 0f;
                shaking = false;
                shakingVector.x = position.x + offsetX;
                shakingVector.y = position.y + offsetY;
            }
			
		} else {
			shakingVector = position;
			shakingVector.x += offsetX;
            shakingVector.y += offsetY;
        }
#endregion

#region FLOOR HEIGHT
        if (cameraRoomUpdateInterval > 0f)
        {
            // The room is probed half a unit below the camera's current position.
            currentCameraRoom = MonoSingleton<IMap>.instance.GetRoom(transform.position + new Vector3(0f, -0.5f, 0f));
            cameraRoomUpdateInterval += 0.5f;
        }
        else
        {
            cameraRoomUpdateInterval += Time.deltaTime;
        }

        // Vertical position follows the middle of the floor band instead of the target's own y. It
        // uses the camera's room unless either room is an elevator or the game is not ready yet;
        // then it uses the target's room. SmoothDamp with 0.1 s keeps the change smooth, and the y
        // computed above is replaced.
        if (currentCameraRoom != null && currentCameraRoom.type != RoomType.elevator && targetEntity.currentRoom.type != RoomType.elevator && MonoSingleton<InitGame>.instance.gameReady)
        {
            // Follow the floor of the room the camera is in.
            float floorMin, floorMax;
            Vector3 cameraPosition = transform.position;
            currentCameraRoom.FloorBoundaries(cameraPosition.x, cameraPosition.y, false, out floorMin, out floorMax);
            float floorMiddle = (floorMin + floorMax) / 2f;
            currentY = Mathf.SmoothDamp(currentY, floorMiddle, ref currentYVelocity, 0.1f);
            shakingVector.y = currentY + offsetY;
        }
        else
        {
            // Follow the floor of the room the target is in.
            float floorMin, floorMax;
            Vector3 targetPosition = targetEntity.transform.position;
            targetEntity.currentRoom.FloorBoundaries(targetPosition.x, targetPosition.y, false, out floorMin, out floorMax);
            float floorMiddle = (floorMin + floorMax) / 2f;
            currentY = Mathf.SmoothDamp(currentY, floorMiddle, ref currentYVelocity, 0.1f);
            shakingVector.y = currentY + offsetY;
        }
#endregion
				
        // Clamp to the boundaries.
        float lastPos = shakingVector.x;
        // Final x clamp. If it bites, verticalSpeed is cleared so held input does not keep pushing
        // against the edge.
        shakingVector.x = Mathf.Clamp(shakingVector.x, boundaries.x + (ClampAtCameraEdges ? deltaxCamera : 0f), boundaries.z - (ClampAtCameraEdges ? deltaxCamera : 0f));
        if (shakingVector.x != lastPos)
        {
            verticalSpeed = 0;
        }
		
		// Move the camera to the target position.
        actualPosition = shakingVector;
        transform.position = shakingVector;

        return true;
    }
	
	/// <summary>
	/// Free-scroll mode. Input speeds are integrated straight into position, shake is added only
	/// for the transform write, and then it is taken back out. Vertical limits allow for Update
	/// later lifting the camera toward viewport y 0.75.
	/// </summary>
	void ProcessCameraPosition()
	{
#region HANDLE INPUT
		// Check deltatime so that we can handle input properly.
		float newTime = Time.realtimeSinceStartup;
		deltaTime = newTime - previousUpdate;
		previousUpdate = newTime;

        // Check where the camera currently is. (viewport coordinates are left:0, right:1, bottom:0, top:1)
        Vector3 vp = Camera.main.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
        float deltaxCamera = Mathf.Abs( transform.position.x - vp.x);

        // deltayCamera is the reach from the camera up to the top-centre of the view.
        Vector3 vp2 = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 1, 0));
        float deltayCamera = Mathf.Abs(transform.position.y - vp2.y);
		
		// deltayCameraMiddle is the vertical distance from the camera to the point three quarters
		// up the view. Update moves the camera to that point, so the y limits below subtract it.
		Vector3 vp3 = Camera.main.WorldToViewportPoint(transform.position);
		Vector3 vp4 = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.75f, vp3.z));
        float deltayCameraMiddle = Mathf.Abs(transform.position.y - vp4.y);

        // When position is outside the boundaries, y slows four times faster once input stops.
        bool outOfBoundaries = position.x > boundaries.z || position.x < boundaries.x || position.y > boundaries.w || position.y < boundaries.y;
        if (MonoSingletonMultiScene<GameManager>.instance.mapViewMode && !(MouseOverRightEdge || MouseOverLeftEdge))
        {
            MonoSingletonMultiScene<CursorManager>.instance.SetCursor(CursorType.blue);
        }

        // RTS free scroll: instead of the map boundaries, the camera may wander only ±maxOffsetX
        // and ±maxOffsetY from the selected character.
        if (Singleton<SettingsManager>.instance.RTSCamera && !RTSCameraFollowingEntity && SkillBar.instance.character != null)
        {
            // Keep the camera within reach of the selected character.
            Vector3 characterPosition = SkillBar.instance.character.transform.position;
            Vector3 leftLimit = characterPosition - new Vector3(maxOffsetX, 0f, 0f);
            Vector3 rightLimit = characterPosition + new Vector3(maxOffsetX, 0f, 0f);
            Vector3 topLimit = characterPosition + new Vector3(0f, maxOffsetY, 0f);
            Vector3 bottomLimit = characterPosition - new Vector3(0f, maxOffsetY, 0f);

            if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamRight) || MouseOverRightEdge) && position.x < rightLimit.x)
            {
                // Pressing against the current direction brakes three times harder. For example,
                // speed −2 with dt 0.05 becomes −2 + 3·0.05·20 = 1.
                verticalSpeed += (verticalSpeed < 0 ? 3 : 1) * deltaTime * movementAcc;
                verticalSpeed = Mathf.Min(verticalSpeed, movementSpeed);
            }
            else if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamLeft) || MouseOverLeftEdge) && position.x > leftLimit.x)
            {
                verticalSpeed -= (verticalSpeed > 0 ? 3 : 1) * deltaTime * movementAcc;
                verticalSpeed = Mathf.Max(verticalSpeed, -movementSpeed);
            }
            else
            {
                if (verticalSpeed != 0)
                {
                    if (verticalSpeed > 0)
                        verticalSpeed = Mathf.Max(0, verticalSpeed - deltaTime * movementAcc);
                    else if (verticalSpeed < 0)
                        verticalSpeed = Mathf.Min(0, verticalSpeed + deltaTime * movementAcc);
                }
            }

            if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamUp) || MouseOverTopEdge) && position.y < topLimit.y)
            {
                horizontalSpeed += (horizontalSpeed < 0 ? 3 : 1) * deltaTime * movementAcc;
                horizontalSpeed = Mathf.Min(horizontalSpeed, movementSpeed);
            }
            else if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamDown) || MouseOverBottomEdge) && position.y > bottomLimit.y)
            {
                horizontalSpeed -= (horizontalSpeed > 0 ? 3 : 1) * deltaTime * movementAcc;
                horizontalSpeed = Mathf.Max(horizontalSpeed, -movementSpeed);
            }
            else
            {
                if (horizontalSpeed != 0)
                {
                    if (horizontalSpeed > 0)
                        horizontalSpeed = Mathf.Max(0, horizontalSpeed - (outOfBoundaries ? 4 : 1) * deltaTime * movementAcc);
                    else if (horizontalSpeed < 0)
                        horizontalSpeed = Mathf.Min(0, horizontalSpeed + (outOfBoundaries ? 4 : 1) * deltaTime * movementAcc);
                }
            }
        }
        else
        {
            // Outside RTS free scroll, map boundaries gate the input. The upper limit on y is
            // lowered by deltayCameraMiddle.
            if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamRight) || MouseOverRightEdge) && position.x < boundaries.z)
            {
                verticalSpeed += (verticalSpeed < 0 ? 3 : 1) * deltaTime * movementAcc;
                verticalSpeed = Mathf.Min(verticalSpeed, movementSpeed);
            }
            else if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamLeft) || MouseOverLeftEdge) && position.x > boundaries.x)
            {
                verticalSpeed -= (verticalSpeed > 0 ? 3 : 1) * deltaTime * movementAcc;
                verticalSpeed = Mathf.Max(verticalSpeed, -movementSpeed);
            }
            else
            {
                if (verticalSpeed != 0)
                {
                    if (verticalSpeed > 0)
                        verticalSpeed = Mathf.Max(0, verticalSpeed - deltaTime * movementAcc);
                    else if (verticalSpeed < 0)
                        verticalSpeed = Mathf.Min(0, verticalSpeed + deltaTime * movementAcc);
                }
            }

            if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamUp) || MouseOverTopEdge) && position.y < boundaries.w - deltayCameraMiddle)
            {
                horizontalSpeed += (horizontalSpeed < 0 ? 3 : 1) * deltaTime * movementAcc;
                horizontalSpeed = Mathf.Min(horizontalSpeed, movementSpeed);
            }
            else if ((Singleton<InputManager>.instance.GetButtonPressed(InputAction.moveCamDown) || MouseOverBottomEdge) && position.y > boundaries.y - deltayCameraMiddle)
            {
                horizontalSpeed -= (horizontalSpeed > 0 ? 3 : 1) * deltaTime * movementAcc;
                horizontalSpeed = Mathf.Max(horizontalSpeed, -movementSpeed);
            }
            else
            {
                if (horizontalSpeed != 0)
                {
                    if (horizontalSpeed > 0)
                        horizontalSpeed = Mathf.Max(0, horizontalSpeed - (outOfBoundaries ? 4 : 1) * deltaTime * movementAcc);
                    else if (horizontalSpeed < 0)
                        horizontalSpeed = Mathf.Min(0, horizontalSpeed + (outOfBoundaries ? 4 : 1) * deltaTime * movementAcc);
                }
            }
        }
#endregion

#region COMPUTE POSITION

        float xAddition = 0f;
        float yAddition = 0f;

        // cameraMoving reports whether either speed was non-zero this frame.
        cameraMoving = false;
        if (verticalSpeed != 0)
        {
            xAddition = deltaTime * verticalSpeed;
            cameraMoving = true;
        }

        if (horizontalSpeed != 0)
        {
            yAddition = deltaTime * horizontalSpeed;
            cameraMoving = true;
        }
        position.x += xAddition;
        position.y += yAddition;

        // Position the camera.
        position.z = -10f;

		// We need a shaking offset because we need to restore the position later!
		Vector3 shakingVector = new Vector3();
        if (shaking) {
			// Continue shaking.
			float time = newTime;
			if (time < shakeTimer) {
                float remainingTime = 1f - ((shakeTimer - time) / shakeDuration);
                shakingVector.x = (shakeIntensity * Mathf.Exp(-2f * remainingTime) * Mathf.Cos(Random.Range(0f, 20f) * remainingTime));
                shakingVector.y = (shakeIntensity * Mathf.Exp(-2f * remainingTime) * Mathf.Sin(Random.Range(0f, 20f) * remainingTime));
                position.x += shakingVector.x;
                position.y += shakingVector.y;
            } else {
                shakeTimer = 0f;
                shaking = false;
            }
        }


        float lastPos = position.x;
        if (ClampAtCameraEdges)
        {
            // If the boundary is narrower than the full view width, the view is centred on it and
            // then kept inside the map rectangle. For example, bounds 0..6 with a margin of 5 give
            // a width of 6, which is under 10, so x becomes 3 and is then clamped into the map
            // rectangle shrunk by 5 on each side.
            if (boundaries.z - boundaries.x < deltaxCamera * 2)
            {
                position.x = boundaries.x + (boundaries.z - boundaries.x) / 2;
                position.x = Mathf.Clamp(position.x, mapBoundaries.x + deltaxCamera, mapBoundaries.z - deltaxCamera);
            }
            else
            {
                position.x = Mathf.Clamp(position.x, boundaries.x + deltaxCamera, boundaries.z - deltaxCamera);
            }
        }
        else
        {
            position.x = Mathf.Clamp(position.x, boundaries.x , boundaries.z);
        }

        // Handle vertical clamps.
        if (position.x != lastPos)
        {
            verticalSpeed = 0;
        }

        lastPos = position.y;
        if (ClampAtCameraEdges)
        {
            if (boundaries.w - boundaries.y < deltayCamera * 2)
            {
                // Same idea vertically: a band shorter than the view is centred, shifted down by
                // deltayCameraMiddle to cancel the later lift.
                position.y = boundaries.y + (boundaries.w - boundaries.y) / 2 - deltayCameraMiddle;
            }
            else
            {
                position.y = Mathf.Clamp(position.y, boundaries.y + deltayCamera - deltayCameraMiddle * 2, boundaries.w - deltayCamera - deltayCameraMiddle);
            }
        }
        else
        {
            position.y = Mathf.Clamp(position.y, boundaries.y - deltayCameraMiddle, boundaries.w - deltayCameraMiddle);
        }
        if (position.y != lastPos)
        {
            horizontalSpeed = 0;
        }

#endregion 

		// Store our real positino for the shake to be necessary.
        actualPosition = position;

		// Move the camera to the target position.
        transform.position = position;
		
		// And remove the shake again.
		position -= shakingVector;
	}
	
	/// <summary>
	/// Override mode. It re-reads the followed entity's position each frame, then blends linearly
	/// from transitionPosition.
	/// </summary>
	void ProcessCameraOverride()
	{
		if(overrideTarget != null)
		{
			overridePosition = overrideTarget.transform.position;
		}

        Vector3 targetPosition = overridePosition;
        if (isTransitioning)
        {
            // A zero-length transition ends at once, resetting the override if requested. The
            // camera then jumps straight to the override point.
            if(transitionTime == 0f)
            {
                isTransitioning = false;
                if (resetOverride)
                {
                    ResetOverride();
                }
            }
            else
            {
                float time = Time.realtimeSinceStartup;
                // transitionFinishes − transitionTime is the start moment. For example, in a 2 s
                // transition, 0.5 s after start the factor is 0.25.
                float timeFromLastTransitionUntilNow = time - (transitionFinishes - transitionTime);
                float factor = Mathf.Min(timeFromLastTransitionUntilNow / transitionTime, 1f);
                targetPosition = Vector3.Lerp(transitionPosition, targetPosition, factor);

                if (factor >= 1.0f)
                {
                    // ResetOverride clears hasOverrideSet, so from the next frame Update falls
                    // back to follow or free-scroll mode.
                    if (resetOverride)
                    {
                        ResetOverride();
                    }

                    isTransitioning = false;
                }
            }
        }

        position = targetPosition;

        position.z = -10f;
        actualPosition = position;
        transform.position = position;
    }

    /// <summary>
    /// Each edge property returns true only when a game manager exists, the application has focus,
    /// mouse scrolling is enabled, and the cursor is within screenEdgeSizeX pixels of the edge and
    /// over the game area.
    /// </summary>
    public bool MouseOverLeftEdge
    {
        get
        {
            if (MonoSingletonMultiScene<GameManager>.instance != null)
            {
                if (!MonoSingletonMultiScene<GameManager>.instance.ApplicationHasFocus)
                    return false;
                if (!Singleton<SettingsManager>.instance.ScrollCameraWidhMouse)
                    return false;

                Vector2 mouseScreenPosition = Input.mousePosition;
                if (mouseScreenPosition.x <= screenEdgeSizeX && mouseScreenPosition.x >= 0f)
                {
                    if (LandingPartyControlUI.instance.IsMouseOverGameArea)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
    }

    public bool MouseOverRightEdge
    {
        get
        {
            if (MonoSingletonMultiScene<GameManager>.instance != null)
            {
                if (!MonoSingletonMultiScene<GameManager>.instance.ApplicationHasFocus)
                    return false;
                if (!Singleton<SettingsManager>.instance.ScrollCameraWidhMouse)
                    return false;

                Vector2 mouseScreenPosition = Input.mousePosition;
                if (mouseScreenPosition.x >= Screen.width - screenEdgeSizeX && mouseScreenPosition.x <= Screen.width)
                {
                    if (LandingPartyControlUI.instance.IsMouseOverGameArea)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public bool MouseOverTopEdge
    {
        get
        {
            if (MonoSingletonMultiScene<GameManager>.instance != null)
            {
                if (!MonoSingletonMultiScene<GameManager>.instance.ApplicationHasFocus)
                    return false;
                if (!Singleton<SettingsManager>.instance.ScrollCameraWidhMouse)
                    return false;

                Vector2 mouseScreenPosition = Input.mousePosition;
                if (mouseScreenPosition.y >= Screen.height - screenEdgeSizeY && mouseScreenPosition.y <= Screen.height)
                {
                    if(LandingPartyControlUI.instance.IsMouseOverGameArea)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public bool MouseOverBottomEdge
    {
        get
        {
            if (MonoSingletonMultiScene<GameManager>.instance != null)
            {
                if (!MonoSingletonMultiScene<GameManager>.instance.ApplicationHasFocus)
                    return false;
                if (!Singleton<SettingsManager>.instance.ScrollCameraWidhMouse)
                    return false;

                Vector2 mouseScreenPosition = Input.mousePosition;
                // Unlike the other three edges, this one checks that the cursor is horizontally
                // inside the window instead of asking the UI about the game area.
                if (mouseScreenPosition.y <= screenEdgeSizeY && mouseScreenPosition.y >= 0f && mouseScreenPosition.x >= 0f && mouseScreenPosition.x <= Screen.width)
                {
                    return true;
                }
            }
            
            return false;
        }
    }

    /// <summary>
    /// Ambience is updated before the camera moves, using the previous frame's transform. Exactly
    /// one mode runs per frame, with override taking priority over free scroll and free scroll over
    /// follow.
    /// </summary>
    void Update()
	{
		if(MonoSingletonMultiScene<GameManager>.instance == null)
		{
			return;
		}

		// Ticking ambience music based on room.
		HandleAmbience();
			
		if(hasOverrideSet)
		{
			// Override camera modes.
			ProcessCameraOverride();
		}
		else if(MonoSingletonMultiScene<GameManager>.instance.mapViewMode || (Singleton<SettingsManager>.instance.RTSCamera && !RTSCameraFollowingEntity))
		{
			// The map has its own way.
			ProcessCameraPosition();
		}
		else
		{
			// Find a target first.
			if(!ProcessCameraTarget())
			{
				return;
			}
        }

        // We should next clamp the viewport itself.
        Vector3 finalPosition = Camera.main.WorldToViewportPoint(position);
        finalPosition = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.75f, finalPosition.z));

        transform.position = finalPosition;
        PixelPerfectCam.instance.UpdateCamera();
    }

    /// <summary>
    /// Starts a new shake, replacing any shake in progress. It does nothing while screen shake is
    /// disabled, and the intensity is scaled by the player's shake setting.
    /// </summary>
    public void ShakeCamera(float intensity, float duration = .5f)
	{
        if (!Singleton<SettingsManager>.instance.ScreenShakeEnabled)
            return;

		shaking = true;
		shakeTimer = Time.realtimeSinceStartup + duration;
		shakeIntensity = intensity * Singleton<SettingsManager>.instance.ScreenShakeIntensity;
		shakeDuration = duration;
	}

    /// <summary>
    /// Null or dead targets are ignored. The blend starts from the last written camera position and
    /// clears both player offsets.
    /// </summary>
    public void SetOverrideTarget(Entity target, float transition = 0f, bool  resetAfterDone = false)
    {
		if(target == null || target.dead)
		{
			return;
		} 

        hasOverrideSet = true;
        isTransitioning = true;
        transitionTime = transition;
        transitionFinishes = Time.realtimeSinceStartup + transition;
        transitionPosition = actualPosition;
        overridePosition = target.transform.position;
        overrideTarget = target;
        resetOverride = resetAfterDone;
        offsetX = 0f;
        offsetY = 0f;
    }

    /// <summary>
    /// Like SetOverrideTarget but with a fixed point; it clears any followed override entity. Its z
    /// is replaced by -10 when applied.
    /// </summary>
    public void SetOverridePosition(Vector3 pos, float transition = 0f, bool resetAfterDone = false)
    {
        hasOverrideSet = true;
        isTransitioning = true;
        transitionTime = transition;
        transitionFinishes = Time.realtimeSinceStartup + transition;
        transitionPosition = actualPosition;
        overridePosition = pos;
        overrideTarget = null;
        resetOverride = resetAfterDone;
        offsetX = 0f;
        offsetY = 0f;
    }

    /// <summary>
    /// Zeroing both speeds stops leftover scroll momentum from carrying into the mode that resumes.
    /// </summary>
    public void ResetOverride()
    {
        hasOverrideSet = false;
        verticalSpeed = 0;
        horizontalSpeed = 0;
        previousUpdate = Time.realtimeSinceStartup;
    }
    
    /// <summary>
    /// A null entity falls back to the party leader. In RTS mode, followTarget chooses between
    /// follow mode and free scroll, and warpCamera snaps position onto the entity.
    /// </summary>
    public void SetTargetEntity(Entity entity, bool warpCamera, bool followTarget = true)
	{
        if (Singleton<SettingsManager>.instance.RTSCamera)
        {
            targetEntity = entity != null ? entity : MonoSingleton<LandingPartyHandler>.instance.leader;

            if (!followTarget)
            {
                RTSCameraFollowingEntity = false;
            }
            else
            {
                RTSCameraFollowingEntity = true;
            }

            if (warpCamera)
            {
                position = targetEntity.transform.position;
            }
        }
        else
        {
            targetEntity = entity != null ? entity : MonoSingleton<LandingPartyHandler>.instance.leader;

            // Outside RTS mode, warping only clears the offsets; position keeps easing toward the
            // entity over the following frames.
            if (warpCamera)
            {
                offsetX = 0;
                offsetY = 0;
            }
            else
            {
                // Without warping, the follow point takes the entity's x and the offsets absorb
                // the difference, so the view stays put. For example, with the camera at x 10 and
                // the entity at x 7, offsetX becomes 3. offsetY becomes 0 because position.y is
                // taken from actualPosition.
                position = actualPosition;
                position.x = targetEntity.transform.position.x;
                offsetX = actualPosition.x - position.x;
                offsetY = actualPosition.y - position.y;
            }
        }
	}

    /// <summary>
    /// False while RTS camera is on means free scroll; ProcessCameraTarget sets it false as soon as
    /// the player scrolls.
    /// </summary>
    public bool RTSCameraFollowingEntity = false;
    /// <summary>
    /// When set, clamps keep the whole view inside the boundaries rather than just the camera's
    /// centre.
    /// </summary>
    public bool ClampAtCameraEdges = false;
    /// <summary>
    /// SmoothDamp state for the floor-following y in follow mode; it must persist between frames.
    /// </summary>
    private float currentYVelocity = 0;
    private float currentY;
    private Room currentCameraRoom;
    private Room lastRoom;

    //We want to save processing.
    private float cameraRoomUpdateInterval = 0.5f;
    /// <summary>
    /// Width in screen pixels of the edge bands that trigger mouse scrolling.
    /// </summary>
    private int screenEdgeSizeX = 2;
    private int screenEdgeSizeY = 2;

    /// <summary>
    /// Skips all work while the camera stays in the last room. On entering another room, it starts
    /// that room's ambience if none is playing, or if the room differs from the last one and has a
    /// different ambience. Otherwise the current ambience keeps playing.
    /// </summary>
    void HandleAmbience() {
		// Tick ambience on start only if we are in a new room.
		if(lastRoom != null && lastRoom.IsInRoom(transform.position)) {
			return;
		}
		
		// Find app relevant room.
		Room currentRoom = MonoSingleton<IMap>.instance.GetRoom(transform.position);
		if(currentRoom == null) {
			return;
		}
		
		AmbienceSound roomMusic = currentRoom.ambience;
		
		// Check ambience.
		if(!AudioHandler.instance.isAmbiencePlaying) {
			// there is no ambience playing, play our own!
			AudioHandler.instance.NewAmbience(roomMusic);
		} else if(currentRoom != null && lastRoom != null && currentRoom.roomID != lastRoom.roomID && currentRoom.ambience != lastRoom.ambience) {
			// There is an ambience playing, but we are a different room, and the ambience is specific to our room - else just keep playing!
			AudioHandler.instance.NewAmbience(roomMusic);
		}
		
		// Remember the last room we were in.
		lastRoom = currentRoom;
	}
    /// <summary>
    /// Publishes this camera's camera-to-world and world-to-camera matrices as global shader
    /// properties before culling, so any shader can read them by these names.
    /// </summary>
    void OnPreCull()
    {
        Shader.SetGlobalMatrix("_Camera2World", this.camera.cameraToWorldMatrix);
        Shader.SetGlobalMatrix("_World2Camera", this.camera.worldToCameraMatrix);
    }
}
