/// <summary>
/// WeaponRestriction is none, or a limit to ranged, one-handed ranged or melee weapons.
/// </summary>
public enum WeaponRestriction
{
    none,
    ranged,
    rangedOneHanded,
    melee,
}
