/*
 * Scroll view that drags the galaxy map only when the press began over the map, and raycasts drag
 * positions through an override camera. Press records whether a drag is allowed. Drag then follows
 * the base scroll view's steps: it turns pointer movement into panel movement, updates momentum
 * and restricts the view to its bounds, and adds smoothing to each new drag point.
 */
using UnityEngine;

public class GalaxyMapScrollView : UIScrollView
{
    public UICamera overrideRaycastCamera;
    Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Set by Press and checked by Drag. It is false when the press started off the map, which
    /// blocks the whole drag.
    /// </summary>
    bool wasPressed;

    public override void Press(bool pressed)
    {
        // A press that starts off the map never reaches the base class, so it creates no drag
        // state there.
        if (pressed && !GalaxyMap.instance.mapHovered)
        {
            wasPressed = false;
            return;
        }
        wasPressed = pressed;
        base.Press(pressed);
    }

    public override void Drag()
    {
        if (!wasPressed)
        {
            return;
        }

        // Drags under the controller scheme are ignored here.
        if (UICamera.currentScheme == UICamera.ControlScheme.Controller)
        {
            return;
        }

        if (enabled && NGUITools.GetActive(gameObject) && mShouldMove)
        {
            // -10 is treated as "no drag owner", so the touch currently dragging claims the drag.
            if (mDragID == -10) mDragID = UICamera.currentTouchID;

            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

            if (smoothDragStart && !mDragStarted)
            {
                mDragStarted = true;
                mDragStartOffset = UICamera.currentTouch.totalDelta;
                if (onDragStarted != null) onDragStarted();
            }
            // With smoothDragStart, the touch position is shifted back by the delta recorded when
            // the drag began, so the view doesn't jump by the distance moved before the drag
            // started.
            Ray ray = smoothDragStart ?
                overrideRaycastCamera.cachedCamera.ScreenPointToRay(UICamera.currentTouch.pos - mDragStartOffset) :
                overrideRaycastCamera.cachedCamera.ScreenPointToRay(UICamera.currentTouch.pos);

            float dist = 0f;

            if (mPlane.Raycast(ray, out dist))
            {
                Vector3 currentPos = ray.GetPoint(dist);
                // SmoothDamp eases toward the new hit point with a 0.05 smoothing time and carries
                // velocity between calls, so each frame covers only part of the distance and the
                // map trails the pointer slightly.
                currentPos = Vector3.SmoothDamp(mLastPos, currentPos, ref velocity, 0.05f);
                Vector3 offset = currentPos - mLastPos;
                mLastPos = currentPos;

                if (offset.x != 0f || offset.y != 0f || offset.z != 0f)
                {
                    // The offset is taken into local space so the axis restrictions apply along
                    // the view's own axes, then it is turned back into world space.
                    offset = mTrans.InverseTransformDirection(offset);

                    if (movement == Movement.Horizontal)
                    {
                        offset.y = 0f;
                        offset.z = 0f;
                    }
                    else if (movement == Movement.Vertical)
                    {
                        offset.x = 0f;
                        offset.z = 0f;
                    }
                    else if (movement == Movement.Unrestricted)
                    {
                        offset.z = 0f;
                    }
                    else
                    {
                        offset.Scale((Vector3)customMovement);
                    }
                    offset = mTrans.TransformDirection(offset);
                }

                // Adjust the momentum
                if (dragEffect == DragEffect.None) mMomentum = Vector3.zero;
                else mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);

                // Move the scroll view
                if (!iOSDragEmulation || dragEffect != DragEffect.MomentumAndSpring)
                {
                    MoveAbsolute(offset);
                }
                else
                {
                    // Adjust the momentum
                    Vector3 constraint = mPanel.CalculateConstrainOffset(bounds.min, bounds.max);

                    // When the content already needs more than one unit of correction to fit its
                    // bounds, the drag moves half as far and momentum is halved, which gives
                    // resistance past the edge. Otherwise the drag moves 90% of the offset.
                    if (constraint.magnitude > 1f)
                    {
                        MoveAbsolute(offset * 0.5f);
                        mMomentum *= 0.5f;
                    }
                    else
                    {
                        MoveAbsolute(offset * 0.9f);
                    }
                }

                // We want to constrain the UI to be within bounds
                if (restrictWithinPanel &&
                    mPanel.clipping != UIDrawCall.Clipping.None)
                {
                    // Pulls the content back inside the panel's clipped area, but only on the axes
                    // the view may move along.
                    RestrictWithinBounds(true, canMoveHorizontally, canMoveVertically);
                }
            }
        }
    }
}
