/*
 * Runs a marine's suppressive fire for 5 seconds. Each frame it scans the parent's room and gives
 * qualifying entities a child effect. Non-NPC allies get SE_SuppressiveFireChild for damage
 * protection. Any pairing that involves an NPC gets SE_SuppressiveFireEnemyChild instead. With the
 * marine_XII tech, hostile entities also qualify and the description gains extra text. Children
 * are added only on non-client peers. Only the range is serialized.
 */
using UnityEngine;

public class SE_SuppressiveFire : AuraEffect<SE_SuppressiveFireChild>
{
	public SE_SuppressiveFire(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, auraRange, new AuraEffect<SE_SuppressiveFireChild>.AuraChildConstructor<SE_SuppressiveFireChild>(SE_SuppressiveFire.ConstructChild))
	{
		this.duration = 5f;
		this.effectType = StatusEffectType.suppressiveFire;
		this.stackAmount = 1;
		this.effectGlobalStacking = false;
		this.statusEffectIconName = "SEIcon_SuppressiveFire";
		this.range = auraRange;
		this.statusEffectGroup = new StatusEffectGroupContainer(
            false, false, false, 
            false, false, false,
            false, true, false, false,
            false, false, false, false,
            false, false);
		this.statusEffectName = Language.GetTranslationByOriginal("Suppressive Fire");
		this.effectCastPrefab = MonoSingleton<EffectContainer>.instance.suppressiveFirePrefab;
		this.statusEffectDescription = Language.GetTranslationByOriginal("A marine is protecting nearby crew members with suppressive fire. All crew members in front of the marine receive 50% less damage.");
        if(parent.techs.marine_XII.achieved)
            this.statusEffectDescription += Language.GetTranslationByOriginal("Decreases movement speed and increases tool/ability use and reload times of enemies in front of the marine.");
	}
	private static SE_SuppressiveFireChild ConstructChild(GameEntity parent, GameEntity caster, float auraRange, StatusEffect parentEffect){
        return new SE_SuppressiveFireChild(parent, caster, auraRange);
    }
	protected override bool AuraEffectCondition(Entity e)
	{
		GameEntity gameEntity = e as GameEntity;
        // An entity without actualStatics cannot receive a child, so it is skipped before any
        // lookup on it.
        if(gameEntity.actualStatics == null)
            return false;
		// Only suppressiveFireChild is checked here; the check on the child's actual type happens
		// in Process.
		if (gameEntity.actualStatics.HasDebuffOfType(StatusEffectType.suppressiveFireChild))
		{
			return false;
		}
        // With marine_XII, any unfriendly entity qualifies regardless of facing; the front-or-near
        // test in Process still applies.
        if(this.parentEntity.techs.marine_XII.achieved && !this.parentEntity.IsFriendly(gameEntity))
            return true;
		return !gameEntity.isNPC && this.parentEntity.IsInFront(gameEntity);
	}

	public override void Process()
	{
		if (this.toBeRemoved)
		{
			return;
		}
		// Calls ProcessStatusEffectClassRoot instead of base.Process, so the room scan below
		// replaces the aura base's own spreading logic.
		base.ProcessStatusEffectClassRoot();
		// With no room, the frame ends here, before the expiry check below.
		if (this.parentEntity.currentRoom == null)
		{
			return;
		}
		foreach (Entity entity in this.parentEntity.currentRoom.entities)
		{
			GameEntity gameEntity = entity as GameEntity;
			if (!(gameEntity == this.parentEntity) && this.AuraEffectCondition(gameEntity))
			{
				float distance = Vector2.Distance(this.parentEntity.transform.position, gameEntity.transform.position);
				bool inFront = this.parentEntity.IsInFront(gameEntity);
				// For example, with a range of 3, an entity in front at 2.5 qualifies, an entity
				// behind at 0.2 qualifies, and an entity behind at 0.5 does not.
				if (inFront && distance < this.range || !inFront && distance < 0.3f)
				{
					StatusEffect statusEffect;
					// The protective child is used only when both the marine and the target are
					// non-NPCs; every other pairing gets the enemy variant.
					if (!this.parentEntity.isNPC && !gameEntity.isNPC)
					{
						statusEffect = new SE_SuppressiveFireChild(gameEntity, this.parentEntity, this.range);
					}
					else
					{
						statusEffect = new SE_SuppressiveFireEnemyChild(gameEntity, this.parentEntity, this.range);
					}
					// A child is built on every frame but added only off-client, and only when
					// the entity does not already carry an effect of the child's type.
					if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !gameEntity.actualStatics.HasDebuffOfType(statusEffect.type))
					{
						gameEntity.actualStatics.AddNewStatusEffect(statusEffect, false);
					}
				}
			}
		}
		// This class sets the duration to 5 but does not advance timeSinceStartup itself, so
		// expiry depends on ProcessStatusEffectClassRoot moving it forward.
		if (base.timeSinceStartup > this.duration)
		{
            this.toBeRemoved = true;
		}
	}
    public override void Serialize(NetPacket p){
        base.Serialize(p);
        p.Write(range);
    }
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster){
        float range_ = p.ReadFloat();
        return new SE_SuppressiveFire(parent, caster, range_);
    }
}
