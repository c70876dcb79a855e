/// <summary>
/// Mouse button numbers as Input.GetMouseButton takes them.
/// </summary>
public enum MouseButton
{
    left,
    right
}
