/*
 * Returns a fresh fixed Vector2 for each of two armor kinds; both values are equal.
 */
using UnityEngine;

public class ArmorUV {

    public Vector2 light_infantry_armor {
        get { return new Vector2(0.125f, 0.156f); }
    }

    public Vector2 heavy_infantry_armor {
        get { return new Vector2(0.125f, 0.156f); }
    }
}
