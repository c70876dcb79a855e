/*
 * Runs the firing and reloading timing for one weapon. The timing is kept as Time.time timestamps
 * and advanced by calls from its owner. The owner calls ProcessFire while the trigger is held,
 * StopFiring on release, and Process every frame. ProcessFire decides when a shot may begin and
 * raises the pre-fire event. Process then discharges it once canFire is reached: it spawns
 * effects, spends ammo, and schedules the next shot. Reloads start automatically in ProcessFire
 * when the clip is empty, or through ProcessReload and the override methods. Clip size, reload
 * time and fire rate come from the owning entity's actualStatics once SetEntity has run, and from
 * the inventory item otherwise.
 */
using UnityEngine;
using System.Linq;


public class Weapon
{
    /// <summary>
    /// Effect throttles: a muzzle light or shell spawn is skipped if one was made within the last
    /// 0.1 seconds.
    /// </summary>
    const float muzzleFlashMinInterval = 0.1f;
    const float shellSpawnMinInterval = 0.1f;

    InventoryWeaponItem weaponActualStats;

    int weaponID;

    bool doNotHideOnSwitch;

    public InventoryWeaponItem actualStats { get { return weaponActualStats; } }

    public delegate void OnWeaponEventCB(Weapon weapon);
    public delegate void OnWeaponEventArgsCB(WeaponEventArgs args);

    public event OnWeaponEventCB OnWeaponPreFire;
    public event OnWeaponEventCB OnWeaponFire;
    public event OnWeaponEventArgsCB OnWeaponReload;
    public event OnWeaponEventCB OnWeaponReloadEnd;

    public int id { get { return weaponID; } }

    public bool dontHideOnSwitch { get { return doNotHideOnSwitch; } set { doNotHideOnSwitch = value; } }

    GameEntity entity;

    public GameEntity parentEntity { get { return entity; } }
    Animator entityAnimator, weaponAnimator;

    int ammoInClip;
    /// <summary>
    /// Earliest time the next action, a shot start or a reload, may begin. 0 means nothing is
    /// pending.
    /// </summary>
    float canStartNextAction;
    /// <summary>
    /// Time at which the pending shot goes off, after warm-up. 0 means no shot is scheduled.
    /// </summary>
    float canFire;
    /// <summary>
    /// Time the last shot cooldown ends. ProcessFire keeps canFire at or after it, so releasing and
    /// re-pressing the trigger cannot beat the fire rate.
    /// </summary>
    float canActuallyFire;
    bool isJammed;
    bool isFiring;
    bool overrideAttack;
    bool isReloading;
    float reloadStarted;
    float reloadTime;
    bool ammoOverloaded;
    int overloadAmmoAmount;

    public GameObject instance;
    public GameObject fireSpawnPoint;

    public GameObject bulletPrefab;

    public WeaponFireTweenHandler tweenHandler;

    WeaponSettings settings;
    float lastMuzzleFlashTime, lastShellSpawnTime;

    bool waitedForAnimationToFinish;
    bool stoppedFiring;
    bool fireTheGodDamnWeapon;

    float warmupTimeSpeed = 1.0f;

    public float warmupSpeed { get { return warmupTimeSpeed; } set { warmupTimeSpeed = value; } }
    /// <summary>
    /// Base warm-up divided by the speed multiplier; for example, a base of 0.5 with speed 2 gives
    /// 0.25 seconds.
    /// </summary>
    public float warmupTime { get { return 1.0f / warmupTimeSpeed * weaponActualStats.baseStats.warmupTime; } }

    Color tintColor;
    float tintDuration, tintStarted;
    enum TintState { idle, increasing, decreasing }
    TintState tintState;

    bool isTurretWeapon;
    bool isInAutoFireMode = true;
    public bool autoFire { get { return isInAutoFireMode || firingRapidly; } set { isInAutoFireMode = value; } }
    public bool jammed { get { return isJammed; } set { isJammed = value; } }

    public bool canOverrideAttack { get { return overrideAttack; } }

    public bool firing { get { return isFiring; } }

