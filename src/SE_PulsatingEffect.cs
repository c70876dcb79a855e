/*
 * Sends out a periodic pulse from the parent entity that interrupts reloading and tool use for
 * crew members close by. Process adds frame time to a pulse timer and calls Pulse once the timer
 * passes the pulse interval. Pulse interrupts qualifying crew, spawns a visual effect and resets
 * the timer. Only the pulse interval is serialized, and the constructor rebuilds everything else.
 */
using UnityEngine;

public class SE_PulsatingEffect : StatusEffect
{
	private float pulse;

	private float timeSincePreviousPulse;

	public SE_PulsatingEffect(GameEntity parent, GameEntity caster, float pulseTick) : base(parent, caster)
	{
		this.timeSinceStartup = 0f;
		this.timeSincePreviousPulse = 0f;
		this.effectType = StatusEffectType.pulsatingEffect;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_Pulsating";
        // The "2" shown to players matches the 2f x-distance limit in Pulse, so the two must
        // change together.
        string rangeText = "[C2565B]2[FFFFFF]";
        this.statusEffectDescription = 
            string.Format(Language.GetTranslationByOriginal("Interrupts any reloading or tool using actions inside range of {0} every {1}s."), 
                rangeText, pulseTick.ToString());
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, false, 
            false, false, false, false,
            false, false, false, false,
            false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Pulsating");
		this.pulse = pulseTick;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		this.timeSincePreviousPulse += Time.deltaTime;
		// For example, with pulse 3 the first pulse fires once more than 3s have built up. A pulse
		// of 0 fires on every frame with a positive deltaTime.
		if (this.timeSincePreviousPulse > this.pulse)
		{
			this.Pulse();
		}
	}

	/// <summary>
	/// This has no client check, so every peer that runs it interrupts the crew it sees and spawns
	/// the effect.
	/// </summary>
	private void Pulse()
	{
		foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			// Only living crew in the same room as the parent are considered.
			if (!character.dead && !(character.currentRoom != this.parentEntity.currentRoom))
			{
				// Only horizontal distance counts, so a crew member directly above or below within
				// 2 units on x is still affected.
				float xDistance = Mathf.Abs(character.transform.position.x - this.parentEntity.transform.position.x);
				if (xDistance > 2f)
				{
					continue;
				}
				if (character.weapon.reloading)
				{
					character.weapon.InterruptReload();
				}
				if (character.usingTool)
				{
					character.tool.Interrupt(character);
				}
			}
		}
		EntityEffect.Create(this.parentEntity, MonoSingleton<EffectContainer>.instance.pulsatingPrefab);
		// The timer resets to zero rather than subtracting the interval, so time past the
		// threshold is dropped.
		this.timeSincePreviousPulse = 0f;
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(pulse);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float pulse = p.ReadFloat();
        return new SE_PulsatingEffect(parent, caster, pulse);
    }
}
