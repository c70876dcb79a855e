/*
 * Flies a menu camera through space. Start places it at a random x/y, and Update drives the
 * rigidbody forward at cameraSpeed every frame. SetFlying and StopFlying each stop the other's
 * coroutine by name, reset timeSinceStart, and start their own ramp over rampUpTime seconds. The
 * speed-up goes from fixed base values to fixed peaks. The slowdown goes from whatever values are
 * current back to the base, then turns the four effects off.
 */
using UnityEngine;
using System.Collections;

public class MenuMoveCameraInSpace : MonoBehaviour
{
    public MotionBlur motionBlur;
    public CC_BrightnessContrastGamma BCG;
    public CC_RadialBlur radialBlur;
    public CC_AnalogTV distortion;

    private float timeSinceStart;

    /// <summary>
    /// Cruise speed; it ramps to 147 while flying and back to 10 afterwards.
    /// </summary>
    private float cameraSpeed = 10f;
    /// <summary>
    /// Length of each ramp in seconds; at 0.5 s into a speed-up the speed is 10 + 0.5 × 137 = 78.5.
    /// </summary>
    private float rampUpTime = 1f;
    private bool flying;
    
    public bool isCameraFlying
    {
        get
        {
            return flying;
        }
    }

    public void SetFlying()
    {
        // Stopping by string works because both coroutines are started with their string names.
        StopCoroutine("SlowDownShip");
        flying = true;
        timeSinceStart = 0f;
        motionBlur.enabled = true;
        BCG.enabled = true;
        radialBlur.enabled = true;
        distortion.enabled = true;
        AudioHandler.instance.WarpStartSound();
        StartCoroutine("SpeedUpShip");
    }

    public void StopFlying()
    {
        StopCoroutine("SpeedUpShip");
        timeSinceStart = 0f;
        AudioHandler.instance.WarpStopSound();
        StartCoroutine("SlowDownShip");
        flying = false;
    }

    private IEnumerator SpeedUpShip()
    {
        do
        {
            // Mathf.Lerp clamps t to 1, so a final frame that overshoots rampUpTime still lands
            // exactly on the end values.
            timeSinceStart += Time.deltaTime;
            cameraSpeed = Mathf.Lerp(10f, 147f, timeSinceStart / rampUpTime);
            motionBlur.blurAmount = Mathf.Lerp(0f, 0.47f, timeSinceStart / rampUpTime);
            BCG.brightness = Mathf.Lerp(0f, 400f, timeSinceStart / rampUpTime);
            radialBlur.amount = Mathf.Lerp(0f, 0.92f, timeSinceStart / rampUpTime);
            distortion.distortion = Mathf.Lerp(0f, -0.5f, timeSinceStart / rampUpTime);
            distortion.cubicDistortion = Mathf.Lerp(0f, -0.5f, timeSinceStart / rampUpTime);
            yield return null;
        } while (timeSinceStart < rampUpTime);
    }

    private IEnumerator SlowDownShip()
    {
        // Starting values are captured so that an interrupted speed-up fades from where it
        // stopped; for example, speed 78.5 fades down to 10.
        float speed = cameraSpeed;
        float blurAmount = motionBlur.blurAmount;
        float bcgBrightness = BCG.brightness;
        float radialBlurAmount = radialBlur.amount;
        float distort = distortion.distortion;
        float distortCubic = distortion.cubicDistortion;
        do
        {
            timeSinceStart += Time.deltaTime;
            cameraSpeed = Mathf.Lerp(speed, 10f, timeSinceStart / rampUpTime);
            motionBlur.blurAmount = Mathf.Lerp(blurAmount, 0f, timeSinceStart / rampUpTime);
            BCG.brightness = Mathf.Lerp(bcgBrightness, 0f, timeSinceStart / rampUpTime);
            radialBlur.amount = Mathf.Lerp(radialBlurAmount, 0f, timeSinceStart / rampUpTime);
            distortion.distortion = Mathf.Lerp(distort, 0f, timeSinceStart / rampUpTime);
            distortion.cubicDistortion = Mathf.Lerp(distortCubic, 0f, timeSinceStart / rampUpTime);
            yield return null;
        } while (timeSinceStart < rampUpTime);
        // Effects are switched off only after a full slowdown; SetFlying stops this coroutine
        // first, so they stay on if flight resumes.
        motionBlur.enabled = false;
        BCG.enabled = false;
        radialBlur.enabled = false;
        distortion.enabled = false;
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    void Start()
    {
        // Random start between 1000 and 1000000 on x and y, with z at 0.
        transform.position = new Vector3(Random.Range(1000f, 1000000f), Random.Range(1000f, 1000000f), 0f);
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    void Update()
    {
        // Velocity is set every frame, so it always follows cameraSpeed, including the resting
        // value of 10.
        rigidbody.velocity = Vector3.forward * cameraSpeed;
    }
}
