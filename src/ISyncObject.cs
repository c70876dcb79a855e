/// <summary>
/// Contract for network-synced objects: each gets a ushort id, creates numbered snapshots, writes
/// them relative to a previous snapshot number, reads them back and interpolates.
/// </summary>
public interface ISyncObject
{
    ushort id { get; }
    SyncObjectType syncType { get; }
    int snapshotMaxSize { get; }

    void SetNetworkID(ushort id);
    void InitializeSyncStuff();
    bool RequiresSyncing();

    void CreateSnapshot(uint snapshot, float time = 0);
    void WriteSnapshot(NetPacket p, uint previous);
    void ReadSnapshot(NetPacket p);

    void ProcessInterpolation();
}
