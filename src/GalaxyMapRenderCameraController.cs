/*
 * Moves a render camera opposite to the map grid's pan: a grid shift of +2 on x from its start
 * puts the camera 2 below its original x. It also resizes the orthographic view every frame in
 * inverse proportion to the screen height.
 */
using UnityEngine;

public class GalaxyMapRenderCameraController : MonoBehaviour
{
    public GameObject mapGrid;
    Vector3 originalPosition;
    Vector3 gridOriginalPos;
    Vector3 curPos;
    UICamera cam;

    void Awake()
    {
        curPos = originalPosition = transform.localPosition;
        gridOriginalPos = mapGrid.transform.localPosition;
        cam = GetComponent<UICamera>();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void LateUpdate()
    {
        camera.orthographicSize = 560.616f / Screen.height;
        transform.localPosition = originalPosition - (mapGrid.transform.localPosition - gridOriginalPos);
    }
}
