using System.Collections;
using UnityEngine;

/// <summary>
/// One shadow quad per room, drawn in two submeshes: the upper shape over the ceiling side of the
/// sight lines and the lower shape over the floor side. Update recomputes its state each frame
/// while the room is visible and fades the background darkness in or out.
/// </summary>
public class RoomShadow : MonoBehaviour
{
	// offset the quad so that it slightly overlaps the room boundaries (to prevent bleeding of background)
	const float ShadowOverlap = 0.12f;
	
	// the depth that the shadows are projected to
	const float ShadowDepth = -4.9f;
	
	// the offset above the center of the door that the shadow intesects

	const float DoorOffset = 0.100366f;
	
	// the fade percentage for the background
	const float BackgroundFade = 0.3f;
	
	// The fade percentage for the shadows
	const float FadePercentage = 0.065f;
	
	// the softness of the shadow edges
	const float EdgeSoftness = 0.09f;

	// the distance from the Door that a Scout needs to stand to make the room more visible
	const float MaxScoutDistanceFromDoor = 2.0f;
	

	
	/// <summary>
	/// Material indices on meshRenderer; they must match the submesh numbers passed to SetTriangles
	/// in InitializeMesh.
	/// </summary>
	const int UpperSubMesh = 0;
	const int LowerSubMesh = 1;
	
	public enum State
	{
		// no shadow at all, room is invisible
		invisible = 0,
		
		// no shadow at all, room is visible
		visible,
		
		// shadow on left side only
		leftDoor,
		
		// shadow on right side only
		rightDoor,
		
		// shadow on both sides
		bothDoors // only in the center
	}
	
	// the state in which this room is
	State shadowState;
	
	// the vertices of the upper and lower shadow shapes
	Vector3[] v;
	
	// the boundaries that were inherited from the room
	Rect r;
	
	// the center of the bottom edge of the room
	private Vector3 roomCenter;

	// the darkness of the shadow
	bool isDark = true;
	
	// a bool indicating whether currently the state of the room is changing
	bool isChangingDarkness;
	
	// whether the shadow was during the last fadechange changing (to avoid problems
	// when the state changed while the shadows were fading)
	bool wasFadingIn;
	
	// the time the room changed its state, used to make sure the state changes don't happen
	// to quickly
	float previousStateChange;
	
	// the maximum darkness depending on the distance of Scouts and their techs
	float maxDarkness = 1.0f;
	
	// the mesher renderer of the room walls, set in the inspector
	public MeshRenderer meshRenderer;
	
	// the mesh filter of the room quad, set in the inspector
	public MeshFilter meshFilter;
	
	// a reference to the background renderer (gameobject) so we can fade it out
	public MeshRenderer backgroundRenderer;
	
	// reference to the room this shape resides on
	Room room;
	
	// the doors that open this room for Characters
	Door rightDoor;
	/// <summary>
	/// Null when the door on that side is closed; SetDoorState keeps these in step with door
	/// events.
	/// </summary>
	Door leftDoor;
	
	// the rooms that are in the left and right direction that contain characters
	// since many shadows need access to this information, better store it in the RoomShadow
	Room leftRoomWithDudes;
	/// <summary>
	/// Written as a side effect of CanCharactersInDirectionSeeRoom and read by
	/// GetClosestCharacterInDirection, so the visibility check has to run before the shadow update
	/// in the same frame.
	/// </summary>
	Room rightRoomWithDudes;
	
	void Update()
	{
		if (!room.isVisible)
		{
			return;
		}
		
		ProcessScoutVisibilityTechs();

		// GetState refreshes leftRoomWithDudes and rightRoomWithDudes, which the UpdateShadow
		// methods below depend on.
		State newState = GetState();
		switch (newState) {
			case State.visible:
				// Forced only on the frame the state becomes visible, so the colours are reset
				// once rather than every frame.
				MakeRoomVisible(newState != shadowState);
				break;
			case State.invisible:
				MakeRoomInvisible(false);
				break;
			case State.leftDoor:
				UpdateShadowLeftSide();
				break;
			case State.rightDoor:
				UpdateShadowRightSide();
				break;
			case State.bothDoors:
				UpdateShadowBothSides();
				break;
			default:
				break;
		}
		
		// we only want to change it after we are done with everything to prevent problem with the changing of the darkness event
		if (newState != shadowState)
		{
			// Stored last, because the methods above compare against the previous state to decide
			// whether to skip work.
			shadowState = newState;
			previousStateChange = Time.time;
		}
		else
		{
			// Fades only run while the state stays unchanged, which keeps a flickering state from
			// starting a new fade every frame.
			EnsureDarknessLevel();
		}

		ForceMaxDarkness();
	}
	
