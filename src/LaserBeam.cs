using FMOD.Studio;
using System.Collections.Generic;
using UnityEngine;

public class LaserBeam : MonoBehaviour
{
    // PUBLIC VARS
    public LineRenderer line;
    public GameObject hitEffect;
    public CombatSound soundLoop = CombatSound.screamerLoop;

    public enum State
    {
        firing,
        retract,
        moving,
        stationary
    }

    public State state { get { return beamState; } }

    // PRIVATE VARS
    private State beamState;
    private Transform parent;
    private GameEntity entity;
    private List<Room> beamRooms;
    private Vector3 beamEnd;
    private Vector3 beamSource;
    private Vector3 beamTarget;
    private float beamMovementTime;
    private float currentTime;
    private Vector3 shakeOffset;
    private bool isShaking;
    private float ticksPerSecond;
    private float damagePerTick;
    private DamageType damageType;
    private float nextTick;
    private EventInstance soundLoopInstance;

    private void Start()
    {
        // ticksPerSecond is set in Create before Start runs; a rate of 0 would put the first tick
        // at infinity and the beam would never damage.
        nextTick = Time.time + (1 / ticksPerSecond);
        soundLoopInstance = AudioHandler.instance.ScreamerStartSound(this.transform, soundLoop);
    }

    private void OnDestroy()
    {
        // Clean up the event instance
        if (soundLoopInstance != null)
        {
            // Fades the looping sound out and releases it, so the instance does not outlive the
            // beam.
            soundLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            soundLoopInstance.release();
        }
    }

    void Update()
    {
        if (MonoSingletonMultiScene<GameManager>.instance.paused)
            return;

        // Check that parent is alive, otherwise retract
        if (entity.dead && this.state != State.retract)
            Retract(10f);

        // Process movement depending on the current state
        switch (beamState)
        {
            // While firing, the source follows the emitter, and hitting a room edge stops
            // extension. While retracting, the target follows the emitter instead.
            case State.firing:
                beamSource = parent.position;
                ProcessMovement(true);
                break;
            case State.retract:
                beamTarget = parent.position;
                ProcessMovement(true);
                break;
            // A sweep slides along the room edge when clamped rather than stopping.
            case State.moving:
                ProcessMovement(false);
                break;
            case State.stationary:
                // Don't need to move or retract the beam
                break;
        }

        // Adjust the actual visible beam gameobject
        ApplyBeamPosition();

        // Only process damage on the host or solo
        if( !NetworkManager.instance.isClient )
            ProcessDamage();
    }

    /// <summary>
    /// The previous frame's shake is undone before the new one is added, so jitter never builds up
    /// on beamEnd. Each of x and y moves by at most 0.015.
    /// </summary>
    void ApplyBeamPosition()
    {
        // Remove shake effect before calculating anything
        if (isShaking)
            beamEnd -= shakeOffset;

        // Calculate the random shake offset
        shakeOffset.x = 0.015f * Mathf.Cos(Random.Range(0f, 20f));
        shakeOffset.y = 0.015f * Mathf.Sin(Random.Range(0f, 20f));

        // Apply shake effect after
        beamEnd += shakeOffset;
        isShaking = true;

        // The start point is always the live emitter position, not beamSource.
        line.SetPosition(0, parent.position);
        line.SetPosition(1, beamEnd);

        if (hitEffect != null)
        {
            hitEffect.transform.position = beamEnd;
        }
    }

    // Processes damage for all entities in the relevant rooms of the beam.
    void ProcessDamage()
    {
        // Abort damage unless we are ready to do another tick
        float currentTime = Time.time;
        // This currentTime is a local copy of Time.time, separate from the movement timer field of
        // the same name.
        if (currentTime < nextTick)
            return;

        foreach (Room room in beamRooms)
        {
            foreach (Entity target in room.entities)
            {
                // Check entities other than ourselves
                if (target.dead || target.disabled || target.incapacitated || entity.IsFriendly(target))
                    continue;

                if (BeamIntersectsEntity(target))
                {
                    target.OnDamage(entity, null, damagePerTick, damageType);
                }
            }
        }

        // The next tick is timed from when this tick ran, so long frames delay ticks rather than
        // stacking them.
        nextTick = currentTime + (1 / ticksPerSecond);
    }

    // Check if the beam intersects with the target entity's head (so you can aim to headshot)
    bool BeamIntersectsEntity(Entity e)
    {
        float headHeight = e.entityHeight / 2f;
        Vector2 targetWorldPosition = e.transform.position;
        targetWorldPosition.y += headHeight;

        // The target is hit if the beam passes within half the entity's height of the point at
        // mid-height.
        return (Utils.DistToSegmentSquared(targetWorldPosition, parent.position, beamEnd) < (headHeight * headHeight));
    }

