/// <summary>
/// Trim modes for the packer: none, transparent, colour or auto.
/// </summary>
public enum SGT_PackerTrim
{
    None,
    Transparent,
    Colour,
    Auto
}
