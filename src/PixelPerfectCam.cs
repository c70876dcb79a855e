/*
 * Keeps an orthographic camera at a whole-number pixel scale and snaps world positions to the
 * matching pixel grid. Start forces the camera orthographic and sizes it, and the scale it picks
 * sets _pixelLockedPPU. When UpdateCamera is called, it resizes again if the window size changed,
 * then rounds the camera's x and y to that grid. GetPixelPerfectPosition applies the same rounding
 * to any position.
 */
using UnityEngine;

public class PixelPerfectCam : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one returned.
    /// </summary>
    private static PixelPerfectCam myInstance;

    public GameObject followTarget;

    public Vector2 targetViewportSizeInPixels = new Vector2(480, 320);
    public bool lockToPixels = true;
    public float pixelsPerUnit = 280f;
    /// <summary>
    /// Screen pixels per world unit after scaling; stays 32 until ResizeCamToTargetSize runs.
    /// </summary>
    private float _pixelLockedPPU = 32;

    Camera _camera;

    int _currentScreenWidth;
    int _currentScreenHeight;
    Vector2 _winSize;

    public static PixelPerfectCam instance
    {
        get { return myInstance; }
    }

    void Awake()
    {
        myInstance = this;
    }

    protected void Start()
    {
        // Overrides any inspector value, so the first resize gets a multiplier of 1.
        targetViewportSizeInPixels = new Vector2(Screen.width, Screen.height);
        pixelsPerUnit = 280f;

        _camera = GetComponent<Camera>();
        if (!_camera)
        {
            Debug.LogWarning("No camera for pixel perfect cam to use");
            return;
        }

        _camera.orthographic = true;
        ResizeCamToTargetSize();
    }

    public void ResizeCamToTargetSize()
    {
        if (_currentScreenWidth != Screen.width || _currentScreenHeight != Screen.height)
        {

            float f = Screen.width / targetViewportSizeInPixels.x;
            float ff = Screen.height / targetViewportSizeInPixels.y;
            float ORTHOGRAPHIC_PIXEL_MULTIPLIER = 0f;
            if (f > ff)
            {
                ORTHOGRAPHIC_PIXEL_MULTIPLIER = ff;
            }
            else
            {
                ORTHOGRAPHIC_PIXEL_MULTIPLIER = f;
            }
            int ORTHO_PIXEL_MULTIPLIER = Mathf.FloorToInt(ORTHOGRAPHIC_PIXEL_MULTIPLIER);
            if (ORTHO_PIXEL_MULTIPLIER < 1)
            {
                ORTHO_PIXEL_MULTIPLIER = 1;
            }
            // Both divisions before pixelsPerUnit are integer divisions: a 960x640 screen with a
            // 480x320 target gives a multiplier of 2 and (320 / 2) / 280 ≈ 0.571.
            float orthographicSize = ((Screen.height / 2) / ORTHO_PIXEL_MULTIPLIER) / pixelsPerUnit;

            _camera.orthographicSize = orthographicSize;
            // Snapping uses this scaled value, so the grid matches on-screen pixels, e.g. 2 * 280
            // = 560.
            _pixelLockedPPU = ORTHO_PIXEL_MULTIPLIER * pixelsPerUnit;
        }
        _winSize = new Vector2(Screen.width, Screen.height);
    }

    public void UpdateCamera()
    {
        if (_winSize.x != Screen.width || _winSize.y != Screen.height)
        {
            ResizeCamToTargetSize();
        }

        if (_camera)
        {
            var camPos = new Vector2(_camera.transform.position.x, _camera.transform.position.y);
            // With 280 pixels per unit, x = 0.01 gives 2.8, which rounds to 3, placing the camera
            // at 3 / 280 ≈ 0.0107.
            float x = Mathf.Round(_pixelLockedPPU * camPos.x);
            float y = Mathf.Round(_pixelLockedPPU * camPos.y);
            _camera.transform.position = new Vector3(x / _pixelLockedPPU, y / _pixelLockedPPU,
                                          _camera.transform.position.z);
        }
    }

    public Vector3 GetPixelPerfectPosition(Vector3 position)
    {
        var v = new Vector2(position.x, position.y);
        float x = Mathf.Round(_pixelLockedPPU * v.x);
        float y = Mathf.Round(_pixelLockedPPU * v.y);
        return new Vector3(x / _pixelLockedPPU, y / _pixelLockedPPU, position.z);
    }
}
