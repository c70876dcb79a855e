/*
 * Defines the helpers a panic button can fire on a target: an inventory consumable or a party
 * member's ability. Each helper reports whether it is still usable, fires itself and names its
 * icon. The type tag tells callers which subclass to cast to, HasSameTypeAs matches a helper's
 * kind, and IsSameAs matches the exact item or ability. Firing an ability branches on whether this
 * side is a network client: a client sends a request and starts the cooldown locally, and
 * otherwise the ability activates directly.
 */
using UnityEngine;

public abstract class PanicHelper
{
    public enum Type
    {
        ability,
        consumable
    }

    /// <summary>
    /// Set by each subclass constructor; PanicBar casts helpers according to it.
    /// </summary>
    protected Type helperType;

    public Type type
    {
        get { return helperType; }
    }

    public abstract bool IsStillUsableOn(GameEntity target);
    public abstract void Use(GameEntity target);
    public abstract string GetIconName();

    /// <summary>
    /// Zero unless overridden; PanicAbility returns a count only for abilities with a stack
    /// requirement.
    /// </summary>
    public virtual int GetStackCount(GameEntity target)
    {
        return 0;
    }
}

public class PanicConsumable : PanicHelper
{
    private InventoryConsumableMiscItem consumable;
    private ConsumableHandler handler;

    public PanicConsumable(InventoryConsumableMiscItem item)
    {
        helperType = Type.consumable;

        consumable = item;
        handler = consumable.consumableStats.usage;
    }

    public InventoryConsumableMiscItem item
    {
        get { return consumable; }
    }

    public override bool IsStillUsableOn(GameEntity target)
    {
        // An empty stack or an NPC target makes the consumable unusable before the handler is
        // asked.
        if (consumable.stack == 0)
            return false;
        
        if (target.isNPC)
            return false;

        return handler.IsUsableBy((Character) target);
    }

    /// <summary>
    /// The target is passed with an as-cast, so a non-Character arrives as null. Inventory loses
    /// one consumable of this type, not necessarily this exact item.
    /// </summary>
    public override void Use(GameEntity target)
    {
        handler.ActivateConsumable(target as Character);
        Singleton<InventoryManager>.instance.RemoveConsumableOfType(handler.consumableType); 
    }

    public bool HasSameTypeAs(InventoryConsumableMiscItem item)
    {
        // Compares consumable types, so two different items of one type match.
        return item.consumableStats.usage.consumableType == handler.consumableType;
    }

    public bool IsSameAs(InventoryConsumableMiscItem item)
    {
        // Reference equality: true only for this exact inventory item.
        return consumable == item;
    }

    public override string GetIconName()
    {
        return ((ConsumableMiscItem)consumable.stats).skillbarIcon;
    }
}

public class PanicAbility : PanicHelper
{
    private CharacterAbilityHandler ability;

    public PanicAbility(CharacterAbilityHandler handler)
    {
        helperType = Type.ability;
        ability = handler;
    }

    public CharacterAbilityHandler abil
    {
        get { return ability; }
    }
    
    public override bool IsStillUsableOn(GameEntity target)
    {
        return ability.IsHelpfulFor(target);
    }

    public override void Use(GameEntity target)
    {
        // The owner's index for this ability is needed for client requests; a negative index ends
        // the call without effect.
        int index = ((Character) ability.parent).GetAbilityIndex(ability);
        if (index < 0)
            return;

        // Three targeted abilities set their target before activating: pain suppression on a
        // non-NPC, the tractor beam on an NPC, and the smoke bomb at a non-NPC's position. Any
        // other case falls through to the generic request or activation.
        if (ability.targetNeeded || ability.hasTargetPosition)
        {
            if (ability.ability == CharacterAbility.painSuppression && !target.isNPC)
            {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    ClientSend.EntitySync.ActivatePainSuppression((Character) ability.parent, target);
                }
                else
                {
                    PainSuppressionAbility ps = (PainSuppressionAbility) ability;
                    ps.SetTargetCharacter((Character) target);
                    ps.Activate(ps.parent);
                }
            }
            else if (ability.ability == CharacterAbility.tractorBeam && target.isNPC)
            {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    ClientSend.EntitySync.ActivateTractorBeam((Character) ability.parent, target);
                }
                else
                {
                    TractorBeamAbility beam = (TractorBeamAbility) ability;
                    beam.SetTargetEntity(target);
                    beam.Activate(beam.parent);
                }
            }
            else if (ability.ability == CharacterAbility.smokeBomb && !target.isNPC)
            {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    // The cast to Vector2 drops the target's z before sending.
                    ClientSend.EntitySync.ActivateSmokeBomb((Character) ability.parent, (Vector2) target.transform.position);
                }
                else
                {
                    SmokeBombAbility smoke = (SmokeBombAbility) ability;
                    smoke.SetGrenadeTarget(target.transform.position);
                    smoke.Activate(smoke.parent);
                }
            }
            else
            {
                if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
                {
                    // The client sends the owner, target and ability index, then starts the
                    // cooldown locally.
                    ClientSend.EntitySync.RequestUseAbility((Character) ability.parent, target, index);
                    ability.ActivateCooldown();
                }
                else
                {
                    ability.Activate(ability.parent);
                }
            }
        }
        else
        {
            if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            {
                ClientSend.EntitySync.RequestUseAbility((Character) ability.parent, target, index);
                ability.ActivateCooldown();
            }
            else
            {
                ability.Activate(ability.parent);
            }
        }
    }

    public bool HasSameTypeAs(CharacterAbilityHandler handler)
    {
        // Matches on the CharacterAbility value, so instances held by different characters count
        // as the same kind.
        return handler.ability == ability.ability;
    }

    public bool IsSameAs(CharacterAbilityHandler handler)
    {
        return ability == handler;
    }

    public override string GetIconName()
    {
        return ability.skillBarIcon;
    }

    public override int GetStackCount(GameEntity target)
    {
        if (ability.stackRequirement == 0)
            return 0;

        // Counts the status effects of the ability's stack type that its owner has placed on the
        // target.
        return target.actualStatics.NumStatusEffectsInStack(ability.parent, ability.stackType);
    }
}
