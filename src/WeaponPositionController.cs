/*
 * Keeps a weapon at its starting local position, shifted by offset along the parent's local z to
 * the side where the render camera sits. Start captures the base position and runs the check once.
 * ForceUpdate runs it even while the character is disabled.
 */
using UnityEngine;

public class WeaponPositionController : MonoBehaviour {

	public Transform parentTransform;
	public GameEntity character;
	private Vector3 cameraPosInParentLocal, originalLocalPos;
	public float offset = 0.012f;

	public Camera renderCamera;
	public bool handRight;
	private bool forcedUpdate;

	// Use this for initialization
	void Start () {
		originalLocalPos = this.transform.localPosition;
		renderCamera = Camera.main;
		ForceUpdate();
	}

	public void ForceUpdate()
	{
		// The flag lets Update bypass the disabled check for this single call only.
		forcedUpdate = true;
		Update();
		forcedUpdate = false;
	}

	// Update is called once per frame
	void Update () {

		if (!forcedUpdate && character.disabled)
		{
			return;
		}

		cameraPosInParentLocal = parentTransform.worldToLocalMatrix.MultiplyPoint3x4(renderCamera.transform.position);

		// A camera on the parent's +z side gives +offset, otherwise -offset. With the default,
		// that is ±0.012.
		if (cameraPosInParentLocal.z > 0f)
		{
			transform.localPosition = originalLocalPos + new Vector3(0, 0, offset);
		}
		else
		{
			transform.localPosition = originalLocalPos + new Vector3(0, 0, -offset);
		}
	}
}
