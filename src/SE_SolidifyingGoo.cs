/*
 * First stage of the goo attack, which turns into SE_GooStatue. For the first 10 seconds it only
 * shows a goo visual; after that it snares the victim and lets AbsorbDamage drain a pool of caster
 * level × 10. At 30 seconds the non-client side replaces it with a statue carrying the unspent
 * share of the pool. Other endings remove the goo visual, while evolving leaves it for the statue.
 */
using System;
using Extensions;
using UnityEngine;

public class SE_SolidifyingGoo : StatusEffect
{
	public GameObject gooEffectInstance;

	private bool hasEvolved;

	private bool wasAdded;

	private float randomLine;

	private float damageMaxAbsorbtion;

	private float absorbtionLeft;

	private bool isShootable;

	public SE_SolidifyingGoo(GameEntity parent, GameEntity caster) : base(parent, caster)
	{
		this.duration = 30f;
		this.timeSinceStartup = 0f;
		this.effectType = StatusEffectType.solidifyingGoo;
		this.effectGlobalStacking = false;
		this.stackAmount = 1;
		this.statusEffectIconName = "SEIcon_SolidifyingGoo";
		this.statusEffectDescription = Language.GetTranslationByOriginal("Target is covered with goo which seems to be solidifying rapidly.");
		this.statusEffectGroup = new StatusEffectGroupContainer(false, true, false, false, false, false, true, false, false, false, true, false, false, false, false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Solidifying Goo");
		// An entity already in goo or a statue is refused: the effect flags itself for removal and
		// wasAdded stays false, so Destroy later leaves the existing goo alone.
		if (parent.actualStatics.HasDebuffOfType(StatusEffectType.gooStatue) || parent.actualStatics.HasDebuffOfType(StatusEffectType.solidifyingGoo))
		{
			this.toBeRemoved = true;
			return;
		}
		base.AddStatusEffectGroupsToDescription();
		// The first voice line comes 10 to 15 seconds in; each later one is scheduled 10 to 15
		// seconds after the previous slot.
		this.randomLine = UnityEngine.Random.Range(10f, 15f);
		this.wasAdded = true;
		this.damageMaxAbsorbtion = (float)caster.stats.level * 10f;
		this.absorbtionLeft = this.damageMaxAbsorbtion;
	}

	public bool shootable
	{
		get
		{
			return this.isShootable;
		}
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		base.Process();
		if (this.timeSinceStartup > 10f)
		{
			this.parentEntity.SetState(Entity.State.snare, true);
			this.isShootable = true;
		}
		// Snare and shootable are set on every peer, but voice lines and evolving into the statue
		// happen only off the client.
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		if (this.timeSinceStartup >= this.randomLine)
		{
			this.parentEntity.SayLine("solidifying_goo", false, false, false, null);
			this.randomLine += UnityEngine.Random.Range(10f, 15f);
		}
		if (this.timeSinceStartup > this.duration)
		{
			this.hasEvolved = true;
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
			{
				// The statue's caster is the victim itself, so its pool uses the victim's level.
				// For example, 15 of 40 left passes 0.375, and a level 6 victim's statue starts
				// with 0.375 × 60 = 22.5.
				this.parentEntity.actualStatics.AddNewStatusEffect(new SE_GooStatue(this.parentEntity, this.parentEntity, this.absorbtionLeft / this.damageMaxAbsorbtion), false);
			}
			this.toBeRemoved = true;
		}
	}

	public override void Activate()
	{
		base.Activate();
		GameObject goo = Extensions.Extensions.FindChildInChildren(this.parentEntity.gameObject, "goo");
		if (goo != null)
		{
			this.gooEffectInstance = goo.gameObject;
		}
		else
		{
			this.gooEffectInstance = (GameObject)UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.gooStatue, this.parentEntity.transform.position, Quaternion.identity);
			this.gooEffectInstance.transform.parent = ((this.parentEntity.particleEffectPosition != null) ? this.parentEntity.particleEffectPosition : this.parentEntity.transform);
			this.gooEffectInstance.transform.localRotation = Quaternion.identity;
			this.gooEffectInstance.GetComponent<EntityComponentController>().parentTransform = this.parentEntity.transform;
		}
		// Named goo so later FindChildInChildren lookups, including those in DestroyGooEffect and
		// SE_GooStatue, find this object.
		this.gooEffectInstance.name = "goo";
	}

	public override void Destroy()
	{
		base.Destroy();
		// After evolving, the visual belongs to the statue, so it is kept.
		if (!this.wasAdded || this.hasEvolved)
		{
			return;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			return;
		}
		SE_SolidifyingGoo.DestroyGooEffect(this.parentEntity);
	}

	public float AbsorbDamage(float damageIn)
	{
		// Before the 10-second mark the goo is not yet shootable, so all damage passes through.
		if (!this.isShootable)
		{
			return damageIn;
		}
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

	public static void DestroyGooEffect(GameEntity entity)
	{
		GameObject goo = Extensions.Extensions.FindChildInChildren(entity.gameObject, "goo");
		if (goo != null)
		{
			UnityEngine.Object.Destroy(goo);
		}
		entity.SetState(Entity.State.snare, false);
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.EntitySync.DestroyGooEffect(entity);
		}
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_SolidifyingGoo(parent, caster);
	}
}
