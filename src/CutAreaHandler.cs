/*
 * Sets shader values once at start so that sprite materials can clip to a rectangle. cutArea is a
 * centre and size relative to the object's position, converted into world min and max corners for
 * _CutRect. _Size carries the sprite's world bounds size and its texture size in pixels times
 * 0.01. The same values are written for the main renderer and for each additional renderer.
 */
using UnityEngine;

public class CutAreaHandler : MonoBehaviour
{
    public Rect cutArea;
    private Rect prevCutArea;
    public SpriteRenderer renderer;
    public SpriteRenderer[] additionalRenderers;

    // Start is called before the first frame update
    void Start()
    {
        float spriteWidth = renderer.sprite.bounds.max.x - renderer.sprite.bounds.min.x;
        float spriteHeight = renderer.sprite.bounds.max.y - renderer.sprite.bounds.min.y;
        // Example: with the object at (5,2) and cutArea centred at (1,0) with size 2x4, _CutRect
        // is (5,0,7,4).
        renderer.material.SetVector("_CutRect", new Vector4(transform.position.x + (cutArea.x - cutArea.width / 2), transform.position.y + (cutArea.y - cutArea.height / 2), transform.position.x + (cutArea.x + cutArea.width / 2), transform.position.y + (cutArea.y + cutArea.height / 2)));
        // Reading .material gives each renderer its own material instance, so these values do not
        // change the shared material.
        renderer.material.SetVector("_Size", new Vector4(spriteWidth, spriteHeight, renderer.sprite.texture.width * 0.01f, renderer.sprite.texture.height * 0.01f));

        foreach (SpriteRenderer additionalRenderer in additionalRenderers)
        {
            spriteWidth = additionalRenderer.sprite.bounds.max.x - additionalRenderer.sprite.bounds.min.x;
            spriteHeight = additionalRenderer.sprite.bounds.max.y - additionalRenderer.sprite.bounds.min.y;
            additionalRenderer.material.SetVector("_CutRect", new Vector4(transform.position.x + (cutArea.x - cutArea.width / 2), transform.position.y + (cutArea.y - cutArea.height / 2), transform.position.x + (cutArea.x + cutArea.width / 2), transform.position.y + (cutArea.y + cutArea.height / 2)));
            additionalRenderer.material.SetVector("_Size", new Vector4(spriteWidth, spriteHeight, additionalRenderer.sprite.texture.width * 0.01f, additionalRenderer.sprite.texture.height * 0.01f));
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
