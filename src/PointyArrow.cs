/*
 * Draws an arrow sprite that points at a target GameObject or a fixed world position, keeping it
 * on screen and shrinking it as the target moves off screen. Each LateUpdate while visible
 * projects the target to screen space and pushes the point out by distance along the RotationMode
 * direction. It then clamps the point to the screen, moves the arrow there through the system
 * camera, and sets its z rotation. Update first resolves Visible from visibilityCondition and
 * shows or hides the sprite.
 */
using UnityEngine;
using System;

public class PointyArrow : MonoBehaviour
{
    public enum RotationModes { FromScreenCenter, Top, Bottom, Left, Right };

    private Camera pointyArrowSystemCamera;

    public SpriteRenderer Graphic;

    public Color onScreenColor;
    public Color offScreenColor;

    public Vector3 TargetWorldPosition;
    public GameObject TargetObject;
    public Camera TargetCamera;

    public bool Visible;
    public bool DeleteMe;
    /// <summary>
    /// Captured in Start before the first layout, because layout overwrites localScale.
    /// </summary>
    private Vector3 originalScale;

    public Vector2 Offset;
    public float distance;

    /// <summary>
    /// Scale reached once the arrow is a third of a screen width beyond the edge.
    /// </summary>
    public float minScale = 0.5f;

    /// <summary>
    /// When set, this overrides Visible on every frame.
    /// </summary>
    public Func<bool> visibilityCondition;

    public RotationModes RotationMode;

    void Start()
    {
        originalScale = transform.localScale;

        // Reading PointyArrowSystem.instance may create the system object if none exists yet.
        pointyArrowSystemCamera = PointyArrowSystem.instance.PointyArrowCamera;
        UpdatePositionAndRotation();
    }

    public void SetTargetPosition(Vector3 worldPosition)
    {
        TargetWorldPosition = worldPosition;
    }

    public void SetTarget(GameObject targetObject, Camera targetCamera)
    {
        TargetObject = targetObject;
        TargetCamera = targetCamera;
        // Without an explicit camera, NGUI's camera for the target's layer is used.
        if (TargetCamera == null)
        {
            TargetCamera = NGUITools.FindCameraForLayer(targetObject.layer);
        }
        
    }

    /// <summary>
    /// Determines angle depending on which orientation the arrow should have
    /// </summary>
    private float GetAngleByRotationMode(Vector3 objectScreenPos)
    {
        switch (RotationMode)
        {
            case RotationModes.FromScreenCenter:
                // Angle of the target seen from the screen centre, in degrees. Subtracting 90
                // measures it from up instead of from the +x axis.
                Vector3 dir = objectScreenPos - new Vector3(Screen.width / 2f, Screen.height / 2f, objectScreenPos.z);

                dir.Normalize();

                float rad = Mathf.Atan2(dir.y, dir.x);

                float deg = rad * Mathf.Rad2Deg;

                deg -= 90f;

                return deg;
            case RotationModes.Bottom:
                return 0;
            case RotationModes.Top:
                return 180;
            case RotationModes.Right:
                return 90;
            case RotationModes.Left:
                return 270;
        }

        // Reached only for a mode value outside the five listed.
        return 180;
    }

