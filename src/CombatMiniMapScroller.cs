/*
 * Turns NGUI hover and drag events on the minimap's collider into CombatMiniMap calls: the hover
 * state gates the scroll-wheel zoom, and drag deltas are multiplied by an ancestor's scale before
 * being passed on.
 */
using UnityEngine;

public class CombatMiniMapScroller : MonoBehaviour
{
    public static CombatMiniMapScroller instance;

    bool mouseOverCollider;

    public void Awake()
    {
        instance = this;
    }

    public bool IsMouseOverCollider
    {
        get
        {
            // An inactive scroller reports no hover, so a hover flag left over from before it was
            // hidden can't keep the zoom enabled.
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }
            return mouseOverCollider;
        }
    }

    void OnHover(bool isOver)
    {
        if (isOver)
        {
            mouseOverCollider = true;
        }
        else
        {
            mouseOverCollider = false;
        }
    }

    void OnDragStart()
    {
        CombatMiniMap.instance.OnDragStart();
    }

    void OnDragEnd()
    {
        CombatMiniMap.instance.OnDragEnd();
    }

    void OnDrag(Vector2 delta)
    {
        // Multiplies the raw delta by the local scale of the ancestor four levels up, which
        // converts it into the units that CombatMiniMap.OnDrag compares against the texture
        // widget.
        Vector2 parentScale = (Vector2)transform.parent.parent.parent.parent.localScale;
        Vector2 scaledDelta = new Vector2(parentScale.x * delta.x, parentScale.y * delta.y);
        CombatMiniMap.instance.OnDrag(scaledDelta);
    }
}
