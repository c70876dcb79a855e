/*
 * A slowing, corroding glue effect. It applies a 0.5 factor to the host's movementSpeedMultiplier
 * through StatMultiplyEffect. On the server it deals corrosion damage once per second. It ends
 * when the host leaves the trap's range or the trap raises OnDestroySelf. Serialize and
 * Deserialize send the tick damage and the trap id.
 */
using UnityEngine;
public class SE_ToxicGlue : StatMultiplyEffect
{
	private float tickDamage;
	private float timeSinceLastTick = 0;

	private Trap glue;

	public SE_ToxicGlue(GameEntity parent, GameEntity caster, float tick, Trap trap)
		: base(parent, caster, 0f, new float[] {0.5f}, new StatusModifyEffect[] {parent.actualStatics.movementSpeedMultiplier})
	{
		stackAmount = 1;
		effectGlobalStacking = false;
		statusEffectIconName = "SEIcon_ToxicGlue";
		effectType = StatusEffectType.toxicGlue;
		statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, true, false, false, false, false, false, true, true);
		statusEffectName = Language.GetTranslationByOriginal("Toxic Glue");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Walking on toxic glue {0} corrosive damage per second and slows down movement speed."), red + tick.ToString() + white);
		tickDamage = tick;

		// Without a trap, nothing subscribes to a destroy event and Process skips the range check.
		if (trap != null)
		{
			glue = trap;
			glue.OnDestroySelf += OnTrapDestroy;
		}
	}

	public override void Process()
	{
		if (toBeRemoved)
			return;
		// Process does not call base.Process, so it advances timeSinceStartup itself along with
		// the tick timer.
		timeSinceLastTick += Time.deltaTime;
		timeSinceStartup += Time.deltaTime;
		if (timeSinceLastTick >= 1f)
		{
			timeSinceLastTick = 0f;

			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// Only the server applies damage; clients just advance their timers.
				parentEntity.OnDamage(casterEntity, null, tickDamage, DamageType.corrosion, false, true, null);
			}
		}

		if (glue != null)
		{
			// The range check runs every frame, so leaving the glue ends the effect on the next
			// Process.
			if (!glue.IsInTrapRange(parentEntity))
			{
				toBeRemoved = true;
			}
		}
	}

	void OnTrapDestroy(Trap trap)
	{
		toBeRemoved = true;
	}


	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(tickDamage);
		// When there is no trap, NetObject.InvalidID is written instead of a trap id; Deserialize
		// reads this field back as a single byte.
		p.Write(glue != null ? glue.id : NetObject.InvalidID);
	}

	//deserialize
	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tick;
		byte trapId;

		tick = p.ReadFloat();
		trapId = p.ReadByte();
		// If this lookup returns null, the effect is rebuilt without a trap, so only the
		// server-side removal ends it.
		Trap trap = Singleton<NetObjectManager<Trap>>.instance.GetObject(trapId);
		return new SE_ToxicGlue(parent, caster, tick, trap);
	}
}
