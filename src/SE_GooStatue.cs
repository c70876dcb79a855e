/*
 * Statue state that keeps the victim incapacitated, with its targets and threat cleared, while a
 * brittle shell soaks up damage. AbsorbDamage drains a pool of caster level × 10, and the effect
 * is flagged for removal once the pool is exceeded. Destroy undoes the states, removes the victim
 * from the crew's threat lists, and removes the goo visual unless a solidifyingGoo effect is still
 * present.
 */
using Extensions;
using UnityEngine;

public class SE_GooStatue : StatusEffect
{
	private float damageMaxAbsorbtion;

	private float absorbtionLeft;

	private GameObject particleEffect;

	private GameObject gooEffect;

	public SE_GooStatue(GameEntity parent, GameEntity caster, float absorbtionLeftPercentage) : base(parent, caster)
	{
		this.effectType = StatusEffectType.gooStatue;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_GooStatue";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Target has become a goo statue and is unable to do anything. Statue seems brittle though. Attacking it might free the victim.");
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, true, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Goo Statue");
		this.damageMaxAbsorbtion = (float)caster.stats.level * 10f;
		// Sets the starting share of the pool; for example, caster level 5 gives a pool of 50, and
		// 0.4 leaves 20 to absorb.
		this.absorbtionLeft = absorbtionLeftPercentage * this.damageMaxAbsorbtion;
		GameObject goo = Extensions.Extensions.FindChildInChildren(this.parentEntity.gameObject, "goo");
		if (goo != null)
		{
			this.gooEffect = goo;
		}
		this.indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
		base.AddStatusEffectGroupsToDescription();
	}

	public float AbsorbDamage(float damageIn)
	{
		// Overflow passes through. With 20 left, 30 damage returns 10 and breaks the statue, while
		// 15 damage returns 0 and leaves 5.
		if (damageIn > this.absorbtionLeft)
		{
			this.toBeRemoved = true;
			float remainingDamage = damageIn - this.absorbtionLeft;
			this.absorbtionLeft = 0f;
			return remainingDamage;
		}
		this.absorbtionLeft -= damageIn;
		return 0f;
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		if (this.parentEntity.dead)
		{
			this.toBeRemoved = true;
			return;
		}
		// Reapplied every tick so the victim stays incapacitated for as long as the effect lasts.
		this.parentEntity.SetState(Entity.State.incapacitated, true);
	}

	public override void Activate()
	{
		base.Activate();
		this.parentEntity.SetState(Entity.State.incapacitated, true);
		this.parentEntity.ForceTargetEntity(null);
		this.parentEntity.SetOverrideTargetEntity(null);
		this.parentEntity.threat.NeutralizeSelf(false, false);
		this.parentEntity.threat.Cleanup();
		this.parentEntity.threat.UpdateThreatEntity();
	}

	public override void Destroy()
	{
		base.Destroy();
		// Only non-clients remove the goo child; on a host, DestroyGooEffect also sends that
		// removal to clients.
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !this.parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.solidifyingGoo))
		{
			SE_SolidifyingGoo.DestroyGooEffect(this.parentEntity);
		}
		this.parentEntity.SetState(Entity.State.incapacitated, false);
		this.parentEntity.SetState(Entity.State.snare, false);
		foreach (Character character in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			if (character.threat.IsThreatening(this.parentEntity))
			{
				character.threat.RemoveEntity(this.parentEntity);
				character.threat.UpdateThreatEntity();
			}
		}
		if (!this.parentEntity.dead)
		{
			this.parentEntity.SayLine("goo_statue_free", false, false, false, null);
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// Sent as a fraction of the pool rather than an absolute value, because the receiving
		// constructor multiplies it by its own level-based maximum.
		p.Write(this.absorbtionLeft / this.damageMaxAbsorbtion);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float absorbtionLeftPercentage = p.ReadFloat();
		return new SE_GooStatue(parent, caster, absorbtionLeftPercentage);
	}
}
