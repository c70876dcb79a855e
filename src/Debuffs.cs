/*
 * Damage-dealing status effects built on SE_HealthOverTime. Each overrides Process with its own
 * timer instead of calling the base one. Every Process adds frame time to bkb and fires a tick
 * once bkb exceeds 1/ticksPerSecond, then resets bkb to zero; most also end the effect when
 * timeSinceStartup passes duration. Damage is applied only when the NetworkManager is not a
 * client, while some visuals are spawned on every peer. Each class writes its tick amount and
 * duration in Serialize, and its static Deserialize reads the same two floats back in the same
 * order.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class SE_ToxicResidue : SE_HealthOverTime
{
    /// <summary>
    /// Ticks once per second for corrosion damage. The description's total is tick times duration,
    /// e.g. tick 4 over 5 s shows 20, rounded to a whole number by N0.
    /// </summary>
    public SE_ToxicResidue(GameEntity parent, GameEntity caster,
        float tick, float effectDuration)
        : base(parent, caster, tick, effectDuration, 1f, DamageType.corrosion)
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_ToxicResidue";
        effectType = StatusEffectType.toxic_residue;
        statusEffectGroup = new StatusEffectGroupContainer(
            false,
            true,
            false,
            false,
            false,
            false,
            false,
            true,
            false,
            false,
            false,
            false,
            true,
            false, 
            false, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Toxic Residue");
        string damageString = red + (tick * effectDuration).ToString("N0") + white;
        string timeString = blue + effectDuration + white;
        // This 0.5 is written separately from the 0.5 radius in Process, so changing one does not
        // change the other.
        string distanceString = "[0090DA]0.5[FFFFFF]";
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Damages all non-mechanical entities for {0} in {1} s inside {2} unit area."), damageString, timeString, distanceString);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.poisonPrefab;
        effectPrefab = EffectContainer.instance.toxicResidPrefab;
    }

    /// <summary>
    /// Damages enemies around the caster rather than around the effect's holder. Each tick it walks
    /// the caster's room and hits every living NPC in aggro state within 0.5 units of the caster.
    /// It does not call base.Process, so SE_HealthOverTime's heal branch never runs here.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            bkb += Time.deltaTime;
            timeSinceStartup += Time.deltaTime;
            // bkb is reset to zero rather than reduced by the interval, so leftover time is
            // dropped. At 60 frames per second a tick lands on the first frame past 1 s, about
            // every 1.017 s.
            if (bkb > 1.0f / ticksPerSecond)
            {
                bkb = 0.0f;
                foreach (GameEntity entity in caster.currentRoom.entities)
                {
                    if (!entity.dead && entity.isNPC && entity.ai.state == EntityAI.State.aggro)
                    {
                        if (Vector2.Distance(caster.transform.position, entity.transform.position) < 0.5f)
                        {
                            // A drone passes only when it has no owner or an NPC owner, so drones
                            // owned by a player are skipped.
                            if (!entity.IsType(GameEntityType.drone) || ((Drone) entity).owner == null || ((Drone) entity).owner.isNPC)
                            {
                                // Only the host applies the damage; clients still run the timer
                                // and the duration check.
                                if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                                    entity.OnDamage(casterEntity, null, tickAmount, damageType, false);
                            }
                        }
                    }
                }
            }
            // Expiry is checked after the tick, so a tick that falls due on the same frame still
            // lands first.
            if (timeSinceStartup > duration)
            {
                this.toBeRemoved = true;
                return;
            }
        }    
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    /// <summary>
    /// Reads the two floats in the order Serialize wrote them after base.Serialize.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_ToxicResidue(parent, caster, tick, duration);
    }
}

public class SE_RadioactiveArmorPlates : SE_HealthOverTime
{
    /// <summary>
    /// Duration is fixed at 100000 s. This Process never advances timeSinceStartup or sets
    /// toBeRemoved, so the plates keep pulsing for as long as the effect is processed.
    /// </summary>
    public SE_RadioactiveArmorPlates(GameEntity parent, GameEntity caster, float tick)
        : base(parent, caster, tick, 100000f, 1f, DamageType.radiation)
    {
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_RadioactiveArmorPlates";
        effectType = StatusEffectType.RadioactiveArmorPlates;
        statusEffectGroup = new StatusEffectGroupContainer(
            false,
            false,
            true,
            false,
            false,
            false,
            false,
            true,
            false,
            false,
            false,
            false, 
            true, 
            false, 
            false, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Radioactive Armor Plates");
        // 0.33 ticks per second gives an interval of 1/0.33, about 3.03 s, which the description
        // shows as the literal 3.
        ticksPerSecond = 0.33f;
        string distanceString = "[0090DA]0.5[FFFFFF]";
        string damageString = red + tick.ToString("N0") + white;
        string timeString = "[0090DA]3[FFFFFF]";
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Damages all entities inside {0} unit area for {1} every {2} seconds."), distanceString, damageString, timeString);
        AddStatusEffectGroupsToDescription();
    }

    /// <summary>
    /// Each pulse spawns the armor visual on the holder on every peer. It then damages living,
    /// aggro-state NPCs that the holder does not count as friendly and that stand within 0.5 units
    /// of the caster.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            bkb += Time.deltaTime;
            if (bkb > 1.0f / ticksPerSecond)
            {
                EntityEffect.Create(parentEntity, EffectContainer.instance.radioactiveArmorPrefab);
                bkb = 0.0f;
                foreach (GameEntity entity in caster.currentRoom.entities)
                {
                    bool belongToSameTeam = parentEntity.IsFriendly(entity);
                    if (!entity.dead && entity.isNPC && !belongToSameTeam && entity.ai.state == EntityAI.State.aggro)
                    {
                        if (Vector2.Distance(caster.transform.position, entity.transform.position) < 0.5f)
                        {
                            if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                                entity.OnDamage(casterEntity, null, tickAmount, damageType, false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Duration is written; Deserialize reads it past and rebuilds the fixed duration; the two
    /// must stay in step with the packet layout.
    /// </summary>
    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        p.ReadFloat();
        return new SE_RadioactiveArmorPlates(parent, caster, tick);
    }
}

public class SE_ExtendedDissociation : SE_HealthOverTime
{
    /// <summary>
    /// The description total is tick times duration, so tick 3 over 8 s shows 24 corrosive damage.
    /// </summary>
    public SE_ExtendedDissociation(GameEntity parent, GameEntity caster,
        float tick, float effectDuration)
        : base(parent, caster, tick, effectDuration, 1, DamageType.corrosion)
    {
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_ExtendedDissociation";
        effectType = StatusEffectType.extended_dissociation;
        statusEffectGroup = new StatusEffectGroupContainer(
            false,
            true,
            false,
            false,
            false,
            false,
            true,
            false,
            false,
            false,
            false,
            false,
            false,
            false, 
            true, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Extended Dissociation");
        string damageString = red + (tick * effectDuration).ToString("N0") + white;
        string timeString = blue + effectDuration + white;
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Does {0} corrosive damage in {1} s."), damageString, timeString);
        indicatorPrefab = EffectContainer.instance.poisonPrefab;
        AddStatusEffectGroupsToDescription();
    }

    /// <summary>
    /// Damages the holder once per tick while it is alive and plays the tick visual on every peer.
    /// The damage itself is applied only on the host.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            bkb += Time.deltaTime;
            if (bkb > 1.0f / ticksPerSecond)
            {
                bkb = 0f;
                if (!parentEntity.dead)
                {
                    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                    {
                        parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false);
                    }
                    EntityEffect.Create(parentEntity, EffectContainer.instance.extDissocTickPrefab);
                }
            }
            // Expiry is handled only on the host, so on a client this method never sets
            // toBeRemoved. If the caster has the radicDelayedDtonat tech, expiry first creates a
            // corrosive explosion at the holder's position with the feet damage spot. Its size
            // comes from the caster's total corrosion damage for its current weapon stats.
            if (timeSinceStartup > duration && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                if (casterEntity.techs.radicDelayedDtonat.achieved)
                {
                    MonoSingleton<ExplosionHandler>.instance.CreateExplosion(casterEntity, parentEntity.transform.position,
                    ExplosionDamageSpot.feet, ExplosionType.explosionCorrosive,
                    casterEntity.actualStatics.TotalCorrDmg(casterEntity.weapon.actualStats), 1.0f, DamageType.corrosion);
                }

                this.toBeRemoved = true;
                return;
            }
        }
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_ExtendedDissociation(parent, caster, tick, duration);
    }
}

public class SE_Burning : SE_HealthOverTime
{
    /// <summary>
    /// Ticks once per second for fire damage. The description total is tick times duration, e.g.
    /// tick 2 over 5 s shows 10.
    /// </summary>
    public SE_Burning(GameEntity parent, GameEntity caster,
        float tick, float effectDuration)
        : base(parent, caster, tick, effectDuration, 1, DamageType.fire)
    {
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_Burning";
        effectType = StatusEffectType.burning;
        statusEffectGroup = new StatusEffectGroupContainer(
            true, 
            false, 
            false, 
            false, 
            false, 
            false, 
            true, 
            false, 
            false, 
            false, 
            false, 
            false, 
            false, 
            false, 
            true, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Burning");
        string damageString = red + (tick * effectDuration).ToString("N0") + white;
        string timeString = blue + effectDuration + white;
        statusEffectDescription = string.Format("Does {0} fire damage in {1} s.", damageString, timeString);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.burnPrefab;
        effectPrefab = EffectContainer.instance.burningPrefab;
    }

    /// <summary>
    /// Scales the damage by event level before delegating. For example, tick 4 at eventLevel 3
    /// becomes a tick of 12, and the description total also uses the scaled value.
    /// </summary>
    public SE_Burning(GameEntity parent, GameEntity caster, float tick, int eventLevel, float effectDuration) : 
        this(parent, caster, tick * eventLevel, effectDuration)
    {
    }

    /// <summary>
    /// Same timer as the other damage effects: the host applies tick damage while the holder lives.
    /// Every peer removes the effect once timeSinceStartup passes duration.
    /// </summary>
    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            bkb += Time.deltaTime;
            if (bkb > 1f / ticksPerSecond)
            {
                bkb = 0f;
                if (!parentEntity.dead && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false);
                }
            }
            if (timeSinceStartup > duration)
            {
                this.toBeRemoved = true;
                return;
            }
        }
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    /// <summary>
    /// Calls the four-argument constructor, so an event-scaled tick arrives already multiplied and
    /// is not scaled again.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_Burning(parent, caster, tick, duration);
    }
}

public class SE_WeaponBurning : SE_HealthOverTime
{
    /// <summary>
    /// Fire visual attached to the holder's weapon grip; it is created in Activate and released in
    /// Destroy.
    /// </summary>
    private GameObject fireObject;

    public SE_WeaponBurning(GameEntity parent, GameEntity caster,
        float tick, float effectDuration)
        : base(parent, caster, tick, effectDuration, 1, DamageType.fire)
    {
        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_WeaponBurning";
        // Uses the same effectType as SE_Burning.
        effectType = StatusEffectType.burning;
        statusEffectGroup = new StatusEffectGroupContainer(
            true, 
            false, 
            false, 
            false, 
            false, 
            false, 
            true, 
            false, 
            false, 
            false, 
            false, 
            false, 
            false, 
            false, 
            true, 
            false
        );
        statusEffectName = Language.GetTranslationByOriginal("Burning Weapon");
        string damageString = red + (tick * effectDuration).ToString("N0") + white;
        string timeString = blue + effectDuration + white;
        statusEffectDescription = string.Format("Does {0} fire damage in {1} s.", damageString, timeString);
        AddStatusEffectGroupsToDescription();
        indicatorPrefab = EffectContainer.instance.burnPrefab;
    }

    public override void Process()
    {
        if (!toBeRemoved)
        {
            timeSinceStartup += Time.deltaTime;
            bkb += Time.deltaTime;
            if (bkb > 1f / ticksPerSecond)
            {
                bkb = 0f;
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !parentEntity.dead)
                {
                    parentEntity.OnDamage(casterEntity, null, tickAmount, damageType, false);
                }
            }
            if (timeSinceStartup > duration)
            {
                this.toBeRemoved = true;
                return;
            }
        }
    }

    /// <summary>
    /// Attaches the fire only when the holder has both a weapon and a grip point. The fire is
    /// parented to the grip and offset 0.05 along local x, so it follows the weapon.
    /// </summary>
    public override void Activate()
    {
        base.Activate();
        if (parentEntity.weapon != null && parentEntity.weaponGripPoint != null)
        {
            fireObject = Object.Instantiate(EffectContainer.instance.weaponJamFire, Vector3.zero, Quaternion.identity);
            fireObject.transform.parent = parentEntity.weaponGripPoint.transform;
            fireObject.transform.localPosition = new Vector3(0.05f, 0, 0);
        }
    }

    /// <summary>
    /// Stops new particles but keeps the object for one more second so emitted particles can
    /// finish. It then clears the field, so a repeated Destroy does nothing.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        if (fireObject != null)
        {
            ParticleSystem fireParticles = fireObject.GetComponent<ParticleSystem>();
            if (fireParticles != null)
            {
                fireParticles.enableEmission = false;
            }
            Object.Destroy(fireObject, 1f);
            fireObject = null;
        }
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(tickAmount);
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float tick = p.ReadFloat();
        float duration = p.ReadFloat();
        return new SE_WeaponBurning(parent, caster, tick, duration);
    }
}
