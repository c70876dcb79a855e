/*
 * Tranquilizes the parent entity: Activate sets its incapacitated state and Destroy clears it. As
 * an aura, it spreads SE_KnockedOutChild effects across a 0.7 range to hostile entities.
 * AuraEffectCondition decides which entities qualify, requiring the caster's scout_III tech.
 * Process only guards against running after removal and then defers to the aura base. Duration
 * starts at 0 and nothing in this class advances it or sets removal.
 */
using UnityEngine;

public class SE_KnockedOut : AuraEffect<SE_KnockedOutChild>
{
	public SE_KnockedOut(GameEntity parent, GameEntity caster) : base(parent, caster, SE_KnockedOut.AuraRange, new AuraEffect<SE_KnockedOutChild>.AuraChildConstructor<SE_KnockedOutChild>(SE_KnockedOut.ConstructChild))
	{
        this.duration = 0f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.knockedOut;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_TranquilizerDart";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Entity is incapable of doing any actions.");
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            true, false, false, 
            true, false, false, false,
            true, false, false, false,
            false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Tranquilized");
        this.effectCastPrefab = MonoSingleton<EffectContainer>.instance.tranquilizerDartHitPrefab;
        this.effectPrefab = MonoSingleton<EffectContainer>.instance.stunPrefab;
	}
    /// <summary>
    /// Matches the 0.7f range hard-coded in SE_KnockedOutChild's constructor, so both numbers must
    /// change together.
    /// </summary>
    public const float AuraRange = 0.7f;

    /// <summary>
    /// The auraRange and parentEffect arguments are ignored; the child always uses its own fixed
    /// range.
    /// </summary>
    private static SE_KnockedOutChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect){
        return new SE_KnockedOutChild(parent, caster);
    }

    protected override bool AuraEffectCondition(Entity e)
    {
        // If the caster lacks scout_III, no entity qualifies, so the aura spreads nothing.
        if(!this.casterEntity.techs.scout_III.achieved)
            return false;
        GameEntity ge = e as GameEntity;
        // This skips entities that already carry either effect, which keeps one tranquilized unit
        // from affecting another and stops a unit from receiving the aura twice.
        if(ge.actualStatics.HasDebuffOfType(global::StatusEffectType.knockedOut) || ge.actualStatics.HasDebuffOfType(global::StatusEffectType.knockedOutChild))
            return false;
        return !this.casterEntity.IsFriendly(ge);
    }

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
	}

	public override void Activate()
	{
		base.Activate();
		this.parentEntity.SetState(Entity.State.incapacitated, true);
	}

	public override void Destroy()
	{
		base.Destroy();
		this.parentEntity.SetState(Entity.State.incapacitated, false);
	}
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        return new SE_KnockedOut(parent, caster);
    }
}
