/// <summary>
/// Passes a weapon to handlers, with a cancel flag that starts false.
/// </summary>
public class WeaponEventArgs
{
	public Weapon weapon;

	public bool cancel;

	public WeaponEventArgs(Weapon instance)
	{
		weapon = instance;
		cancel = false;
	}
}
