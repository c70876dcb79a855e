/*
 * Keeps a second camera turned the same way as the parent camera, and shifts it against the map
 * grid's pan, scaled by the grid's current zoom. Awake caches the starting positions and publishes
 * the instance for static access; if several exist, the last one to wake wins. Start deactivates
 * the render camera, and LateUpdate reactivates it whenever it is inactive in the hierarchy.
 */
using UnityEngine;

public class GalaxyMapCameraController : MonoBehaviour
{
    public Camera parentCamera;
    public MouseCameraPan parentPanner;
    public GameObject mapGrid;
    public GameObject grid;
    public Vector3 originalPosition;
    Vector3 gridOriginalPos;
    Vector3 curPos;

    public float movementFactor;

    public GalaxyMapRenderCameraController renderCamera;
    public Camera renderCameraCam;

    static GalaxyMapCameraController myInstance;

    public static GalaxyMapCameraController instance
    {
        get
        {
            return myInstance;
        }
    }

    void Awake()
    {
        curPos = originalPosition = transform.localPosition;
        gridOriginalPos = mapGrid.transform.localPosition;
        myInstance = this;
    }

    // Use this for initialization
    void Start()
    {
        renderCamera.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (!renderCamera.gameObject.activeInHierarchy)
        {
            renderCamera.gameObject.SetActive(true);
        }
        transform.rotation = parentCamera.transform.rotation;
        Vector3 dist = mapGrid.transform.localPosition - gridOriginalPos;
        // The pan distance is scaled by a factor that depends on the grid's x scale. At scale 1
        // the factor is 1.00398 - 1.003898 ≈ 0.00008, so panning barely moves this camera there;
        // larger grid scales make it follow the pan more strongly.
        transform.localPosition = originalPosition - ((grid.transform.localScale.x * 1.00398f - 1.003898f) * dist);

    }
}