	public State state
	{
		get { return shadowState; }
	}

	State GetState()
	{
		if (room.pcCount > 0)
		{
			return State.visible;
		}
		
		if (leftDoor == null && rightDoor == null)
		{
			return State.invisible;
		}
		
		bool leftDoorOpen = leftDoor != null && CanCharactersInDirectionSeeRoom(true);
		bool rightDoorOpen = rightDoor != null && CanCharactersInDirectionSeeRoom(false);
	
		if (leftDoorOpen && rightDoorOpen)
		{
			return State.bothDoors;
		}
		
		if (leftDoorOpen)
		{
			return State.leftDoor;
		}
		
		if (rightDoorOpen)
		{
			return State.rightDoor;
		}
		
		return State.invisible;
	}

	/// <summary>
	/// Starts at most one fade at a time, and only after the state has held for over a second.
	/// </summary>
	void EnsureDarknessLevel()
	{
		bool shouldBeDarkNow = shadowState == State.invisible;

		if (shouldBeDarkNow != isDark && !isChangingDarkness && Time.time - previousStateChange > 1.0f)
		{
			StartCoroutine(FadeShadowBackground(!shouldBeDarkNow,false));
		}
	}
	
	void MakeRoomVisible(bool force)
	{
        wasFadingIn = true;
		if (shadowState == State.visible && !force)
		{
			return;
		}
		
		if (force)
		{
			Color c = new Color(0, 0, 0, maxDarkness * (1.0f - FadePercentage));
			

			backgroundRenderer.material.color = new Color(0, 0, 0, 0);
			meshRenderer.materials[UpperSubMesh].color = c;
			meshRenderer.materials[LowerSubMesh].color = c;
			isDark = false;
		}
		
		// Collapsing all ten vertices to one point hides both shadow shapes without changing the
		// triangles.
		v[0] = v[1] = v[2] = v[3] = v[4] = v[5] = v[6] = v[7] = v[8] = v[9] = Vector3.zero;
		meshFilter.mesh.vertices = v;
	}
	
	void MakeRoomInvisible(bool force)
	{
		if (shadowState == State.invisible && !force)
		{
			return;
		}
		
		// Both submeshes cover the whole room: the upper quad spans the room, and every lower
		// vertex equals v[0], so the lower shape has no area.
		v[0] = new Vector3(r.x + r.width, r.y, ShadowDepth);
		v[1] = new Vector3(r.x, r.y, ShadowDepth);
		v[2] = new Vector3(r.x, r.y + r.height, ShadowDepth);
		v[3] = new Vector3(r.x + r.width, r.y + r.height, ShadowDepth);
		v[4] = v[0];
		
		v[5] = v[6] = v[7] = v[8] = v[9] = v[0];
		
		meshFilter.mesh.vertices = v;
		meshFilter.mesh.RecalculateBounds();
	}
	
