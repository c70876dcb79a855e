/*
 * Surrounds an entity with an aura that gives qualifying nearby entities a heal inhibition child
 * effect carrying the aura's amount. The base aura uses AuraEffectCondition to pick targets and
 * ConstructChild to build each child. When the owner is a boss, Activate also spawns an area
 * visual, which Process keeps centred on the entity and Destroy removes. The aura ends itself when
 * its entity dies or is disabled.
 */
using UnityEngine;

public class SE_HealInhibitionAura : AuraEffect<SE_HealInhibitionChild>
{
	private float inhibitionAmount;
	private GameObject areaEffect;

	public SE_HealInhibitionAura(GameEntity parent, GameEntity caster, float effectRange, float inhibAmount) : base(parent, caster, effectRange, ConstructChild)
	{
		effectType = StatusEffectType.healInhibitionAura;

		stackAmount = 1;
		effectGlobalStacking = true;

		statusEffectIconName = "SEIcon_Catatonic";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false);

		statusEffectName = Language.GetTranslationByOriginal("Heal Inhibition Aura");
		// Example: an amount of 0.3 shows 30%.
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Reduces the healing effectiveness of enemies around this entity by {0}."), (100.0f * inhibAmount).ToString("N0") + "%");

		inhibitionAmount = inhibAmount;
	}

	public float amount
	{
		get
		{
			return inhibitionAmount;
		}
	}

	private static SE_HealInhibitionChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect)
	{
		//Downcast to the specific type. Will be the same type that is created as the child
		SE_HealInhibitionAura parentAura = (SE_HealInhibitionAura)parentEffect;

		// The child copies the aura's amount at the moment it is created.
		SE_HealInhibitionChild newObj = new SE_HealInhibitionChild(parent, caster, auraRange, parentAura.amount);
		return newObj;
	}

	protected override bool AuraEffectCondition(Entity e)
	{
		//Don't include friendly NPC's
		GameEntity ge = (GameEntity)e;
		if (ge.isNPC)
		{
			return false;
		}

		StatusEffectType HIA = StatusEffectType.healInhibitionAura;
		StatusEffectType HIC = StatusEffectType.healInhibitionChild;
		// Entities that already hold an aura or a child of this kind are skipped, so they are not
		// given another child.
		if (ge.actualStatics.HasDebuffOfType(HIA) || ge.actualStatics.HasDebuffOfType(HIC))
		{
			return false;
		}

		return true;
	}

	public override void Activate()
	{
		base.Activate();

		if (parentEntity.owner != null && parentEntity.owner.IsType(GameEntityType.boss))
		{
			areaEffect = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.entropyHealBlockArea);
			MoveAreaEffect();
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		if (areaEffect != null)
		{
			// The visual is removed after a 1 s delay rather than at once.
			EntityEffect.DestroyEffect(areaEffect, 1.0f);
			areaEffect = null;
		}
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		if (areaEffect != null)
		{
			MoveAreaEffect();
		}

		if (parentEntity.dead || parentEntity.disabled)
		{
			toBeRemoved = true;
		}
	}

	private void MoveAreaEffect()
	{
		Room room = parentEntity.currentRoom;
		Vector3 pos = parentEntity.transform.position;
		float boundaryBottom, boundaryTop;
		room.FloorBoundaries(pos.x, pos.y, false, out boundaryBottom, out boundaryTop);

		// Half the floor span: with boundaries at 2 and 6, the effect sits at y 4.
		float distFromBottomToVertCenter = 0.5f * (boundaryTop - boundaryBottom);
		pos.y = boundaryBottom + distFromBottomToVertCenter;
		// z is fixed at -1 regardless of the entity's depth.
		pos.z = -1.0f;

		areaEffect.transform.position = pos;
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		// Deserialize reads range and then amount, matching this order.
		p.Write(range);
		p.Write(inhibitionAmount);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float range = p.ReadFloat();
		float inhibAmount = p.ReadFloat();

		return new SE_HealInhibitionAura(parent, caster, range, inhibAmount);
	}
}