    private void UpdatePositionAndRotation()
    {
        Vector3 screenPos = Vector3.zero;
        if (TargetObject != null && TargetCamera != null)
        {
            screenPos = TargetCamera.WorldToScreenPoint(TargetObject.transform.position + new Vector3(Offset.x, Offset.y, 0));
        }
        else
        {
            // Without both a target object and its camera, the fixed world position is projected
            // through Camera.main.
            screenPos = Camera.main.WorldToScreenPoint(TargetWorldPosition + new Vector3(Offset.x, Offset.y, 0));
        }

        float deg = GetAngleByRotationMode(screenPos);

        // Rotating the down vector by the mode angle gives the push direction. For Bottom (0) it
        // is down, Top (180) up, Right (90) right and Left (270) left. In FromScreenCenter it
        // points back towards the screen centre.
        Vector3 ori = Quaternion.Euler(0, 0, deg) * -Vector2.up;

        ori *= distance;
        screenPos += ori;

        bool isOffScreen = false;

        Graphic.color = onScreenColor;

        Vector3 correctScreenPos = screenPos;
        if (correctScreenPos.x < 0 || correctScreenPos.x > Screen.width
            || correctScreenPos.y < 0 || correctScreenPos.y > Screen.height)
        {
            isOffScreen = true;
            Graphic.color = offScreenColor;
        }

        // The clamped point is where the arrow is drawn. The unclamped point is still used below
        // to rotate the arrow towards the real target.
        correctScreenPos.x = Mathf.Clamp(correctScreenPos.x, 0, Screen.width);
        correctScreenPos.y = Mathf.Clamp(correctScreenPos.y, 0, Screen.height);

        float distToOffScreenPos = Vector3.Distance(screenPos, correctScreenPos);

        if (distToOffScreenPos > 0)
        {
            // Lerp clamps t to 0..1. On a 1920 px wide screen, being 320 px past the edge gives t
            // = 0.5, halfway between the original x scale and minScale.
            float scaleT = Mathf.Lerp(originalScale.x, minScale, distToOffScreenPos / Screen.width * 3);
            transform.localScale = new Vector3(scaleT, scaleT, scaleT);
        }
        else
        {
            transform.localScale = originalScale;
        }

        // The arrow's own z position is kept, and only x and y follow the screen point.
        Vector3 worldPosition = pointyArrowSystemCamera.ScreenToWorldPoint(correctScreenPos);

        gameObject.transform.position = new Vector3(worldPosition.x, worldPosition.y, gameObject.transform.position.z);

        // Fixed modes use their set angle while on screen and switch to pointing from the centre
        // once clamped.
        switch (RotationMode)
        {
            case RotationModes.FromScreenCenter:
                Rotate(screenPos);
                break;
            case RotationModes.Bottom:
                //If offscreen, rotate according to position
                if (isOffScreen)
                {
                    Rotate(screenPos);
                }
                //else, show arrow arrow upwards
                else
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
                                                                       transform.localEulerAngles.y,
                                                                       0);
                }
                break;
            case RotationModes.Top:
                //If offscreen, rotate according to position
                if (isOffScreen)
                {
                    Rotate(screenPos);
                }
                //else, show arrow arrow downwards
                else
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
                                                                       transform.localEulerAngles.y,
                                                                       180);
                }
                break;
            case RotationModes.Right:
                //If offscreen, rotate according to position
                if (isOffScreen)
                {
                    Rotate(screenPos);
                }
                //else, show arrow to the right
                else
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
                                                                       transform.localEulerAngles.y,
                                                                       90);
                }
                break;
            case RotationModes.Left:
                //If offscreen, rotate according to position
                if (isOffScreen)
                {
                    Rotate(screenPos);
                }
                //else, show arrow to the left
                else
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
                                                                       transform.localEulerAngles.y,
                                                                       270);
                }
                break;
        }
    }

    private void Rotate(Vector3 objectScreenPos)
    {
        Vector3 dir = objectScreenPos - new Vector3(Screen.width / 2f, Screen.height / 2f, objectScreenPos.z);

        dir.Normalize();

        float rad = Mathf.Atan2(dir.y, dir.x);

        float deg = rad * Mathf.Rad2Deg;

        // At zero z rotation the sprite points up, which the Bottom case relies on, so the arrow
        // faces from the screen centre towards the target. A target straight to the right gives
        // Atan2 = 0, so -90.
        deg -= 90f;

        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x,
                                                           transform.localEulerAngles.y,
                                                           deg);
    }

    void Update()
    {
        // Update runs before LateUpdate, so the visibility set here decides whether layout runs
        // this frame.
        if (visibilityCondition != null)
        {
            Visible = visibilityCondition();
        }

        if (Graphic.enabled != Visible)
        {
            Graphic.enabled = Visible;
        }
    }

    /// <summary>
    /// LateUpdate positions the arrow after other scripts have moved the target or camera during
    /// Update.
    /// </summary>
    void LateUpdate()
    {
        if (Visible)
        {
            UpdatePositionAndRotation();
        }
    }
}
