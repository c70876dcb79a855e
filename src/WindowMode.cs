/// <summary>
/// WindowMode lists three window modes, and numWindowModes equals their count, 3.
/// </summary>
public enum WindowMode
{
    fullScreen,
    windowed,
    windowedBorderless,
    numWindowModes,
}
