/*
 * Applies a weapon's damage to everything inside a shaped area around the weapon, either once or
 * in repeated ticks. AreaDamageEffectProperties holds the area shape and timing. SetupEffect
 * copies these from the weapon's base stats and can start a looping fire sound; after that, Update
 * counts time and calls ProcessDamage on each tick. ProcessDamage moves and rotates the shared
 * DamageArea to match the weapon's pose, gathers enemies and destroyable objects in the room that
 * fall inside it, and splits each damage type among them. When ticking ends, a coroutine on the
 * weapon's owner fades the sound loop out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Read-only timing and shape settings for an area effect. The defaults give one-second ticks and a
/// non-positive duration, which Update treats as a single hit.
/// </summary>
public class AreaDamageEffectProperties {
	float effectTickTime;
	float effectTickingDuration;
	float effectFirstTickDelay;
	AreaDamageEffect.DamageArea effectDamageArea;

	public AreaDamageEffectProperties(AreaDamageEffect.DamageArea damageArea, float tickTime = 1f, float tickingDuration = -1, float firstTickDelay = 0f)
	{
		effectDamageArea = damageArea;
		effectTickingDuration = tickingDuration;
		effectTickTime = tickTime;
		effectFirstTickDelay = firstTickDelay;
	}

	public float tickTime
	{
		get { return effectTickTime; }
	}
	public float tickingDuration
	{
		get { return effectTickingDuration; }
	}
	public float firstTickDelay
	{
		get { return effectFirstTickDelay; }
	}
	public AreaDamageEffect.DamageArea damageArea
	{
		get { return effectDamageArea; }
	}

	/// <summary>
	/// Estimates the damage one tick deals to each of entityCount targets. It uses the same split
	/// as ProcessDamage, but takes the midpoint of min and max instead of a random roll and applies
	/// no damage reduction. percentOfOne is one tick's share of the whole: tickTime 0.5, duration 3
	/// and delay 1 give 0.5 / 2 = 0.25, so four ticks add up to the full damage. The factor
	/// (log3(n) + 1) / n lets the total grow slowly with the target count: 1 target takes all of
	/// it, 3 take 2/3 each, and 9 take 1/3 each.
	/// </summary>
	public float GetTotalDamageForOneTick(InventoryWeaponItem weapon, int entityCount)
	{
		float percentOfOne = 1;
		if(tickingDuration > 0) {
			percentOfOne = tickTime / (tickingDuration-firstTickDelay);
		}
		float totalDmg = 0;
		totalDmg += percentOfOne * (weapon.actualFireDmg*(Mathf.Log(entityCount, 3)+1)) / entityCount;
		totalDmg += percentOfOne * (weapon.actualCorrDmg*(Mathf.Log(entityCount, 3)+1)) / entityCount;
		totalDmg += percentOfOne * (weapon.actualRadDmg*(Mathf.Log(entityCount, 3)+1)) / entityCount;

		float avgMinMaxDmg = ((weapon.actualMinDmg + weapon.actualMaxDmg) / 2f);
		totalDmg += percentOfOne * (avgMinMaxDmg*(Mathf.Log(entityCount, 3)+1)) / entityCount;

		return totalDmg;
	}
}

public class AreaDamageEffect : MonoBehaviour {
	bool fireSoundFading;
	FMOD.Studio.EventInstance fireSoundLoop;
	/// <summary>
	/// Lowers the loop's volume each frame until it drops below 0.01, then stops and releases it;
	/// soundFading reports true while this runs. Each frame multiplies the volume by
	/// 0.9^(21·deltaTime) but never by less than 0.9. At 60 fps the factor is about 0.964, while at
	/// 10 fps the 0.9 floor applies, so one frame never cuts more than ten percent.
	/// </summary>
	IEnumerator FadeFireLoopSound()
	{
		fireSoundFading = true;

		if(fireSoundLoop != null) {
			float soundVolume = -1f;
			fireSoundLoop.getVolume(out soundVolume);
			float init = soundVolume;

			while(soundVolume > 0.01f) {
				soundVolume *= Mathf.Max(0.9f, Mathf.Pow(0.9f, Time.deltaTime * 21));
				fireSoundLoop.setVolume(soundVolume);
				yield return null;
			}

			fireSoundLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			fireSoundLoop.release();

		}
		fireSoundFading = false;
	}
	public bool soundFading {
		get { return fireSoundFading; }
	}

	/// <summary>
	/// Shape contract shared by both areas: call SetOrigin and then RotateArea to place the area
	/// for the current weapon pose, and only then use the inside tests. originOffset is how far
	/// ProcessDamage pulls the origin back from the fire point.
	/// </summary>
	public abstract class DamageArea
	{
		protected AreaDamageEffectType effectType;
		public abstract bool IsEntityInsideArea(Entity e);
		public abstract bool IsPointInsideArea(Vector3 v);
		public abstract void SetOrigin(Vector2 origin, Transform originTransform);
		public abstract void RotateArea(Quaternion characterRotation, Transform weaponTransform, bool flip = false);

		protected float originOffset = 0.4f;
		protected float damageAreaOffset = 0.2f;

		public AreaDamageEffectType type
		{
			get { return effectType; }
		}
		public float offsetOfOrigin
		{
			get { return originOffset; }
		}
	}
	/// <summary>
	/// A rectangle extending from its origin along the weapon's aim. Points are tested by mapping
	/// them into the rectangle's unrotated local frame.
	/// </summary>
	public class RectangleArea : DamageArea
	{
		Rect rect;
		Rect originRect;
		Matrix4x4 matrix;

		public RectangleArea(Rect rectangle)
		{
			rect = rectangle;
			originRect = new Rect(0, 0, rectangle.width, rectangle.height);
			effectType = AreaDamageEffectType.rectangle;
			originOffset = 0.2f;
		}

		/// <summary>
		/// Tests the point halfway up the entity's height, not the entity's transform position.
		/// </summary>
		public override bool IsEntityInsideArea(Entity e)
		{
			Vector3 entityPosition = e.transform.position;
			return IsPointInsideArea(new Vector3(entityPosition.x, entityPosition.y + e.entityHeight / 2f));
		}
		/// <summary>
		/// Maps the point through the inverse transform built by UpdateTransformationMatrix and
		/// checks it against originRect, which sits at (0,0) with the rectangle's size. RotateArea
		/// must therefore have run after the last SetOrigin.
		/// </summary>
		public override bool IsPointInsideArea(Vector3 v)
		{
			v.z = 1f;
			Vector3 v2 = matrix.MultiplyPoint3x4(v);
			return originRect.Contains(v2);
		}
		/// <summary>
		/// Places rect's corner half the rectangle's height away from the origin, at right angles
		/// to the aim, so the strip is centred on the aim line. Example: a z rotation of 90 and a y
		/// rotation of 0 give an angle of -90°, so the corner lands at origin.y - height/2. A
		/// nonzero y rotation marks a mirrored weapon, so the angle is reflected and the offset's
		/// sign is flipped.
		/// </summary>
		public override void SetOrigin(Vector2 origin, Transform originTransform)
		{
			float angleOfWeapon = Mathf.Deg2Rad * (originTransform.rotation.eulerAngles.z - 90f - 90f);
			float rectOffsetFromX = rect.height/2;
			if(originTransform.rotation.eulerAngles.y != 0) {
				angleOfWeapon = Mathf.PI - angleOfWeapon;
				rectOffsetFromX *= -1;
			}

			rect.x = origin.x + Mathf.Cos(angleOfWeapon) * rectOffsetFromX;
			rect.y = origin.y + Mathf.Sin(angleOfWeapon) * rectOffsetFromX;
		}
		/// <summary>
		/// Resizes rect and originRect together, because the inside test compares against
		/// originRect's size, and then moves the area into place through SetOrigin.
		/// </summary>
		public void SetArea(Vector2 origin, Vector2 size, Transform originTransform)
		{
			float dimensionVector = size.x;
			originRect.width = dimensionVector;
			rect.width = dimensionVector;
			dimensionVector = size.y;
			originRect.height = dimensionVector;
			rect.height = dimensionVector;
			SetOrigin(origin, originTransform);
		}
		/// <summary>
		/// Turns the weapon's z rotation into the rectangle's angle, where 90 means no rotation,
		/// and mirrors it for a y-rotated weapon. The characterRotation and flip arguments are
		/// ignored here.
		/// </summary>
		public override void RotateArea(Quaternion characterRotation, Transform weaponTransform, bool flip = false)
		{
			float angleOfWeapon = (weaponTransform.rotation.eulerAngles.z - 90f);

			if(weaponTransform.rotation.eulerAngles.y != 0) {
				angleOfWeapon = 180 - angleOfWeapon;
			}

			UpdateTransformationMatrix(angleOfWeapon);
		}
		/// <summary>
		/// The translation reduces to rect's position because originRect stays at (0,0). Inverting
		/// the translate-then-rotate matrix takes world points into the rectangle's frame.
		/// </summary>
		void UpdateTransformationMatrix(float rot)
		{
			Vector2 translation = -new Vector2(originRect.x-rect.x, originRect.y-rect.y);
			Quaternion rotation = Quaternion.Euler(0, 0, rot);
			matrix = Matrix4x4.TRS(translation, rotation, new Vector3(1, 1, 1)).inverse;
		}
	}
	/// <summary>
	/// A circular sector defined by a squared radius and two edge vectors from its origin, with a
	/// small excluded zone right around the origin.
	/// </summary>
	public class SectorArea : DamageArea
	{
		float radiusSquared;
		Vector2 leftVector;
		Vector2 rightVector;
		Vector2 origin = Vector2.zero;
		Vector2 origLeftVector;
		Vector2 origRightVector;


		/// <summary>
		/// Field initializers run first, so originOffset is 0.4 here and damageAreaOffset is 0.2.
		/// Example: radius 2 and angle 90 give radiusSquared 2.4² = 5.76 and edges of length 2.2 at
		/// ±45° from +x, about (1.556, ±1.556).
		/// </summary>
		public SectorArea(Vector2 origin, float radius, float angle)
		{
			effectType = AreaDamageEffectType.sector;

			radiusSquared = (radius+originOffset) * (radius+originOffset);
			this.origin = origin;

			float tempVector = Mathf.Cos(angle / 2f * Mathf.Deg2Rad) * (radius+originOffset-damageAreaOffset);
			float leftRight = Mathf.Sin(angle / 2f * Mathf.Deg2Rad) * (radius+originOffset-damageAreaOffset);

			leftVector = new Vector2(tempVector, leftRight);
			rightVector = new Vector2(tempVector, -leftRight);

			origLeftVector = leftVector;
			origRightVector = rightVector;
		}

		/// <summary>
		/// Tests at half the entity's height. Anything closer to the origin than originOffset -
		/// damageAreaOffset (0.2 by default) is excluded before the sector test.
		/// </summary>
		public override bool IsEntityInsideArea(Entity e)
		{
			if(Vector2.Distance(origin, new Vector2(e.transform.position.x, e.transform.position.y + e.entityHeight / 2f)) < originOffset-damageAreaOffset) {
				return false;
			}
			return Utils.PointInsideSector(new Vector2 (e.transform.position.x, e.transform.position.y + e.entityHeight / 2f), radiusSquared, origin, leftVector, rightVector);
		}

		public override bool IsPointInsideArea(Vector3 v)
		{
			if(Vector2.Distance(origin, v) < originOffset-damageAreaOffset) {
				return false;
			}
			return Utils.PointInsideSector ((Vector2)v, radiusSquared, origin, leftVector, rightVector);
		}

		public override void SetOrigin(Vector2 origin, Transform originTransform)
		{
			this.origin = origin;
		}

		/// <summary>
		/// Starts again from the unrotated edges on every call, so rotations never stack. The z
		/// angle is negated when the character's y rotation is over 90, negated again when flipped,
		/// and has 180 added when flipped. Under flip, the rotated edges are swapped, so leftVector
		/// takes the rotated right edge. Multiplying a Vector2 by the quaternion rotates it in 3D
		/// and keeps only x and y.
		/// </summary>
		public override void RotateArea(Quaternion characterRotation, Transform weaponTransform, bool flip = false)
		{
			leftVector = origLeftVector;
			rightVector = origRightVector;

			float arenaRot = characterRotation.eulerAngles.y > 90 ? -90f : -90f;
			float multiplier = characterRotation.eulerAngles.y > 90 ? -1 : 1;
			multiplier *= flip ? -1 : 1;
			float offset = flip ? 180 : 0;

			float weaponY = flip ? 180 - weaponTransform.localEulerAngles.y : weaponTransform.localEulerAngles.y;

			Quaternion rot = Quaternion.Euler(weaponTransform.localEulerAngles.x, weaponY, multiplier*weaponTransform.localEulerAngles.z + arenaRot + offset);
			if(flip) {
				Vector2 tempVector = rot * rightVector;
				rightVector = rot * leftVector;
				leftVector = tempVector;
			} 
			else {
				leftVector = rot * leftVector;
				rightVector = rot * rightVector;
			}
		}
	}

	DamageArea damageArea;
	Weapon parentWeapon;
	Room parentRoom;
	/// <summary>
	/// Timing values copied from the properties by SetupEffect. totalTicked counts all elapsed
	/// time; currentTickTime counts time since the last tick.
	/// </summary>
	float firstTickDelay; float tickAmount;
	float tickTime; float tickingDuration;
	float currentTickTime;
	float totalTicked;


	/// <summary>
	/// Set by SetupEffect, and Update does nothing until it is true. stopProcessing ends updates
	/// after the last tick.
	/// </summary>
	bool lolSetup;
	bool stopProcessing;
	List<Entity> damagedEntities;
	List<DestroyableObject> damagedObjects;

	public Weapon weapon
	{
		get { return parentWeapon; }
	}

	/// <summary>
	/// Must run before Update does any work. Calling it again restarts the effect, because it
	/// resets the counters, the lists and stopProcessing. Camera shake is 0.1 × 0.75 = 0.075 for
	/// one tickTime, or 0 in multiplayer for a character the local player does not own. When
	/// stopFireSoundOnAreaEffectFinished is set, any loop still playing is stopped and released
	/// before a new one starts at the owner's position.
	/// </summary>
	public void SetupEffect(Weapon parentWeapon, Room parentRoom)
	{
		this.parentWeapon = parentWeapon;
		this.parentRoom = parentRoom;

		damageArea = parentWeapon.actualStats.baseStats.areaDamageEffectProperties.damageArea;
		tickTime = parentWeapon.actualStats.baseStats.areaDamageEffectProperties.tickTime;
		tickingDuration = parentWeapon.actualStats.baseStats.areaDamageEffectProperties.tickingDuration;
		firstTickDelay = parentWeapon.actualStats.baseStats.areaDamageEffectProperties.firstTickDelay;
		totalTicked = 0;
		currentTickTime = 0;
		damagedEntities = new List<Entity>();
		damagedObjects = new List<DestroyableObject>();

		float shakeFraction = 0.1f;

		if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && parentWeapon.parentEntity is Character) {
			Character parentCharacter = parentWeapon.parentEntity as Character;
			if(!parentCharacter.IsOwnedByLocalPlayer()) {
				shakeFraction = 0;
			}
		}

		if(parentWeapon.GetSettings().shakeCameraOnAreaDamage) {
			LandingPartyCamera.instance.ShakeCamera(shakeFraction * 0.75f, tickTime);
		}
		if(parentWeapon.GetSettings().stopFireSoundOnAreaEffectFinished) {
			if(fireSoundLoop != null) {
				fireSoundLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				fireSoundLoop.release();
				fireSoundLoop = null;
			}
			fireSoundLoop = FMOD_StudioSystem.instance.GetEvent(CombatSoundContainer.instance.soundAssets[(int)parentWeapon.GetSettings().weaponFireSound]);
			AudioHandler.instance.SetEvent3DAttributes(fireSoundLoop, parentWeapon.parentEntity.transform.position);
			fireSoundLoop.start();
		}

		stopProcessing = false;
		lolSetup = true;
	}

	/// <summary>
	/// Callback for Room.ForEachEntity, and it casts every entity to GameEntity. It keeps entities
	/// that are inside the area, hostile, alive, enabled and not in a hatch; invincible entities
	/// count only if they are dummies.
	/// </summary>
	private void CreateDamagedEntityList(Entity e)
	{
		GameEntity gameEntity = (GameEntity)e;
		bool entityIsInsideArea = damageArea.IsEntityInsideArea(e);
		bool entityIsFriendly = weapon.parentEntity.IsFriendly(e);
		bool entityGivesDamageIfDestroyed = gameEntity.IsType(GameEntityType.dummy);

		if(entityIsInsideArea && !entityIsFriendly && !e.dead && !e.disabled) {
			if(!gameEntity.invincible || entityGivesDamageIfDestroyed) {
				if(gameEntity.occupiedHatch == null) {
					damagedEntities.Add(e);
				}
			}
		}
	}
	private void CreateDamagedObjectList(DestroyableObject obj)
	{
		if(!obj.destroyed && damageArea.IsPointInsideArea(obj.transform.position)) {
			damagedObjects.Add (obj);
		}
	}

	/// <summary>
	/// Runs one tick of damage against whatever the area currently contains.
	/// </summary>
	private void ProcessDamage()
	{
		if(weapon == null || weapon.fireSpawnPoint == null) {
			return;
		}

		// Turrets, turret weapons and weapons set to flip use the flipped area and take their
		// origin from the weapon instance's grandparent transform. Only unflipped two-handed
		// weapons use the left arm.
		bool damageAreaIsFlipped = weapon.parentEntity.IsType(GameEntityType.turret) || weapon.turretWeapon || weapon.GetSettings().flipDamageArea;
		Transform originTransform = null;
		if(weapon.actualStats.baseStats.isTwoHanded && !damageAreaIsFlipped) {
			originTransform = weapon.parentEntity.leftArm.transform;
		}
		else {
			originTransform = weapon.instance.transform.parent.parent;
		}
		Vector2 origin = weapon.fireSpawnPoint.transform.position;
		Vector2 tempOrigin = weapon.fireSpawnPoint.transform.position;
		// Pulls the origin back along the fire point's right axis by the area's offset: 0.2 for a
		// rectangle, 0.4 for a sector.
		tempOrigin = tempOrigin - (Vector2)weapon.fireSpawnPoint.transform.right * damageArea.offsetOfOrigin;
		damageArea.SetOrigin(tempOrigin, originTransform);
		damageArea.RotateArea(weapon.parentEntity.transform.rotation, originTransform, damageAreaIsFlipped);

		// The lists are rebuilt on every tick, so targets that have left the area stop taking
		// damage.
		damagedEntities.Clear();
		parentRoom.ForEachEntity(CreateDamagedEntityList, true, true);
		damagedObjects.Clear();
		parentRoom.ForEachDestroyableObject(CreateDamagedObjectList, true, true);

		float percentOfOne = 1;
		if(tickingDuration > 0) {
			percentOfOne = tickTime / (tickingDuration-firstTickDelay);
		}
		// One random roll per tick, shared by every entity and object hit on that tick.
		float flatDmg = UnityEngine.Random.Range(weapon.parentEntity.actualStatics.TotalMinDmg(weapon.actualStats), weapon.parentEntity.actualStatics.TotalMaxDmg(weapon.actualStats));
		float dmgReduction = 0;

		// COMBAT TECHS
		GameEntity ge = weapon.parentEntity;
		if(ge != null && ge.isNPC == false && ge.target != null) {
			if(ge.stats.characterClass == CharacterClass.marine) {
				// The value passed to FlipCoin is 0.5 + 0.5·clamp01(1 / fire rate), times 1.25
				// with marine_II: a fire rate of 2 gives 0.75, or 0.9375 with the tech.
				if(Utils.FlipCoin((ge.techs.marine_II.achieved ? 1.25f : 1f) * (0.5f + 0.5f*Mathf.Clamp01(1f / ge.actualStatics.TotalFireRate(weapon.actualStats))))) {
					(ge.target as GameEntity).actualStatics.AddNewStatusEffect(new SE_StrikeCombination(ge.target as GameEntity, ge));
				}
			}

			// With marine_III, within 5 seconds of switching targets, the new target receives as
			// many strike combinations as the previous target holds from this caster.
			if(ge.techs.marine_III.achieved) {
				if(Time.time - ((Character)ge).lastTargetChange < 5 && ((Character)ge).previousTarget != null && ((Character)ge).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.strikeCombination].ContainsKey(ge)) {
					int statusTickCount = ((Character)ge).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.strikeCombination][ge].Count;
					if(statusTickCount > 0) {
						for(int i = 0; i < statusTickCount; i++) {
							(ge.target as GameEntity).actualStatics.AddNewStatusEffect(new SE_StrikeCombination(ge.target as GameEntity, ge));
						}
					}
				}
			}
		}

		// Inside the loop the count is at least one. Each positive damage type is scaled by the
		// tick share, the target's area-weapon reduction and the split factor: fire 30, share
		// 0.25, reduction 0.2 and 3 targets give 30·2/3·0.25·0.8 = 4.
		foreach(Entity e in damagedEntities) {
			dmgReduction = ((GameEntity)e).actualStatics.TotalDmgReductionToDmgSource(DamageSource.areaWeapon);
			if(weapon.actualStats.actualFireDmg > 0) {
				// Reduction scales the tick fraction down proportionally.
				e.OnDamage(weapon.parentEntity, weapon, percentOfOne * (1f - dmgReduction) * (weapon.actualStats.actualFireDmg*(Mathf.Log(damagedEntities.Count, 3)+1)) / damagedEntities.Count, DamageType.fire, false, true);
			}
			if(weapon.actualStats.actualCorrDmg > 0) {
				e.OnDamage(weapon.parentEntity, weapon, percentOfOne * (1f - dmgReduction) * (weapon.actualStats.actualCorrDmg*(Mathf.Log(damagedEntities.Count, 3)+1)) / damagedEntities.Count, DamageType.corrosion, false, true);
			}
			if(weapon.actualStats.actualRadDmg > 0) {
				e.OnDamage(weapon.parentEntity, weapon, percentOfOne * (1f - dmgReduction) * (weapon.actualStats.actualRadDmg*(Mathf.Log(damagedEntities.Count, 3)+1)) / damagedEntities.Count, DamageType.radiation, false, true);
			}
			if(flatDmg > 0) {
				e.OnDamage(weapon.parentEntity, weapon, percentOfOne * (1f - dmgReduction) * (flatDmg*(Mathf.Log(damagedEntities.Count, 3)+1)) / damagedEntities.Count, DamageType.physical, false, true);
			}

			// APPLY EFFECTS
			if(weapon.actualStats != null) {
				weapon.actualStats.ApplyOnWeaponHitModifiers(weapon.parentEntity, (GameEntity)e);
			}
			if(weapon.GetSettings().impactPrefab != null) {
				EntityEffect.Create((GameEntity)e, weapon.GetSettings().impactPrefab);
			}
		}

		int arraySize = damagedObjects.Count;

		// Objects take the split damage without the tick share or the damage reduction applied to
		// entities.
		foreach(DestroyableObject obj in damagedObjects) {
			if(weapon.actualStats.actualFireDmg > 0) {
				obj.OnDamage(weapon.parentEntity, weapon, weapon.actualStats.actualFireDmg*(Mathf.Log(arraySize, 3)+1) / arraySize, DamageType.fire);
			}
			if(weapon.actualStats.actualCorrDmg > 0) {
				obj.OnDamage(weapon.parentEntity, weapon, weapon.actualStats.actualCorrDmg*(Mathf.Log(arraySize, 3)+1) / arraySize, DamageType.corrosion);
			}
			if(weapon.actualStats.actualRadDmg > 0) {
				obj.OnDamage(weapon.parentEntity, weapon, weapon.actualStats.actualRadDmg*(Mathf.Log(arraySize, 3)+1) / arraySize, DamageType.radiation);
			}
			if(flatDmg > 0) {
				obj.OnDamage(weapon.parentEntity, weapon, flatDmg*(Mathf.Log(arraySize, 3)+1) / arraySize, DamageType.physical);
			}
		}

		// A smaller shake of 0.01 is applied on every tick.
		float shakeFraction = 0.01f;

		if(MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && parentWeapon.parentEntity is Character) {
			Character parentCharacter = parentWeapon.parentEntity as Character;
			if(!parentCharacter.IsOwnedByLocalPlayer()) {
				shakeFraction = 0;
			}
		}

		if(parentWeapon.GetSettings().shakeCameraOnAreaDamage) {
			LandingPartyCamera.instance.ShakeCamera(shakeFraction, tickTime);
		}
	}

	/// <summary>
	/// Drives the effect frame by frame once SetupEffect has run.
	/// </summary>
	void Update()
	{
		if(stopProcessing) {
			return;
		}
		if(lolSetup) {
			// A non-positive duration fires once and stops, and the fire sound is faded right
			// away in that case.
			if(tickingDuration <= 0) {
				ProcessDamage();
				stopProcessing = true;
				parentWeapon.parentEntity.StartCoroutine(FadeFireLoopSound());
				lolSetup = false;
			}
			else {
				// totalTicked counts from setup, but tick time only builds up once firstTickDelay
				// has passed.
				totalTicked += Time.deltaTime;
				if(totalTicked > firstTickDelay) {
					currentTickTime += Time.deltaTime;

					if(currentTickTime > tickTime) {
						ProcessDamage();
						// Subtracting instead of resetting keeps the overshoot, so tick spacing
						// does not drift; at most one tick fires per frame.
						currentTickTime -= tickTime;
					}
					// The end check runs only after the delay has passed. stopProcessing makes
					// every later frame return early, so the fade starts only once.
					if(totalTicked >= tickingDuration) {
						stopProcessing = true;
						parentWeapon.parentEntity.StartCoroutine(FadeFireLoopSound());
					}
				}
			}
		}
	}
}