	void UpdateShadowLeftSide()
	{
		Entity character = GetClosestCharacterInDirection(true);
		Door door = leftDoor;

		if (character == null)
		{
			Debug.Log("Apparently no one can see room " + room.roomID + " even though it is seen by someone. How odd is that");
			return;
		}

		Vector3 c = character.transform.position;
		c.y += character.entityHeight;
		
		Vector3 d = door.automatic.transform.position;
		d.x += door.boundaries.x / 2;

		if (c.x > d.x)
		{
			// coming from the middle, ignore
			MakeRoomVisible(false);
			return;
		}
		
		// get the line through c and d
		float k = (d.y - c.y) / (d.x - c.x);
		// Line through the eye point and the door as y = k * x + y0.
		float y0 = d.y - d.x * k;
		
		// use the higher Door for our calculations
		d.y = d.x * k + y0;

		// calculate the intersection with the walls
		
		// first the upper edge
		Vector2 upperEdge = ProjectRayToWall(k, y0, false, true);
		
		// intended shape
		v[0] = new Vector3(r.x, r.y + r.height, ShadowDepth);
		v[1] = new Vector3(upperEdge.x, r.y + r.height, ShadowDepth);
		v[2] = new Vector3(upperEdge.x, upperEdge.y, ShadowDepth);
		v[3] = new Vector3(r.x, d.y, ShadowDepth);
		v[4] = v[0];
		
		// calculate the lower edge with its intersections
		
		// use the lower Door for our calculations
		c.y = character.transform.position.y;
		k = (door.position.y - c.y) / (d.x - c.x);
		// A door level with or above the character's feet gives a positive slope; -9999 makes the
		// ray nearly vertical so the lower shadow collapses against the wall.
		k = k > 0 ? -9999 : k;
		y0 = c.y - c.x * k;
		
		// calculate the intersection with the walls
		Vector2 lowerEdge = ProjectRayToWall(k, y0, true, true);
		
		v[5] = new Vector3(r.x, r.y, ShadowDepth);
		v[6] = new Vector3(r.x, door.position.y + DoorOffset, ShadowDepth);
		v[7] = new Vector3(lowerEdge.x, lowerEdge.y, ShadowDepth);
		v[8] = new Vector3(lowerEdge.x, r.y, ShadowDepth);
		v[9] = v[5];
		
		Vector4 edges = Vector4.zero;
		
		// right edge of shadow
		edges.x = (v[2].y - v[3].y) / (v[2].x - v[3].x);
		// The shader receives each edge as slope and intercept, e.g. (1,2) and (3,6) give slope 2
		// and intercept 0.
		edges.y = v[2].y - v[2].x * edges.x;

		meshRenderer.materials[UpperSubMesh].SetVector("_ShadowEdges", edges);
		
		// left edge of shadow
		edges.x = (v[6].y - v[7].y) / (v[6].x - v[7].x);
		edges.y = v[6].y - v[6].x * edges.x;

		meshRenderer.materials[LowerSubMesh].SetVector("_ShadowEdges", edges);
		
		meshFilter.mesh.vertices = v;
	}
	
	void UpdateShadowRightSide()
	{
		Entity character = GetClosestCharacterInDirection(false);
		Door door = rightDoor;

		if (character == null)
		{
			Debug.Log("Apparently no one can see room " + room.roomID + " even though it is seen by someone. How odd is that");
			return;
		}

		Vector3 c = character.transform.position;
		c.y += character.entityHeight;
		
		Vector3 d = door.automatic.transform.position;
		d.x += door.boundaries.x / 2;
		
		if (c.x < d.x)
		{
			// coming from the middle, ignore
			MakeRoomVisible(false);
			return;
		}
		
		// get the line through c and d
		float k = (d.y - c.y) / (d.x - c.x);
		float y0 = d.y - d.x * k;
		
		// use the higher Door for our calculations
		d.y = d.x * k + y0;
		
		// calculate intersection with the wall
		// first the upper edge
		Vector2 upperEdge = ProjectRayToWall(k, y0, false, false);
		
		// intended shape
		v[0] = new Vector3(r.x + r.width, r.y + r.height, ShadowDepth);
		v[1] = new Vector3(upperEdge.x, r.y + r.height, ShadowDepth);
		v[2] = new Vector3(upperEdge.x, upperEdge.y, ShadowDepth);
		v[3] = new Vector3(r.x + r.width, d.y, ShadowDepth);
		v[4] = v[0];
		
		// calculate the lower edge with its intersections
		// use the lower Door for our calculations
		c.y = character.transform.position.y;
		// Unlike the left side, a positive slope is not clamped here.
		k = (door.position.y + DoorOffset - c.y) / (d.x - c.x);
		y0 = c.y - c.x * k;
		
		// calculate the intersection with the walls
		Vector2 lowerEdge = ProjectRayToWall(k, y0, true, false);
		
		v[5] = new Vector3(r.x + r.width, r.y, ShadowDepth);
		v[6] = new Vector3(r.x + r.width, door.position.y + DoorOffset, ShadowDepth);
		v[7] = new Vector3(lowerEdge.x, lowerEdge.y, ShadowDepth);
		v[8] = new Vector3(lowerEdge.x, r.y, ShadowDepth);
		v[9] = v[5];
		
		Vector4 edges = Vector4.zero;

		// left edge of shadow
		edges.x = (v[2].y - v[3].y) / (v[2].x - v[3].x);
		edges.y = v[2].y - v[2].x * edges.x;

		meshRenderer.materials[UpperSubMesh].SetVector("_ShadowEdges", edges);
		
		// lower edge
		edges.x = (v[6].y - v[7].y) / (v[6].x - v[7].x);
		edges.y = v[6].y - v[6].x * edges.x;

		meshRenderer.materials[LowerSubMesh].SetVector("_ShadowEdges", edges);

		meshFilter.mesh.vertices = v;
	}
	
