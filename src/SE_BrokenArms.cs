/*
 * Status effect that, for 120 seconds, disarms its parent, blocks its tool use and hides its
 * weapon's renderers. Activate sets the disarmed and unableToUseTools states and disables the
 * renderers. Destroy clears both states and re-enables the renderers before the base teardown.
 * Process only flags removal once the duration has passed.
 */
using UnityEngine;

public class SE_BrokenArms : StatusEffect
{
	public SE_BrokenArms(GameEntity parent, GameEntity caster)
		: base(parent, caster)
	{
		effectType = StatusEffectType.brokenArms;
		stackAmount = 1;
		effectGlobalStacking = false;
		duration = 120f;
		statusEffectIconName = "SEIcon_BrokenArms";
		statusEffectDescription = Language.GetTranslationByOriginal("Cannot use tools or weapons.");
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, true, false, true, false, false, false, false, true, false, false, false, false);
		statusEffectName = Language.GetTranslationByOriginal("Broken Arms");
		AddStatusEffectGroupsToDescription();
		indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
	}

	protected override StatusEffect CounterConstructor()
	{
		// The counter effect lands on the original caster, with the original parent as its caster.
		return new SE_BrokenArms(caster, parentEntity);
	}

	public override void Process()
	{
		if (!toBeRemoved)
		{
			base.Process();
			if (timeSinceStartup > duration)
			{
				toBeRemoved = true;
			}
		}
	}

	public override void Activate()
	{
		base.Activate();
		parentEntity.SetState(Entity.State.disarmed, true);
		parentEntity.SetState(Entity.State.unableToUseTools, true);
		// Both the weapon and its renderer array are checked. If either is null, no renderer is
		// hidden, but the states above are still set.
		if (parentEntity.weapon != null && parentEntity.weapon.weaponRenderers != null)
		{
			Renderer[] weaponRenderers = parentEntity.weapon.weaponRenderers;
			foreach (Renderer renderer in weaponRenderers)
			{
				renderer.enabled = false;
			}
		}
	}

	public override void Destroy()
	{
		parentEntity.SetState(Entity.State.disarmed, false);
		parentEntity.SetState(Entity.State.unableToUseTools, false);
		// Mirrors Activate. The renderers are looked up again from the weapon the parent holds at
		// removal time.
		if (parentEntity.weapon != null && parentEntity.weapon.weaponRenderers != null)
		{
			Renderer[] weaponRenderers = parentEntity.weapon.weaponRenderers;
			foreach (Renderer renderer in weaponRenderers)
			{
				renderer.enabled = true;
			}
		}
		base.Destroy();
	}

	public override StatusEffect SpreadingClone(GameEntity randomEntity, GameEntity caster)
	{
		// The clone is parented to the random entity the effect spreads to.
		return new SE_BrokenArms(randomEntity, caster);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_BrokenArms(parent, caster);
	}
}
