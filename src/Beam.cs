/*
 * Draws a horizontal beam from its owner's weapon grip that grows toward a target at a steady
 * speed. It keeps extending through rooms joined by open doors until it meets a closed door or a
 * room's edge. Fire initialises the beam. Each Update moves the tip and jitters and pushes back
 * the owner, and twice a second it resizes a RectangleArea along the beam and damages hostile
 * entities in every room the beam crosses. After timeAlive the beam destroys itself and tells the
 * owner the special fire has ended; a looping scream sound plays from Start until OnDestroy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Beam : MonoBehaviour {
	private const float BeamWidth = 0.15f;

	private float speed = 15;
	private float ticksPerSecond = 2;

	public LineRenderer lineRenderer;

	private float destroy;
	private bool toBeDestroyed;

	private Vector3 sourcePos;
	private Vector3 targetPos;
	private Vector3 target;
	private float direction;

	private GameEntity owner;
	private float nextTick;

	private Vector3 shakeOffset;
	private bool shaking;

	private List<Room> beamRooms;
	private bool hasReachedMaxLength; 
	private AreaDamageEffect.RectangleArea beamArea;
	private Transform fireSpawnPointTransform;
	private List<Entity> damagedEntities;
	private List<DestroyableObject> damagedObjects;

	FMOD.Studio.EventInstance screamSoundInstance;

	void Start()
	{
		screamSoundInstance = AudioHandler.instance.ScreamerStartSound(transform, CombatSound.screamerLoop);
	}

	void OnDestroy()
	{
		screamSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		screamSoundInstance.release();
	}

	void Update()
	{
		if(toBeDestroyed) {
			return;
		}
		if(MonoSingletonMultiScene<GameManager>.instance!= null && MonoSingletonMultiScene<GameManager>.instance.paused) {
			return;
		}

		// beam must adjust after time
		if(!hasReachedMaxLength) {
			// While extending, the goal stays one unit past the current tip, so the Lerp below
			// moves the tip at about speed units per second.
			targetPos = new Vector3(target.x + direction, targetPos.y, targetPos.z);
			Room hitRoom = MonoSingleton<IMap>.instance.GetRoom(targetPos);
			Room lastRoom = beamRooms[beamRooms.Count-1];
			if(hitRoom != lastRoom) {
				if(hitRoom == null || !lastRoom.IsDoorBetweenRoomsOpen(hitRoom)) {
					// A missing room or a closed door stops growth at the last room's left edge,
					// or at its right edge minus the wall thickness.
					targetPos.x = direction < 0 ? lastRoom.boundaries.x : lastRoom.boundaries.x + lastRoom.boundaries.width - lastRoom.thicknessOfWalls;
					hasReachedMaxLength = true;
				}
				else {
					beamRooms.Add(hitRoom);
				}
			}
		}

		// Dividing by the remaining distance makes each step about speed·deltaTime long whatever
		// the distance: 15 × 0.016 ≈ 0.24 units per frame.
		target = Vector3.Lerp(target, targetPos, Time.deltaTime * speed / Mathf.Abs(target.x - targetPos.x));
		// SHAKE
		if(shaking) {
			// Removing last frame's offset first keeps the jitter from building up. The recoil
			// push below is not removed, so the owner drifts back at 0.2 units per second, clamped
			// inside its room.
			owner.transform.position -= shakeOffset;
		}
		Vector3 shakerRobotPosition = owner.transform.position;

		float cameraShakeAmount = .0075f;
		shakeOffset.x = cameraShakeAmount * Mathf.Cos(UnityEngine.Random.Range(0f, 20f));
		shakeOffset.y = cameraShakeAmount * Mathf.Sin(UnityEngine.Random.Range(0f, 20f));

		shakerRobotPosition += shakeOffset;
		shakerRobotPosition.x += -direction * 0.2f * Time.deltaTime;
		shaking = true;

		Room room = owner.currentRoom;
		if(shakerRobotPosition.x < room.boundaries.x) {
			shakerRobotPosition.x = room.boundaries.x;
		}
		else if(shakerRobotPosition.x > room.boundaries.x + room.boundaries.width - room.thicknessOfWalls) {
			shakerRobotPosition.x = room.boundaries.x + room.boundaries.width - room.thicknessOfWalls;
		}

		owner.transform.position = shakerRobotPosition;

		Vector3 ownerWeaponGripPoint = owner.weaponGripPoint.transform.position;
		// Pinning the tip to the grip's height keeps the beam horizontal as the owner moves.
		target.y = owner.weaponGripPoint.transform.position.y;
		lineRenderer.SetPosition(0, ownerWeaponGripPoint);
		lineRenderer.SetPosition(1, target);

		// BEAM DAMAGE AREA UPDATING
		if(Time.time >= nextTick) {
			float lengthFromSource = Mathf.Abs(target.x - ownerWeaponGripPoint.x);
			// The area starts at the grip point, shifted up or down by half the beam width
			// depending on facing, and spans the beam's current length.
			beamArea.SetArea(new Vector2(ownerWeaponGripPoint.x, ownerWeaponGripPoint.y + (owner.IsFacingLeft() ? 1 : -1) * BeamWidth / 2), new Vector2(lengthFromSource, BeamWidth), owner.transform);
			beamArea.RotateArea(owner.transform.rotation, fireSpawnPointTransform, false);
			ProcessTick();
			nextTick = Time.time + 1f / ticksPerSecond;
		}

		// Destroy takes effect at the end of the frame, so the owner's position is still restored
		// and OnSpecialWeaponFireEnd is still called.
		if(Time.time > destroy) {
			toBeDestroyed = true;
			Destroy(gameObject);
			// STOP SHAKING
			if(shaking) {
				owner.transform.position -= shakeOffset;
			}
			owner.OnSpecialWeaponFireEnd(owner.weapon);
			return;
		}
	}

	/// <summary>
	/// Damage per tick is one random roll between min and max divided by ticksPerSecond, so two
	/// ticks a second average the weapon's range per second. Every entity hit takes the same
	/// amount.
	/// </summary>
	private void ProcessTick()
	{
		float damage = UnityEngine.Random.Range(owner.actualStatics.TotalMinDmg(owner.weapon.actualStats), owner.actualStatics.TotalMaxDmg(owner.weapon.actualStats)) / ticksPerSecond;
		// ENTITIES
		damagedEntities.Clear();
		beamRooms.ForEach(delegate(Room r) {
			r.ForEachEntity(CreateDamagedEntityList, false, true);
		});
		damagedEntities.ForEach(delegate(Entity e) {
			e.OnDamage(owner, null, damage, DamageType.physical);
			});
	}
	/// <summary>
	/// Same filter as the area effect's, but disabled entities are not skipped.
	/// </summary>
	private void CreateDamagedEntityList(Entity e)
	{
		GameEntity gameEntity = (GameEntity)e;
		bool entityIsInsideArea = beamArea.IsEntityInsideArea(e);
		bool entityIsFriendly = owner.IsFriendly(e);
		bool entityGivesDamageIfDestroyed = gameEntity.IsType(GameEntityType.dummy);

		if(entityIsInsideArea && !entityIsFriendly && !e.dead) {
			if(!gameEntity.invincible || entityGivesDamageIfDestroyed) {
				if(gameEntity.occupiedHatch == null) {
					damagedEntities.Add(e);
				}
			}
		}
	}
	private void CreateDamagedObjectList(DestroyableObject obj)
	{
		if(!obj.destroyed && beamArea.IsPointInsideArea(obj.transform.position)) {
			damagedObjects.Add (obj);
		}
	}

	/// <summary>
	/// Must be called before the first Update, which reads beamRooms and the area. The beam starts
	/// at zero length (target = from), with the source moved 0.01 toward negative z. beamRooms
	/// starts with the owner's room, so Update always has a last room.
	/// </summary>
	public void Fire(GameEntity parent, Vector3 from, Vector3 to, float timeAlive) {
		// Init
		destroy = Time.time + timeAlive;
		from.z -= 0.01f;
		sourcePos = from;
		targetPos = to;
		target = from;
		direction = from.x < to.x ? 1 : -1;
		lineRenderer.SetPosition (0, sourcePos);
		lineRenderer.SetPosition (1, target);
		nextTick = Time.time + 1f / ticksPerSecond;
		owner = parent;


		beamRooms = new List<Room>();
		beamRooms.Add(parent.currentRoom);

		damagedEntities = new List<Entity>();
		damagedObjects = new List<DestroyableObject>();
		if(parent != null) {
			beamArea = new AreaDamageEffect.RectangleArea(new Rect(sourcePos.x, sourcePos.y, 0f, BeamWidth));
			fireSpawnPointTransform = parent.weapon.instance.transform.FindChild("Fire Point");
		}
	}
}
