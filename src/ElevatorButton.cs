/*
 * Directional elevator button: SetElevatorShaft links it to a shaft, subscribes to its platform's
 * start and stop events, and installs CanBeUsed on the RoomControl. When used on a non-client it
 * starts the platform in this button's direction, and its animator runs while the platform moves
 * that way.
 */
using UnityEngine;

public class ElevatorButton : MonoBehaviour, IHoverable {

    public bool directionIsUp;
    public RoomControl roomControl;

    private ElevatorShaft elevatorRoom;
    private Platform platform;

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

    /// <summary>
    /// Must be called before use; each call adds another pair of platform subscriptions.
    /// </summary>
    public void SetElevatorShaft(ElevatorShaft elevator)
    {
        elevatorRoom = elevator;
        platform = elevator.elevatorPlatform;
        platform.OnStartMoving += OnPlatformStartMoving;
        platform.OnStopMoving += OnPlatformStopMoving;
        roomControl.CanBeUsed = CanBeUsed;
    }

    bool CanBeUsed()
    {        
        return elevatorRoom.CanStartMoving() && elevatorRoom.CanMoveToDirection(directionIsUp);
    }

    /// <summary>
    /// Clients return at once; elsewhere CanStartMoving is checked again before moving, and the
    /// sound plays only when movement starts.
    /// </summary>
    void OnUseRoomControl(RoomControlEventArgs args)
    {
        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            return;

        if (!elevatorRoom.CanStartMoving())
        {
            return;
        }
        var user = args.entity;
        elevatorRoom.StartMoving(user, directionIsUp);
        if (buttonSound == null)
        {
            AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.elevatorButton);
        }
        else
        {
            AudioHandler.instance.PlaySoundFromGO(gameObject, buttonSound);
        }
    }

    void OnPlatformStartMoving(bool up)
    {
        if (up == directionIsUp)
        {
            buttonAnimator.enabled = true;
        }
    }

    /// <summary>
    /// Any stop disables the animator, whichever direction the platform travelled.
    /// </summary>
    void OnPlatformStopMoving()
    {
        if (buttonAnimator.enabled)
        {
            buttonAnimator.enabled = false;
        }
    }

    public bool ControlsSpecialPlatform()
    {
        return !elevatorRoom.fullSizePlatform;
    }

    void OnMouseEnter() {
    }

    void OnMouseExit() {
    }
}
