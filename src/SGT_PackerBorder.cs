/// <summary>
/// Border fill modes for the atlas packer: transparent, clamp or repeat.
/// </summary>
public enum SGT_PackerBorder
{
    Transparent,
    Clamp,
    Repeat
}
