/*
 * Keeps a floating label anchored to a world point, types out its text over displayTime, then
 * holds the full text, fades out and removes itself. Setup must run first: it stores the text and
 * start time, starts a short fade-in and positions the label at once. Each LateUpdate projects the
 * anchor through the main camera to the screen and back into the NGUI camera's world, keeping the
 * label's own z. FadeIn and FadeOut share one coroutine slot, so starting either one stops
 * whichever is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScannedHotspot : MonoBehaviour 
{
	public UILabel label;
    public Vector3 worldPosition;
    public float displayTime = 3.0f;
    public float fadeTime = 0.5f;
    
    int currentChar = 0;
    string text;

    float startTime;
	bool destroyed;

    Coroutine fadeRoutine;

    public List<UIWidget> fadeElements = new List<UIWidget>();

    void Start() 
	{
		
	}
	
	void LateUpdate () 
	{
		Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPosition);
		Camera NGUICameraForLayer = NGUITools.FindCameraForLayer(this.gameObject.layer);
		Vector3 worldPos = NGUICameraForLayer.ScreenToWorldPoint(screenPos);
		this.transform.position = new Vector3(worldPos.x, worldPos.y, this.transform.position.z);
		
		if (Time.time < startTime + displayTime)
        {
			// The text is revealed like a typewriter: with 10 characters and displayTime 3, at 1.5
			// seconds t is 0.5 and the first 5 characters show.
			float t = (Time.time - startTime) / displayTime;
			int charCount = Mathf.FloorToInt(text.Length * t);
			label.text = text.Substring(0, charCount);
		}
		else
		{
			// The destroyed flag makes the fade and destroy start only once. The fade waits 3
			// seconds and lasts 1 second, and the object is destroyed 6 seconds after the reveal
			// ends.
			if (destroyed == false)
			{
				label.text = text;
				destroyed = true;
				FadeOut(1.0f, 3.0f);
				Destroy(gameObject, 6.0f);
			}
		}
	}

    public void FadeIn(float duration)
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine = StartCoroutine(FadeInCoroutine(duration));
    }

    public void FadeOut(float duration, float delay = 0.0f)
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        fadeRoutine = StartCoroutine(FadeOutCoroutine(duration, delay));
    }

    IEnumerator FadeOutCoroutine(float duration, float delay = 0.0f)
    {
        if (delay > 0.0f)
            yield return new WaitForSeconds(delay);

        float fadeStartTime = Time.time;
        while (Time.time < fadeStartTime + duration)
        {
            float elapsedTimePrc = (Time.time - fadeStartTime) / duration;

            foreach (UIWidget widget in fadeElements)
            {
                widget.alpha = Mathf.Clamp01(1.0f - elapsedTimePrc);
            }

            yield return null;
        }

        // After the loop, alpha is set to the exact end value, since the last frame's fraction
        // stays below 1.
        foreach (UIWidget widget in fadeElements)
        {
            widget.alpha = 0.0f;
        }

        yield return null;
    }

    IEnumerator FadeInCoroutine(float duration)
    {
        float fadeStartTime = Time.time;
        while (Time.time < fadeStartTime + duration)
        {
            float elapsedTimePrc = (Time.time - fadeStartTime) / duration;

            foreach (UIWidget widget in fadeElements)
            {
                widget.alpha = Mathf.Clamp01(elapsedTimePrc);
            }

            yield return null;
        }

        foreach (UIWidget widget in fadeElements)
        {
            widget.alpha = 1.0f;
        }

        yield return null;
    }

	public void Setup(string textToDisplay, Vector3 worldAnchor)
	{
        currentChar = 0;
        text = textToDisplay;
		startTime = Time.time;
		worldPosition = worldAnchor;

        FadeIn(0.2f);
		LateUpdate();
	}
}