	void UpdateShadowBothSides()
	{
		Entity leftCharacter = GetClosestCharacterInDirection(true);
		Entity rightCharacter = GetClosestCharacterInDirection(false);
		
		if (leftCharacter == null || rightCharacter == null)
		{
			Debug.Log("Apparently no one can see room " + room.roomID + " even though it is seen by someone. How odd is that");
			return;
		}

		Vector3 leftC = leftCharacter.transform.position;
		leftC.y += leftCharacter.entityHeight;
		Vector3 rightC = rightCharacter.transform.position;
		rightC.y += rightCharacter.entityHeight;
		
		Vector3 leftD = leftDoor.automatic.transform.position;
		leftD.x += leftDoor.boundaries.x / 2;
		
		Vector3 rightD = rightDoor.automatic.transform.position;
		rightD.x += rightDoor.boundaries.x / 2;
		
		// A character standing on the inner side of its door gives no usable sight line, so the
		// room is shown unshadowed.
		if (leftC.x > leftD.x || rightC.x < rightD.x)
		{
			// coming from the middle, ignore
			MakeRoomVisible(false);
			return;
		}
		
		// get the line through c and d
		float k1 = (leftD.y - leftC.y) / (leftD.x - leftC.x);
		float y1 = leftD.y - leftD.x * k1;
		
		float k2 = (rightD.y - rightC.y) / (rightD.x - rightC.x);
		float y2 = rightD.y - rightD.x * k2;
		
		
		
		// use the higher Door for our calculations
		leftD.y = leftD.x * k1 + y1;
		rightD.y = rightD.x * k2 + y2;
		
		// calculate intersection with the wall
		// first the upper edge
		Vector2 upperLeftEdge = ProjectRayToWall(k1, y1, false, true);
		Vector2 upperRightEdge = ProjectRayToWall(k2, y2, false, false);
		
		// Where the two upper sight lines meet; this becomes the tip v[3] of the upper shape.
		Vector2 intersection = CalculateIntersection(k1, y1, k2, y2);
		
		// make sure we are not crossing anything
		if (upperLeftEdge.y < rightD.y)
		{
			upperLeftEdge.y = rightD.y;
			upperLeftEdge.x = r.x + r.width;
			intersection = upperLeftEdge;
		}
		if (upperRightEdge.y < leftD.y)
		{
			upperRightEdge.y = leftD.y;
			upperRightEdge.x = r.x;
			intersection = upperRightEdge;
		}
		// An intersection outside the span between the doors would make the shape fold over
		// itself, so the room is shown instead.
		if (intersection.x < leftD.x || intersection.x > rightD.x)
		{
			MakeRoomVisible(false);
			return;
		}
		
		// intended shape
		v[0] = new Vector3(upperRightEdge.x, r.y + r.height, ShadowDepth);
		v[1] = new Vector3(upperLeftEdge.x, r.y + r.height, ShadowDepth);
		v[2] = new Vector3(upperLeftEdge.x, upperLeftEdge.y, ShadowDepth);
		v[3] = new Vector3(intersection.x, intersection.y, ShadowDepth);
		v[4] = new Vector3(upperRightEdge.x, upperRightEdge.y, ShadowDepth);
		
		// calculate the lower edge with its intersections
		// change the y, as it is probably the room center and we only need the X part anyway.
		leftC.y = leftCharacter.transform.position.y;
		rightC.y = rightCharacter.transform.position.y;
		// use the lower Door for our calculations
		k1 = (leftDoor.position.y - leftC.y) / (leftD.x - leftC.x);
		k1 = k1 > 0 ? -9999 : k1;  	// as we now demand that the door needs to be entirely outside the screen for shadows to appear,
									// we can safely ignore doors that are at the same height or lower than a character
		y1 = leftC.y - leftC.x * k1;
		
		k2 = (rightDoor.position.y + DoorOffset - rightC.y) / (rightD.x - rightC.x);
		y2 = rightC.y - rightC.x * k2;
		
		// calculate the intersection with the walls
		Vector2 lowerLeftEdge = ProjectRayToWall(k1, y1, true, true);
		Vector2 lowerRightEdge = ProjectRayToWall(k2, y2, true, false);
		intersection = CalculateIntersection(k1, y1, k2, y2);
		

		if (intersection.x < leftD.x || intersection.x > rightD.x)
		{
			MakeRoomVisible(false);
			return;
		}
		
		v[5] = new Vector3(lowerRightEdge.x, r.y, ShadowDepth);
		v[6] = new Vector3(lowerRightEdge.x, lowerRightEdge.y, ShadowDepth);
		v[7] = new Vector3(intersection.x, intersection.y, ShadowDepth);
		v[8] = new Vector3(lowerLeftEdge.x, lowerLeftEdge.y, ShadowDepth);
		v[9] = new Vector3(lowerLeftEdge.x, r.y, ShadowDepth);
		
		Vector4 edges = Vector4.zero;
		
		// left edge of upper shadow
		edges.x = (v[2].y - v[3].y) / (v[2].x - v[3].x);
		edges.y = v[2].y - v[2].x * edges.x;
		// right edge
		edges.z = (v[3].y - v[4].y) / (v[3].x - v[4].x);
		edges.w = v[3].y - v[3].x * edges.z;

		meshRenderer.materials[UpperSubMesh].SetVector("_ShadowEdges", edges);
		
		// first edge of lower shadow
		edges.x = (v[6].y - v[7].y) / (v[6].x - v[7].x);
		edges.y = v[6].y - v[6].x * edges.x;
		// second edge
		edges.z = (v[7].y - v[8].y) / (v[7].x - v[8].x);
		edges.w = v[7].y - v[7].x * edges.z;

		meshRenderer.materials[LowerSubMesh].SetVector("_ShadowEdges", edges);

		meshFilter.mesh.vertices = v;
	}
	
