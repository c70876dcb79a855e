/*
 * Tilts the camera toward the mouse each frame, easing toward at most degrees.x of yaw and
 * degrees.y of pitch away from the starting rotation, and can shake its position. ShakeCamera only
 * records an end time, an intensity and a duration; Update applies the offsets around the position
 * captured in Start. The static instance is the first one that woke.
 */
using UnityEngine;

public class MouseCameraPan : MonoBehaviour
{
    public Vector2 degrees = new Vector2(5f, 3f);
    /// <summary>
    /// Fraction of half the screen over which the tilt reaches full strength; it is raised to 0.1
    /// wherever it is read.
    /// </summary>
    public float range = 1f;
 
    private Transform mTrans;
    private Quaternion mStart;
    private Vector2 mRot = Vector2.zero;
    private bool shaking = false;
    private float shakeTimer = 0.0f;
    private float shakeIntensity = 0.0f;
    private float shakeDuration = 0.0f;
    private Vector3 initialPos;
 
    static MouseCameraPan myInstance;
 
    private Quaternion maxRotation;
    #region Accessors
 
    public static MouseCameraPan instance
    {
        get { return myInstance; }
    }
 
    #endregion
    void Awake()
    {
        if (myInstance == null)
        {
            myInstance = this;
        }
    }
    // Use this for initialization
    void Start()
    {
        mTrans = transform;
        mStart = mTrans.localRotation;
        initialPos = transform.position;
    }
 
    /// <summary>
    /// Forces the smoothed tilt to (1,1) with a lerp factor of 1 and returns that rotation: with
    /// the default degrees, -3 pitch and 5 yaw from the start. mRot is overwritten, so Update eases
    /// back from there.
    /// </summary>
    public Quaternion MaxRotation()
    {
        float delta = RealTime.deltaTime;
        float halfWidth = Screen.width * 0.5f;
        float halfHeight = Screen.height * 0.5f;
        if (range < 0.1f) range = 0.1f;
        float x = 1;
        float y = 1;
        mRot = Vector2.Lerp(mRot, new Vector2(x, y), 1);
        maxRotation = mStart * Quaternion.Euler(-mRot.y * degrees.y, mRot.x * degrees.x, 0f);
        return maxRotation;
    }
    // Update is called once per frame
    void Update()
    {
        float delta = RealTime.deltaTime;
 
        Vector3 pos = Input.mousePosition;
 
        float halfWidth = Screen.width * 0.5f;
        float halfHeight = Screen.height * 0.5f;
        if (range < 0.1f) range = 0.1f;
        // For example, a screen 1000 wide with the mouse at x 750 and range 1 gives (750-500)/500
        // = 0.5, or 2.5 degrees of yaw; with range 0.5 the same point clamps to 1.
        float x = Mathf.Clamp((pos.x - halfWidth) / halfWidth / range, -1f, 1f);
        float y = Mathf.Clamp((pos.y - halfHeight) / halfHeight / range, -1f, 1f);
 
        // RealTime.deltaTime times 5 makes the easing frame-rate based and independent of
        // timeScale.
        mRot = Vector2.Lerp(mRot, new Vector2(x, y), delta * 5f);
        mTrans.localRotation = mStart * Quaternion.Euler(-mRot.y * degrees.y, mRot.x * degrees.x, 0f);
      
        if (shaking)
        {
            Vector3 newPosition = initialPos;
            float time = Time.realtimeSinceStartup;
            if (time < shakeTimer)
            {
                // d runs from 0 to 1 over the shake, so the offset shrinks from intensity to about
                // 0.135 of it; a new random angle each frame gives the jitter.
                float d = (1.0f - (shakeTimer - time)/shakeDuration);
                newPosition.x = initialPos.x + shakeIntensity*Mathf.Exp(-2*d)*Mathf.Cos(Random.Range(0.0f, 20.0f)*d);
                newPosition.y = initialPos.y + shakeIntensity*Mathf.Exp(-2*d)*Mathf.Sin(Random.Range(0.0f, 20.0f)*d);
                transform.position = newPosition;
            }
        }
    }
    
    /// <summary>
    /// A later call restarts the shake from now and replaces the intensity and duration.
    /// </summary>
    public void ShakeCamera(float intensity, float duration = 0.5f)
    {
        shaking = true;
        shakeTimer = Time.realtimeSinceStartup + duration;
        shakeIntensity = intensity;
        shakeDuration = duration;
    }
}