    /// <summary>
    /// Only a player-controlled entity can fire rapidly; the entity is cast to Character for this.
    /// </summary>
    bool firingRapidly { get { return entity != null && !entity.isNPC && ((Character)entity).firingRapidly; } }

    public bool reloading { get { return isReloading; } }

    /// <summary>
    /// Reciprocal of the fire rate; for example, a total rate of 4 gives 0.25 seconds between
    /// shots.
    /// </summary>
    public float timeBetweenShots { get { return 1.0f / (entity ? entity.actualStatics.TotalFireRate(weaponActualStats) : actualStats.actualFireRate); } }

    public int ammo { get { return ammoInClip; } }

    /// <summary>
    /// Fraction of the reload that has elapsed, not clamped. With reloadStarted 10 and reloadTime
    /// 2, reading it at 11 gives 0.5. Reading it once the fraction reaches 1 also finishes the
    /// reload: it refills the clip (unless ammo was overloaded, in which case the current count
    /// stands), clears the overload and raises OnWeaponReloadEnd.
    /// </summary>
    public float reloadProgress
    {
        get
        {
            float rel = (Time.time - reloadStarted) / reloadTime;

            if (isReloading && rel >= 1.0f)
            {
                isReloading = false;

                if (!ammoOverloaded)
                {
                    ammoInClip = (int)(entity ? entity.actualStatics.TotalClipSize(weaponActualStats) : actualStats.actualClipSize);
                }

                ammoOverloaded = false;
                overloadAmmoAmount = 0;

                if (OnWeaponReloadEnd != null)
                    OnWeaponReloadEnd(this);
            }

            return rel;
        }
    }

    /// <summary>
    /// Delays reload progress and the next action by amount, but never moves reloadStarted past the
    /// current time. Started at 10, called at 11 with amount 3: amount is capped to 1, so progress
    /// drops to 0.
    /// </summary>
    public void PushBackReload(float amount)
    {
        float cur = Time.time;

        if (reloadStarted + amount > cur)
            amount = cur - reloadStarted;

        reloadStarted += amount;
        canStartNextAction += amount;
    }

    /// <summary>
    /// Moves reloadStarted and canStartNextAction forward by the time elapsed since the reload
    /// began, which puts reloadStarted at exactly the current time.
    /// </summary>
    public void InterruptReload()
    {
        float cur = Time.time;

        //move reload time so reload counts as done
        float newTime = cur - reloadStarted;
        reloadStarted += newTime;
        canStartNextAction += newTime;
    }

    /// <summary>
    /// The effect timers start at construction, so the first muzzle light or shell needs 0.1
    /// seconds to pass first.
    /// </summary>
    public Weapon(InventoryWeaponItem invWeapon, int id)
    {
        weaponActualStats = invWeapon;
        canStartNextAction = 0.0f;
        ammoInClip = (int)actualStats.actualClipSize;
        weaponID = id;

        lastMuzzleFlashTime = Time.time;
        lastShellSpawnTime = Time.time;
    }

    public bool CanFire()
    {
		return Time.time > canStartNextAction;
    }

    public bool fireStopped { get { return stoppedFiring; } }

	public bool turretWeapon
    {
        get { return isTurretWeapon; }
        set { isTurretWeapon = value; }
    }

    /// <summary>
    /// Must run for each new weapon instance; the attack and death animation calls and the muzzle
    /// and shell effects read the settings and animator cached here.
    /// </summary>
    public void UpdateSettings(GameObject weaponInstance)
    {
        settings = weaponInstance.GetComponent<WeaponSettings>();

        weaponAnimator = weaponInstance.GetComponentInChildren<Animator>();
    }

    public WeaponSettings GetSettings() { return settings; }

    public void SetSettings(WeaponSettings set) { settings = set; }

    /// <summary>
    /// Refills the clip to the entity's total clip size. It also caches the entity's Animator,
    /// which WaitForIdleAnimationToStart checks.
    /// </summary>
    public void SetEntity(GameEntity user)
    {
		this.entity = user;
        ammoInClip = (int)user.actualStatics.TotalClipSize(this.weaponActualStats);
        if (entity.entityAnimator != null) entityAnimator = entity.entityAnimator.entityAnimator;
    }

