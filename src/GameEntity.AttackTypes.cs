/*
 * Turns one weapon use by this entity into visuals and damage. Elemental damage is split into
 * fire, corrosion and radiation. Energy and beam shots get a pooled or instantiated bullet object,
 * and the BeamMove coroutine flies it from bullet.from to bullet.to. Projectile, melee,
 * area-effect and throwable attacks each take their own path. OnWeaponMiss can move a bullet's end
 * point while it is in flight, and BeamMove rereads bullet.to every frame, so the shot lands on
 * the new point. The firing methods share lastBulletParticlesTime, lastImpactEffectTime,
 * PoolBullets and the target fields; experience gain and level-ups close the file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public partial class GameEntity : Entity, IHackable
{
	// Handles damage other than kinetic
	public void ProcessWeaponElementalDamage(GameEntity entity, Weapon wep, float blockAmount, float damageMultiplier = 1.0f)
	{
		// Without target stats nothing happens: no damage and no combat log lines.
		if (entity.actualStats != null)
		{
			// Each element is the multiplier times the attacker's total for this weapon, plus a
			// transference amount that the multiplier does not scale. For example, multiplier 0.5,
			// fire total 10 and transference 2 give 7.
			float fireDmg = (damageMultiplier * actualStats.TotalFireDmg (wep.actualStats)) + actualStatics.TotalFireDmgTransference (wep.actualStats);
			float corrosionDmg = (damageMultiplier * actualStats.TotalCorrDmg (wep.actualStats)) + actualStatics.TotalCorrDmgTransference (wep.actualStats);
			float radDmg = (damageMultiplier * actualStats.TotalRadDmg (wep.actualStats)) + actualStatics.TotalRadDmgTransference (wep.actualStats);;

            // With this attacker tech, the attacker's own total fire resistance is added to its
            // outgoing fire damage.
            if (!isNPC && techTree.bondEneRearr.achieved)
            {
                fireDmg += actualStats.TotalFireResistance();
            }

            // The target's tech cuts fire and radiation from energy weapons by 20%, for example 10
            // down to 8; corrosion is left unchanged.
            if (!entity.isNPC && entity.techTree.partEneDisp.achieved && wep != null && wep.actualStats.baseStats.weaponType == WeaponItem.Type.energy)
            {
                fireDmg *= 0.8f;
                radDmg *= 0.8f;
            }


            // The block amount is taken from the three elements in proportion to their share. Fire
            // 6, corrosion 3, radiation 1 and block 5 give sum 10 and leave 3, 1.5 and 0.5. If the
            // block exceeds the sum, every element goes negative and the checks below skip it; a
            // zero sum gives NaN, which also fails them.
            if (blockAmount > 0)
            {
				float sum = fireDmg + corrosionDmg + radDmg;
				fireDmg -= (blockAmount * (fireDmg / sum));
				corrosionDmg -= (blockAmount * (corrosionDmg / sum));
				radDmg -= (blockAmount * (radDmg / sum));
			}

			// Each remaining element is a separate OnDamage call with its own log line. The health
			// shown in brackets is read after the hit, so it is the target's health after this
			// element.
			if (fireDmg > 0) 
			{
				entity.OnDamage (this, wep, fireDmg, DamageType.fire, false, true);
				CombatLogHandler.instance.AddNewMessage(string.Format(Language.GetTranslationByOriginal("{0} did {1} fire damage to {2}"), stats.entityName, fireDmg, entity.stats.entityName) 
					+ " (" + entity.actualStats.health + "/" + entity.actualStats.TotalMaxHealth(false) + ")");
			}

			if (corrosionDmg > 0) 
			{
				entity.OnDamage (this, wep, corrosionDmg, DamageType.corrosion, false, true);
                // This attacker tech also puts a status effect on the target, built from 3% of the
                // corrosion dealt (30 corrosion gives 0.9) and the value 5.
                if(!isNPC && techTree.extenDissReact.achieved)
                {
                    entity.actualStats.AddNewStatusEffect(new SE_ExtendedDissociation(entity, this, corrosionDmg * 0.03f, 5));
                }

				CombatLogHandler.instance.AddNewMessage(string.Format(Language.GetTranslationByOriginal("{0} did {1} corrosive damage to {2}"), stats.entityName, corrosionDmg, entity.stats.entityName)
					+ " (" + entity.actualStats.health + "/" + entity.actualStats.TotalMaxHealth(false) + ")");
			}

			if (radDmg > 0) 
			{
				entity.OnDamage (this, wep, radDmg, DamageType.radiation, false, true);
				CombatLogHandler.instance.AddNewMessage(string.Format(Language.GetTranslationByOriginal("{0} did {1} radiation damage to {2}"), stats.entityName, radDmg, entity.stats.entityName) 
					+ " (" + entity.actualStats.health + "/" + entity.actualStats.TotalMaxHealth(false) + ")");
			}

		}
	}

	/// <summary>
	/// Spawns the visible shot for an energy weapon: a beam bullet moved by BeamMove, or an area
	/// effect passed to ProcessSpecialWeaponFire.
	/// </summary>
	private void ProcessEnergyWeaponFire(Weapon wep, Entity.Bullet bullet)
	{
		// Every spawn path below places objects at the fire spawn point, so without it the method
		// stops before doing anything.
		if (wep.fireSpawnPoint == null)
		{
			Debug.LogError("GameEntity.ProcessEnergyWeaponFire: Missing game object references, can't instantiate weapon fire");
			return;
		}

		// The weapon's fire tween is started before any bullet object exists.
		if (wep.tweenHandler != null)
		{
			wep.tweenHandler.FireTweener(this, wep.instance, wep);
		}

		// The prefab from the weapon settings wins over the weapon's own bulletPrefab.
		GameObject prefab = (wep.GetSettings () != null ? wep.GetSettings ().bulletPrefab : wep.bulletPrefab);
		TweenPosition tween = null;

		// The flag is true when this shot comes within bulletParticlesMinInterval of the stored
		// time. The stored time only moves when the interval has passed, so during rapid fire the
		// flag stays true until a full interval has gone by. The same check appears in each firing
		// method and they share the timestamp.
		bool usesParticles = false;
		if (Time.time - lastBulletParticlesTime < bulletParticlesMinInterval)
		{
			usesParticles = true;
		}
		else
		{
			lastBulletParticlesTime = Time.time;
			usesParticles = false;
		}

		// && binds tighter than ||, so this branch runs for beam settings or for no settings at
		// all. Settings with neither beam nor area effect spawn nothing.
		if (wep.GetSettings () != null && wep.GetSettings ().usesBeam || wep.GetSettings () == null) {
			if (prefab != null) 
			{
				// A pooled shot has its tween disabled, so only BeamMove or the bullet endpoints
				// move it. An instantiated shot keeps its tween with from set to the spawn point.
				if (PoolBullets) {
					GameObject pooledSRShot = PoolManager.instance.GetPooledObject (prefab, PoolBullets, usesParticles);
					pooledSRShot.transform.position = wep.fireSpawnPoint.transform.position;
					pooledSRShot.transform.rotation = wep.instance.transform.rotation;

					if (PoolBullets == true)
						pooledSRShot.SetActive (true);

					bullet.SetNewGameObject (pooledSRShot);

					tween = bullet.bulletGO.GetComponent<TweenPosition> ();
					tween.enabled = false;
				} else {
					bullet.SetNewGameObject (Instantiate (prefab, wep.fireSpawnPoint.transform.position, Quaternion.identity));
					tween = bullet.bulletGO.GetComponent<TweenPosition> ();
					tween.from = wep.fireSpawnPoint.transform.position;
				}
			} 
			else 
			{
				bullet.SetNewGameObject(null);
			}

			// The aim point is the target's transform raised by half the entity height, or by 0.14
			// when only a destroyable is targeted.
			Vector3 targetPos = targetTransform.position + (targetEntity != null ? new Vector3(0, targetEntity.entityHeight / 2, 0) : new Vector3(0, 0.14f, 0));
			// The z is taken from the spawn point, so the shot travels in the weapon's depth plane
			// and not the target's.
			targetPos.z = wep.fireSpawnPoint.transform.position.z;

			if (prefab != null && tween != null) {
				tween.to = targetPos;
			}

			bullet.to = targetPos;
			// The direction uses bullet.from as it stands before the next line resets it. The
			// start point is then pushed toward the target by 0.0340447/0.67, about 0.0508 units.
			Vector3 fromOffset = (bullet.to - bullet.from).normalized * 0.0340447f / 0.67f;
			bullet.from = wep.fireSpawnPoint.transform.position + fromOffset;

			if (bullet.bulletGO != null) {
				bullet.bulletGO.transform.position = bullet.from;
			}

			// Only beam settings start the coroutine; with no settings the endpoints are set but
			// nothing moves the object.
			if(wep.GetSettings () != null && wep.GetSettings ().usesBeam){
				StartCoroutine(BeamMove (bullet));
			}
		}
		else if (wep.GetSettings () != null && wep.GetSettings ().usesAreaEffect) {
			ProcessSpecialWeaponFire (wep, bullet);
		}

		return;
	}

	/// <summary>
	/// Coroutine that carries a beam bullet to its end point, spends its particles, spawns the
	/// impact, fades the trail and light, and deactivates pooled objects.
	/// </summary>
	private IEnumerator BeamMove(Entity.Bullet bullet)
	{
		Light light = bullet.bulletGO == null ? null : bullet.bulletGO.GetComponentInChildren<Light> ();
		float origLightIntensity = light == null ? 0 : light.intensity;
		Vector3 virtualBulletPos = Vector3.zero;
		float startTime = Time.time;
		// Flight time is 2 divided by the beam speed; beamSpeed 4 gives 0.5 seconds.
		float timeAirBorne = 2f / bullet.weapon.GetSettings ().beamSpeed;

		// Movement starts after the current frame ends, so it runs after the firing method has
		// placed the object.
		yield return new WaitForEndOfFrame ();

		do 
		{

			if (bullet.bulletGO != null) {
				// Both endpoints are read again on every frame, so a change by OnWeaponMiss during
				// flight redirects the shot. Vector3.Lerp clamps its factor, so newPos never goes
				// past bullet.to.
				Vector3 newPos = Vector3.Lerp (bullet.from, bullet.to, (Time.time - startTime) / (timeAirBorne));
				Vector3 direction = newPos - bullet.from;
				if (direction.magnitude > 0) {
					// On the first step newPos can equal bullet.from, giving a zero direction. The
					// else branch then aims along the whole from-to line, and the extra -90 degree
					// yaw turns the object to match.
					bullet.bulletGO.transform.rotation = Quaternion.LookRotation ((direction), Vector3.up) * Quaternion.Euler (0f, -90f, 0f);
				} else {
					bullet.bulletGO.transform.rotation = Quaternion.LookRotation ((bullet.to - bullet.from), Vector3.up) * Quaternion.Euler (0f, -90f, 0f);
				}
				bullet.bulletGO.transform.position = newPos;
				if (light != null) {
					// The light is held at z -27 and turned to face the moving bullet.
					light.gameObject.transform.position = new Vector3 (light.gameObject.transform.position.x, light.gameObject.transform.position.y, -27f);
					light.transform.LookAt (bullet.bulletGO.transform);
				}
			} else {
				// With no bullet object, the interpolated point is still tracked so the impact
				// effect can be placed there.
				virtualBulletPos = Vector3.Lerp (bullet.from, bullet.to, (Time.time - startTime) / (timeAirBorne));
			}

			yield return null;
		}
		while (Time.time - startTime < timeAirBorne);

		// The loop can stop just short of the end, so the object is snapped onto bullet.to.
		if (bullet.bulletGO != null) {
			bullet.bulletGO.transform.position = bullet.to;
		}

		ParticleSystem[] pSystems = bullet.bulletGO == null ? null : bullet.bulletGO.GetComponentsInChildren<ParticleSystem>();

		if (pSystems != null) {
			foreach (ParticleSystem ps in pSystems) {
				int particleCount = ps.particleCount;
				var particles = new ParticleSystem.Particle[particleCount];
				ps.GetParticles (particles);
				for (int i = 0; i < particles.Length; i++) {
					// A particle's age is startLifetime minus its remaining lifetime; one less
					// than 0.005 s old gets its full start lifetime back.
					if (particles [i].startLifetime - particles [i].lifetime < 0.005f)
						particles [i].lifetime = particles [i].startLifetime;
				}
			
				ps.SetParticles (particles, particleCount);
				// With startLifetime at 0, particles emitted from now on have no lifetime, while
				// the ones already alive finish out.
				ps.startLifetime = 0;
			}
		}

		SpriteRenderer[] sRenderers = bullet.bulletGO == null ? null : bullet.bulletGO.GetComponentsInChildren<SpriteRenderer>();

		if (sRenderers != null) {
			foreach (SpriteRenderer sr in sRenderers) {
				// The sprites are hidden on arrival so only the trail, particles and light stay
				// visible while they fade.
				sr.enabled = false;
			}
		}

		// Impact effects are limited to one per impactEffectMinInterval and are skipped for shots
		// marked to miss by OnWeaponMiss.
		if ((Time.time - lastImpactEffectTime > impactEffectMinInterval) && bullet.weapon.GetSettings ().impactPrefab != null && !bullet.isGoingToMiss)
		{
			lastImpactEffectTime = Time.time;

			if (bullet.bulletGO != null) {
				if (PoolBullets) {
					GameObject pooledImpactPrefabLaser = PoolManager.instance.GetPooledObject (bullet.weapon.GetSettings ().impactPrefab,true,false);
					pooledImpactPrefabLaser.transform.position = bullet.to;
					pooledImpactPrefabLaser.transform.rotation = Quaternion.identity;

					pooledImpactPrefabLaser.SetActive(true);
				}
				else {
					Instantiate (bullet.weapon.GetSettings ().impactPrefab, bullet.bulletGO.transform.position, Quaternion.identity);
				}
			} else {
				Debug.Log ("instanttioin toxic hitin " + virtualBulletPos);
				if (PoolBullets) {
					GameObject pooledImpactPrefabLaser = PoolManager.instance.GetPooledObject (bullet.weapon.GetSettings ().impactPrefab,true,false);
					pooledImpactPrefabLaser.transform.position = virtualBulletPos;
					pooledImpactPrefabLaser.transform.rotation = Quaternion.identity;

					pooledImpactPrefabLaser.SetActive(true);
				}
				else {
					Instantiate (bullet.weapon.GetSettings ().impactPrefab, virtualBulletPos, Quaternion.identity);
				}
			}
		}

		// The trail and light fade over 0.30 s, starting 0.05 s before the flight ends, and the
		// loop stops 0.4 s after the shot started. With a 0.2 s flight, the fade factor at the
		// stop is (0.4 - 0.15) / 0.3, about 0.83. A flight of 0.4 s or more runs the loop body
		// once.
		if (bullet.bulletGO != null) {
			TrailRenderer trail = (bullet.bulletGO.GetComponent<TrailRenderer> ());
			if (trail != null) {
				Color tintColor =  trail.material.GetColor("_TintColor");
				Color glowColor = trail.material.GetColor("_GlowColor");
				do {
					if (light != null) {
						light.intensity = Mathf.Lerp (origLightIntensity, 0, ((Time.time - startTime) - (timeAirBorne - 0.05f)) / 0.30f);
					}

					trail.material.SetColor ("_TintColor", Color.Lerp (tintColor, new Color (0, 0, 0, 0), ((Time.time - startTime) - (timeAirBorne - 0.05f)) / 0.30f));
					trail.material.SetColor ("_GlowColor", Color.Lerp (glowColor, new Color (0, 0, 0, 0), ((Time.time - startTime) - (timeAirBorne - 0.05f)) / 0.30f));

					yield return null;
				} while (Time.time - startTime < 0.4f);
			}
		}

		// Pooled objects go back to the pool by being deactivated; instantiated ones are left as
		// they are.
		if (PoolBullets && bullet.bulletGO != null) {
			bullet.bulletGO.SetActive (false);
		}

	}

	/// <summary>
	/// Fires a physical projectile at an entity target or, failing that, at the targeted
	/// destroyable's position.
	/// </summary>
	private void ProcessProjectileWeaponFire(Weapon wep, Entity.Bullet bullet, Entity target)
	{
		if (wep.fireSpawnPoint == null)
		{
			Debug.LogError("GameEntity.ProcessProjectileWeaponFire: Missing game object references, can't instantiate projectile");
			return;
		}

		if (target == null && targetedDestroyable == null)
		{
			Debug.LogError("GameEntity.ProcessProjectileWeaponFire: " + name + " is firing a projectile but they're not targeting anything!");
			return;
		}

		if (wep.tweenHandler != null)
		{
			wep.tweenHandler.FireTweener(this, wep.instance, wep);
		}
		
		// If no projectile is spawned, the bullet gets no game object and nothing is fired.
		Projectile proj = Projectile.SpawnWeaponProjectile(this, wep, wep.fireSpawnPoint.transform.position);
		if(proj != null){
                
			// An entity target wins over a destroyable; the target is cast to GameEntity.
			if (target != null) {
				proj.FireProjectile (this, (GameEntity)target, wep);
			} else if (targetedDestroyable != null) {
				proj.FireProjectile (this, targetedDestroyable.transform.position, wep);
			}
			bullet.SetNewGameObject(proj.gameObject);
		}
	}

	private void ProcessBulletWeaponFire(Weapon wep, Entity.Bullet bullet)
	{
        if (wep.tweenHandler != null)
		{
			wep.tweenHandler.FireTweener(this, wep.instance, wep);
		}

		// An amplification field changes the shot only when the shooter and target are on opposite
		// sides of the field's position. The shot is then marked amplified, the field is
		// penetrated and one available shot is used up.
		if (this.tool != null) {
			if (this.tool.type == ToolUsage.ampfield) {
				AmpField ampTool = this.tool as AmpField;
				if (ampTool != null && ampTool.isDeployed && ampTool.field != null && targetEntity != null && ampTool.shotAvailable) { // prevent intercepting your own bullets
					Vector3 fieldPos = ampTool.field.transform.position;
					if (IsToTheLeft(fieldPos) != targetEntity.IsToTheLeft(fieldPos)) {
						bullet.specialOverrideType = BulletSpecialOverrideType.amplifiedBulle;
						ampTool.field.Penetrate ();
						ampTool.RegisterAmplifiedShot ();
					}
				}
			}
		}

		if (this.tool != null) {
			// Random.Range(0, 100) returns 0 to 99, and the threshold is cast to int. Proc
			// increase 0.5 and fire rate 2 give 1.5 * 33 / 2 = 24.75, so 24, which is a 24%
			// chance. A higher fire rate lowers the chance per shot.
			if (this.tool.type == ToolUsage.biocidic_suppressor && UnityEngine.Random.Range(0, 100) < (int)((1 + tool.parentToolItem.actualToolProcIncrease) * 33 / actualStats.TotalFireRate(wep.actualStats))) {
				bullet.specialOverrideType = BulletSpecialOverrideType.biocidalBullet;	
			}
		}

		// Without beam settings, the method only plays the tween and may tag the bullet; no visual
		// is spawned.
		if (wep.GetSettings() != null && wep.GetSettings().usesBeam) 
		{
			if (wep.fireSpawnPoint == null)
			{
				Debug.LogError("GameEntity.ProcessBulletWeaponFire: Missing game object references, can't instantiate weapon fire");
				return;
			}

			GameObject prefab = (wep.GetSettings () != null ? wep.GetSettings ().bulletPrefab : wep.bulletPrefab);
			// A special bullet type swaps in its own prefab from EffectContainer.
			if (bullet.specialOverrideType == BulletSpecialOverrideType.amplifiedBulle) {
				prefab = EffectContainer.instance.amplifiedShotPrefab;
			} else if (bullet.specialOverrideType == BulletSpecialOverrideType.biocidalBullet) {
				prefab = EffectContainer.instance.biocidalShotPrefab;
			}

			bool usesParticles = false;
			if (Time.time - lastBulletParticlesTime < bulletParticlesMinInterval)
			{
				usesParticles = true;
			}
			else
			{
				lastBulletParticlesTime = Time.time;
				usesParticles = false;
			}

			if (PoolBullets) {
				GameObject pooledSRShot = PoolManager.instance.GetPooledObject (prefab, PoolBullets, usesParticles);
				pooledSRShot.transform.position = wep.fireSpawnPoint.transform.position;
				pooledSRShot.transform.rotation = wep.instance.transform.rotation;

				if (PoolBullets == true)
					pooledSRShot.SetActive (true);

				bullet.SetNewGameObject (pooledSRShot);
			} else {
				bullet.SetNewGameObject (Instantiate (prefab, wep.fireSpawnPoint.transform.position, wep.instance.transform.rotation));
			}

			TweenPosition tween = bullet.bulletGO.GetComponent<TweenPosition> ();
			tween.from = wep.fireSpawnPoint.transform.position;

			Vector3 targetPos = targetTransform.position + (targetEntity != null ? new Vector3(0, targetEntity.entityHeight / 2, 0) : new Vector3(0, 0.14f, 0));
			targetPos.z = wep.fireSpawnPoint.transform.position.z;
			tween.to = targetPos;

			// bullet.from is first set to the raw spawn point so the offset direction runs from
			// spawn to target, and then it is pushed forward.
			bullet.from = wep.fireSpawnPoint.transform.position;
			bullet.to = targetPos;

			Vector3 fromOffset = (bullet.to - bullet.from).normalized * 0.0340447f / 0.67f;
			bullet.from = wep.fireSpawnPoint.transform.position + fromOffset;
			bullet.bulletGO.transform.position = bullet.from;

			StartCoroutine(BeamMove(bullet));
		}

	}

	/// <summary>
	/// Plays a melee swing: a sound chosen by attack speed, a lunge tween toward the target, an
	/// optional trail, and the weapon's own melee tween.
	/// </summary>
	public virtual void ProcessMeleeAttack(Weapon wep)
	{
		UIPlayTween tween = GetComponent<UIPlayTween>();
		TweenPosition position = GetComponent<TweenPosition>();

        if (wep.actualStats.baseStats.canBeEquipped)
        {
            // The attack lasts one period of the fire rate. A rate of 2.5 gives 0.4 s, which is
            // below 0.499 but not 0.32, so the medium swing sound plays.
            float attackDuration = 1f / wep.parentEntity.actualStatics.TotalFireRate(wep.actualStats);
            if (attackDuration < 0.32f)
            {
                AudioHandler.instance.PlaySoundFromGO(wep.parentEntity.gameObject, CombatSound.melee_swing_fast);
            }
            else if (attackDuration < 0.499f)
            {
                AudioHandler.instance.PlaySoundFromGO(wep.parentEntity.gameObject, CombatSound.melee_swing_medium);
            }
            else
            {
                AudioHandler.instance.PlaySoundFromGO(wep.parentEntity.gameObject, CombatSound.melee_swing_slow);
            }
        }


		// When no target transform is set, it is filled from the entity target first, then from
		// the destroyable.
		if (targetTransform == null)
		{
			if (targetEntity != null)
			{
				targetTransform = targetEntity.transform;
			}
			else if (targetedDestroyable != null)
			{
				targetTransform = targetedDestroyable.transform;
			}
		}

		if (tween != null && position != null)
		{
			Vector3 spot1 = transform.position;
			Vector3 spot2 = targetTransform.position;
			
			if (targetEntity != null)
			{
				// The aim point moves toward the attacker by the target's hit radius: plus the
				// radius when the target is to the left, minus it when to the right.
				spot2.x += (spot2.x < spot1.x ? targetEntity.stats.hitRadius : -targetEntity.stats.hitRadius);
			}
		
			// The lunge goes only halfway to the adjusted aim point.
			position.to = spot1 + (spot2 - spot1) / 2;
			position.from = spot1;

			// Duration is the smaller of 0.5 s for NPCs or 0.25 s otherwise, and one attack
			// period; a player at fire rate 5 gets 0.2 s.
			position.duration = Mathf.Min(isNPC ? 0.5f : 0.25f, 1 / wep.actualStats.actualFireRate);

			tween.tweenTarget = gameObject;
		}

		// The cast to ElevatorShaft only runs when the room is an elevator; a moving platform or
		// an airborne target skips the animation.
		if (!room.IsElevator() || !((ElevatorShaft)room).IsPlatformMoving()) {
			if (targetEntity == null || targetEntity.inAir == false) {
				if (tween != null) {
					// The lunge plays only when neither the entity animator nor the weapon has an
					// attack animation. The trail is enabled whenever the entity lacks one, even
					// if the weapon has its own.
					if (entityAnimator == null || !entityAnimator.SupportsAnimation (EntityAnimation.attack)) {
						if (!wep.GetSettings ().SupportsAnimation (WeaponAnimation.attack)) {
							tween.Play (true);
						}

						if (wep.GetSettings ().meleeTrailRenderer != null) {
							wep.GetSettings ().meleeTrailRenderer.enabled = true;
							// The trail is turned off after the tween duration scaled by
							// trailCutOff.
							StartCoroutine (DisableTrailRenderer (wep.GetSettings ().meleeTrailRenderer, position.duration * wep.GetSettings ().trailCutOff));
						}	
					}
				}
			}
		}

		if (wep != null && wep.tweenHandler != null) {
			wep.tweenHandler.MeleeTweener (wep.instance, wep);
		}
	}

	/// <summary>
	/// Spawns an area-effect attack at the spawn point, faces it by the shooter's yaw, and links
	/// its components to this entity.
	/// </summary>
	private void ProcessSpecialWeaponFire(Weapon wep, Entity.Bullet bullet)
	{
		if (wep.fireSpawnPoint == null)
		{
			Debug.LogError("GameEntity.ProcessSpecialWeaponFire: Missing game object references, can't instantiate weapon fire");
			return;
		}

		GameObject prefab = (wep.GetSettings () != null ? wep.GetSettings ().bulletPrefab : wep.bulletPrefab);

		bool usesParticles = false;
		if (Time.time - lastBulletParticlesTime < bulletParticlesMinInterval)
		{
			usesParticles = true;
		}
		else
		{
			lastBulletParticlesTime = Time.time;
			usesParticles = false;
		}

		if (prefab != null) 
		{
			GameObject secondaryAttack = null;
			if (PoolBullets) {
				secondaryAttack = PoolManager.instance.GetPooledObject (prefab, PoolBullets, usesParticles);
				secondaryAttack.transform.position = wep.fireSpawnPoint.transform.position;

				if (PoolBullets == true)
					secondaryAttack.SetActive (true);

				bullet.SetNewGameObject (secondaryAttack);
                // The yaw is 180 minus the parent's yaw, so a parent at 0 degrees gives 180 and
                // one at 180 gives 0.
                bullet.bulletGO.transform.localRotation = Quaternion.Euler(0, 180 - wep.parentEntity.transform.eulerAngles.y, 0);
			} else {
				secondaryAttack = Instantiate (prefab, wep.fireSpawnPoint.transform.position, Quaternion.identity);
				bullet.SetNewGameObject (secondaryAttack);
                bullet.bulletGO.transform.localRotation = Quaternion.Euler(0, 180 - wep.parentEntity.transform.eulerAngles.y, 0);
			}
			if (secondaryAttack != null) {
				// Enabled controllers in the spawned attack get this entity's transform as their
				// parent reference.
				EntityComponentController[] attComps = secondaryAttack.GetComponentsInChildren<EntityComponentController> ();
				foreach (EntityComponentController comp in attComps) {
					if (comp.enabled) {
						comp.SetParentTransform (transform);
					}
				}
			}
		} 
		else 
		{
			bullet.SetNewGameObject(null);
		}

		// The effect is set up only when the object has an AreaDamageEffect and the weapon has
		// area damage properties.
		AreaDamageEffect effect = bullet.bulletGO.GetComponent<AreaDamageEffect>();
		if (effect != null && wep.actualStats.baseStats.areaDamageEffectProperties != null)
		{
			effect.SetupEffect(wep, room);
		}
	}

	/// <summary>
	/// Fades a melee trail's tint and glow to clear over the last 0.125 s of the given time, then
	/// turns it off.
	/// </summary>
	private IEnumerator DisableTrailRenderer(TrailRenderer tr, float time)
	{
		float timeElapsed = 0.0f;

		if (tr.material == null) {
			tr.enabled = false;
			yield break;
		}

		Color tintColor = tr.material.GetColor("_TintColor");
		Color glowColor = tr.material.GetColor("_GlowColor");

		float fadeTime = 0.125f;
		do
		{
			timeElapsed += Time.deltaTime;

			// The factor is negative until time minus fadeTime, and Color.Lerp clamps it, so the
			// colors hold until then. With time 0.3, the fade runs from 0.175 s to 0.3 s.
			tr.material.SetColor ("_TintColor", Color.Lerp(tintColor, new Color(0, 0, 0, 0), (timeElapsed - (time - fadeTime)) / fadeTime));
			tr.material.SetColor ("_GlowColor", Color.Lerp(glowColor, new Color(0, 0, 0, 0), (timeElapsed - (time - fadeTime)) / fadeTime));
			yield return null;
		} while (timeElapsed < time);

		// The original colors go back onto the material after it is hidden, so the next enable
		// starts at full color.
		tr.material.SetColor ("_TintColor", tintColor);
		tr.material.SetColor ("_GlowColor", glowColor);
		tr.enabled = false;
		yield break;
	}

	/// <summary>
	/// Throws the first projectile prefab in a lob that lands at the target's horizontal distance.
	/// </summary>
	private void ProcessThrowableAttack(Weapon wep)
	{
		float distance = (transform.position.x - targetTransform.position.x);
		bool isLeft = distance < 0.0f;
		distance = Mathf.Abs(distance);

		// sqrt(g * d) is the lowest launch speed that reaches distance d. The extra 0.1 keeps the
		// square root below positive.
		float velocity = Mathf.Sqrt(9.81f * distance) + 0.1f;
		float thetaRadiansA = velocity * velocity;
		float thetaRadiansB = 9.81f * distance;
		// This is the steeper of the two launch angles for level ground: tan = (v² + sqrt(v⁴ -
		// g²d²)) / (g d). For d = 1, v is about 3.232 and tan about 1.43, roughly 55 degrees. At d
		// = 0 the division gives infinity, and Atan turns that into a straight-up throw.
		float thetaRadiansFinal = (thetaRadiansA + Mathf.Sqrt(thetaRadiansA * thetaRadiansA - thetaRadiansB * thetaRadiansB)) / thetaRadiansB;
		float thetaRadians = Mathf.Atan(thetaRadiansFinal);
		thetaRadians =Utils.WrapAngle(thetaRadians);
		// The horizontal part is positive when the thrower is left of the target, so the throw
		// always heads toward it.
		Vector3 dir = new Vector3((isLeft ? velocity : -velocity) * Mathf.Cos(thetaRadians), velocity * Mathf.Sin(thetaRadians));

		Vector3 initialPos = transform.position;
		initialPos.y += 0.25f;

		GameObject go = Instantiate(ProjectileContainer.instance.projectilePrefabs[0], initialPos, Quaternion.identity);

		Throwable throwable = go.GetComponent<Throwable>();
		if (throwable != null)
		{
			throwable.Throw(this, dir);
		}

	}

	protected override void OnWeaponMiss(Weapon wep, Entity.Bullet bullet, bool blocked)
	{
		// The base is always called with blocked set to false, whatever value came in.
		base.OnWeaponMiss(wep, bullet, false);

		if (bullet != null) 
		{
			// BeamMove reads this flag and skips the impact effect.
			bullet.isGoingToMiss = true;
		}

		// A missing weapon is handled as an energy weapon.
		WeaponItem.Type weaponType = (wep != null ? wep.actualStats.baseStats.weaponType : WeaponItem.Type.energy);

		switch (weaponType)
		{
		case WeaponItem.Type.projectile:
		{
			TweenPosition tween = bullet.bulletGO.GetComponent<TweenPosition>();
			if ((target != null ? target.transform.position.x : tween.to.x) > transform.position.x) {
				// The projectile's end point moves 0.5 to 1.2 units past the target in the
				// direction of fire, with up to 0.2 vertical jitter, and the tween restarts from
				// the beginning.
				tween.to = new Vector3(tween.to.x + UnityEngine.Random.Range(0.5f, 1.2f), tween.to.y + UnityEngine.Random.Range(-0.2f, 0.2f), tween.to.z);
			} else {
				tween.to = new Vector3(tween.to.x - UnityEngine.Random.Range(0.5f, 1.2f), tween.to.y + UnityEngine.Random.Range(-0.2f, 0.2f), tween.to.z);
			}
			tween.ResetToBeginning();
			tween.PlayForward();
			break;
		}
		case WeaponItem.Type.energy:
		{
			TweenPosition tween = (bullet.bulletGO == null ? null : bullet.bulletGO.GetComponent<TweenPosition>());
			if (tween != null) {
				if (targetTransform.position.x > transform.position.x) {
					// Energy misses overshoot by only 0.1 to 0.3 units.
					tween.to = new Vector3(tween.to.x + UnityEngine.Random.Range(0.1f, 0.3f), tween.to.y + UnityEngine.Random.Range(-0.2f, 0.2f), tween.to.z);
				} else {
					tween.to = new Vector3(tween.to.x - UnityEngine.Random.Range(0.1f, 0.3f), tween.to.y + UnityEngine.Random.Range(-0.2f, 0.2f), tween.to.z);
				}
				// Copying into bullet.to redirects a beam that BeamMove is already flying.
				bullet.to = tween.to;
			}
			break;
		}
		case WeaponItem.Type.melee:
			{
				break;
			}
		case WeaponItem.Type.throwable:
			{
				break;
			}
		case WeaponItem.Type.special:
			break;
		}

		// Without a target there is no one to react. Otherwise the target is cast to GameEntity.
		if (target == null) 
			return;

		GameEntity otherPerson = (GameEntity)target;
		// A target that does not yet see this entity as a threat, and is allowed to attack it, is
		// told it is being attacked.
		if (target != null && !target.threat.IsThreatening(this) && (otherPerson.IsAllowedToAttack(this)))
		{
			// Pissed person attacking neutral person...
			otherPerson.OnNeutralTargetAttacking(this);
		}
	}

	public void OnGainXP(float xpAmount)
	{
		bool host = NetworkManager.instance.isHost;
		// NPCs never gain experience.
		if (isNPC) { return; }

		float xp;
		// Cloning sickness cuts the gain to a quarter, so 40 becomes 10.
		if (actualStats.HasDebuffOfType (StatusEffectType.cloningSickness)) {
			xp = xpAmount * 0.25f;		
		} else {
			xp = xpAmount;
		}
		stats.experience += xp;

		Character c = this as Character;
		NetPlayer owner = (c != null) ? c.crewMember.owner : null;
		// The host sends the gain to the player who owns the character.
		if (host && owner != null)
		{
			HostSend.EntitySync.GainExperience(owner, c, xp);
		}

		// Sharing through the training module happens only on the owning player's machine.
		if (c.IsOwnedByLocalPlayer() && GameManager.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.trainingModule))
		{
			LandingPartyHandler.instance.ShareExperienceWithOthers(c, xp);
		}

		if (stats.experience > stats.experienceToNextLvl)
		{
			// The check is strictly greater, so experience exactly at the threshold does not
			// level. Each pass plays the line, applies one level and syncs it from the host, so a
			// large gain can give several levels; the sounds and ding play once afterwards.
			do
			{
				SayLine ("level_up", false);
				OnGainLevel();
				if (host)
				{
					HostSend.EntitySync.GainLevel(c);
				}
			}
			while (stats.experience > stats.experienceToNextLvl);

			AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.levelUp);
			AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.bulletAmpClose);
			AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.effluviumizer);


			// The ding effect follows the entity through FollowParent.
			GameObject go = Instantiate(dingPrefab, transform.position + new Vector3(0, 0.05f, -0.5f), Quaternion.identity);
			FollowParent follow = go.GetComponent<FollowParent>();
			follow.parent = transform;
		}
	}

	/// <summary>
	/// Applies one level in stats, then refills health to its maximum and adds the maximum morale
	/// through ModifyMorale.
	/// </summary>
	public void OnGainLevel()
	{
		stats.OnGainLevel();
		actualStats.health = actualStats.TotalMaxHealth(false);
		actualStats.ModifyMorale(actualStats.TotalMaxMorale());
	}
}
