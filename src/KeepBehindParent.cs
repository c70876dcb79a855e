/*
 * In each LateUpdate, places this object along its parent's local z according to which side of the
 * parent the main camera is on, offset by behindOffset; Start replaces renderCamera with
 * Camera.main.
 */
using UnityEngine;

public class KeepBehindParent : MonoBehaviour
{

    public Transform parentTransform;
    public Camera  renderCamera;

    private Vector3 cameraPosInParentLocal;
    private Vector3 originalLocalPos;
    public float behindOffset = .01f;

    // Use this for initialization
    void Start()
    {
        originalLocalPos = transform.localPosition;
        renderCamera = Camera.main;
    }

    void LateUpdate()
    {
        cameraPosInParentLocal = parentTransform.worldToLocalMatrix.MultiplyPoint3x4(renderCamera.transform.position);
        if (cameraPosInParentLocal.z < 0f)
        {
            transform.localPosition = originalLocalPos + new Vector3(0, 0, -behindOffset);
        }
        else
        {
            // A camera on the positive-z side mirrors the original z and adds the offset. With
            // original z 0.1 and offset 0.01 this gives -0.09, against 0.09 in the branch above,
            // so the object stays on the side away from the camera.
            transform.localPosition = new Vector3(originalLocalPos.x, originalLocalPos.y, -originalLocalPos.z) + new Vector3(0, 0, behindOffset);
        }
    }
}
