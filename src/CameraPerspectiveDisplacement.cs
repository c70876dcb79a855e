/*
 * Fakes parallax by moving the object horizontally toward the main camera each frame after other
 * updates. It moves by depth/5 of the camera's offset from its start position, or by
 * overrideDepth/5 when overrideDepth is zero or more; y and z stay at their start values.
 */
using UnityEngine;

public class CameraPerspectiveDisplacement : MonoBehaviour
{
    Vector3 originalPosition;
    float depth;
    public float overrideDepth = -1;

    public void SetDepth(float d)
    {
        depth = d;
    }

    // Start is called before the first frame update
    void Start()
    {
        originalPosition = transform.position;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        Vector3 newPosition;
        // Example: with depth 1, an object starting at x 0 and the camera at x 10 end up at x 2.
        if (overrideDepth < 0)
            newPosition = originalPosition + (Camera.main.transform.position - originalPosition) * depth / 5;
        else
            newPosition = originalPosition + (Camera.main.transform.position - originalPosition) * overrideDepth / 5;
        transform.position = new Vector3(newPosition.x, originalPosition.y, originalPosition.z);
    }
}
