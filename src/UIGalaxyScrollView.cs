/*
 * Scroll view whose content bounds come from the galaxy map when a map instance exists, and
 * otherwise from the widget bounds of its own children. The bounds getter computes once and caches
 * the result until mCalculatedBounds is cleared. ForceCalculateBounds recomputes the bounds at
 * once, whatever the flag says.
 */
using UnityEngine;

/// <summary>
/// Simple widget-based scroll view.
/// </summary>

public class UIGalaxyScrollView : UIScrollView
{
    public UIGalaxyScrollView() : base() { }

    /// <summary>
    /// Bounds of the scroll view contents.
    /// </summary>

    public override Bounds bounds
    {
        get
        {
            // mTrans is assigned before the fallback calculation because
            // CalculateRelativeWidgetBounds measures relative to it.
            if (!mCalculatedBounds)
            {
                if (GalaxyMap.instance != null)
                {
                    mBounds = GalaxyMap.instance.GetMapBounds();
                    mCalculatedBounds = true;
                    mTrans = transform;
                }
                else
                {
                    mCalculatedBounds = true;
                    mTrans = transform;
                    mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
                }
            }
            return mBounds;
        }
    }

    /// <summary>
    /// Bounds of the scroll view contents.
    /// </summary>

    public void ForceCalculateBounds()
    {
        if (GalaxyMap.instance != null)
        {
            mBounds = GalaxyMap.instance.GetMapBounds();
            mCalculatedBounds = true;
            mTrans = transform;
        }
        else
        {
            mCalculatedBounds = true;
            mTrans = transform;
            mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
        }
    }
}