    /// <summary>
    /// Melee weapons never need reloading; others do whenever the clip is below full capacity.
    /// </summary>
    public bool NeedsReloading()
    {
        return !actualStats.baseStats.isMelee && ammoInClip < (int)(entity ? entity.actualStatics.TotalClipSize(actualStats) : actualStats.actualClipSize);
    }

    /// <summary>
    /// Manual reload, meant to be called repeatedly. It returns true when no reload is needed or
    /// the reload finished on this call. The first call after canStartNextAction starts the reload
    /// and raises OnWeaponReload; a cancel flag from a listener is not checked here. Calls before
    /// reloadTime has passed return false. The next call after that refills the clip, clears both
    /// timers and returns true. Without an entity, the reload lasts base × (1 + actualReloadTime);
    /// for example, 2 × 1.5 = 3 seconds.
    /// </summary>
    public bool ProcessReload()
    {
        float curTime = Time.time;

        if (!NeedsReloading()) return true;

		if (curTime > canStartNextAction) {
			if (isReloading)
			{
				isReloading = false;
                ammoInClip = (int)(entity ? entity.actualStatics.TotalClipSize(actualStats) : actualStats.actualClipSize);

                if (OnWeaponReloadEnd != null)
				    OnWeaponReloadEnd(this);
				
				canStartNextAction = 0;
				canFire = 0;
				return true;
			}
			else
			{
				isReloading = true;
				reloadStarted = curTime;
                reloadTime = (entity ? entity.actualStatics.TotalReloadTime(actualStats) : actualStats.baseStats.reloadTime * (1 + actualStats.actualReloadTime));
				canStartNextAction = curTime + reloadTime;

                if (OnWeaponReload != null)
                {
                    WeaponEventArgs args = new WeaponEventArgs(this);
                    OnWeaponReload(args);
                }
            }
		}

        return false;
    }
    /// <summary>
    /// Called while the trigger is held. In auto or rapid mode, the first call schedules warm-up,
    /// and an ongoing reload blocks firing until its time is up. An empty clip starts a reload
    /// instead of a shot. In single-shot mode, nothing happens until something else sets a nonzero
    /// canStartNextAction. Once the start time is reached, the shot is only armed here; Process
    /// discharges it when canFire arrives.
    /// </summary>
    public void ProcessFire()
    {
        float curTime = Time.time;

        if (isInAutoFireMode || firingRapidly)
        {
            if (canFire == 0)
            {
                canStartNextAction = curTime;
                // Warm-up cannot undercut the previous cooldown: at time 10 with warm-up 0.5, a
                // canActuallyFire of 10.8 gives canFire 10.8.
                canFire = Mathf.Max(canActuallyFire, curTime + warmupTime);
                stoppedFiring = false;
            }

            if (isReloading && !overrideAttack)
            {
                if ( canStartNextAction > curTime )
                    return;
                else
                {
                    isReloading = false;
                    canStartNextAction = curTime;
                    canFire = canStartNextAction + warmupTime;
                    canActuallyFire = canFire;

                    if (OnWeaponReloadEnd != null)
                        OnWeaponReloadEnd(this);
                }
            }

            if (HasToBeReloaded() && !overrideAttack)
            {
                // This branch reads the entity directly, so SetEntity must have run before an
                // empty clip gets here. A rapid-fire debuff suppresses the automatic reload.
                if (parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.rapidFire)) return;
                if (canStartNextAction <= curTime)
                {
                    if (!entity.GetState(Entity.State.unableToReload))
                    {
                        if (OnWeaponReload != null)
                        {
                            WeaponEventArgs args = new WeaponEventArgs(this);
                            OnWeaponReload(args);

                            // A listener can veto the automatic reload by setting cancel.
                            if (args.cancel)
                                return;
                        }

                        isReloading = true;
                        isFiring = false;

                        reloadStarted = curTime;
                        reloadTime = (entity ? entity.actualStatics.TotalReloadTime(actualStats) : actualStats.actualReloadTime);
                        // On this path the clip is refilled when the reload starts; isReloading
                        // and canStartNextAction hold off firing until reloadTime has passed.
                        ammoInClip = (int)(entity ? entity.actualStatics.TotalClipSize(actualStats) : actualStats.actualClipSize);
                        canStartNextAction = curTime + reloadTime;
                    }
                }

                return;
            }
        }
        else
        {
            if (canStartNextAction == 0) return;
        }

