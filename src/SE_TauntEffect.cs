/*
 * Taunt status that refreshes the parent's threat target when it activates and again when it is
 * destroyed. The constructor flags it for removal at once when neither the caster nor the parent
 * is an NPC, so Process does nothing for it. Otherwise Process ends it once the elapsed time
 * exceeds the duration. Only the duration is serialized.
 */
using UnityEngine;

public class SE_TauntEffect : StatusEffect
{
	public SE_TauntEffect(GameEntity parent, GameEntity caster, float effectDuration) : base(parent,caster) {
		
        duration = effectDuration;
        timeSinceStartup = 0.0f;

        effectType = StatusEffectType.taunt;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_ProfanophoneTaunt";
		
        statusEffectGroup = new StatusEffectGroupContainer(false,false,false,true,false,false,true,false,false,false,false,false,false,false,false,false);
        statusEffectName = Language.GetTranslationByOriginal("Taunt");
		
        // The description shows the caster's name and the raw duration.
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Angered! Target changed to {0} for {1}s."),caster.stats.entityName,duration.ToString());
		
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.threatRedirectPrefab;
		
        if (!caster.isNPC && !parent.isNPC) toBeRemoved = true;
    }

    public override void Activate() {
        base.Activate();
        parentEntity.threat.UpdateThreatEntity();
    }

    public override void Destroy() {
        base.Destroy();
        // Runs after base.Destroy, the reverse of the order in Activate.
        parentEntity.threat.UpdateThreatEntity();
    }

   	public override void Process () {
        if (toBeRemoved)
            return;

        base.Process();

        if (timeSinceStartup > this.duration)
		{
			toBeRemoved = true;
			return;
		}
	}

	public override void Serialize(NetPacket p) {
		base.Serialize(p);
		p.Write(duration);
	}

	public static StatusEffect Deserialize(NetPacket p,GameEntity parent, GameEntity caster) {
		float dur;
		dur = p.ReadFloat();
		return new SE_TauntEffect(parent,caster,dur);
	}
}
