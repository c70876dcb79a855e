/*
 * Keeps a pickup label fixed against camera movement by subtracting, each frame, the camera's
 * shift in screen space from its local position. After 0.13 seconds it launches the rigidbody with
 * the stored velocity and no gravity, and it deactivates itself once the duration has passed.
 */
using UnityEngine;

public class MoneyPickupLabel : DropletLabelController
{
    private Vector3 mainCameraOldPosition;

    public override void Start()
    {
        mainCameraOldPosition = Camera.main.transform.position;
    }

    public override void Update()
    {
        timeSinceStartup += Time.deltaTime;

        // The camera's pixel shift since the last frame; subtracting it cancels the scroll.
        transform.localPosition -= (Camera.main.WorldToScreenPoint(Camera.main.transform.position) - Camera.main.WorldToScreenPoint(mainCameraOldPosition));
        mainCameraOldPosition = Camera.main.transform.position;

        if (timeSinceStartup > 0.13f && !hasLolled)
        {
            rigidbody.isKinematic = false;
            rigidbody.useGravity = false;

            rigidbody.velocity = veloCity;

            hasLolled = true;
        }

        if (duration < timeSinceStartup)
        {
            gameObject.SetActive(false);
        }
    }
}
