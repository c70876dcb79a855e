/*
 * Protects a crew member covered by a marine's suppressive fire, and shows a protection indicator.
 * Its caster is the marine, as SE_SuppressiveFire.Process passes it. Each frame Process checks the
 * link to the marine and flags the child for removal once any part fails. The target property
 * exposes the marine's current target. Only the range is serialized.
 */
using UnityEngine;

public class SE_SuppressiveFireChild : AuraEffectChild
{
	public SE_SuppressiveFireChild(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange)
	{
		this.effectType = StatusEffectType.suppressiveFireChild;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_WeaponOverheat";
		this.statusEffectName = Language.GetTranslationByOriginal("Suppressive Fire");
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, false,
            false, true, false, false,
            false, false, false, false,
            false, false);
		this.statusEffectDescription = Language.GetTranslationByOriginal("Crew member is proteced by suppressive fire. All damage received reduced by 50%.");
        this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
	}

    public Entity target {
		// Reads the caster's target at each access, so it always reflects the marine's current
		// target.
		get { return this.casterEntity.target;	}
	} 

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		// Calls ProcessStatusEffectClassRoot rather than base.Process, so the removal conditions
		// below decide when the child ends.
		base.ProcessStatusEffectClassRoot();
		float distance = Vector2.Distance(this.parentEntity.transform.position, this.caster.transform.position);
		// The marine must be within range, alive, not incapacitated, still holding suppressiveFire
		// and still facing this entity. The parent's close-behind allowance of 0.3 does not keep
		// this child alive, because IsInFront must hold here.
		if (distance > this.range || this.casterEntity.dead || this.casterEntity.incapacitated || !this.casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.suppressiveFire) || !this.casterEntity.IsInFront(this.parentEntity))
		{
			this.toBeRemoved = true;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(range);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float range_ = p.ReadFloat();
        return new SE_SuppressiveFireChild(parent, caster, range_);
    }
}
