/*
 * Two status effects that together make an aura with a limited range. On the host, each Process
 * call of the AuraEffect scans its holder's room and gives a child effect, built by the supplied
 * constructor delegate, to each qualifying entity within range. Each AuraEffectChild then measures
 * its own distance to the caster on every call. It flags itself for removal once it is out of
 * range or the caster is dead. The aura decides who enters, and the child decides when it leaves.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class AuraEffect<T> : StatusEffect where T : AuraEffectChild
{
    protected float range;
    protected bool useHorizontalDistance;
    
    public AuraEffect(GameEntity parent, GameEntity caster, float auraRange, AuraChildConstructor<T> c)
        : base(parent, caster)
    {
        effectType = StatusEffectType.hasteAura;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "lolicon10";
        range = auraRange;
        constructChild = c;
        statusEffectName = Language.GetTranslationByOriginal("Generic Aura Effect");
    }

    /// <summary>
    /// Default filter for who gets a child: the entity must not be an NPC and must not already
    /// report a debuff of this aura's effectType. Subclasses can override it.
    /// </summary>
    protected virtual bool AuraEffectCondition(Entity e)
    {
        return !e.isNPC && !((GameEntity) e).actualStatics.HasDebuffOfType(effectType);
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (parentEntity.currentRoom == null)
        {
            return;
        }
        // Children are created only on the host; clients return before the scan.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        foreach (var entity in parentEntity.currentRoom.entities)
        {
            float horizDistance = Mathf.Abs(parentEntity.transform.position.x - entity.transform.position.x);
            float distance = 
                useHorizontalDistance
                ? horizDistance
                : Vector2.Distance(parentEntity.transform.position, entity.transform.position)
            ;
            // The entry test uses strict less-than, so an entity at exactly range gets no child.
            // The child's exit test uses greater-than, so a child already held at exactly range is
            // kept.
            if (entity != parentEntity && AuraEffectCondition(entity) && distance < range)
            {
                var child = constructChild((GameEntity) entity, parentEntity, range, this);
                ((GameEntity) entity).actualStatics.AddNewStatusEffect(child);
            }
        }
    }

    public delegate U AuraChildConstructor<U>(GameEntity parent, GameEntity caster, float range, StatusEffect parentEffect);
    private AuraChildConstructor<T> constructChild;
}

public class AuraEffectChild : StatusEffect
{
    protected float range;
    protected bool useHorizontalDistance;

    public AuraEffectChild(GameEntity parent, GameEntity caster, float auraRange)
        : base(parent, caster)
    {
        effectType = StatusEffectType.hasteAuraChild;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "lolicon10";
        range = auraRange;
        statusEffectName = Language.GetTranslationByOriginal("Generic Aura Effect Child");
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        float horizDistance = Mathf.Abs(parentEntity.transform.position.x - casterEntity.transform.position.x);
        float distance =
            useHorizontalDistance
            ? horizDistance
            : Vector2.Distance(parentEntity.transform.position, casterEntity.transform.position)
        ;
        if (distance > range || casterEntity.dead)
        {
            toBeRemoved = true;
        }
    }
}
