/// <summary>
/// Lists the stats that can be modified, from base attributes through weapon values, resistances,
/// elemental damage, leech and block, damage reductions per source, and drone and turret health.
/// </summary>
public enum ModifiableStats
{
    /// <summary>
    /// none is -1, which leaves strength at 0, so the real stats can index arrays sized by
    /// numTypes.
    /// </summary>
    none = -1,

    strength,
    agility,
    speed,
    intelligence,
    willpower,
    stamina,
    minDmg,
    maxDmg,
    clipSize,
    weight,
    fireRate,
    reloadTime,
    range,
    armor,
    fireResistance,
    corrosionResistance,
    radiationResistance,
    dodge,
    hitRating,
    walkSpeed,
    critRating,
    critDmgMult,
    moral,
    fireDmg,
    corrDmg,
    radDmg,

    healthLeech,
    bulletLeech,
    blockAmount,
    blockChance,

    toolUsageMultiplier,

    abilityCDMultiplier,
    fireDmgMult,
    corrDmgMult,
    radDmgMult,
    fireDmgTransf,
    corrDmgTransf,
    radDmgTransf,
    bulletRicochetChance,
    meleeDmgBonus,
    rangedDmgBonus,
    antiAirBonus,

    carryCapacity,
    damageMult,
    dmgReductionBonus,
    healingBonus,
    droneDmg,
    turretDmgMult,

    toolProcIncrease,
    twoHandedWpnDmgMult,
    antiBioMult,

    /// <summary>
    /// The damage reduction block spans values 51 to 64, with one entry per damage source or weapon
    /// kind.
    /// </summary>
    areaWeaponDmgReduction,
    energyWeaponDmgReduction,
    bulletDmgReduction,
    critDmgReduction,
    explosionDmgReduction,
    hammerDmgReduction,
    swordDmgReduction,
    axeDmgReduction,
    meleeWeaponDmgReduction,
    rangedWeaponDmgReduction,
    radiationDamageDmgReduction,
    fireDamageDmgReduction,
    physicalDamageDmgReduction,
    corrosiveDamageDmgReduction,

    energyRicochetChance,
    replicationChanceMult,
    knockbackReduction,
    auraEffectMult,
    threatMult,
    lastBulletMult,
    resurrectionCostMult,
    lootDropChanceMult,

    antiMetalMult,

    droneHealth,
    turretHealth,
    /// <summary>
    /// health is last among the real stats at 76, so numTypes equals 77.
    /// </summary>
    health,
	numTypes
}
