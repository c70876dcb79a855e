/*
 * Holds the set of status effect types an item sub-modifier grants immunity to, and sets the
 * inherited hasImmunityProperties flag. The list is exposed read-only. Clone builds a copy with
 * the same immunities, a new modifier type and parent item, then copies the actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class ImmunityModifier : ItemSubModifier
{
    private List<StatusEffectType> immunityList;

    public ImmunityModifier(params StatusEffectType[] immunities)
    {
        hasImmunityProperties = true;
        immunityList = new List<StatusEffectType>();
        for (int i = 0; i < immunities.Length; i++)
        {
            // A linear Contains check drops repeats and keeps first-seen order, so (a, b, a)
            // stores a, b.
            if (!immunityList.Contains(immunities[i]))
            {
                immunityList.Add(immunities[i]);
            }
        }
    }

    public ReadOnlyCollection<StatusEffectType> immunities
    {
        get
        {
            return immunityList.AsReadOnly();
        }
    }

    public override ItemSubModifier Clone(ModifierType type, InventoryItem parentItem)
    {
        ImmunityModifier mod = new ImmunityModifier(this.immunityList.ToArray());
        mod.modifierType = type;
        mod.parentItem = parentItem;
        mod.CloneActions(this);
        return mod;
    }
}
