/*
 * Jams the parent's ranged weapon for a given duration. Activate records the weapon, sets its
 * jammed flag and plays a voice line chosen by the caster's techs. Destroy clears the flag on the
 * recorded weapon. Process tints the weapon dark red about once a second and flags removal after
 * the duration. If the caster has the exoThermEneCont tech, the constructor also adds a
 * weapon-burning effect on non-client peers.
 */
using UnityEngine;

public class SE_WeaponJam : StatusEffect
{
	private Weapon jammedWeapon;

	private float timeSinceLastTick;

	public SE_WeaponJam(GameEntity parent, GameEntity caster, float effectDuration) : base(parent, caster)
	{
		duration = effectDuration;
		timeSinceStartup = 0f;
		effectType = StatusEffectType.weaponJam;
        effectGlobalStacking = false;
        stackAmount = 1;
		statusEffectIconName = "SEIcon_WeaponJam";
		statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, false, 
            true, false, false, false,
            false, true, false, false,
            false, false);
		statusEffectName = Language.GetTranslationByOriginal("Weapon Jam");
        statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Weapon unusable for {0}s."), duration.ToString("N1"));
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
        
        // This runs in the constructor, so the burn is added as soon as the effect is built, even
        // before Activate. For example, with 150 total max health the burn ticks for 0.02 × 150 =
        // 3 for the same duration as the jam.
        if(!MonoSingletonMultiScene<NetworkManager>.instance.isClient && caster.techs.exoThermEneCont.achieved){
            parentEntity.actualStatics.AddNewStatusEffect(new SE_WeaponBurning(parentEntity, casterEntity, 
                        0.02f*parentEntity.actualStatics.TotalMaxHealth(), duration), false);
        }
	}

	public override void Process()
	{
		if (toBeRemoved)
			return;
		
        base.Process();
        timeSinceLastTick += Time.deltaTime;
        // timeSinceLastTick starts at zero by default, so the first tint appears just over a
        // second after the effect starts. Each later tint restarts from zero.
        if(timeSinceLastTick > 1f){
            if(jammedWeapon != null){
                jammedWeapon.ApplyTintOverTime(new Color(0.5f, 0f, 0f), 1f, false, 1f);
            }
            timeSinceLastTick = 0f;
        }


		if (timeSinceStartup > duration) 
		{
			toBeRemoved = true;
			return;
		}
	}
    public override void Activate()
    {
        base.Activate();
        // Melee weapons and a missing weapon are left alone, so jammedWeapon stays null and
        // Process and Destroy skip it.
        if (parentEntity.weapon != null && !parentEntity.weapon.actualStats.baseStats.isMelee)
        {
            jammedWeapon = parentEntity.weapon;
            // The flag and voice line apply only if the weapon is not already jammed. weapRepro
            // takes priority over exoThermEneCont when choosing the line.
            if (!jammedWeapon.jammed)
            {
                jammedWeapon.jammed = true;
                if(casterEntity.techs.weapRepro.achieved){
                    parentEntity.SayLine("weapon_jam_malfunction");
                }else if(casterEntity.techs.exoThermEneCont.achieved){
                    parentEntity.SayLine("weapon_jam_fire");
                }else{
                    parentEntity.SayLine("weapon_jam");
                }
            }
        }
    }
	public override void Destroy()
	{
		// The jammed flag is cleared before base.Destroy runs.
		if (this.jammedWeapon != null)
		{
			this.jammedWeapon.jammed = false;
		}
		base.Destroy();
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(duration);
    }
    /// <summary>
    /// Reads the single float that Serialize wrote after the base data.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float duration_ = p.ReadFloat();
        return new SE_WeaponJam(parent, caster, duration_);
    }
}
