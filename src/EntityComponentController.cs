/*
 * Keeps a child sprite part in step with a parent transform every LateUpdate. It holds the part's
 * z either at a fixed offset from the parent, or at plus or minus overrideOffset by parent facing.
 * It can snap the local y rotation to 0 or 180 and swap in a mirrored sprite. SetParentTransform
 * can rebind the parent only once.
 */
using UnityEngine;

public class EntityComponentController : MonoBehaviour {
	
	public Transform parentTransform;
	public bool useTransformOffset = true;
	public float overrideOffset = 0f;
	public bool restrictRotation = false;
	
	public Sprite mirroredSprite = null;
	
	private float offset;
	
	public Sprite[] spriteList;

	void Awake () {
		myTransform = transform;
		// The offset is measured before falling back to the transform's own parent, so without an
		// assigned parent it is the local z rather than a world z difference.
		offset = parentTransform != null ? myTransform.position.z - parentTransform.position.z : myTransform.localPosition.z;
		
		if (parentTransform == null)
			parentTransform = myTransform.parent;
		
		spriteRenderer = GetComponent<SpriteRenderer> ();
		if (spriteRenderer != null)
			originalSprite = spriteRenderer.sprite;
	}
	
	private float currentRotation;
	private Transform myTransform;
	private Sprite originalSprite;
	private SpriteRenderer spriteRenderer;
	private bool parentOverriden = false;
	
	void Start () {
		currentRotation = parentTransform.rotation.eulerAngles.y;
		ApplyOffsets ();
	}
	
	void LateUpdate () {
		float rot = myTransform.rotation.eulerAngles.y;
		// Swaps sprites only while the part's y angle equals the parent's y angle stored by the
		// last ApplyOffsets: the original sprite at 0 degrees, otherwise the mirrored one.
		if (mirroredSprite != null && rot == currentRotation && spriteRenderer != null)
			spriteRenderer.sprite = rot == 0f ? originalSprite : mirroredSprite;
		ApplyOffsets ();
	}
	
	private void ApplyOffsets () {
		if (useTransformOffset) {
			currentRotation = parentTransform.rotation.eulerAngles.y;
			Vector3 pos = myTransform.position;
			pos.z = parentTransform.position.z + offset;
			myTransform.position = pos;
		}else {
			currentRotation = parentTransform.rotation.eulerAngles.y;
			Vector3 pos = myTransform.localPosition;
			// Mirrors depth with facing: overrideOffset 0.1 gives local z 0.1 at parent y 0 and
			// -0.1 at any other angle.
			pos.z = currentRotation == 0f ? overrideOffset : -overrideOffset;
			myTransform.localPosition = pos;
		}
		if (restrictRotation) {
			currentRotation = parentTransform.rotation.eulerAngles.y;
			Vector3 rot = myTransform.localRotation.eulerAngles;
			// Any nonzero parent y angle maps to a local y of 180.
			rot.y = currentRotation != 0f ? 180f : 0f;
			myTransform.localRotation = Quaternion.Euler (rot);
		}
	}
	
	public void SetParentTransform (Transform t) {
		if (parentOverriden)
			return;
		parentTransform = t;
		offset = parentTransform != null ? myTransform.position.z - parentTransform.position.z : myTransform.localPosition.z;
		parentOverriden = true;
	}
	
	public void SetSpriteVariation (int spriteIndex) {
		if (spriteRenderer == null)
			return;
		
		if (spriteIndex >= 0 && spriteIndex < spriteList.Length && spriteList [spriteIndex] != null)
			spriteRenderer.sprite = spriteList [spriteIndex];
	}
}
