/// <summary>
/// Surface configuration choice: sphere or cube.
/// </summary>
public enum SGT_SurfaceConfiguration
{
    Sphere,
    Cube
}
