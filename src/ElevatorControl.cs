/*
 * Floor call panel for an elevator shaft: Start installs CanBeUsed on the RoomControl and resets
 * the animator State to 0, and SetElevatorShaft subscribes to the platform's start and stop
 * events. Animator State goes to 2 while moving up, 1 while moving down and 0 when stopped. On a
 * non-client, using the panel plays a sound and then either calls the elevator or queues the call.
 */
using UnityEngine;

public class ElevatorControl : MonoBehaviour, IHoverable {
    public RoomControl roomControl;

    private ElevatorShaft elevatorRoom;
    /// <summary>
    /// When set, replaces the control's room in CanBeUsed and the user's current room as the call
    /// target.
    /// </summary>
    private Room overrideControlRoom;

    public Animator buttonAnimator;

    public FMODAsset buttonSound;

    public ElevatorShaft elevator
    {
        get { return elevatorRoom; }
    }

    public HoveredObjectType hoverObjectType
    {
        get { return HoveredObjectType.elevatorButton; }
    }

    public Collider hoverCollider
    {
        get { return ((IHoverable)roomControl).hoverCollider; }
    }

    public int hoverPriority
    {
        get { return 0; }
    }

    public void SetOverrideControlRoom(Room room)
    {
        overrideControlRoom = room;
    }

    void Start()
    {
        roomControl.CanBeUsed = CanBeUsed;
        buttonAnimator.SetInteger("State", 0);
    }

    /// <summary>
    /// Usable while the platform is not halted and it is either away from this floor or already
    /// moving, so an idle platform at this floor disables the panel.
    /// </summary>
    bool CanBeUsed()
    {
        return !elevatorRoom.elevatorPlatform.halted && 
            (!elevatorRoom.IsPlatformAtFloor(overrideControlRoom ?? roomControl.room) || elevatorRoom.IsPlatformMoving());
    }

    public void SetElevatorShaft(ElevatorShaft elevator)
    {
        // A null shaft only logs; elevatorRoom stays unset and no events are subscribed.
        if (elevator == null)
        {
            Debug.LogError("Elevator shaft for elevator control is null");
            return;
        }
        elevatorRoom = elevator;
        SetPlatform(elevator.elevatorPlatform);
    }

    void SetPlatform(Platform elevatorPlatform)
    {
        if (elevatorPlatform == null)
            return;
        var platform = elevatorPlatform;
        platform.OnStartMoving += OnPlatformStartMoving;
        platform.OnStopMoving += OnPlatformStopMoving;
    }

    void OnUseRoomControl(RoomControlEventArgs args)
    {        
        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        if (buttonSound == null)
        {
            AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.elevatorButton);
        }
        else
        {
            AudioHandler.instance.PlaySoundFromGO(gameObject, buttonSound);
        }
        var user = args.entity;
        // Calls the elevator directly when it can start now, otherwise queues the same call for
        // later.
        if (elevatorRoom.CanStartMoving())
        {
            elevatorRoom.CallElevator(user, overrideControlRoom ?? user.currentRoom);
        }
        else
        {
            elevatorRoom.QueueCall(user, overrideControlRoom ?? user.currentRoom);
        }
    }

    void OnPlatformStartMoving(bool up)
    {
        buttonAnimator.SetInteger("State", up ? 2 : 1);
    }

    void OnPlatformStopMoving()
    {
        buttonAnimator.SetInteger("State", 0);
    }

    void OnMouseEnter() {
    }

    void OnMouseExit() {
    }
}
