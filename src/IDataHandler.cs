/// <summary>
/// Contract for a component that loads its files and exposes a uint checksum.
/// </summary>
public interface IDataHandler
{
    uint checksum { get; }

    void LoadFiles();
}
