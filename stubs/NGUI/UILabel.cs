// Stand-in for NGUI (UI toolkit): sprites, textures and labels keep their state; a label measures its text in a fixed-width font of fontSize.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite, texture and label widgets keep their fields, and a label lays out its text by character
/// count to resize itself and to map positions back to text indices.
/// </summary>
public class UIBasicSprite : UIWidget {
	public enum Type { Simple }
	public enum Flip { Nothing, Vertically }

	public Type type;
	public Flip flip;
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite {
	public UIAtlas atlas;
	[SerializeField] string mSpriteName;

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	public UISpriteData GetAtlasSprite() { return atlas != null ? atlas.GetSprite(mSpriteName) : null; }
}

public class UI2DSprite : UIBasicSprite {
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
	public override Texture mainTexture { get { return mSprite != null ? mSprite.texture : mTexture; } }
}

public class UITexture : UIBasicSprite {
}

public class UIAtlas : MonoBehaviour {
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public UISpriteData GetSprite(string name) { return spriteList.Find(s => s.name == name); }
}

public class UISpriteData {
	public string name;
	public int width, height, paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public class UIFont : MonoBehaviour {
}

public class UILabel : UIWidget {
	public enum Effect { None, Shadow }
	public enum Overflow { ShrinkContent, ResizeFreely, ResizeHeight }

	public UIFont bitmapFont;
	public Font trueTypeFont;
	public int fontSize = 16;
	public Effect effectStyle;
	public Color effectColor = Color.black;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public NGUIText.Alignment alignment;
	public Overflow overflowMethod;
	[SerializeField] string mText = "";

	public string text {
		get { return mText; }
		set { mText = value ?? ""; ProcessText(); }
	}

	float charWidth { get { return fontSize * 0.5f; } }

	// The printed lines: each source line wraps at the width unless the label resizes freely.
	List<string> Lines() {
		List<string> lines = new List<string>();
		// Lines are cut every perLine characters, even mid-word, unlike NGUI, which breaks lines
		// at spaces where it can.
		int perLine = overflowMethod == Overflow.ResizeFreely ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt(mWidth / charWidth));
		foreach (string line in NGUIText.StripSymbols(mText).Split('\n')) {
			string rest = line;
			while (rest.Length > perLine) { lines.Add(rest.Substring(0, perLine)); rest = rest.Substring(perLine); }
			lines.Add(rest);
		}
		return lines;
	}

	public Vector2 printedSize {
		get {
			List<string> lines = Lines();
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			return new Vector2(longest * charWidth, lines.Count * fontSize);
		}
	}

	public void ProcessText() {
		Vector2 size = printedSize;
		// ShrinkContent changes nothing here, unlike NGUI, which lowers the font size until the
		// text fits.
		if (overflowMethod == Overflow.ResizeFreely) SetDimensions(Mathf.CeilToInt(size.x), Mathf.CeilToInt(size.y));
		else if (overflowMethod == Overflow.ResizeHeight) SetDimensions(mWidth, Mathf.CeilToInt(size.y));
	}

	// In a popup list's onChange: the label shows the list's new value.
	public void SetCurrentSelection() {
		if (UIPopupList.current != null) text = UIPopupList.current.value;
	}

	// The index in text of the character printed at the world position.
	public int GetCharacterIndexAtPosition(Vector3 worldPos, bool precise) {
		Vector3 p = transform.InverseTransformPoint(worldPos) - localCorners[1];
		int line = Mathf.FloorToInt(-p.y / fontSize), col = Mathf.FloorToInt(p.x / charWidth);
		List<string> lines = Lines();
		// Outside the text, a call that is not precise gives the text length, unlike NGUI, which
		// picks the nearest character.
		if (line < 0 || col < 0 || line >= lines.Count || col >= lines[line].Length) return precise ? -1 : mText.Length;
		int printed = col;
		for (int i = 0; i < line; i++) printed += lines[i].Length;
		for (int i = 0; i < mText.Length; i++) {
			int close = mText[i] == '[' ? mText.IndexOf(']', i) : -1;
			if (close > i && NGUIText.StripSymbols(mText.Substring(i, close - i + 1)).Length == 0) { i = close; continue; }
			if (mText[i] == '\n') continue;
			if (printed-- == 0) return i;
		}
		return mText.Length;
	}

	public string GetUrlAtPosition(Vector3 worldPos) {
		int index = GetCharacterIndexAtPosition(worldPos, true);
		if (index < 0) return null;
		int start = mText.LastIndexOf("[url=", index);
		if (start < 0) return null;
		int end = mText.IndexOf("[/url]", start);
		if (end >= 0 && end < index) return null;
		start += 5;
		return mText.Substring(start, mText.IndexOf(']', start) - start);
	}
}
