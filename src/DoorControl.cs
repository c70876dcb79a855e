/*
 * A wall button tied to a door. SetDoor links the button to the door, has the button animate when
 * an automatic door starts moving, gives the RoomControl its usability check, and adds the button
 * to the door's button list. Using the button on a locked door makes the user comment and marks
 * the room behind the door on the minimap; otherwise an automatic door is toggled, with clients
 * asking the host to do it. The button also acts as a hacking target: a locked, closed automatic
 * door that is not blown up can be hacked. Hacking takes five seconds, always succeeds, and
 * unlocks and opens the door.
 */
using UnityEngine;

public class DoorControl : MonoBehaviour, IHackable
{
    public Animator buttonAnimator;

    public RoomControl roomControl;

    public FMODAsset buttonSound;

    private Door myDoor;

    private GameObject hackingEffectObject;

    private GameObject hackingBeamObject;

    public Door door => myDoor;

    public void SetDoor(Door door)
    {
        myDoor = door;
        if (myDoor.automatic != null)
        {
            myDoor.automatic.OnDoorStateChange += OnDoorStateChange;
        }
        roomControl.CanBeUsed = CanBeUsed;
        MapTargetDoor mapDoor = Singleton<MapManager>.instance.map.GetDoor(door.id);
        // The button is animated at setup when the map record is missing, shows the door closed,
        // or shows it blown up.
        if ((mapDoor == null || !mapDoor.open || mapDoor.blownUp) && buttonAnimator != null)
        {
            buttonAnimator.SetTrigger("Door button");
        }
        door.doorButtons.Add(this);
    }

    private void OnDoorStateChange(Door door, bool open, bool movementStarted)
    {
        // The button animates only when the door starts moving, not when the movement ends.
        if (movementStarted && buttonAnimator != null)
        {
            buttonAnimator.SetTrigger("Door button");
        }
    }

    private void OnUseRoomControl(RoomControlEventArgs args)
    {
        Entity entity = args.entity;
        // Presses do nothing while the door is moving.
        if (!myDoor.moving)
        {
            if (myDoor.locked)
            {
                GameEntity gameEntity = entity as GameEntity;
                if (gameEntity != null)
                {
                    gameEntity.SayLine("door_locked");
                    // The marker goes on the room on the far side of the door from the entity's
                    // current room. The host also sends the marker to other players.
                    Room otherRoom = myDoor.GetOtherRoom(gameEntity.currentRoom);
                    CombatMiniMap.instance.CreateMarker(otherRoom.gameObject, Color.white, CombatMiniMapMarker.MarkerType.lockedRoom);
                    if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                    {
                        HostSend.WorldSync.CreateMinimapRoomMarker(CombatMiniMapMarker.MarkerType.lockedRoom, otherRoom, Color.white);
                    }
                }
                return;
            }
            else if (myDoor.automatic != null)
            {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    ClientSend.WorldSync.RequestDoorToggle(myDoor, !myDoor.open);
                }
                else
                {
                    myDoor.ToggleState(!myDoor.open);
                }
            }
            // The press sound plays for unlocked doors whether or not they are automatic; locked
            // doors returned earlier and stay silent.
            if (buttonSound == null)
            {
                AudioHandler.instance.PlaySoundFromGO(base.gameObject, CombatSound.elevatorButton);
            }
            else
            {
                AudioHandler.instance.PlaySoundFromGO(base.gameObject, buttonSound);
            }
        }
    }

    private bool CanBeUsed()
    {
        // The button is unusable in map view, while the door moves, or once an automatic door is
        // blown up.
        return !MonoSingletonMultiScene<GameManager>.instance.mapViewMode && !myDoor.moving && (myDoor.automatic == null || !myDoor.automatic.blownUp);
    }

    private void OnMouseEnter()
    {
    }

    private void OnMouseExit()
    {
    }

    /// <summary>
    /// The hack target sits 0.2 above the control, the same offset OnHackStart uses for its effect.
    /// </summary>
    public Vector3 hackablePosition => roomControl.position + new Vector3(0f, 0.2f, 0f);

    public Room hackableRoom => roomControl.room;

    public HackableType hackableType => HackableType.roomControl;

    public T GetHackedObject<T>() where T : MonoBehaviour
    {
        if (typeof(T) == typeof(RoomControl))
        {
            return roomControl as T;
        }
        return null;
    }

    public bool IsHackable()
    {
        // Only a door that is locked, closed, automatic and not blown up can be hacked; every
        // other case returns false.
        if (myDoor.locked && !myDoor.open && myDoor.automatic != null)
        {
            return !myDoor.automatic.blownUp;
        }
        return false;
    }

    public float GetHackSuccessChance(GameEntity entity)
    {
        return 1f;
    }

    public float GetHackTime(GameEntity entity)
    {
        return 5f;
    }

    public void OnHackStart(GameEntity entity)
    {
        entity.SayLine("door_hacking_attempt");
        // Any effect left from an earlier attempt is cleared first, so only one effect and beam
        // pair exists at a time.
        if (hackingEffectObject != null)
        {
            DisableHackingEffect();
        }
        Vector3 position = roomControl.position;
        position.y += 0.2f;
        hackingEffectObject = Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingPrefab);
        hackingEffectObject.transform.position = position;
        // Only the beam gets z = -1; the particle effect keeps the control's z.
        position.z = -1f;
        hackingBeamObject = Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingBeamPrefab, position, Quaternion.identity);
        BeamAnimator beamAnimator = hackingBeamObject.GetComponent<BeamAnimator>();
        beamAnimator.SetupBeam(entity);
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_hacking, base.gameObject);
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.started);
        }
    }

    public void OnHack(GameEntity entity)
    {
        // Unlocks, then opens.
        myDoor.automatic.SetLocked(locked: false);
        // This relies on the door being automatic, which IsHackable requires before a hack can
        // start.
        myDoor.automatic.OpenDoor();
        if (entity != null)
        {
            entity.SayLine("door_hacking_attempt_succeeded");
        }
        DisableHackingEffect();
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.succeeded);
        }
    }

    public void OnHackFailed(GameEntity entity)
    {
        entity.SayLine("door_hacking_attempt_failed");
        DisableHackingEffect();
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.failed);
        }
    }

    public void OnHackCancelled(GameEntity entity)
    {
        DisableHackingEffect();
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.cancelled);
        }
    }

    private void DisableHackingEffect()
    {
        if (hackingEffectObject != null)
        {
            ParticleSystem[] componentsInChildren = hackingEffectObject.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in componentsInChildren)
            {
                // Particles stop emitting but the object lives one more second, so particles
                // already emitted can finish.
                particleSystem.emissionRate = 0f;
            }
            Object.Destroy(hackingEffectObject, 1f);
            // Both fields are set to null, so repeated calls do nothing.
            hackingEffectObject = null;
        }
        if (hackingBeamObject != null)
        {
            // The beam fades over 0.25 seconds and is destroyed after one second.
            hackingBeamObject.GetComponent<BeamAnimator>().FadeOut(0.25f);
            Object.Destroy(hackingBeamObject, 1f);
            hackingBeamObject = null;
        }
    }
}
