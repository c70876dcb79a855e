/*
 * Flies an entity by setting its rigidbody velocity toward a target each physics step. Attach adds
 * or reuses the component and sets up the entity, transform, random wobble, walk animator and
 * thruster effect. Each FixedUpdate builds a target from the requested position plus wobble, lifts
 * it to floor height plus altitude, clamps it under the ceiling, and near a wall with an open door
 * snaps it to door height. The speed scales with distance to the target and is capped by the power
 * value set through SetPower. Disabling power returns the entity to gravity and restores its
 * collision floor offset.
 */
using UnityEngine;

public class Thruster : MonoBehaviour {

	// Configurable parameters
	const float maxAllowedDistance = 0.5f;
	/// <summary>
	/// Door-height mode turns on below 0.35 from a wall and off above 0.45, so it does not flicker
	/// at the 0.4 boundary.
	/// </summary>
	const float proximityDistance = 0.4f;
	const float proximityHysteresis = 0.05f;

	// Cached components
	Entity entity;
	Transform myTransform;

	// State
	float thrusters = 1;
	bool isActive;
	bool turnTowardsPosition = true;
	Vector3 position;
	float altitude;
	bool movingHorizontally;
	EntityAnimationController hoverAnimator;

	// Wobble parameters
	float wobbleOffset;
	float wobbleSpeed;
	float wobbleMultiplier;

	// Rotation parameters
	float rotationOffset;
	float rotationSpeed;
	float rotationAngle;
	bool rotationEnabled;

	bool proximityAlert;

	// Rendering components
	EntityEffect thrusterEffect;

	public float flightAltitude {

		get { return altitude; }
	}

	public bool activated {

		get { return isActive; }
	}

	public Vector3 targetPosition {

		get { return position; }
	}

	protected void Awake()
	{
		// AddComponent calls Awake before Attach assigns entity. TogglePower(true) still works
		// then: the collisionEntity branch only runs when disabling, and the GameEntity cast of a
		// null entity yields null.
		TogglePower(true);
	}

