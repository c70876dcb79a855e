/*
 * Moves bullets, missiles and bombs on the host and ends them with effects, damage and explosions,
 * while clients only follow synced positions. Spawn or SpawnWeaponProjectile takes the prefab from
 * the pool or instantiates it, caches the transform, registers the network object and attaches the
 * loop sound. One of FireProjectile, FireMissile or DropBomb must then set launch and target
 * state, since they read the cached transform. FixedUpdate advances the chosen motion each physics
 * step and hands off to ProcessCollision; removal happens only after OnImpact has set hasImpacted,
 * which makes OnImpact run once per shot. The object is then deactivated for the pool or
 * destroyed, at once or after destructionTimeAfterImpact, and ResetPooledObject puts the fields it
 * covers back to their starting values for reuse.
 */
using UnityEngine;
using FMOD.Studio;

// projectiles are the visual effects of bullets/missiles/bombs in-game

public class Projectile : NetObject
{
    /// <summary>
    /// Shared by all projectiles: when true, both FireProjectile overloads reset the arc multiplier
    /// to 0.25 and lower it if the arc would rise past the roof or doorway; when false the
    /// multiplier is left as it stands.
    /// </summary>
    public static bool FixFakeGravityArcs = true;

    /// <summary>
    /// Speed in units per second ramps from startSpeed toward finalSpeed through
    /// CalculateProjectileSpeed; missile and straight motion use it, flight-path motion does not.
    /// </summary>
    public float startSpeed = 1f;
    public float finalSpeed = 1f;
    /// <summary>
    /// Adds a sine arc on top of straight motion and turns on the overshoot impact in
    /// ProcessCollision.
    /// </summary>
    public bool fakeGravity;
    public GameObject particleEffect;
    public GameObject impactEffect;
    public CombatSound impactSound = CombatSound.none;
    public CombatSound loopSound = CombatSound.none;
    /// <summary>
    /// When false, OnImpact still plays effects and raises OnExplode but creates no explosion,
    /// knockback change or tech effects.
    /// </summary>
    public bool explodeOnImpact = true;
    public ExplosionType explosion;
    public float explosionRange = 0.3f;
    public float explosionKnockback = 2f;
    /// <summary>
    /// Passed to the explosion, replaced by 0 when explosion is ExplosionType.none.
    /// </summary>
    public float screenShakeFactor = 0.075f;
    /// <summary>
    /// Curve-driven motion over flightTime; it takes priority over missile and straight motion and
    /// does no raycast against entities.
    /// </summary>
    public bool useFlightPath;
    /// <summary>
    /// When true the vertical curve maps 0 to target height and 1 to launch height; when false the
    /// shot climbs to maxHeight and falls back to the target.
    /// </summary>
    public bool flightPathVerticalPathIsPosition;
    /// <summary>
    /// Both curves are read at normalized time 0..1 and clamped to 0..1 before use as lerp factors.
    /// </summary>
    public AnimationCurve verticalPath;
    public AnimationCurve horizontalPath;
    public float flightTime = 1f;
    /// <summary>
    /// Peak height as a fraction of the room's boundary height above its lowest floor.
    /// </summary>
    public float flightHeight = 0.75f;
    /// <summary>
    /// Seconds the object remains after impact so effects can finish; 0 or less removes it inside
    /// OnImpact.
    /// </summary>
    public float destructionTimeAfterImpact;

    /// <summary>
    /// Seconds after launch during which raycast hits on entities and bomb floor contact are
    /// ignored.
    /// </summary>
    public float ignoreCollisionsTime;
    public TrailRenderer trail;

    public GameObject targetMarkerPrefab;
    /// <summary>
    /// At most one per shot, destroyed in OnImpact.
    /// </summary>
    private GameObject targetMarker;
    /// <summary>
    /// Cached by the spawn methods; the Fire methods and FixedUpdate read it, so they must come
    /// after spawning.
    /// </summary>
    private Transform myTransform;

    private GameEntity parent;
    private GameEntity target;
    
    private Vector3 launchPos;
    private Vector3 targetPos;
    /// <summary>
    /// Normalized xy direction from launch to target, used for straight motion and the initial
    /// rotation.
    /// </summary>
    private Vector2 unitVector;

    /// <summary>
    /// Smallest horizontal gap to targetPos seen so far; the large start makes the first check just
    /// record a value.
    /// </summary>
    private float distanceToTarget = 100000;
    /// <summary>
    /// Arc offset added on the previous step, removed before the next one so the offsets do not
    /// pile up.
    /// </summary>
    private float additionalHeight;
    private float launchTime;
    private float impactTime;
    /// <summary>
    /// Arc peak per unit of horizontal span (span capped at 1); a FireProjectile call can lower it
    /// to keep the arc under the roof.
    /// </summary>
    private float fakeGravityArcMultiplier = 0.25f;

    /// <summary>
    /// Room used for bounds checks; replaced by a lookup once the projectile leaves it.
    /// </summary>
    private Room room;

    private bool isMissile;
    private bool isBomb;

    private float damage;
    /// <summary>
    /// Stops motion and makes later OnImpact calls return at once.
    /// </summary>
    private bool hasImpacted;

