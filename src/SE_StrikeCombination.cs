/*
 * Fifteen-second mark that stacks globally up to a stack amount of five and names its caster
 * through target while live. Only the server removes it, then it refreshes the entity's threat
 * target.
 */
using UnityEngine;

public class SE_StrikeCombination : StatusEffect
{
	public SE_StrikeCombination(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		duration=15f;
		timeSinceStartup=0f;
		effectType=StatusEffectType.strikeCombination;
		effectGlobalStacking=true;
		stackAmount = 5;
		statusEffectIconName= "SEIcon_StrikeCombination";
		statusEffectGroup= new StatusEffectGroupContainer( false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false );
		statusEffectName= Language.GetTranslationByOriginal("Strike Combination");
		statusEffectDescription= Language.GetTranslationByOriginal("Enemy has been hit by a marine multiple times. The marine may unleash powerful combo abilities as a result.");
	}

	public Entity target {get{ 
            return toBeRemoved ? null : casterEntity;			 
	}}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
        base.Process();

        if (!NetworkManager.instance.isClient)
		{
			// This uses a five-second grace after the caster's last target change. For example, a
			// caster that switched away at 30 s still holds the mark at 34 s and loses it after 35
			// s, unless the fifteen seconds run out first.
			if (timeSinceStartup > duration || casterEntity.target != parentEntity && Time.time - ((Character)caster).lastTargetChange > 5f)
			{
				toBeRemoved = true;
                parentEntity.threat.UpdateThreatEntity();
                return;
			}
		}

	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{	
		return new SE_StrikeCombination(parent, caster);
	}
}
