/// <summary>
/// Kinds of hackable target; numTypes sits last, equals 3 and counts the real kinds.
/// </summary>
public enum HackableType
{
    roomControl,
    entity,
    trap,
    numTypes
}
