/// <summary>
/// Shadow occluder kinds: a ring or a planet.
/// </summary>
public enum SGT_ShadowOccluder
{
    Ring,
    Planet
}
