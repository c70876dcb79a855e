using UnityEngine;
using System.Collections;

/// <summary>
/// Hologram standing at the spot where a character is being cloned back. FadeOut fades its
/// sprites away and then removes it.
/// </summary>
public class ResurrectHologram : MonoBehaviour
{
    public float fadeOutTime = 0.5f;

    private Character parentCharacter;

    public void SetParent(Character character)
    {
        parentCharacter = character;
    }

    public void FadeOut()
    {
        StartCoroutine(FadeOutAndDestroy());
    }

    private IEnumerator FadeOutAndDestroy()
    {
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        float[] startAlphas = new float[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
        {
            startAlphas[i] = sprites[i].color.a;
        }

        for (float t = 0f; t < fadeOutTime; t += Time.deltaTime)
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                Color color = sprites[i].color;
                color.a = startAlphas[i] * (1f - t / fadeOutTime);
                sprites[i].color = color;
            }
            yield return null;
        }

        Destroy(gameObject);
    }
}
