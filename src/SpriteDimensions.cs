using UnityEngine;


/// <summary>
/// This class is a utility class for Dynamic Asset depenedcy problem. Some times when generate a EventMap, it needs to know the
/// dimension of particular sprite. This class just stores the dimensions and avoid load the asset when real creating event map
/// Sometimes the actual Sprite doesn't exist in the game, only the person switch from editor -> playtest mode will load the sprite
/// to scene. So we will use this class to record the size -> and save this to prevent the situation we cannot find the correct sprite.
/// </summary>

public class SpriteDimensions
{
    public float width;
    public float height;

    public SpriteDimensions(float w = 0f, float h = 0f)
    {
        this.width = w;
        this.height = h;
    }

    /// <summary>
    /// World-space size from the sprite bounds, so it includes the pixels-per-unit scale. Any mesh
    /// padding in the bounds is kept.
    /// </summary>
    public SpriteDimensions(Sprite sprite)
    {
        this.width = sprite.bounds.max.x - sprite.bounds.min.x;
        this.height = sprite.bounds.max.y - sprite.bounds.min.y;
    }
}
