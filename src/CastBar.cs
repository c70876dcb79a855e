/*
 * Draws a world-space sprite bar for the Entity on this object. Start spawns it from a prefab,
 * Update keeps it at the owner's position plus offset, and SetProgress shrinks the fill child
 * toward its left edge. With hpBar set, each change starts a yellow trailing effect on the second
 * child, which ProcessEffect drains to the new value in about half a second. Visibility and colour
 * go through coroutines that retry each frame until the bar and its renderers exist.
 */
using System.Collections;
using UnityEngine;

public class CastBar : MonoBehaviour
{
	public GameObject castBarPrefab;

	public Vector3 offset = new Vector3(0f, 0.33f, -5f);

	private GameObject castBar;

	private GameObject barObject;

	private GameObject effectObj;

	private SpriteRenderer spriteRenderer;

	private SpriteRenderer barRenderer;

	private SpriteRenderer effectRenderer;

	private Vector3 originalScale;

	private Vector3 originalTextureScale;

	private bool isVisible = true;

	private Entity parentEntity;

	private float lastFrameProgress = 1f;

	private float flashStartTime;

	private float effectConsumeSpeed;

	private float effectTargetProgress = 1f;

	private float lastProgress = 1f;

	private float currentEffectProgress = 1f;

	private float effectConsumeTime = 0.5f;

	private bool effectTargetMet = true;

	/// <summary>
	/// The spawned bar changes only while this object is active; otherwise only the flag is stored.
	/// </summary>
	public bool visible
	{
		get
		{
			return isVisible;
		}
		set
		{
			if (isVisible != value)
			{
				isVisible = value;
				if (base.gameObject.activeSelf)
				{
					StartCoroutine(TrySetVisible(value));
				}
			}
		}
	}

	private void Start()
	{
		// Spawned with no parent, so Update moves it each frame; the prefab's child 0 must be the
		// fill and child 1 the effect.
		castBar = (GameObject)UnityEngine.Object.Instantiate(castBarPrefab, base.transform.position + offset, Quaternion.identity);
		spriteRenderer = castBar.GetComponent<SpriteRenderer>();
		barObject = castBar.transform.GetChild(0).gameObject;
		originalScale = barObject.transform.localScale;
		originalTextureScale = (Vector3)barObject.renderer.material.GetTextureScale("_MainTex");
		barRenderer = barObject.GetComponent<SpriteRenderer>();
		effectObj = castBar.transform.GetChild(1).gameObject;
		parentEntity = base.gameObject.GetComponent<Entity>();
	}

	private void Update()
	{
		// A disabled Entity leaves its bar where it stands; an object with no Entity always
		// carries its bar along.
		if (parentEntity == null || !parentEntity.disabled)
		{
			castBar.transform.position = base.transform.position + offset;
		}
		if (!effectTargetMet)
		{
			ProcessEffect();
		}
	}

	public void SetProgress(float progress, bool hpBar = false)
	{
		if (progress == 0f && castBar.gameObject.activeSelf && !isVisible)
		{
			Debug.Log("Vittu mitä paskaa");
			visible = false;
			return;
		}
		if (!castBar.gameObject.activeSelf && isVisible)
		{
			castBar.gameObject.SetActive(true);
		}
		// e.g. progress 0.25 gives a quarter of the original width, shifted left by 0.75 of the
		// sprite's half-width so the left edge stays put. The texture is scaled to match, so it is
		// cut off rather than squeezed.
		barObject.transform.localScale = Vector3.Lerp(originalScale, new Vector3(0f, originalScale.y, originalScale.z), 1f - progress);
		barObject.transform.localPosition = Vector3.Lerp(new Vector3(0f, 0f, -0.002f), new Vector3(0f - barRenderer.sprite.bounds.extents.x, 0f, -0.002f), 1f - progress);
		barObject.renderer.material.SetTextureScale("_MainTex", new Vector2(originalTextureScale.x * progress, originalTextureScale.y));
		// The drain speed covers the gap in effectConsumeTime; e.g. 1.0 to 0.7 gives 0.3 / 0.5 =
		// 0.6 per second.
		if (hpBar && progress != lastFrameProgress)
		{
			flashStartTime = Time.time;
			float diff = currentEffectProgress - progress;
			effectConsumeSpeed = diff / effectConsumeTime;
			SetEffectTargetProgress(progress);
		}
		lastFrameProgress = progress;
	}

