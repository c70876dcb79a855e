/*
 * Lifts an entity by turning off its rigidbody gravity and adding upward velocity, and can draw a
 * beam from the caster to the target. Activate applies the lift, Process decides when the effect
 * ends, and Destroy undoes the lift. Destroy can also record the height above the floor and
 * subscribe OnEntityTouchFloorCollider, which deals fall damage off-client and unsubscribes itself
 * on its first call.
 */
using UnityEngine;

public class SE_AntiGravityBubble : StatusEffect
{
	GameObject antiGravityBeamObject;
	float multiplier;
	float fallDamageMultiplier;
	/// <summary>
	/// Height above the floor plus floorOffset at the moment the effect ends; read later when the
	/// entity lands.
	/// </summary>
	float dropHeight;

	public SE_AntiGravityBubble(GameEntity parent, GameEntity caster, float effectDuration, float gravityMultiplier, float fallDmgMultiplier) : base(parent, caster)
	{
		effectType = StatusEffectType.antiGravityBubble;
		effectGlobalStacking = false;
		stackAmount = 1;

		statusEffectIconName = "SEIcon_PhysicalShield";
		statusEffectDescription = "Gravity-negating bubble around entity.";
		statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
		statusEffectName = "AntiGravity Bubble";
		duration = effectDuration;
		multiplier = gravityMultiplier;
		fallDamageMultiplier = fallDmgMultiplier;

		effectPrefab = MonoSingleton<EffectContainer>.instance.HighEnergyShieldPrefab;

		// Kinematic bodies are not moved by physics, so the effect marks itself for removal
		// straight away.
		if(parentEntity.rigidbody.isKinematic)
		{
			toBeRemoved = true;
		}
	}

	public override void Activate()
	{
		Rigidbody rb = parentEntity.rigidbody;
		if(rb.isKinematic)
		{
			return;
		}
		//Apply upwards force to counter the gravity
		rb.useGravity = false;
		rb.velocity += (Vector3.up * multiplier);
		parentEntity.ignoreKnockbacks = true;

		//Only draw beam if this is an ally
		if(parentEntity != casterEntity)
		{
			antiGravityBeamObject = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.antiGravityBeamPrefab, casterEntity.transform.position, Quaternion.identity);
			BeamAnimator ba = antiGravityBeamObject.GetComponent<BeamAnimator>();
			ba.ForceInFront();
			ba.SetupBeam(casterEntity, parentEntity);
		}

		base.Activate();
	}

	public override void Destroy()
	{
		Rigidbody rb = parentEntity.rigidbody;
		//Make the gravity affect again
		rb.useGravity = true;
		parentEntity.ignoreKnockbacks = false;

		base.Destroy();

		if(antiGravityBeamObject != null)
		{
			antiGravityBeamObject.GetComponent<BeamAnimator>().FadeOut(0.25f);
			// The beam fades over 0.25 s and the object is destroyed after 1 s, leaving time for
			// the fade to finish.
			Object.Destroy(antiGravityBeamObject, 1.0f);
			antiGravityBeamObject = null;
		}

		//Entity touches a room collider
		if (fallDamageMultiplier > 0.0f && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			parentEntity.collisionEntity.OnTouchFloorCollider += OnEntityTouchFloorCollider;
			//Calculate the drop height
			Vector3 pos = parentEntity.transform.position;
			// Example: entity at y 5, floor height 2 and floorOffset 0.5 give a drop height of
			// 2.5.
			dropHeight = pos.y - (parentEntity.currentRoom.FloorHeight(pos.x, pos.y, false) + parentEntity.floorOffset);
		}
	}

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

		base.Process();

		// A duration of 0 means no timeout; when cast on another entity the effect also ends as
		// soon as its caster dies.
		if ((duration != 0 && timeSinceStartup > duration) || (parentEntity != casterEntity && casterEntity.dead))
		{
			toBeRemoved = true;
		}
	}

	void OnEntityTouchFloorCollider(bool touchCollider)
	{
		//Only take fall damage if they have left the floor collider
		if (!touchCollider)
		{
			return;
		}

		// Acts only when touchCollider is true, and unsubscribes before dealing damage so each
		// Destroy causes at most one fall hit.
		parentEntity.collisionEntity.OnTouchFloorCollider -= OnEntityTouchFloorCollider;

		//Fall damage from 0-2 meters drop. 2 meters would cause 25% of max health in damage, below 2m the damage would be smaller.
		float multiplier = this.fallDamageMultiplier * Mathf.Clamp01(dropHeight / 2.0f);
		// Example: multiplier 1, drop 1 m and 400 max health give 1 × 0.5 × 0.25 × 400 = 50; drops
		// of 2 m or more clamp to 100, a negative drop gives 0.
		float fallDmg = multiplier * 0.25f * parentEntity.actualStatics.TotalMaxHealth(false);
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			parentEntity.OnDamage(casterEntity, null, fallDmg, DamageType.physical, false, false);
		}
	}

	public override void Serialize(NetPacket p)
	{
		base.Serialize(p);
		p.Write(duration);
		p.Write(multiplier);
		p.Write(fallDamageMultiplier);
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		float duration = p.ReadFloat();
		float multiplier = p.ReadFloat();
		float fallDmgMultiplier = p.ReadFloat();

		return new SE_AntiGravityBubble(parent, caster, duration, multiplier, fallDmgMultiplier);
	}
}
