/// <summary>
/// Integer task-type IDs for drone AI tasks, numbered 480 through 493 with 489 skipped; the drone
/// task constructors assign them to taskType.
/// </summary>
public class DroneAITask : AITask
{
	public const int droneHover = 480;

	public const int followTarget = 481;

	public const int followOwner = 482;

	public const int droneAttack = 483;

	public const int droneGuard = 484;

	public const int hoverTo = 485;

	public const int healFriendly = 486;

	public const int dronePatrolShip = 487;

	public const int playerDroneAttack = 488;

	public const int cleanToilet = 490;

	public const int hoverOutOfToilet = 491;

	public const int stayBehindHatch = 492;

	public const int carryEntity = 493;
}
