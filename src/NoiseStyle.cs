/// <summary>
/// Four noise style options, Linear through Fourth, valued 0 to 3.
/// </summary>
public enum NoiseStyle
{
    Linear,
    Second,
    Third,
    Fourth
}