	/// <summary>
	/// Dividing by zero for parallel lines gives an infinite x, which the callers' range checks
	/// then reject.
	/// </summary>
	Vector2 CalculateIntersection(float k1, float y1, float k2, float y2)
	{
		Vector2 i = new Vector2();
		
		i.x = (y2 - y1) / (k1 - k2);
		i.y = k1 * i.x + y1;
		
		return i;
	}

	/// <summary>
	/// Casts the line to the far wall, which is the right wall when looking from the left. It is
	/// clamped to the top, and to the bottom only when clampBottom is set, because the upper edge
	/// should stay on the wall.
	/// </summary>
	Vector2 ProjectRayToWall(float k, float y0, bool clampBottom, bool directionIsLeft)
	{
		float x = r.x;
		if (directionIsLeft)
		{
			x += r.width;
		}
		float y = y0 + k * x;

		if (y > r.y + r.height)
		{
			y = r.y + r.height;
			// k equals zero here would divide by zero; this is reached only when the line is above
			// the room at the wall.
			x = (y - y0) / k;
		}
		if (y < r.y)
		{
			y = r.y;
			if (clampBottom) {
				// doesn't make sense to clamp the upper edge this way obv
				x = (y - y0) / k;
			}
		}
		
		if (x > r.x + r.width)
		{
			x = r.x + r.width;
		}
		if (x < r.x && directionIsLeft)
		{
			x = r.x;
		}

		return new Vector2(x, y);
	}
	
	
	public void SetRoom(Room parentRoom)
	{
		room = parentRoom;
		r = room.boundaries;
		
		// Grows the rectangle by ShadowOverlap on each side and removes the wall thickness from
		// the far edges. For example, a width of 10 with walls 0.5 thick becomes 10 + 0.24 - 0.5 =
		// 9.74.
		r.x -= ShadowOverlap;
		r.y -= ShadowOverlap;
		r.width += ShadowOverlap * 2 - room.thicknessOfWalls;
		r.height += ShadowOverlap * 2 - room.thicknessOfWalls;
		
		roomCenter = new Vector3(r.x + r.width / 2, r.y);
		
		InitializeMesh();
		
		// Placed slightly behind the shadow quad at the same centre and size as r.
		backgroundRenderer.transform.position = new Vector3(r.x + r.width / 2, r.y + r.height / 2, ShadowDepth + 0.001f);
		backgroundRenderer.transform.localScale = new Vector3(r.width, r.height, 1.0f);
	}
	
