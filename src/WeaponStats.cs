/*
 * Holds one weapon's base numbers, which can only be changed together through SetStats. A clip
 * size of 0 marks the weapon as melee; Weapon relies on this to skip ammo and reloads.
 */
using UnityEngine;

public class WeaponStats
{
    float weaponDamage, weaponFireRate, weaponAccuracy, weaponRange, weaponReloadTime;
    int clipSize;

    public WeaponStats(float dmg = 1, float rate = 1, float acc = 1, float rng = 1, int clip = 0, float reload = 0)
    {
        SetStats(dmg, rate, acc, rng, clip, reload);
    }

    public float damage { get { return weaponDamage; } }
    public float fireRate { get { return weaponFireRate; } }
    public float accuracy { get { return weaponAccuracy; } }
    public float range { get { return weaponRange; } }
    public float reloadTime { get { return weaponReloadTime; } }
    public int clip { get { return clipSize; } }
    /// <summary>
    /// Defaults give clip 0, so a WeaponStats built without arguments counts as melee.
    /// </summary>
    public bool isMelee { get { return clipSize == 0; } }

    public void  SetStats(float dmg = 1, float rate = 1, float acc = 1, float rng = 1, int clip = 0, float reload = 0)
    {
        weaponDamage = dmg;
        weaponFireRate = rate;
        weaponAccuracy = acc;
        weaponRange = rng;
        weaponReloadTime = reload;

        clipSize = clip;
    }
}
