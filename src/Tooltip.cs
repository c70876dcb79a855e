/*
 * Shows a single text tooltip that follows the mouse each frame, offset by fractions of its own
 * size and flipped vertically in the lower half of the screen. Display fills and sizes the label,
 * stores the offsets and calls Update at once so the tooltip is placed before the next frame;
 * Update hides it again when the UI reports nothing hovered.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour
{
	private static Tooltip myInstance;
	public static Tooltip instance{
		get	{
			return myInstance;
		}
	}

	public UILabel message;
	public UIWidget sizeDefiningWidget;
	private bool isVisible;
	private bool moveRight;
	private float panelOffsetX;
	private float panelOffsetY;
	private bool flipYForLowerHalfOfScreen;

	private void Awake()
	{
		// Only the first instance becomes the shared one.
		if (myInstance == null)
		{
			myInstance = this;
		}
	}

	private void Start()
	{
		Hide();
	}

	private void Update()
	{
		if (!isVisible)
		{
			return;
		}

		//use mouse position to decide how to position the panel
		Vector3 m = Input.mousePosition;
		//mouse is in the lower half of the screen - do y flipping
		bool flipY = (m.y < Screen.height / 2);

		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);

		Vector3 pos = Vector3.zero;
		// In the meta-game scene the mouse is projected onto the 3D UI, and that hit point is
		// turned back into screen space.
		if (GameManager.instance != null && GameManager.instance.scene == GameManager.Scene.metaGame)
		{
			//metagame screen works slightly differently
			RaycastHit hit = MetaGame3DUIHandler.instance.GetMousePositionOn3DUI();
			pos = cam.WorldToScreenPoint(hit.point);
		}
		else
		{
			pos = Input.mousePosition;
		}

		pos.x += (moveRight ? panelOffsetX : -panelOffsetX) * sizeDefiningWidget.width;
		// Offsets scale with the widget: offset 0.5 and width 200 move x by 100, to the left
		// unless right was requested; y moves by offsetY times half the height, multiplied by -0.5
		// in the lower half when flipping is on, so 0.5 with height 100 gives 25 or -12.5.
		pos.y += (moveRight ? panelOffsetY : -panelOffsetY) * sizeDefiningWidget.height / 2f * (flipY && flipYForLowerHalfOfScreen ? -0.5f : 1f);

		Vector3 conv = cam.ScreenToWorldPoint(pos);
		conv.z = -0.05f;
		transform.position = conv;

		//checks
		if (UICamera.hoveredObject == null)
		{
			isVisible = false;
			gameObject.SetActive(false);
		}
	}

	public void Display(string text, bool right = false, float offsetX = 0.5f, float offsetY = 0.5f, int width = 200, bool resizeFreely = false, bool flipYForLowerHalfOfScreen = true)
	{
		message.text = text;
		if (resizeFreely)
		{
			message.overflowMethod = UILabel.Overflow.ResizeFreely;
		}
		else
		{
			message.overflowMethod = UILabel.Overflow.ResizeHeight;
		}
		isVisible = true;
		moveRight = right;
		gameObject.SetActive(true);
		panelOffsetX = offsetX;
		panelOffsetY = offsetY;

		this.flipYForLowerHalfOfScreen = flipYForLowerHalfOfScreen;

		message.width = width;
		Update();
	}

	public void Hide()
	{
		isVisible = false;
		moveRight = false;
		gameObject.SetActive(false);
	}
}
