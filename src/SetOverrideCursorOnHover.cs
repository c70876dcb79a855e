/*
 * Forwards NGUI hover enter and leave events on this object to CombatUI, reporting the object as a
 * loot item.
 */
using UnityEngine;

public class SetOverrideCursorOnHover : MonoBehaviour 
{
    protected void OnHover(bool hover)
    {
        if (hover)
        {
            CombatUI.instance.OnCursorEnter(gameObject, HoveredObjectType.lootItem, true);
        }
        else
        {
            CombatUI.instance.OnCursorLeave(gameObject, true);
        }
    }
}
