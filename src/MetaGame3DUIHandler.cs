/*
 * Keeps a static reference to whichever instance woke last and casts a ray from the UI camera,
 * through the mouse or a given screen point, into the physics scene, returning the first hit.
 */
using UnityEngine;

public class MetaGame3DUIHandler : MonoBehaviour
{
    public Camera metaGameUICamera;
    public UICamera uiCamera;

    static MetaGame3DUIHandler myInstance;

    #region Accessors

    public static MetaGame3DUIHandler instance
    {
        get { return myInstance; }
    }

    #endregion

    void Awake()
    {
        myInstance = this;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    #region 2D 3D UI Raytracing

    public RaycastHit GetMousePositionOn3DUI()
    {
        RaycastHit hit;
        // Raycast's bool result is discarded; on a miss the returned RaycastHit is the default
        // value with a null collider, so callers have to check that themselves.
        Physics.Raycast(uiCamera.cachedCamera.ScreenPointToRay(Input.mousePosition), out hit);

        return hit;
    }

    public RaycastHit GetPositionOn3DUI(Vector3 screenPosition)
    {
        RaycastHit hit;
        Physics.Raycast(uiCamera.cachedCamera.ScreenPointToRay(screenPosition), out hit);

        return hit;
    }

    #endregion
}
