/// <summary>
/// Star placement options: on or inside a sphere, dome, circle or cube, or as an elliptical galaxy.
/// </summary>
public enum SGT_StarfieldDistribution
{
    OnSphere,
    OnDome,
    OnCircle,
    OnCube,
    InSphere,
    InDome,
    InCircle,
    InCube,
    EllipticalGalaxy
}