        // Proceeds when a shot is pending, or when an override attack is running in auto mode.
        if ((overrideAttack && (isInAutoFireMode || firingRapidly)) || canStartNextAction != 0)
        {
            if (canStartNextAction <= curTime)
            {
                if (WaitForIdleAnimationToStart()) return;

                // Clearing the start time marks the shot as armed. In auto mode canFire stays
                // nonzero, so later calls do not schedule warm-up again.
                canStartNextAction = 0.0f;

                if (OnWeaponPreFire != null)
                    OnWeaponPreFire(this);

                //settings could be null if the character drops their weapon right as they're firing,
                if (settings != null && settings.SupportsAnimation(WeaponAnimation.attack) && weaponAnimator != null)
                    weaponAnimator.SetTrigger("attack");

                fireTheGodDamnWeapon = true;
                isFiring = true;
            }
        }
        
    }

    /// <summary>
    /// Returns true to hold the shot while the entity's enabled Animator is not in the "idle" state
    /// on layer 0. On the first call after idle resumes, warm-up restarts from now, so the shot
    /// comes a full warm-up after idle begins.
    /// </summary>
    bool WaitForIdleAnimationToStart()
    {
        //special case here, if the entity is not at idle, we don't allow the attack to fire until the idle is playing.
        //NOTE:? if entity animations for a weapon are turned off during an attack it needs to not wait here
        if (entityAnimator != null && entityAnimator.enabled)
        {
            if (!entityAnimator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
            {
                waitedForAnimationToFinish = true;
                return true;
            }
        }

        if (waitedForAnimationToFinish)
        {
            canStartNextAction = Time.time;
            canFire = canStartNextAction + warmupTime;
            canActuallyFire = canFire;
            waitedForAnimationToFinish = false;
            stoppedFiring = false;
        }

        return false;
    }
    /// <summary>
    /// Ignored during a reload so the reload timers survive. canActuallyFire is kept, so the
    /// fire-rate cooldown still applies on the next press.
    /// </summary>
    public void StopFiring()
    {
        if (!isReloading)
        {
            canStartNextAction = 0;
            canFire = 0;
            stoppedFiring = true;
			isFiring = false;
            fireTheGodDamnWeapon = false;
        }
    }

    /// <summary>
    /// A non-melee weapon must reload at zero or fewer rounds.
    /// </summary>
    bool HasToBeReloaded() { return !actualStats.baseStats.isMelee && !(ammoInClip > 0); }

    /// <summary>
    /// Per-frame tick. It updates the tint, drives ProcessFire itself during an override attack,
    /// and discharges an armed shot once canFire is reached.
    /// </summary>
    public void Process()
    {
        ProcessTint();
        float curr_time = Time.time;

		if (overrideAttack)
			ProcessFire();
		
        if ( fireTheGodDamnWeapon && canFire <= curr_time)
        {
            if (OnWeaponFire != null)
                OnWeaponFire(this);

            if (Time.time - lastMuzzleFlashTime > muzzleFlashMinInterval
                && settings != null && settings.muzzleLightPrefab != null)
            {
                lastMuzzleFlashTime = Time.time;

                if (GameEntity.PoolBullets)
                {
                    // Pooled or new, the muzzle light is parented to the fire spawn point, centred
                    // there and turned 180 degrees about Y.
                    var objInstance = PoolManager.instance.GetPooledObject(settings.muzzleLightPrefab);
                    objInstance.transform.position = Vector3.zero;
                    objInstance.transform.rotation = Quaternion.identity;
                    objInstance.transform.parent = fireSpawnPoint.transform;
                    objInstance.transform.localPosition = Vector3.zero;
                    objInstance.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    objInstance.SetActive(true);
                }
                else
                {
                    var objInstance = (GameObject)GameObject.Instantiate(settings.muzzleLightPrefab,
                        Vector3.zero,
                        Quaternion.identity);
                    objInstance.transform.parent = fireSpawnPoint.transform;
                    objInstance.transform.localPosition = Vector3.zero;
                    objInstance.transform.localRotation = Quaternion.Euler(0, 180, 0);
                }
            }

            if (Time.time - lastShellSpawnTime > shellSpawnMinInterval && settings != null && settings.shellSpawn != null)
            {
                lastShellSpawnTime = Time.time;

                settings.shellSpawn.Play();
            }

            // Network clients do not spend ammo here.
            if (!NetworkManager.instance.isClient)
                ammoInClip--;

            if (isInAutoFireMode || firingRapidly)
            {
                // Schedules the next shot. Pre-fire starts one warm-up before it, so the shot
                // lands on the cooldown. Rate 4 and warm-up 0.1 at time 10 give canFire 10.25 and
                // canStartNextAction 10.15.
                canFire = curr_time + timeBetweenShots;
                canActuallyFire = canFire;
                canStartNextAction = canFire - warmupTime;
            }
            else
            {
                // In single-shot mode every timer is cleared, so a new trigger press is needed.
                canFire = 0;
                canActuallyFire = 0;
                canStartNextAction = 0;
            }

            fireTheGodDamnWeapon = false;
        }
    }
	
	//Used for players closing inventory menu
    public void FireImmediately()
    {
        // Ends any reload with a full clip, schedules an action now plus warm-up, and guarantees
        // at least one round.
        if (isReloading)
        {
            isReloading = false;
            ammoInClip = (int)(entity ? entity.actualStatics.TotalClipSize(actualStats) : actualStats.actualClipSize);

            if (OnWeaponReloadEnd != null)
                OnWeaponReloadEnd(this);
        }

        canStartNextAction = Time.time;
        canFire = canStartNextAction + warmupTime;

        if (ammoInClip <= 0) ammoInClip = 1;
    }

    /// <summary>
    /// Adds rounds beyond capacity. The amount is remembered so ReloadWeapon adds it on top of a
    /// full clip.
    /// </summary>
    public void OverloadAmmo(int amount)
    {
        ammoInClip += amount;
        overloadAmmoAmount += amount;
        ammoOverloaded = true;
    }

    /// <summary>
    /// This is expensive so don't call it often. It was done for the npc's that have the reload animation cancelled and need to reset their timers.
    /// </summary>
    public void ResetWeaponTimers()
    {
        float cur_time = Time.time;

        // Ends the reload without refilling, unless an override attack is active. Then the timers
        // are set as if a shot had just been fired.
        if (isReloading && !overrideAttack)
        {
            isReloading = false;

            if (OnWeaponReloadEnd != null)
                OnWeaponReloadEnd(this);
        }

        if (isInAutoFireMode)
        {
            canFire = cur_time + timeBetweenShots;
            canActuallyFire = canFire;
            canStartNextAction = canFire - warmupTime;
        }
        else
        {
            canFire = 0;
            canActuallyFire = 0;
            canStartNextAction = 0;
        }
    }

    /// <summary>
    /// Puts the weapon into a reload at the given progress fraction. reloadStarted is backdated so
    /// reloadProgress reads that fraction: progress 0.25 with reloadTime 2 means it started 0.5
    /// seconds ago. The clip is refilled at once, and the next action waits a full reloadTime from
    /// now.
    /// </summary>
    public void SetOverrideReload(float progress)
    {
        float cur_time = Time.time;

        isReloading = true;
        isFiring = false;

        reloadTime = entity ? entity.actualStatics.TotalReloadTime(actualStats) : actualStats.actualReloadTime;
        reloadStarted = cur_time - (progress * reloadTime);

        ammoInClip = (int)(entity ? entity.actualStatics.TotalClipSize(actualStats) : actualStats.actualClipSize);

        canStartNextAction = cur_time + reloadTime;
    }

    /// <summary>
    /// Ends an externally driven reload; the next action may start now, with the shot after
    /// warm-up.
    /// </summary>
    public void StopOverrideReload()
    {
        isReloading = false;

        canStartNextAction = Time.time;
        canFire = canStartNextAction + warmupTime;
        canActuallyFire = canFire;

        if (OnWeaponReloadEnd != null)
            OnWeaponReloadEnd(this);
    }

    /// <summary>
    /// Instantly fills to capacity plus any overload amount, which is not cleared here. Optionally
    /// lets the next action start now.
    /// </summary>
    public void ReloadWeapon(bool canFireImmediately = false)
    {
        ammoInClip = (int)(entity ? entity.actualStatics.TotalClipSize(actualStats) : actualStats.actualClipSize) + overloadAmmoAmount;
        isReloading = false;

        if (canFireImmediately)
        {
            canStartNextAction = Time.time;
            canFire = canStartNextAction + warmupTime;
            canActuallyFire = canFire;
        }

        if (OnWeaponReloadEnd != null)
            OnWeaponReloadEnd(this);
    }

    /// <summary>
    /// Sets the weapon to have a 0 time for the next action, pretty much instantly fires the weapon again. Used by those animation things that don't last the entire reload/warm time
    /// </summary>
    public void AllowImmediateAction()
    {
        canStartNextAction = Time.time;
        canFire = canStartNextAction + warmupTime;
        // canActuallyFire matches canFire, so the max in ProcessFire does not push the shot later.
        canActuallyFire = canFire;
    }

    /// <summary>
    /// Cancels any reload. While set, Process calls ProcessFire each frame, and auto-mode firing
    /// skips the reload and empty-clip checks.
    /// </summary>
    public void OverrideAttack()
    {
        isReloading = false;
        overrideAttack = true;
    }

    public void StopOverrideAttack()
    {
        overrideAttack = false;
    }

    /// <summary>
    /// The colour is scaled by saturation, and each half of duration is used for one phase. With
    /// immediately set, the rise is skipped; Lerp clamps the negative fraction, so full colour
    /// holds for the first half and then fades. Duration 2 gives 1 second of hold and 1 second of
    /// fade.
    /// </summary>
    public void ApplyTintOverTime(Color color, float duration, bool immediately = false, float saturation = 1)
    {
        tintColor = saturation * color;
        tintState = immediately ? TintState.decreasing : TintState.increasing;
        tintStarted = Time.time;
        tintDuration = duration * 0.5f;
    }

    /// <summary>
    /// Lerp clamps its fraction, so the rise stops at full colour before the state switches. The
    /// fall ends by setting black and going idle.
    /// </summary>
    void ProcessTint()
    {
        switch (tintState)
        {
            case TintState.increasing:
                float perc = (Time.time - tintStarted) / tintDuration;
                var col = Color.Lerp(Color.black, tintColor, perc);
                SetRendererTint(col);
                if (perc > 1)
                {
                    tintState = TintState.decreasing;
                }
                break;
            case TintState.decreasing:
                perc = (Time.time - tintStarted - tintDuration) / tintDuration;
                if (perc > 1)
                {
                    tintState = TintState.idle;
                    SetRendererTint(Color.black);
                }
                else
                {
                    col = Color.Lerp(tintColor, Color.black, perc);
                    SetRendererTint(col);
                }
                break;

        }
    }

    /// <summary>
    /// Does nothing until weaponRenderers is assigned.
    /// </summary>
    void SetRendererTint(Color col)
    {
        if (weaponRenderers != null)
            foreach (var rend in weaponRenderers)
                rend.material.SetColor("_AdditiveColor", col);
    }

    /// <summary>
    /// The "death" animator flag is the inverse of enabled.
    /// </summary>
    public void ToggleAnimations(bool enabled)
    {
        if (settings != null && settings.SupportsAnimation(WeaponAnimation.death) && weaponAnimator != null)
            weaponAnimator.SetBool("death", !enabled);
    }

    public Renderer[] weaponRenderers;
}