	/// <summary>
	/// effectRenderer is looked up only inside TrySetColor, so SetColor must have run for a frame
	/// before this is reached.
	/// </summary>
	public void SetEffectTargetProgress(float prog)
	{
		if (effectTargetMet)
		{
			lastProgress = effectTargetProgress;
			currentEffectProgress = lastProgress;
		}
		effectTargetProgress = prog;
		effectTargetMet = false;
		effectRenderer.enabled = true;
	}

	private void ProcessEffect()
	{
		// For the first 0.1 s the effect only tints from white to yellow; after that it drains,
		// then snaps to the target and hides once it passes it.
		if (Time.time - flashStartTime < 0.1f)
		{
			effectRenderer.color = Color.Lerp(Color.white, Color.yellow, (Time.time - flashStartTime) / 0.1f);
			effectRenderer.material.SetColor("_Color", effectRenderer.color);
			effectRenderer.material.SetColor("_GlowColor", effectRenderer.color);
			return;
		}
		effectRenderer.color = Color.yellow;
		effectRenderer.material.SetColor("_Color", Color.yellow);
		effectRenderer.material.SetColor("_GlowColor", Color.yellow);
		if (currentEffectProgress > effectTargetProgress)
		{
			currentEffectProgress -= effectConsumeSpeed * Time.deltaTime;
		}
		if (currentEffectProgress < effectTargetProgress)
		{
			currentEffectProgress = effectTargetProgress;
			effectRenderer.enabled = false;
			effectTargetMet = true;
		}
		else
		{
			effectObj.transform.localScale = Vector3.Lerp(new Vector3(1f, 0.99f, 1f), new Vector3(0f, 0.99f, originalScale.z), 1f - currentEffectProgress);
			effectObj.transform.localPosition = Vector3.Lerp(new Vector3(0f, 0f - 0f, -0.0015f), new Vector3(0f - effectRenderer.sprite.bounds.extents.x, 0f - 0f, -0.0015f), 1f - currentEffectProgress);
			effectObj.renderer.material.SetTextureScale("_MainTex", new Vector2(originalTextureScale.x * currentEffectProgress, originalTextureScale.y));
		}
	}

	public void SetColor(Color color)
	{
		StartCoroutine(TrySetColor(color));
	}

	/// <summary>
	/// Applies the colour at once, then each frame fetches any missing renderer and applies it
	/// again. It stops once both the sprite and bar renderers exist. Each pass also forces the
	/// effect renderer to yellow and hides it.
	/// </summary>
	private IEnumerator TrySetColor(Color color)
	{
		if (spriteRenderer != null)
		{
			spriteRenderer.color = color;
			spriteRenderer.material.SetColor("_Color", color);
		}
		if (barRenderer != null)
		{
			barRenderer.color = color;
			barRenderer.material.SetColor("_Color", barRenderer.color);
		}
		while (true)
		{
			yield return null;
			if (spriteRenderer == null)
			{
				spriteRenderer = castBar.GetComponent<SpriteRenderer>();
			}
			if (barRenderer == null)
			{
				barRenderer = barObject.GetComponent<SpriteRenderer>();
			}
			if (effectRenderer == null)
			{
				effectRenderer = effectObj.GetComponent<SpriteRenderer>();
			}
			if (spriteRenderer != null)
			{
				spriteRenderer.color = color;
				spriteRenderer.material.SetColor("_Color", color);
			}
			if (barRenderer != null)
			{
				barRenderer.color = color;
				barRenderer.material.SetColor("_Color", barRenderer.color);
			}
			if (effectRenderer != null)
			{
				effectRenderer.color = Color.yellow;
				effectRenderer.material.SetColor("_Color", effectRenderer.color);
				effectRenderer.enabled = false;
			}
			if (spriteRenderer != null && barRenderer != null)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Applies at once, then once more each frame until castBar exists, which covers calls made
	/// before Start spawns it.
	/// </summary>
	private IEnumerator TrySetVisible(bool visible)
	{
		if (castBar != null && castBar.gameObject != null)
		{
			castBar.gameObject.SetActive(visible);
		}
		do
		{
			yield return null;
			if (castBar != null && castBar.gameObject != null)
			{
				castBar.gameObject.SetActive(visible);
			}
		}
		while (castBar == null || castBar.gameObject == null);
	}
}
