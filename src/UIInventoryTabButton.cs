/*
 * Tab button that notifies its parent grid once a dragged item has hovered over it for half a
 * second. OnDragHover starts or stops the timer, and Update counts it down and calls
 * OnDragDropHover when it runs out.
 */
using UnityEngine;

public class UIInventoryTabButton : UIDragDropContainer
{
    public UIInventoryItemContainerGrid parentGrid;

    float r_hoverDelay;
    bool hovering = false;
    float hoverDelay = 0.5f;

    public void OnDragHover(bool hover)
    {
        hovering = hover;
        // Every hover change restarts the 0.5 s delay. A hover of false stops the countdown,
        // because Update only counts down while hovering is true.
        r_hoverDelay = hoverDelay;
    }

    public void Update()
    {
        if (hovering && r_hoverDelay > 0)
        {
            r_hoverDelay -= Time.deltaTime;
            if (r_hoverDelay <= 0)
            {
                hovering = false;
                r_hoverDelay = hoverDelay;
                if (parentGrid != null)
                {
                    parentGrid.OnDragDropHover(this, true);
                }
            }
        }
    }
}
