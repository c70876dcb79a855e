/// <summary>
/// Outcome of an atlas pack: success, atlas too small, not enough atlases, or unknown.
/// </summary>
public enum SGT_PackerResult
{
    Success,
    AtlasTooSmall,
    NotEnoughAtlases,
    Unknown
}
