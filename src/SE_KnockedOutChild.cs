/*
 * Applies the tranquilizer aura to an entity that is near a knocked-out unit. While active, it
 * sets the unableToUseTools and unableToReload states, and Destroy clears both. Each frame Process
 * checks the child's caster, which must carry the knockedOut effect, and flags the child for
 * removal once the link breaks.
 */
using UnityEngine;

public class SE_KnockedOutChild : AuraEffectChild
{
	/// <summary>
	/// The 0.7f range must match SE_KnockedOut.AuraRange.
	/// </summary>
	public SE_KnockedOutChild(GameEntity parent, GameEntity caster) : base(parent, caster, 0.7f)
	{
        this.effectType = StatusEffectType.knockedOutChild;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_WeaponOverheat";
		this.statusEffectName = Language.GetTranslationByOriginal("Tranquilizer Aura");
		this.statusEffectGroup =  new StatusEffectGroupContainer(
            false, false, false, 
            false, false, false, 
            true, false, false, false,
            false, true, false, false,
            false, false);
		this.statusEffectDescription = Language.GetTranslationByOriginal("Entity is unable to use tools and abilities or reload a weapon near a tranquilized unit.");
	}

	public override void Activate()
	{
		base.Activate();
		this.parentEntity.SetState(Entity.State.unableToUseTools | Entity.State.unableToReload, true);
	}

	public override void Destroy()
	{
		base.Destroy();
		this.parentEntity.SetState(Entity.State.unableToUseTools | Entity.State.unableToReload, false);
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		// Calls ProcessStatusEffectClassRoot rather than base.Process, so the removal checks below
		// decide when the child ends.
		base.ProcessStatusEffectClassRoot();
		// The Vector3 positions convert to Vector2, so any z difference is ignored.
		float distance = Vector2.Distance(this.parentEntity.transform.position, this.caster.transform.position);
		// The child is removed if it is more than 0.7 units away, if its caster is dead or
		// incapacitated, or if its caster no longer has the knockedOut effect.
		if (distance > this.range || this.casterEntity.dead || this.casterEntity.incapacitated || !this.casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.knockedOut))
		{
            this.toBeRemoved = true;
		}
	}
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        return new SE_KnockedOutChild(parent, caster);
    }
}
