/*
 * Paints its texture as a colour field at start, then lets a click or drag pick the team colour
 * from it. The chosen colour is previewed on a sprite and is written to SettingsManager only when
 * the drag ends.
 */
using UnityEngine;
using Extensions;

public class UIColourPicker : MonoBehaviour {
	public UITexture texture;
	public UISprite teamColorSprite;
	public UIRoot root;
	
	Color[] pixels;
	Color currentColor;
	
	public Color color { get { return currentColor;}}	
	
	void Start () {
		GameObject rootObject = GameObject.Find("UI Root");
		if(rootObject != null) {
			root = rootObject.GetComponent<UIRoot>();
		}
		currentColor = SettingsManager.instance.teamColor;
		teamColorSprite.color =currentColor;
		Texture2D t = texture.mainTexture as Texture2D;
		if (t != null)
		{
			// Each pixel gets the column fraction as hue and a brightness from 0.5 on the bottom
			// row toward 1 at the top. For example, with width 256, index 300 gives y = 1 and x =
			// 44, so hue 44/256.
			pixels = t.GetPixels();

			int count = pixels.Length;
			int width = t.width;
			int height = t.height;

			for (int i = 0; i < count; i++)
			{
				int y = i / width;
				int x = i - y * width;
				pixels[i] = pixels[i].ParseHSB((float)x / width, 1f, 0.5f + (0.5f * ((float)y / height)), 1f);
			}

			t.SetPixels(pixels);
			// Apply pushes the rewritten pixels to the GPU, and the texture is then reassigned so
			// the widget shows them.
			t.Apply();
			texture.mainTexture = t;
		}
	}
	
	void OnClick() {
		// A single click runs the same pick as a drag and saves the result at once.
		OnDrag(Vector2.zero);
		OnDragEnd ();
	}
	
	public void SetSelectedColor(Color color) {
		currentColor = color;
		teamColorSprite.color = currentColor;
	}
	
	void OnDrag (Vector2 delta)
	{
		Vector2 scale = root.transform.localScale;
		Vector2 newPos = transform.position;
		Vector2 posAbs = Input.mousePosition;
		Vector2 size = NGUITools.screenSize;
		
		// The widget position is divided by the root scale and shifted by half the gap between
		// screen and texture size, which gives the texture's corner in mouse pixel space.
		newPos.x /= scale.x;
		newPos.x +=  (size.x - texture.width) / 2;
		newPos.y /= scale.y;
		newPos.y +=  (size.y - texture.height) / 2;

		Vector2 valPos = posAbs - newPos;
		valPos.x /= texture.width;
		valPos.y /= texture.height;
		
		// The offsets are clamped to 0–1, so a drag past the edge keeps the edge colour.
		currentColor = currentColor.ParseHSB(Mathf.Clamp01(valPos.x), 1f,0.5f + (0.5f * (Mathf.Clamp01(valPos.y))), 1f);
		teamColorSprite.color = currentColor;
	}

	void OnDragEnd()
	{
		SettingsManager.instance.teamColor= currentColor;
	}
}