	void FixedUpdate()
	{
		if (!isActive)
			return;
			
		if (entity.dead || entity.disabled || (entity.insideBulkhead && !entity.isNPC))
			return;

		Room currentRoom = entity.currentRoom;
		
		if (currentRoom == null)
			return;

		if (entity.collisionEntity != null)
			entity.collisionEntity.floorOffset = 0;

		float time = Time.fixedTime;
		
		Vector3 currentPosition = myTransform.position;
		Vector3 targetPosition = entity.HoldingPosition() ? currentPosition : position;

		// The horizontal wobble's amplitude is 0.05 * wobbleMultiplier.
		targetPosition.x += 0.05f * Mathf.Cos(wobbleSpeed * 5.5f * time + wobbleOffset) * wobbleMultiplier;
		targetPosition.y = currentRoom.FloorHeight(
			targetPosition.x,
			targetPosition.y,
			entity.onPlatform
			) + 
			entity.floorOffset + 
			0.1f * Mathf.Sin(wobbleSpeed * 2f * time + wobbleOffset) * wobbleMultiplier + 
			(currentRoom.IsElevator() 
			 ? Mathf.Min(altitude, 0.5f)
			 : altitude);

		float oscilation = 0.1f * Mathf.Sin(wobbleSpeed * 2f * time + wobbleOffset);
		// The target is kept below the room top minus two wall thicknesses, minus the current
		// wobble, so the wobble cannot push it higher.
		targetPosition.y = Mathf.Min(
			targetPosition.y, 
			currentRoom.boundaries.y + 
			currentRoom.boundaries.height - 
			2 * currentRoom.thicknessOfWalls - 
			oscilation);

		// Distance to the nearer side wall: the left boundary, or the right boundary minus one
		// wall thickness.
		float distanceFromWall = Mathf.Min(
			Mathf.Abs(currentPosition.x - currentRoom.boundaries.x),
			Mathf.Abs(currentRoom.boundaries.x + 
			          currentRoom.boundaries.width -
			          currentRoom.thicknessOfWalls -
			          currentPosition.x));

		bool inElevatorShaft = currentRoom.IsElevator() && 
			((ElevatorShaft)currentRoom).IsPlatformMoving();

		if (!proximityAlert && !inElevatorShaft && distanceFromWall < proximityDistance - proximityHysteresis)
		{
			// Subtracting the altitude approximates the floor point under the entity when looking
			// for a door within range 1.
			Door door = currentRoom.GetClosestDoor(
				currentPosition - new Vector3(0, altitude, 0),
				1);

			if (door != null && !door.isVirtual && door.open && !inElevatorShaft)
			{
				targetPosition.y = door.position.y + (!entity.isNPC ? 0.35f : 0.425f);
				proximityAlert = true;
			}
		}
		else if (proximityAlert)
		{
			if (distanceFromWall > proximityDistance + proximityHysteresis || inElevatorShaft)
			{
				proximityAlert = false;
			}
			else
			{
				Door door = currentRoom.GetClosestDoor(
					currentPosition - new Vector3(0, altitude, 0),
					1);
					
				if (door != null && !door.isVirtual && door.open)
					targetPosition.y = door.position.y + (!entity.isNPC ? 0.35f : 0.425f);
			}
		}

		Vector3 direction = targetPosition - myTransform.position;
		direction.z = 0;

		// While airborne and touching a collider, horizontal thrust toward the contact is
		// cancelled, so the entity does not keep pushing into it.
		if (entity.collisionEntity.contactingCollider && entity.inAir) 
		{
			Vector3 contactCenter = entity.collisionEntity.contactedCollider.bounds.center;

			bool contactIsToLeft = entity.IsToTheLeft(contactCenter);

			if ((contactIsToLeft && direction.x < 0) ||
				(!contactIsToLeft && direction.x > 0)) 
			{
				direction.x = 0;
			}
		}

		// The speed is distance / 0.5, capped at the power value: a target 0.25 away gives 0.5,
		// and one 1.0 away gives 2, capped to 1 at the default power.
		float magnitude = Mathf.Clamp(direction.magnitude / maxAllowedDistance, 0f, thrusters);
		direction.Normalize();

		if (!rigidbody.isKinematic)
		{
			// The gap is the height above floor plus floor offset. When it is under both the
			// flight altitude and 0.15, the climb is boosted fivefold. Because these boosts scale
			// direction.y after normalising, the vertical speed can exceed the magnitude.
			float gap = currentPosition.y - (currentRoom.FloorHeight(
										currentPosition.x,
										currentPosition.y,
										entity.onPlatform) +
										entity.floorOffset);

			if (gap < flightAltitude && gap < 0.15f)
				direction.y *= 5;

			if (proximityAlert)
				direction.y *= 2.5f;

			if (inElevatorShaft)
				direction.y *= 10f;

			rigidbody.velocity = magnitude*direction;
		
			// The walk animation is toggled only when the horizontal moving state changes, using a
			// 0.1 threshold.
			bool moving = Mathf.Abs(position.x - currentPosition.x) >= 0.1f;

			if (movingHorizontally != moving)
			{
				if (hoverAnimator != null)
					hoverAnimator.ToggleWalkAnimation(moving);

				movingHorizontally = moving;
			}
		}

		// Turning is skipped on clients.
		if (turnTowardsPosition && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			entity.TurnTowards(position);

		if (rotationEnabled)
		{
			Vector3 rotation = myTransform.rotation.eulerAngles;
			// The body sways around z by up to ±rotationAngle degrees.
			rotation.z = rotationAngle * Mathf.Cos(rotationSpeed * (time + rotationOffset));
			myTransform.rotation = Quaternion.Euler(rotation);
		}
	}

	void SetRandomWobbleParameters()
	{
		// Each thruster gets its own phase and speed, so several fliers do not wobble in step.
		wobbleOffset = Random.Range(0, Mathf.PI);
		wobbleSpeed = Random.Range(0.8f, 1.2f);
		wobbleMultiplier = 1f;

		rotationOffset = Random.Range(-0.5f, 0.5f);
		rotationSpeed = Random.Range(2f, 3f);
		rotationAngle = 5f;
	}

	public void SetRotationParameters(float offset, float speed, float angle)
	{
		rotationOffset = offset;
		rotationSpeed = speed;
		rotationAngle = angle;	
	}

	public void SetTargetPosition(Vector3 targetPosition)
	{
		position = targetPosition;
	}

	public void SetAltitude(float flightAltitude)
	{
		altitude = flightAltitude;
	}

	public void SetPower(float power)
	{
		thrusters = power;
	}

	public void ToggleRotation(bool enabled)
	{
		rotationEnabled = enabled;
	}

	public void TogglePower(bool enabled)
	{
		bool powerChanged = (isActive != enabled);

		isActive = enabled;

		if (rigidbody != null)
			rigidbody.useGravity = !enabled;

		if (!enabled && entity.collisionEntity != null)
			entity.collisionEntity.floorOffset = entity.floorOffset;

		GameEntity gameEntity = entity as GameEntity;

		// For crew members, Z rotation is frozen and any existing z tilt is cleared. This runs
		// only while the freeze flag is not yet set.
		if (gameEntity != null && gameEntity.IsType(GameEntityType.crewMember) && rigidbody != null && 
			(rigidbody.constraints & RigidbodyConstraints.FreezeRotationZ) == 0)
		{
			rigidbody.constraints |= RigidbodyConstraints.FreezeRotationZ;

			Vector3 currentRotation = entity.transform.rotation.eulerAngles;
			currentRotation.z = 0;
			entity.transform.rotation = Quaternion.Euler(currentRotation);
		}

		// Emission is toggled only on a real on/off change.
		if (powerChanged && thrusterEffect != null)
			thrusterEffect.ToggleEmission(enabled);
	}

	public void SetWobbleMultiplier(float multiplier)
	{
		wobbleMultiplier = multiplier;
	}

	public void TurnTowardsPosition(bool turnTowards)
	{
		turnTowardsPosition = turnTowards;
	}

	/// <summary>
	/// Returns the existing thruster if one is present, so repeated calls do not stack components.
	/// The entity is cast to GameEntity and used without a null check.
	/// </summary>
	public static Thruster Attach(Entity attachEntity)
	{
		Thruster existingThruster = attachEntity.GetComponent<Thruster>();

		if (existingThruster != null)
			return existingThruster;

		Thruster thruster = attachEntity.gameObject.AddComponent<Thruster>();
		
		thruster.entity = attachEntity;
		thruster.myTransform = attachEntity.transform;
		thruster.SetRandomWobbleParameters();

		GameEntity gameEntity = attachEntity as GameEntity;

		if (gameEntity.entityAnimator != null)
		{
			if (gameEntity.entityAnimator.SupportsAnimation(EntityAnimation.walk))
				thruster.hoverAnimator = gameEntity.entityAnimator;
		}

		gameEntity.SetThruster(thruster);

		// Skip rendering for NPCs
		if (!gameEntity.isNPC)
			thruster.thrusterEffect = EntityEffect.Create(gameEntity, EffectContainer.instance.thrusterPrefab).GetComponent<EntityEffect>();

		return thruster;
	}
}
