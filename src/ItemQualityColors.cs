/*
 * Holds a fixed table of nine colours, the same count as the quality names, built when the type's
 * static data is first used.
 */
using UnityEngine;

public struct ItemQualityColors
{
    public static Color[] Colors = { 
                                     new Color(100, 100, 100),
                                     new Color(190, 190, 190),
                                     new Color(35, 103, 35),
                                     new Color(66, 255, 41),
                                     new Color(95, 112, 255),
                                     new Color(155, 45, 154),
                                     new Color(181, 28, 47),
                                     new Color(251, 135, 35),
                                     new Color(5, 255, 198)
    };
}
