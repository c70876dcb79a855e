/// <summary>
/// Holds one member, Version, with its value set explicitly to 90.
/// </summary>
public enum NetCode
{
    Version = 90
}
