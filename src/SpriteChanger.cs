/*
 * Cycles a UISprite through SpriteNames on each Space press, wrapping back to the first name. It
 * resizes the sprite's width so the padded atlas sprite keeps its aspect ratio at the height
 * recorded in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteChanger : MonoBehaviour 
{
	public int index;
	public List<string> SpriteNames = new List<string>();
	
	public UISprite sprite;
	public int areaHeight;
	public int areaWidth;

	void Start()
	{
		areaHeight = sprite.height;
		areaWidth = sprite.width;
	}
	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.Space))
		{
			index++;
			if(index >= SpriteNames.Count)
			{
				index = 0;
			}
			ChangeSprite();
		}
	}
	void ChangeSprite()
	{
		sprite.spriteName = SpriteNames[index];
		UISpriteData data = sprite.GetAtlasSprite();

		float paddedWidth = data.width + data.paddingLeft + data.paddingRight;
		float paddedHeight = data.height + data.paddingTop + data.paddingBottom;

		Debug.Log(paddedWidth + " " + paddedHeight);

		float aR1 = (float)data.width / (float)data.height;
		float aR2 = paddedWidth / paddedHeight;
		Debug.Log(aR1 + " " + aR2);
		int height = areaHeight;

		// Width is scaled by the padded height ratio. For example, a 100x50 padded sprite in a
		// 25-high area gives a scale of 2 and a width of 50.
		float imageScale = (float)data.height / (float)areaHeight;
		float paddedImageScale = paddedHeight / areaHeight;
		Debug.Log(imageScale + " " + paddedImageScale);
		float paddedWidth2 = paddedWidth / paddedImageScale;
		Debug.Log(paddedWidth2);

		sprite.width = (int)paddedWidth2;
	}
}
