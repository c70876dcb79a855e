/*
 * Builds an aura through AuraEffect that places SE_ThreatRedirectChild effects on qualifying
 * entities near the parent. Each child carries the target entity and transfer factor, which are
 * read through target and threatTransfered. ConstructChild copies both values from the parent
 * effect into each new child, and AuraEffectCondition decides which entities qualify. A child
 * removes itself when it is beyond range of the caster or the caster no longer carries a
 * threatRedirect effect. Both classes serialize their fields in the order their Deserialize reads
 * them.
 */
using UnityEngine;

public class SE_ThreatRedirect : AuraEffect<SE_ThreatRedirectChild>
{
    private float threatTransfer;
    private GameEntity targetEntity;

    private GameEntity nearestMarine;
	
	public SE_ThreatRedirect(GameEntity parent, GameEntity caster, float effectDuration, float effectRange,
        GameEntity target, float threatTransferFactor) :
        base(parent, caster, effectRange, ConstructChild)
	{	
		effectType = StatusEffectType.threatRedirect;
		
		stackAmount = 1;
		effectGlobalStacking = true;
		duration = effectDuration;
		
		statusEffectIconName = "SEIcon_ThreatRedirect";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		
		statusEffectName = Language.GetTranslationByOriginal("Threat Redirection");
		statusEffectDescription = Language.GetTranslationByOriginal("Redirects the threat caused by this crew member to a vanguard.");

        targetEntity = target;
        threatTransfer = threatTransferFactor;
        // The indicator is spawned on the redirect target, not on the parent.
        EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.threatRedirectPrefab);
	}

    public float threatTransfered
    {
        get { return threatTransfer; }
    }

    public GameEntity target
    {
        get { return targetEntity; }
    }

    private static SE_ThreatRedirectChild ConstructChild(GameEntity parent,
                                                         GameEntity caster,
                                                         float auraRange,
                                                         StatusEffect parentEffect)
    {
        // Casts the effect passed in to SE_ThreatRedirect. The factor is set after construction
        // because the child constructor does not take it.
        SE_ThreatRedirect redirectEffect = ((SE_ThreatRedirect)parentEffect);
        SE_ThreatRedirectChild returnEffect = new SE_ThreatRedirectChild(parent, caster, auraRange, redirectEffect.target);
        returnEffect.threatTransfered = redirectEffect.threatTransfer;

        return returnEffect;
    }
	
	protected override bool AuraEffectCondition(Entity e) {
        // No entity qualifies unless the caster has the holonimationBehavDistr tech and is a
        // scout.
        if (!casterEntity.techs.holonimationBehavDistr.achieved) return false;
        if (casterEntity.stats.characterClass != CharacterClass.scout) return false;

        GameEntity ent = (GameEntity)e;
        // Excludes NPCs, the redirect target itself, and anyone already holding a redirect or
        // child effect, so the effects do not stack on one entity.
        if (ent.isNPC) return false;
        if (ent == targetEntity) return false;

        if (ent.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirect) ||
            ent.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirectChild))
            return false;
		
        return true;
	} 
	
	public override void Process () {
        if (toBeRemoved)
            return;
        
        base.Process();
		
        // The aura ends only through its duration; the base handles child placement.
        if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
			return;
		}
	}
	
	public override void Serialize(NetPacket p) {
		base.Serialize(p);
		p.Write(duration);
		p.Write(range);
        // Written as duration, range, target, factor; Deserialize reads in the same order, so the
        // two must change together.
        p.Write(target);
        p.Write(threatTransfer);
	}

	public static StatusEffect Deserialize(NetPacket p,GameEntity parent, GameEntity caster) {
		float dur;
		float r;
        GameEntity target;
        float threatTransfer;

		dur = p.ReadFloat();
		r = p.ReadFloat();
        target = p.ReadEntity();
        threatTransfer = p.ReadFloat();

		return new SE_ThreatRedirect(parent,caster,dur,r,target,threatTransfer);
	}
}


public class SE_ThreatRedirectChild : AuraEffectChild
{
    private float threatTransfer;
    private GameEntity targetEntity;

    public SE_ThreatRedirectChild(GameEntity parent, GameEntity caster, float auraRange, GameEntity target)
        : base(parent, caster, auraRange) {

        effectType = StatusEffectType.threatRedirectChild;

        stackAmount = 1;
        effectGlobalStacking = true;
        statusEffectIconName = "SEIcon_ThreatRedirect";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);

        statusEffectName = Language.GetTranslationByOriginal("Threat Redirect Child");
        statusEffectDescription = Language.GetTranslationByOriginal("Redirects the threat caused by this crew member to a vanguard.");

        targetEntity = target;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.threatRedirectPrefab;
    }

    public float threatTransfered
    {
        get { return threatTransfer; }
        set { threatTransfer = value; }
    }

    public GameEntity target
    {
        get { return targetEntity; }
    }

    public override void Process()
    {
        // The child advances its own timer and does not call base.Process. It has no duration
        // check and ends only through the range and caster tests.
        timeSinceStartup += Time.deltaTime;

        // Positions convert to Vector2, so only x and y count. Example: with range 8, a parent 9
        // units from the caster is flagged on that tick.
        float dist = Vector2.Distance(parentEntity.transform.position, casterEntity.transform.position);

        if (dist > range || !casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.threatRedirect))
            toBeRemoved = true;
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(range);
        // Field order must match Deserialize: range, target, transfer factor.
        p.Write(target);
        p.Write(threatTransfer);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float r = p.ReadFloat();
        GameEntity target = p.ReadEntity();

        SE_ThreatRedirectChild child = new SE_ThreatRedirectChild(parent, caster, r, target);
        // The factor is read last to match Serialize and is set through the property, the same way
        // ConstructChild sets it.
        child.threatTransfered = p.ReadFloat();
        return child;
    }
}
