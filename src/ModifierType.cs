/// <summary>
/// Points at which stat modifiers apply: template, equip, tool and weapon events, death, kill,
/// health change and the equipper being hit.
/// </summary>
public enum ModifierType
{
    template,
	equip,

	toolUse,
	weaponFire,
	weaponReload,
	weaponHit,
    weaponCrit,

    death,
	kill,

    healthChange,
    equipperBeingHit
}
