/// <summary>
/// Texture layers of a character paperdoll, from body and face through armor and hair to tool.
/// </summary>
public enum PaperdollTexture
{
    body,
    face,
    armor,
    accessory,
    hair,
    helmet,
    tool
}
