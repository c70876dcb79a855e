/*
 * Shared base for abilities that hurt enemies directly in front of an entity while a tool ability
 * of type AbilityType is active. On each tick, Process scans the room and damages every hostile,
 * living, in-front target within damageRange. It calls ProcessTick for each hit and PostTick once
 * afterwards. Subclasses set damageRange and override the hooks. Damage and per-hit hooks run only
 * off-client.
 */
using UnityEngine;

public abstract class SE_FrontalAssaultDamageOverTime<AbilityType> : StatusEffect where AbilityType : EnemyAbilityHandler
{
	protected float timeSinceLastTick;
	protected float ticksPerSecond;
	protected float tickDamage;
	protected AbilityType ability;
	protected bool isHurtingSomeone;
	/// <summary>
	/// Stays 0 until a subclass constructor sets it; both subclasses here use 0.4.
	/// </summary>
	protected float damageRange;

	public SE_FrontalAssaultDamageOverTime(GameEntity parent, GameEntity caster, float tickRate, float tickDmg) : base(parent, caster)
	{
		timeSinceStartup = 0.0f;

		//Default settings
		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false);

		ticksPerSecond = tickRate;
		tickDamage = tickDmg;
		// Looked up once here; if the parent has no such ability, every Process flags the effect
		// for removal.
		ability = (AbilityType)parentEntity.GetToolUsage<AbilityType>();
	}

	public override void Process()
	{
		if (ability == null)
		{
			toBeRemoved = true;
		}

		if (toBeRemoved)
		{
			return;
		}

		base.Process();
		// The timer keeps growing while the ability is inactive, so a tick can fire on the first
		// frame it turns active.
		timeSinceLastTick += Time.deltaTime;

		if (!ability.active)
		{
			return;
		}

		//Tick
		if (timeSinceLastTick > (1.0f / ticksPerSecond))
		{
			timeSinceLastTick = 0.0f;
			isHurtingSomeone = false;

			parentEntity.currentRoom.ForEachEntity((Entity e) =>
			{
				//Target selection
				GameEntity target = (GameEntity)e;

				if (target == parentEntity || target.dead || target.incapacitated || target.disabled || parentEntity.IsFriendly(target))
				{
					return;
				}

				if (!parentEntity.IsInFront(target))
				{
					return;
				}

				// Distance is measured in 2D between the transform positions.
				float distanceBetween = Vector2.Distance(parentEntity.transform.position, target.transform.position);
				if (distanceBetween < damageRange)
				{
					//Damage target
					if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
					{
						// On clients the lambda returns here, so isHurtingSomeone stays false and
						// ProcessTick is never called.
						return;
					}

					if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
					{
						target.OnDamage(parentEntity, null, tickDamage, DamageType.physical, false, true);
					}

					isHurtingSomeone = true;
					ProcessTick(target);
				}
			}, false, true);

			// Runs once per tick whether or not any target was hit.
			PostTick();

		}

	}

	/// <summary>
	/// Post any packets needed after every attack
	/// </summary>
	protected virtual void PostTick()
	{

	}

	protected virtual void ProcessTick(Entity e)
	{
		
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(ticksPerSecond);
		p.Write(tickDamage);
	}

}

public class SE_SawBlade : SE_FrontalAssaultDamageOverTime<EnemyAbility_SawBlade>
{
	public SE_SawBlade(GameEntity parent, GameEntity caster, float tickRate, float tickDmg) : base(parent, caster, tickRate, tickDmg)
	{
		effectType = StatusEffectType.sawBlade;
		statusEffectIconName = "SEIcon_BloodTransfusion";
		statusEffectDescription = "The entity has a deadly saw blade which hurts everyone directly in front of them.";
		statusEffectName = "Saw Blade";
		damageRange = 0.4f;
	}

	protected override void PostTick()
	{
		//Change the mode depending if we are hurting someone or not
		if (isHurtingSomeone)
		{
			// Sets the ability mode on every tick from whether anyone was hit during that tick.
			ability.SetMode(EnemyAbility_SawBlade.ToolModeEmitBlood);
		}
		else
		{
			ability.SetMode(EnemyAbility_SawBlade.ToolModeOn);
		}
	}

	public static new StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		// Reads values in the order the base Serialize writes them: tick rate, then damage.
		float tickRate = p.ReadFloat();
		float tickDmg = p.ReadFloat();

		return new SE_SawBlade(parent, caster, tickRate, tickDmg);
	}
}

public class SE_Helicopter : SE_FrontalAssaultDamageOverTime<EnemyAbility_Helicopter>
{
	public SE_Helicopter(GameEntity parent, GameEntity caster, float tickRate, float tickDmg) : base(parent, caster, tickRate, tickDmg)
	{
		effectType = StatusEffectType.helicopter;
		statusEffectIconName = "SEIcon_ExposeWeakness";
		statusEffectDescription = "The entity will hurt anyone directly in front of them.";
		statusEffectName = "Frontal Assault";
		damageRange = 0.4f;
	}

	protected override void ProcessTick(Entity e)
	{
		//Apply knockback to target
		GameEntity target = (GameEntity)e;
		// Passes 0.4 to OnMeleeKnockback for each target that took tick damage.
		target.OnMeleeKnockback(parentEntity, null, 0.4f);
	}

	public static new StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float tickRate = p.ReadFloat();
		float tickDmg = p.ReadFloat();

		return new SE_Helicopter(parent, caster, tickRate, tickDmg);
	}
}
