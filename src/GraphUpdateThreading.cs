/// <summary>
/// Where graph updates run: on the Unity thread, on a separate thread, or separately with
/// initialization on Unity.
/// </summary>
public enum GraphUpdateThreading
{
    UnityThread,
    SeparateThread,
    SeparateAndUnityInit
}
