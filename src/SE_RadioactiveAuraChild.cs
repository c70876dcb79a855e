/*
 * Deals radiation damage once per second to an entity inside a radioactive aura. Up to eight of
 * these effects can stack globally. Damage per tick is fixed at construction from the caster's
 * level. Process calls base.Process, then applies damage on non-client peers whenever Time.time
 * passes the next scheduled tick. Only the range is serialized; the receiver recomputes damage
 * from its own view of the caster's level.
 */
using UnityEngine;

public class SE_RadioactiveAuraChild : AuraEffectChild
{
	public SE_RadioactiveAuraChild(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange)
	{
		this.effectType = StatusEffectType.radioactiveAuraChild;
		this.stackAmount = 8;
		this.effectGlobalStacking = true;
        this.statusEffectIconName = "SEIcon_RadioactiveAura";
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, true, 
            false, false, false, 
            true, false, false, false,
            false, false, true, false,
            true, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Radioactive Aura");
		// For example, a caster at level 0 deals 2 per tick and one at level 10 deals 17.
		this.damagePerTick = 2f + 1.5f * (float)caster.stats.level;
		this.tickPeriod = 1f;
		// The first damage lands more than one second after construction, not on the first frame.
		this.nextTick = Time.time + this.tickPeriod;
		string damageText = red + this.damagePerTick.ToString() + white;
		this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Inside radioactive aura! Taking {0} amount of damage per second."), 
                damageText);
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.radiationDotPrefab;
	}
    private float damagePerTick;
	private float tickPeriod;
	private float nextTick;

	public override void Process()
	{
		base.Process();
		float time = Time.time;
		// This uses absolute game time, so a late frame pushes every later tick back and missed
		// ticks are never made up.
		if (time > this.nextTick)
		{
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				this.parentEntity.OnDamage(this.casterEntity, null, this.damagePerTick, DamageType.radiation, false, true, null);
			}
			// The schedule advances on clients too, even though clients deal no damage.
			this.nextTick = time + this.tickPeriod;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(range);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float range_ = p.ReadFloat();
        return new SE_RadioactiveAuraChild(parent, caster, range_);
    }
}