    // Handles the movement / destruction of the beam
    void ProcessMovement(bool stopOnHit)
    {
        // Destroy beam if move time is exceeded
        if (currentTime >= beamMovementTime)
        {
            // At the end of its travel time the beam stops moving, or is destroyed if it was
            // retracting.
            FinishMovement();
            return;
        }

        // Calculate new beam end position
        var t = Mathf.Clamp01(currentTime / beamMovementTime);
        beamEnd = Vector3.Lerp(beamSource, beamTarget, t);

        // If the end of the beam is no longer in valid rooms, truncate the beam
        if (ClampBeamToRooms() && stopOnHit)
            FinishMovement();
        
        // Increment movement counter
        currentTime += Time.deltaTime;
    }

    // Called when beam finishes movement or stopping due to collision
    void FinishMovement()
    {
        // A retract ends by destroying the beam; firing or moving ends by holding still.
        switch (beamState)
        {
            case State.retract:
                Destroy(gameObject);
                break;
            default:
                beamState = State.stationary;
                break;
        }
    }

    // Truncates the beam if it no longer inside a valid room.
    bool ClampBeamToRooms()
    {
        // Do nothing if we are still in a beam room
        foreach (Room room in beamRooms)
        {
            if (room.IsInRoom(this.beamEnd))
                return false;
        }

        // Get our current map room
        Room currentRoom = beamRooms[beamRooms.Count - 1];

        // Lets check if our beam end is inside another room to allow the beam to go through openings / doorways
        Room nextRoom = IMap.instance.GetRoom(this.beamEnd);
        // The beam may cross into a room whose doors open from the last room in beamRooms, but
        // only within a 0.5 strip above the new room's lower boundary. The new room is added once,
        // widening the area the beam damages.
        if (nextRoom != null && currentRoom.DoorsOpenToRoom(nextRoom, 6))
        {
            // Only pass through if the beam end is near the bottom edge of the next room
            if (beamEnd.y >= nextRoom.boundaries.y && beamEnd.y < nextRoom.boundaries.y + 0.5f)
            {
                if (!beamRooms.Contains(nextRoom))
                {
                    beamRooms.Add(nextRoom);
                }

                return false;
            }
        }

        // Clamp new beam position
        float floorTopY, floorBottomY;
        currentRoom.FloorBoundaries(beamEnd.x, beamEnd.y, false, out floorTopY, out floorBottomY);
        beamEnd.x = Mathf.Clamp(this.beamEnd.x, currentRoom.boundaries.x, currentRoom.boundaries.x + currentRoom.boundaries.width);
        // The end point stays inside the room width and no lower than 20% of the way from the
        // floor top to the floor bottom at this x.
        beamEnd.y = Mathf.Clamp(this.beamEnd.y, floorTopY + (0.2f * (floorBottomY - floorTopY)), currentRoom.boundaries.y + currentRoom.boundaries.height);
        return true;
    }

    // Prepare beam to fire at the specified location.
    public void Fire(Vector3 target, float speed)
    {
        beamState = State.firing;
        beamSource = parent.position;
        beamTarget = target;
        beamTarget.z = beamSource.z;
        // Travel time is the 2D length over speed, so a speed of 0 gives infinite time and the
        // beam never reaches its target.
        beamMovementTime = Vector2.Distance(beamSource, beamTarget) / speed;
        currentTime = 0;
        isShaking = false;
    }

    // Prepare beam to retract back to the emitter
    public void Retract(float speed)
    {
        beamState = State.retract;
        beamSource = beamEnd;
        // Only the starting target; Update keeps moving it to the emitter each frame while
        // retracting.
        beamTarget = parent.position;
        beamMovementTime = Vector2.Distance(beamSource, beamTarget) / speed;
        currentTime = 0;
        isShaking = false;
        if (hitEffect != null)
        {
            hitEffect.SetActive(false);
        }
    }

    // Prepare beam to sweep around
    public void MoveToPosition(Vector3 target, float speed)
    {
        beamState = State.moving;
        beamSource = beamEnd;
        beamTarget = target;
        beamTarget.z = parent.position.z;
        beamMovementTime = Vector2.Distance(beamSource, beamTarget) / speed;
        currentTime = 0;
        isShaking = false;
    }

    public static LaserBeam Create(GameEntity entity, Transform parent, float tickDamage, float tickRate = 2f, DamageType dmgType = DamageType.physical)
    {
        var newBeamGO = (GameObject)Instantiate(MonoSingleton<EffectContainer>.instance.laserBeamPrefab);
        LaserBeam beam = newBeamGO.GetComponent<LaserBeam>();
        beam.entity = entity;
        // With no parent given, the beam hangs off the entity itself and sits at its origin.
        beam.parent = parent ?? entity.transform;
        beam.transform.parent = beam.parent;
        beam.transform.localPosition = Vector3.zero;
        beam.ticksPerSecond = tickRate;
        beam.damagePerTick = tickDamage;
        beam.damageType = dmgType;
        beam.beamSource = beam.transform.position;
        beam.beamRooms = new List<Room>();
        // The owner's current room is the first beam room; ClampBeamToRooms always clamps against
        // the most recently added room.
        beam.beamRooms.Add(entity.currentRoom);
        return beam;
    }
}
