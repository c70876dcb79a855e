/// <summary>
/// Band positions, six in all; numMusicians equals 6 and counts them.
/// </summary>
public enum Musician
{
    singer,
    trumpet,
    guitar,
    keys,
    bass,
    drums,
    numMusicians
}