    /// <summary>
    /// Position from the previous flight-path step, used for heading and for spotting the peak.
    /// </summary>
    private Vector3 previousPos;
    private bool hasStartedDescent;

    private Weapon weapon;
    private ProjectileModel model;

    /// <summary>
    /// Set at spawn; OnCollisionEnter ignores contacts for 0.2 s after it.
    /// </summary>
    private float creationTime;

    /// <summary>
    /// Set on tech-spawned grenades so their impact spawns no further grenades or traps.
    /// </summary>
    private bool isChildExplosive;

    private EventInstance soundLoopInstance;

    private Vector3 previousSyncPosition;
    /// <summary>
    /// Client-side interpolation endpoints, set by Deserialize.
    /// </summary>
    private Vector3 syncPosition;

    /// <summary>
    /// Raised from OnImpact before hasImpacted is set; cleared on pool reset.
    /// </summary>
    public event System.Action<Projectile> OnExplode;

    /// <summary>
    /// Puts the listed per-shot fields back to their field start values (gap 100000, multiplier
    /// 0.25, no target, weapon or OnExplode handlers) before the base reset, so a reused pooled
    /// projectile does not start from the previous shot's state.
    /// </summary>
    public override void ResetPooledObject()
    {
        OnExplode = null;
        hasImpacted = false;
        hasStartedDescent = false;
        distanceToTarget = 100000;
        fakeGravityArcMultiplier = 0.25f;
        additionalHeight = 0f;
        target = null;
        weapon = null;
        isChildExplosive = false;

        if (!rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }

        base.ResetPooledObject();
    }
    
    void Awake()
    {
        // Initial room from the spawn position; each Fire method and DropBomb looks it up again
        // from the launch point.
        room = MonoSingleton<IMap>.instance.GetRoom(transform.position);
    }
    