	void InitializeMesh()
	{
		v = new Vector3[10];
		
		// v must be allocated before this call, and the vertices must exist before SetTriangles
		// refers to indices 0 to 9.
		MakeRoomInvisible(true);

		meshFilter.mesh.subMeshCount = 2;
		
		meshFilter.mesh.SetTriangles(new int[] {0, 1, 2, 0, 2, 3, 0,3,4}, 0);
		meshFilter.mesh.SetTriangles(new int[] { 5 , 6, 7, 5, 7, 8, 5, 8, 9 }, 1);
		
		meshRenderer.materials[UpperSubMesh].SetFloat("_EdgeSoftness", EdgeSoftness);
		meshRenderer.materials[LowerSubMesh].SetFloat("_EdgeSoftness", EdgeSoftness);
	}
	
	public void SetDoorState(Door door, DoorOpenAutomatic automatic, bool open, bool immediately = false)
	{

		// If this room is on the door's left, the door is this room's right door.
		bool doorIsRoomOnLeft = door.IsRoomToLeft(room);
		
		if (!open)
		{
			if (doorIsRoomOnLeft)
			{
				rightDoor = null;
			}
			else
			{
				leftDoor = null;
			}
			
		}
		else
		{
			if (doorIsRoomOnLeft)
			{
				rightDoor = door;
			}
			else
			{
				leftDoor = door;
			}
			
			if (room.pcCount == 0)
			{
				// When the opened door has no one watching through it, the background is faded
				// away.
				if (doorIsRoomOnLeft && (leftDoor == null || !CanCharactersInDirectionSeeRoom(true)) || 
				    !doorIsRoomOnLeft && (rightDoor == null || !CanCharactersInDirectionSeeRoom(false)))
				{
					// no shadow, try to fade away the background
					StartCoroutine(FadeShadowBackground(true, immediately));
				}			
			}
		}
	}
	
	public void SetDoorClosing(Door door)
	{
		bool doorIsRoomOnleft = door.IsRoomToLeft(room);
		if (room.pcCount == 0)
		{
			
			if (doorIsRoomOnleft && (leftDoor == null || !CanCharactersInDirectionSeeRoom(true)) || 
			    !doorIsRoomOnleft && (rightDoor == null || !CanCharactersInDirectionSeeRoom(false)))
			{
				// no shadow, try to fade away the background
				StartCoroutine(FadeShadowBackground(false, false ));
			}			
		}
	}

	IEnumerator FadeShadowBackground(bool fadeIn, bool immediately = false)
	{
		isChangingDarkness = true;
		wasFadingIn = fadeIn;
		isDark = !fadeIn;
		// we need to make sure that we don't change to early, because the mesh won't be ready to cover the entire screen then
		// so we update the renderer a little bit later
		backgroundRenderer.material.color = new Color(0, 0, 0, fadeIn ? maxDarkness : 0);
		
		if (!immediately)
		{
			// The delay gives the mesh time to cover the whole screen before the background
			// changes.
			yield return new WaitForSeconds(fadeIn ? 0.55f : 0.15f);
		}
		
		float startTime = Time.time;
		float endTime = startTime + (immediately ? 0.15f : BackgroundFade);

		float curTime;
		do
		{
			curTime = Time.time;
			// The fraction always uses BackgroundFade, even when the immediate end time is
			// shorter.
			float alpha = (curTime - startTime) / BackgroundFade;
			
			if (fadeIn)
			{
				alpha = 1 - alpha;
			}
			

			
			Color bgColor = new Color(0, 0, 0, maxDarkness * alpha);
			backgroundRenderer.material.color = bgColor;
			
			bgColor.a = maxDarkness * (1 - FadePercentage + FadePercentage * alpha);
			meshRenderer.materials[UpperSubMesh].color = bgColor;
			meshRenderer.materials[LowerSubMesh].color = bgColor;
			yield return null;
		} while ( curTime < endTime );
		
		
		isDark = !fadeIn;
		isChangingDarkness = false;
		// Restarts the one-second hold used by EnsureDarknessLevel.
		previousStateChange = curTime;
	}
	
