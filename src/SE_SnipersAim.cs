/*
 * Marks an entity as aimed at by its caster, and target returns that caster while the mark is
 * live. The server ends the mark after the duration or once the caster has looked elsewhere long
 * enough, then refreshes the entity's threat target. Duration is the only extra packet field, and
 * SetDuration restores it over the constructor's ten seconds.
 */
using UnityEngine;

public class SE_SnipersAim : StatusEffect
{
	public SE_SnipersAim(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		duration=10f;
		timeSinceStartup=0f;
		effectType=StatusEffectType.snipersAim;
		effectGlobalStacking=true;
		stackAmount = 10;
		statusEffectIconName= "SEIcon_SnipersAim";
		statusEffectGroup= new StatusEffectGroupContainer( false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false );
		statusEffectName= Language.GetTranslationByOriginal("Sniper's Aim");
		statusEffectDescription= Language.GetTranslationByOriginal("Character is being targeted by a sniper. The longer the sniper aims the bigger the damage caused by Assassinate ability.");
	}

    public Entity target
    {
        get
        {
            return toBeRemoved ? null : casterEntity;
        }
    }

	public override void Destroy()
	{
		base.Destroy();
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
		base.Process();

		if (!NetworkManager.instance.isClient)
		{
			// Because && binds tighter than ||, the effect ends when time is up, or when the
			// caster targets another entity and over one second has passed since its last target
			// change. For example, a switch at 20.0 s keeps the mark at 20.5 s and drops it after
			// 21.0 s. caster must be a Character.
			if (timeSinceStartup > duration || casterEntity.target != parentEntity && Time.time - ((Character)caster).lastTargetChange > 1f )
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
		float effectDuration = p.ReadFloat();
		SE_SnipersAim effect = new SE_SnipersAim(parent, caster);
		effect.SetDuration(effectDuration);
		return effect;
	}
}