    /// <summary>
    /// Per physics step while unpaused: an impacted projectile only waits out
    /// destructionTimeAfterImpact, a client interpolates toward synced positions, and the host
    /// moves the shot by flight path, missile curve or straight line before ProcessCollision. A
    /// bomb without flight path or missile motion is not moved here and goes straight to the
    /// collision checks.
    /// </summary>
    void FixedUpdate()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.paused) return;

        Debug.DrawLine(launchPos, targetPos, Color.green);

        if (hasImpacted)
        {
            // destroy projectile after vis effect has played out
            if (Time.fixedTime > destructionTimeAfterImpact + impactTime)
            {
                // Pooled projectiles are deactivated so the pool can hand them out again.
                if (GameEntity.PoolBullets)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            return;
        }

        if (NetworkManager.instance.isClient)
        {
            // Clients do not simulate; they follow positions that Deserialize stores.
            ProcessInterpolation();
            return;
        }

        if (useFlightPath)
        {
            // Normalized time, e.g. flightTime 1.5 and 0.75 s since launch give 0.5; reaching 1
            // ends the flight.
            float t = (Time.fixedTime - launchTime) / flightTime;
            // DESTROY if out of time
            if (t >= 1f)
            {
                OnImpact(null);
                return;
            }
            // Without a room there is no floor or height to build maxHeight from, so the shot
            // ends.
            if (room == null)
            {
                OnImpact(null);
                return;
            }
            
            Vector3 p = launchPos;
            float levelMod = Mathf.Clamp01(verticalPath.Evaluate(t));
            float horizMod = Mathf.Clamp01(horizontalPath.Evaluate(t));
            // E.g. lowest floor 0, flightHeight 0.75 and room height 2 give a peak at 1.5.
            float maxHeight = room.GetMinFloorHeight() + flightHeight * room.boundaries.height;

            if (flightPathVerticalPathIsPosition)
            {
                // Horizontal curve value 0 is launch x and 1 is target x.
                p.x = Mathf.Lerp(launchPos.x, targetPos.x, horizMod);
                p.y = Mathf.Lerp(targetPos.y, launchPos.y, levelMod);
            }
            else if (hasStartedDescent)
            {
                Debug.DrawLine(myTransform.position, myTransform.position - (Vector3.up * 0.3f), Color.red);
                // After the peak the vertical lerp runs from target height at 0 to maxHeight at 1,
                // so a curve falling to 0 lands on the target's height.
                p.x = Mathf.Lerp(launchPos.x, targetPos.x, horizMod);
                p.y = Mathf.Lerp(targetPos.y, maxHeight, levelMod);
            }
            else
            {
                p.x = Mathf.Lerp(launchPos.x, targetPos.x, horizMod);
                // On the way up the vertical lerp runs from launch height to maxHeight.
                p.y = Mathf.Lerp(launchPos.y, maxHeight, levelMod);

                // The first step lower than the last switches to the descent branch from the next
                // step on; this step keeps its ascent position.
                if (p.y < previousPos.y)
                {
                    hasStartedDescent = true;
                }
                else
                {
                    Debug.DrawLine(myTransform.position, myTransform.position + (Vector3.up * 0.3f), Color.blue);
                }
            }
            
            // Leaves rotation alone for the first 5% of the flight, where the step from
            // previousPos can be zero or tiny.
            if (t > 0.05f)
            {
                Vector3 dir = previousPos - p;
                dir.Normalize();
                // dir points backward, so subtracting 180 gives the forward angle: moving right
                // gives dir (-1,0), Atan2 180, angle 0.
                float x = (Mathf.Atan2(dir.y, dir.x) * 180 / Mathf.PI) - 180f;
                myTransform.rotation = Quaternion.Euler(0, 0, x);
            }
            
            Vector3 v = p - previousPos;
            v.Normalize();
            Debug.DrawLine(previousPos, p, Color.yellow);
            Debug.DrawRay(previousPos, v, Color.cyan);

            // Stored so the next step's heading and peak test compare against this position.
            previousPos = p;
            myTransform.position = p;
        }
        else if (isMissile)
        {
            // TOP-DOWN FLIGHT PATH OF MISSILE"2"
            Vector3 position = myTransform.position;
            float stepDist = Time.fixedDeltaTime * CalculateProjectileSpeed();
            float xDist = Mathf.Abs(targetPos.x - launchPos.x);
            float peak = 0.65f;
            // Horizontal progress from launch, measured at the current position.
            float step = Mathf.Abs(position.x - launchPos.x);
            // Sine bump over the x span: 0 at launch and target, peaking halfway. Its height grows
            // with span, e.g. xDist 1.5 gives Lerp(0.2, 0.65, 0.5) = 0.425; spans of 3 or more use
            // the full 0.65. Equal launch and target x give no bump.
            float heightModifier = xDist > 0f ? Mathf.Sin(Mathf.PI * (step / xDist)) * Mathf.Lerp(0.2f, peak, Mathf.Min(1f, xDist / 3f)) : 0f;

            bool isLeftward = launchPos.x > targetPos.x;

            // Aim point one step further along x on the bump curve, to the left when the target is
            // left of launch.
            Vector2 newPos = new Vector2(launchPos.x + (isLeftward ? -(step + stepDist) : step + stepDist), launchPos.y + heightModifier);

            newPos -= (Vector2)position;
            // Turned into a unit direction from the current position.
            newPos.Normalize();

            float z = Mathf.Atan2(newPos.y, newPos.x) * 180 / Mathf.PI;
            myTransform.rotation = Quaternion.Euler(0, 0, z);
            // Lerp with stepDist as factor moves stepDist along that direction; Vector3.Lerp
            // clamps the factor, so one step covers at most one unit. E.g. speed 3 and a 0.02 s
            // step move 0.06.
            myTransform.position = Vector3.Lerp(position, position + new Vector3(newPos.x, newPos.y, 0), stepDist);
        }
        else if (!isBomb)    // is PROJECTILE
        {
            Vector3 position = myTransform.position;
            Vector3 pos = position;
            float stepDist = Time.fixedDeltaTime * CalculateProjectileSpeed();
            
            // Straight motion along the launch-to-target direction.
            pos.x += stepDist * unitVector.x;
            pos.y += stepDist * unitVector.y;
            
            // TEMP PATCH: z lerped for now, not correct physics
            float dist = ((Vector2)targetPos - (Vector2)launchPos).magnitude;
            // Equal launch and target xy would divide by zero, so z takes the target's value.
            if (dist == 0f)
            {
                pos.z = targetPos.z;
            }
            else
            {
                // z follows xy progress, e.g. launch z 0, target z 1 and half the xy distance
                // covered give 0.5.
                pos.z = launchPos.z + ((Vector2)pos - (Vector2)launchPos).magnitude / dist * (targetPos.z - launchPos.z);
            }
            
            // test for collisions and adjust position accordingly
            float rayDist = (pos - position).magnitude;
            // Casts from the old to the new position on the Default layer, so entities lying
            // between the two positions are found.
            RaycastHit[] hits = Physics.RaycastAll(position, (pos - position) / rayDist, rayDist, 1 << LayerMask.NameToLayer("Default"));
            
            if (hits.Length > 0)
            {
                // Only the first returned hit is examined; a non-entity, a friendly entity or a
                // hit within ignoreCollisionsTime leaves the shot moving.
                GameEntity hitEntity = hits[0].collider.gameObject.GetComponent<GameEntity>();

                // if within range of an entity...
                if (hitEntity != null && !hitEntity.IsFriendly(parent) && Time.fixedTime - launchTime >= ignoreCollisionsTime)
                {
                    // Snapped to the hit point so the impact effects appear at contact.
                    pos = hits[0].point;
                    myTransform.position = pos;
                    OnImpact(hitEntity);
                    return;
                }
            }
            
            // LINEAR GRAVITY: give it fake arc...
            if (fakeGravity)
            {
                float totalD = Mathf.Abs(targetPos.x - launchPos.x);
                // d is the share of horizontal distance still to go: 1 at launch, 0 at target, and
                // 0 when launch and target x coincide.
                float d = Mathf.Approximately(totalD, 0f) ? 0f : Mathf.Abs(targetPos.x - pos.x) / totalD;
                
                pos.y -= additionalHeight;
                // E.g. span 2 (capped to 1), multiplier 0.25 and d 0.5 give 0.25; a span of 0.4
                // peaks at 0.1.
                additionalHeight = fakeGravityArcMultiplier * Mathf.Min(totalD, 1f) * Mathf.Sin(Mathf.PI * d);
                pos.y += additionalHeight;
            }

            myTransform.position = pos;
        }

        if (!hasImpacted)
        {
            // Catches boundary, wall, target and overshoot endings for each mode that reaches this
            // point.
            ProcessCollision();
        }
    }

    /// <summary>
    /// Host only; aims at the middle of the target's height from the spawned position and keeps the
    /// target entity, which ProcessCollision uses for its proximity check.
    /// </summary>
    public void FireProjectile(GameEntity entity, GameEntity targetEntity, Weapon wep, float dmg = 0f)
    {
        if (NetworkManager.instance.isClient) return;

        parent = entity;
        target = targetEntity;
        targetPos = targetEntity.transform.position + new Vector3(0f, targetEntity.entityHeight / 2f, 0f);
        launchPos = myTransform.position;
        weapon = wep;
        launchTime = Time.fixedTime;
        isMissile = false;
        damage = dmg;
        // Gives the first flight-path step a reference point.
        previousPos = launchPos;

        unitVector = (Vector2)(targetPos - launchPos);
        unitVector.Normalize();

        // The launch room drives the roof cap and the later bounds checks.
        room = MonoSingleton<IMap>.instance.GetRoom(launchPos);

        // Lowers the multiplier so the arc's peak stays 0.1 below the roof, or below the doorway
        // top when the target is in another room. Sin(PI*0.5) is 1, so the peak equals multiplier
        // * min(xDist, 1). The cap is skipped when the launch point has no room.
        if (fakeGravity && FixFakeGravityArcs && room != null)
        {
            // SET ARC MAX HEIGHT to scale (if needed)
            additionalHeight = 0f;
            // Reset so a lowered value from an earlier shot does not carry over.
            fakeGravityArcMultiplier = 0.25f;
            float xDist = Mathf.Abs(targetPos.x - launchPos.x);
            float maxArcHeight = fakeGravityArcMultiplier * Mathf.Min(xDist, 1f) * Mathf.Sin(Mathf.PI * 0.5f);
            float minDistFromRoof = 0.1f;
            // Roof is the room's top edge less wall thickness.
            float roof = (room.boundaries.y + room.boundaries.height) - room.thicknessOfWalls;
            float highestFloor = Mathf.Max(launchPos.y, targetPos.y);
            // Clearance left above the higher of launch and target, e.g. roof 2 and highest 1.5
            // give 0.4.
            float limitHeight = roof - highestFloor - minDistFromRoof;

            // Toward another room the top of the connecting doorway replaces the roof, unless the
            // door is missing or virtual; the door is looked up from the shooter's current room,
            // not the launch room.
            if (parent.currentRoom != target.currentRoom)
            {
                Door d = parent.currentRoom.GetDoorLeadingTo(target.currentRoom);
                if (d != null && !d.isVirtual)
                {
                    float doorHeight = d.ActualDoorwayRect.center.y + (d.ActualDoorwayRect.size.y / 2f);
                    limitHeight = doorHeight - highestFloor - minDistFromRoof;
                }
            }

            if (maxArcHeight > limitHeight)
            {
                maxArcHeight = limitHeight;
                // E.g. span 0.8 gives a natural peak of 0.2; a limit of 0.15 lowers the multiplier
                // to 0.1875, whose peak 0.1875 × 0.8 is 0.15.
                fakeGravityArcMultiplier = maxArcHeight / (Mathf.Min(xDist, 1f) * Mathf.Sin(Mathf.PI * 0.5f));
            }
        }

        float angle = Mathf.Atan2(unitVector.y, unitVector.x) * 180 / Mathf.PI;
        // Sprite faces the travel direction, e.g. unitVector (0,1) gives 90.
        myTransform.rotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// Host-only variant for a point: the target is raised 0.05, the target room comes from the
    /// point itself, and no target entity is kept, so ProcessCollision measures to targetPos. It
    /// also shows the target marker.
    /// </summary>
    public void FireProjectile(GameEntity entity, Vector3 targetPosition, Weapon wep, float dmg = 0f)
    {
        if (NetworkManager.instance.isClient) return;

        parent = entity;
        targetPos = targetPosition + new Vector3(0f, 0.05f, 0f);
        launchPos = myTransform.position;
        weapon = wep;
        launchTime = Time.fixedTime;
        isMissile = false;
        damage = dmg;
        previousPos = launchPos;

        unitVector = (Vector2)(targetPos - launchPos);
        unitVector.Normalize();

        room = MonoSingleton<IMap>.instance.GetRoom(launchPos);
        Room tr = MonoSingleton<IMap>.instance.GetRoom(targetPos);

        // Both rooms are needed because the door lookup uses the target room.
        if (fakeGravity && FixFakeGravityArcs && room != null && tr != null)
        {
            // SET ARC MAX HEIGHT to scale (if needed)
            additionalHeight = 0f;
            fakeGravityArcMultiplier = 0.25f;
            float xDist = Mathf.Abs(targetPos.x - launchPos.x);
            float maxArcHeight = fakeGravityArcMultiplier * Mathf.Min(xDist, 1f) * Mathf.Sin(Mathf.PI * 0.5f);
            float minDistFromRoof = 0.1f;
            float roof = (room.boundaries.y + room.boundaries.height) - room.thicknessOfWalls;
            float highestFloor = Mathf.Max(launchPos.y, targetPos.y);
            float limitHeight = roof - highestFloor - minDistFromRoof;

            if (parent.currentRoom != tr)
            {
                Door d = parent.currentRoom.GetDoorLeadingTo(tr);
                if (d != null && !d.isVirtual)
                {
                    float doorHeight = d.ActualDoorwayRect.center.y + (d.ActualDoorwayRect.size.y / 2f);
                    limitHeight = doorHeight - highestFloor - minDistFromRoof;
                }
            }

            if (maxArcHeight > limitHeight)
            {
                maxArcHeight = limitHeight;
                fakeGravityArcMultiplier = maxArcHeight / (Mathf.Min(xDist, 1f) * Mathf.Sin(Mathf.PI * 0.5f));
            }
        }

        // very basic ROTATION of the projectile sprite
        if (!useFlightPath)
        {
            float angle = Mathf.Atan2(unitVector.y, unitVector.x) * 180 / Mathf.PI;
            myTransform.rotation = Quaternion.Euler(0, 0, angle);
        }
        else
        {
            // Flight-path shots start pointing up; FixedUpdate does not turn them until 5% of the
            // flight has passed.
            myTransform.rotation = Quaternion.Euler(0, 0, 90);
        }

        InstantiateTarketMarker(targetPos);
    }

    /// <summary>
    /// Host only; launches from the current position or from the shooter's mid-height and moves
    /// there. No weapon is set here, so OnImpact uses dmg unless the spawner already attached a
    /// weapon; with no target entity, proximity is measured to position.
    /// </summary>
    public void FireMissile(GameEntity entity, Vector3 position, float dmg, bool startFromSpawnPos = false)
    {
        if (NetworkManager.instance.isClient) return;

        parent = entity;
        targetPos = position;
        launchPos = startFromSpawnPos ? myTransform.position : entity.transform.position + new Vector3(0f, entity.entityHeight / 2f, 0f);
        launchTime = Time.fixedTime;
        damage = dmg;

        isMissile = true;
        previousPos = launchPos;

        unitVector = (Vector2)(targetPos - launchPos);
        unitVector.Normalize();

        // position ourselves at parent, them move up a bit
        myTransform.position = launchPos;

        room = MonoSingleton<IMap>.instance.GetRoom(launchPos);
    }

    /// <summary>
    /// Host only; marks the projectile as a bomb. FixedUpdate's straight branch skips bombs, and
    /// ProcessCollision ends them at the floor once ignoreCollisionsTime has passed.
    /// </summary>
    public void DropBomb(GameEntity entity, float dmg)
    {
        if (NetworkManager.instance.isClient) return;
        
        launchPos = myTransform.position;
        launchTime = Time.fixedTime;

        room = MonoSingleton<IMap>.instance.GetRoom(launchPos);

        parent = entity;
        damage = dmg;
        isBomb = true;
    }

    private void InstantiateParticles()
    {
    }
    
    /// <summary>
    /// Creates the marker once per shot; OnImpact destroys it. On the host the marker position is
    /// also sent to clients.
    /// </summary>
    public void InstantiateTarketMarker(Vector3 position)
    {
        if (targetMarkerPrefab != null && targetMarker == null)
        {
            targetMarker = Instantiate(targetMarkerPrefab, position, Quaternion.identity) as GameObject;

            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.WorldSync.ProjectileTargetMarker(this, position);
            }
        }
    }

    // time from which we launched, to simulate projectile acceleration
    private float CalculateProjectileSpeed()
    {
        float t = Time.fixedTime - launchTime;
        float v = finalSpeed - startSpeed;
        float sharpness = 1.5f;
        float scale = 2.1f * t;
        // Double exponential in t squared (scale is 2.1 t): the share is about 0.22 at launch,
        // 0.83 after 1 s and near 1 after 2 s. E.g. start 1 and final 3 give 1.45, 2.66 and about
        // 3.
        float speedPercent = Mathf.Exp(-sharpness * Mathf.Exp(-scale * t));

        return startSpeed + v * speedPercent;
    }

    /// <summary>
    /// Order matters: a missing room or leaving the vertical range ends the shot first; bombs then
    /// test the floor, while other shots test walls and doors, closeness to the target and
    /// overshoot; last, the room is updated if the shot has left it.
    /// </summary>
    private void ProcessCollision()
    {
        Vector3 position = myTransform.position;

        if (room == null)
        {
            // WHY is room null?
            OnImpact(null);
            return;
        }

        // floor/ceiling checks
        if (position.y < room.floorBoundaries.y + 0.1f ||
            position.y > room.boundaries.y + room.boundaries.height)
        {
            // Below the floor band plus 0.1 or above the room's top edge ends the shot.
            OnImpact(null);
            return;
        }

        // BOMBS impact when below the floor height
        if (isBomb)
        {
            // A bomb ends once below the local floor height plus the floor band height, after
            // ignoreCollisionsTime.
            if (position.y < room.FloorHeight(position.x, position.y) + room.floorBoundaries.height && Time.fixedTime - launchTime >= ignoreCollisionsTime)
            {
                OnImpact(null);
                return;
            }
        }
        else
        {
            // other projectile/missile types ONLY
            
            // left/right wall collision check
            if (room.type != RoomType.outside)
            {
                // Rooms of type outside skip this check; elsewhere crossing the left edge, or the
                // right edge less wall thickness, ends the shot unless a door lets it through.
                if (position.x < room.boundaries.x || position.x > room.boundaries.x + room.boundaries.width - room.thicknessOfWalls) 
                {
                    // SPECIAL CASE: pass thru door?
                    bool passThruDoor = false;
                    float doorHeight = room.GetDoorHeight();

                    foreach (Door d in room.doors)
                    {
                        if (Mathf.Abs(d.position.x - position.x) < 0.5f)
                        {
                            // A door counts when within 0.5 horizontally and between the door's y
                            // and that y plus door height plus 0.120366.
                            if (position.y > d.position.y && position.y < d.position.y + 0.120366f + doorHeight)
                            {
                                if (d.open || d.isVirtual)
                                {
                                    passThruDoor = true;
                                }
                                // The first door in range decides; a closed one ends the search
                                // with no passage.
                                break;
                            }
                        }
                    }

                    if (!passThruDoor)
                    {
                        OnImpact(null);
                        return;
                    }
                }
            }

            // MISSILE"2" IMPACT:
            // - when close enough vertically to target
            // - when furthest away previously
            Vector3 targetDist = (target != null) ? target.transform.position : targetPos;
            // Uses the target entity's own position when there is one, not the mid-height aim
            // point.
            float distFromTargetPos = Vector2.Distance(targetDist, myTransform.position);

            // Within 0.1 in xy the shot hits the target entity, or nothing for point shots.
            if (distFromTargetPos < 0.1f)
            {
                OnImpact(target);
                return;
            }
            else if ((isMissile && !useFlightPath) || fakeGravity)   // target passing/arc past
            {
                // Overshoot: gaps 0.3, 0.2, then 0.25 end the shot on the 0.25 step because the
                // gap grew.
                float distToTarget = Mathf.Abs(targetPos.x - position.x);

                if (distToTarget > distanceToTarget)
                {
                    OnImpact(null);
                    return;
                }
                else
                {
                    distanceToTarget = distToTarget;
                }
            }
        }
        
        if (!room.IsInRoom(position))
        {
            // A null lookup ends the shot on a later step.
            room = MonoSingleton<IMap>.instance.GetRoom(position);
        }
    }

    // World entity collision
    void OnCollisionEnter(Collision collision)
    {
        // Host only; contacts in the first 0.2 s after spawn are ignored, then a non-trigger
        // contact ends the shot with no entity.
        if (NetworkManager.instance.isClient) return;

        // don't bother checking if too soon after initial creation
        if (Time.fixedTime - creationTime < 0.2f) return;

        // HOST checks collision with inanimate objects
        foreach (ContactPoint contact in collision.contacts)
        {
            if (!contact.otherCollider.isTrigger)
            {
                OnImpact(null);
                return;
            }
        }
    }

    /// <summary>
    /// Runs once per shot: plays effects, stops the loop sound, rolls damage, may apply a strike,
    /// explodes and runs techs when set to, raises OnExplode, then unregisters from the network and
    /// removes the object or keeps it for destructionTimeAfterImpact.
    /// </summary>
    private void OnImpact(GameEntity entity)
    {
        if (hasImpacted) return;
        
        impactTime = Time.fixedTime;

        if (impactEffect != null)
        {
            Instantiate(impactEffect, transform.position, Quaternion.identity);
        }

        if (impactSound != CombatSound.none)
        {
            AudioHandler.instance.PlaySoundFromPosition(myTransform.position, impactSound);
        }

        if (soundLoopInstance != null)
        {
            AudioHandler.instance.StopAttachedSound(soundLoopInstance);
            soundLoopInstance = null;
        }

        // With a weapon, damage is drawn between the shooter's min and max for that weapon's
        // stats, so parent must be set; without one the stored damage is used.
        float dmg = weapon != null ? Random.Range(parent.actualStatics.TotalMinDmg(weapon.actualStats), parent.actualStatics.TotalMaxDmg(weapon.actualStats)) : damage;

        // STRIKE?
        if (NetworkManager.instance.isClient == false && weapon != null && parent != null && parent.target != null && parent.stats.characterClass == CharacterClass.marine)
        {
            float skillBonus = parent.techs.marine_II.achieved ? 1.25f : 1f;
            // Fire rate 2 gives 0.5 + 0.5 × 0.5 = 0.75, or 0.9375 with the tech; a rate of 1 gives
            // 1.
            float chance = skillBonus * (0.5f + (0.5f * Mathf.Clamp01(1f / parent.actualStatics.TotalFireRate(weapon.actualStats))));
            if (Utils.FlipCoin(chance))
            {
                // Applied to the shooter's current target, which need not be the entity hit.
                GameEntity GE = parent.target as GameEntity;
                GE.actualStatics.AddNewStatusEffect(new SE_StrikeCombination(GE, parent), false);
            }
        }

        // EXPLOSION_TYPE explosion
        if (explodeOnImpact)
        {
            // Explosion damage is the rolled dmg; isChildExplosive is passed on.
            MonoSingleton<ExplosionHandler>.instance.CreateExplosion(parent, myTransform.position, ExplosionDamageSpot.center, explosion, dmg, explosionRange, DamageType.physical, explosionKnockback, explosion == ExplosionType.none ? 0f : screenShakeFactor, false, false, isChildExplosive);

            if (entity != null)
            {
                // Mirrors the hit entity's horizontal velocity when it points toward the shooter,
                // so it moves away; e.g. an entity left of the shooter moving +x is turned to -x.
                if (!entity.GetComponent<Rigidbody>().isKinematic && !entity.ignoreKnockbacks)
                {
                    if (entity.transform.position.x < parent.transform.position.x)
                    {
                        if (entity.GetComponent<Rigidbody>().velocity.x > 0f)
                        {
                            entity.SetVelocity(new Vector3(-entity.GetComponent<Rigidbody>().velocity.x, entity.GetComponent<Rigidbody>().velocity.y, entity.GetComponent<Rigidbody>().velocity.z));
                        }
                    }
                    else if (entity.transform.position.x > parent.transform.position.x)
                    {
                        if (entity.GetComponent<Rigidbody>().velocity.x < 0f)
                        {
                            entity.SetVelocity(new Vector3(-entity.GetComponent<Rigidbody>().velocity.x, entity.GetComponent<Rigidbody>().velocity.y, entity.GetComponent<Rigidbody>().velocity.z));
                        }
                    }
                }
            }

            // TECHS
            if (parent != null && !parent.isNPC && !isChildExplosive && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                // miniatexplomat
                if (parent.techs.miniatexplomat.achieved)
                {
                    // Three mini grenades with a quarter of the damage each land 0.25 to 0.75 left
                    // or right at random; marking them stops their own impacts from spawning more.
                    int childCount = 3;
                    for (int i = 0; i < childCount; i++)
                    {
                        Projectile p = Spawn(parent, ProjectileModel.miniGrenade, myTransform.position, false);
                        float childDamage = 0.25f * dmg;
                        Vector3 sp = myTransform.position;
                        sp.x += (Utils.FlipCoin(0.5f) ? -1f : 1f) * Random.Range(0.25f, 0.75f);

                        if (p != null)
                        {
                            p.FireProjectile(parent, sp, null, childDamage);
                            p.MarkAsChildExplosive();
                        }
                    }
                }

                // hyperexptherm
                if (parent.techs.hyperexpTherm.achieved)
                {
                    if (!isChildExplosive)
                    {
                        Vector3 posi = myTransform.position;
                        // Sampled slightly below the impact point.
                        posi.y -= 0.075f;
                        Room r = MonoSingleton<IMap>.instance.GetRoom(posi);
                        if (r != null)
                        {
                            float floor, ceiling;
                            r.FloorBoundaries(posi.x, posi.y, false, out floor, out ceiling);

                            // floor check
                            if (posi.y < ceiling + 0.2f)
                            {
                                posi.y = Mathf.Clamp(posi.y, floor + 0.025f, ceiling - 0.1f);
                                posi.z = r.decalZ;
                                Trap.Create("trap_toxicglue", parent.stats.level, ItemQuality.common, posi, parent, false);
                            }
                        }
                    }
                }
            }
        }

        if (OnExplode != null)
        {
            OnExplode(this);
        }

        // From here later OnImpact calls return at once and FixedUpdate only waits to remove the
        // object.
        hasImpacted = true;

        if (targetMarker != null)
        {
            Destroy(targetMarker);
        }

        // Unregisters from the network, and on the host tells clients, while the GameObject itself
        // may live on for destructionTimeAfterImpact.
        DestroyObject();

        if (trail != null)
        {
            // Stops the trail where the shot ended.
            trail.enabled = false;
        }

        // destroy immediately, EXCEPT IF
        if (destructionTimeAfterImpact <= 0f)
        {
            // Otherwise FixedUpdate removes the object once destructionTimeAfterImpact has passed.
            if (GameEntity.PoolBullets)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void KillMe()
    {
        // Ends the shot through the normal impact path with no entity hit.
        OnImpact(null);
    }

    public void MarkAsChildExplosive()
    {
        isChildExplosive = true;
    }
    
    #region NETWORK

    /// <summary>
    /// Registers under objectID (255 by default); the host then announces the shot to clients by
    /// weapon when one is set, else by model, so the spawn methods must set those first.
    /// </summary>
    public override void CreateObject(byte objectID = 255)
    {
        NetObjectManager<Projectile>.instance.Add(this, objectID);

        if (NetworkManager.instance.isHost)
        {
            if (weapon != null)
                HostSend.WorldSync.CreateWeaponProjectile(parent, myTransform.position, weapon, networkID);
            else
                HostSend.WorldSync.CreateProjectile(parent, myTransform.position, model, networkID);
        }
    }

    /// <summary>
    /// OnImpact calls this; the host tells clients before the local registry entry is removed.
    /// </summary>
    public override void DestroyObject()
    {
        if (NetworkManager.instance.isHost)
            HostSend.WorldSync.DestroyProjectile(this);

        NetObjectManager<Projectile>.instance.Remove(this);
    }

    public override void Serialize(NetPacket p)
    {
        // just do position on FixedUpdate
        // HOST --> (UDP) --> ALL
        p.Write((Vector2)myTransform.position);
    }

    public override void Deserialize(NetPacket p)
    {
        base.Deserialize(p);

        // INTERPOLATED SYNC
        Vector2 newSyncPos = p.ReadVector2();

        // Interpolation restarts from where the projectile is now, keeping its z.
        previousSyncPosition = myTransform.position;
        syncPosition = newSyncPos;
        syncPosition.z = previousSyncPosition.z;
    }

    // simple linear interpolation...
    private void ProcessInterpolation()
    {
        // Nothing moves until the first sync arrives.
        if (!hasReceivedSyncData) return;

        float t = interpolationFactor;
        Vector3 p = Vector3.Lerp(previousSyncPosition, syncPosition, t);
        myTransform.position = p;

        Vector3 v = previousSyncPosition - p;
        v.Normalize();
        // Same backward-vector angle as the flight path: moving right gives angle 0.
        float angle = (Mathf.Atan2(v.y, v.x) * 180 / Mathf.PI) - 180f;
        myTransform.rotation = Quaternion.Euler(0, 0, angle);
    }
    #endregion

    #region STATIC FUNCTIONS
    public static Projectile SpawnWeaponProjectile(GameEntity entity, Weapon weapon, Vector3 position, bool isSynced = false)
    {
        // Clients spawn only with isSynced set, and such spawns skip CreateObject.
        if (NetworkManager.instance.isClient && !isSynced) return null;
    
        // The prefab comes from the weapon's settings when present, else from the weapon itself.
        GameObject e = (weapon.GetSettings() != null) ? weapon.GetSettings().bulletPrefab : weapon.bulletPrefab;
        if (e == null)
        {
            Debug.LogError("Could not spawn weapon projectile for entity " + entity + ", no prefab found");
            return null;
        }

        GameObject go = null;
        if (GameEntity.PoolBullets)
        {
            // Pooled objects are repositioned and have their rotation reset before activation.
            go = MonoSingleton<PoolManager>.instance.GetPooledObject(e, true);
            go.transform.position = position;
            go.transform.rotation = Quaternion.identity;
            go.SetActive(true);
        }
        else
        {
            go = Instantiate(e, position, Quaternion.identity) as GameObject;
        }

        Projectile p = go.GetComponent<Projectile>();

        if (p == null)
        {
            Debug.LogError("Could not spawn weapon projectile for entity " + entity);
            return null;
        }

        // The speed tech is checked only for a non-null, non-NPC shooter.
        if (entity != null && !entity.isNPC)
        {
            if (entity.techs.revoluProjProp.achieved)
            {
                // Tech speeds up straight shots by 20% and cuts flight-path time by 20%. The pool
                // restores these fields from the prefab on reuse, so the boost applies once per shot.
                p.startSpeed = 1.2f * p.startSpeed;
                p.finalSpeed = 1.2f * p.finalSpeed;
                p.flightTime = 0.8f * p.flightTime;
            }
        }

        // Cached before anything reads it; the Fire methods depend on it.
        p.myTransform = p.transform;
        p.weapon = weapon;
        p.parent = entity;

        // Must follow setting weapon and parent, since CreateObject sends them.
        if (!isSynced) p.CreateObject();

        p.InstantiateParticles();

        if (p.loopSound != CombatSound.none)
        {
            p.soundLoopInstance = AudioHandler.instance.AttachSoundToGameObject(p.loopSound, p.gameObject);
        }

        // Start of OnCollisionEnter's 0.2 s grace period.
        p.creationTime = Time.fixedTime;

        return p;
    }

    /// <summary>
    /// Same as SpawnWeaponProjectile but picks the prefab by model and applies no speed tech; model
    /// is stored for CreateObject's message.
    /// </summary>
    public static Projectile Spawn(GameEntity entity, ProjectileModel model, Vector3 position, bool isSynced = false)
    {
        if (NetworkManager.instance.isClient && !isSynced) return null;

        // The model's integer value indexes the array, so it needs a slot for that value; an empty
        // slot logs and returns null.
        GameObject e = MonoSingleton<ProjectileContainer>.instance.projectilePrefabs[(int)model];
        if (e == null)
        {
            Debug.LogError("Could not spawn projectile for entity " + entity + ", no prefab found (" + model + ")");
            return null;
        }

        GameObject go = null;
        if (GameEntity.PoolBullets)
        {
            go = MonoSingleton<PoolManager>.instance.GetPooledObject(e, true);
            go.transform.position = position;
            go.transform.rotation = Quaternion.identity;
            go.SetActive(true);
        }
        else
        {
            go = Instantiate(e, position, Quaternion.identity) as GameObject;
        }

        Projectile p = go.GetComponent<Projectile>();

        if (p == null)
        {
            Debug.LogError("Could not spawn projectile for entity " + entity);
            return null;
        }

        p.myTransform = p.transform;
        p.model = model;
        p.parent = entity;

        if (!isSynced) p.CreateObject();

        p.InstantiateParticles();

        if (p.loopSound != CombatSound.none)
        {
            p.soundLoopInstance = AudioHandler.instance.AttachSoundToGameObject(p.loopSound, p.gameObject);
        }

        p.creationTime = Time.fixedTime;

        return p;
    }
    #endregion
}