	/// <summary>
	/// Walks at most three open doors in one direction and remembers the first room found with
	/// player characters.
	/// </summary>
	bool CanCharactersInDirectionSeeRoom(bool directionIsLeft)
	{
		Room r = room;
		// we only go 3 doors far
		int maxDoorsOpen = 3;
		while (maxDoorsOpen-- > 0)
		{
			Door d = r.GetOpenDoorInDirection(directionIsLeft);
			if (d != null) 
			{
				r = d.GetOtherRoom(r); 
				
				if (r.pcCount > 0)
				{

					// found someone
					if (directionIsLeft)
					{
						leftRoomWithDudes = r;
					}
					else
					{
						rightRoomWithDudes = r;
					}
					return true;
				}
			}
			else 
			{
				break; 
			}
		}
		return false;
	}
	
	void ProcessScoutVisibilityTechs()
	{
		if (TechTree.local == null || !TechTree.local.scout_I.achieved)
		{
			maxDarkness = 1.0f;
			return;
		}

		// get the distance of the closest Scout
		float d = GetDistanceOfClosestScout();
		// more than 2 tiles away? ignore
		d = d / 2; // scale it to 0 - 1
		d = Mathf.Clamp01(d);

		// we use quadratic easing
		d *= d;        
		
		// Maps the distance in door units to a darkness from 0.05 to 1. For example, a distance of
		// 1 gives 0.5, squared 0.25, so the darkness is 0.2875.
		maxDarkness = 0.05f + 0.95f * d;

	}
	
	// the distance is given in OpenDoors
	float GetDistanceOfClosestScout()
	{
		float dist = MaxScoutDistanceFromDoor;
		
		// we need to check each room, then the doors of each room, then the scouts of each door
		// and lastly calculate distance of each door
		
		foreach (Door d in room.doors)
		{
			Room r = d.GetOtherRoom(room);
			// no one around
			if (r.pcCount == 0)
			{
				// wasn't connected, ignore
				continue;
			}
			// check the characters
			foreach (Entity c in r.entities)
			{
				// Assumes every entity in the room is a GameEntity; any other type would make this
				// cast throw.
				GameEntity g = (GameEntity)c;
				
				if (g.isNPC || g.stats.characterClass != CharacterClass.scout || !g.techs.scout_I.achieved)
				{
					continue;
				}

				float newDist = Mathf.Abs(d.position.x - g.transform.position.x);
				if (newDist < dist)
				{
					dist = newDist;
				}
			}
		}
		return dist;
	}
	
	void ForceMaxDarkness()
	{
		if (shadowState ==  State.visible || !room.isVisible)
		{
			return;
		}
		
		// if somewhere out there another coroutine is still in progress, no need to execture this on
		if (isChangingDarkness)
		{
			return;
		}
			
		Color bgColor = backgroundRenderer.material.color;
		
		// Keeps the alpha pinned while no fade is running, so a change in maxDarkness takes effect
		// at once.
		bgColor.a = shadowState == State.invisible || !wasFadingIn ? maxDarkness : 0;
		
		backgroundRenderer.material.color = bgColor;
		
		// set shadow color:
		bgColor = meshRenderer.materials[UpperSubMesh].color;
		bgColor.a = maxDarkness * (1 - FadePercentage);
		
		meshRenderer.materials[UpperSubMesh].color = bgColor;
		
		bgColor = meshRenderer.materials[LowerSubMesh].color;
		bgColor.a = maxDarkness * (1 - FadePercentage);
		
		meshRenderer.materials[LowerSubMesh].color = bgColor;
	}
	
	Entity GetClosestCharacterInDirection(bool directionIsLeft)
	{
		Room r = directionIsLeft ? leftRoomWithDudes : rightRoomWithDudes;
		
		if (r == null)
		{
			return null;
		}
		
		Entity closestChar = null;
		float closestCharDist = 1000;
		Vector2 closestCharPos = Vector2.zero;
		foreach (Entity c in r.playerEntities)
		{
			Vector3 cPos = c.transform.position;

			float dist = Mathf.Abs(cPos.x - roomCenter.x);
			bool distEquals = Utils.FloatEquals(closestCharPos.x - cPos.x, 0, 0.05f);

			// Picks the character closest to this room's centre in x. When two share nearly the
			// same x, the lower one wins.
			if (closestChar == null || distEquals && cPos.y < closestCharPos.y || !distEquals && dist < closestCharDist)
			{
				closestCharDist = dist;
				closestChar = c;
				closestCharPos = cPos;
			}
		}
		
		return closestChar;
		
	}
}
