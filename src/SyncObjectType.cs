/// <summary>
/// SyncObjectType currently has a single value, entity.
/// </summary>
public enum SyncObjectType
{
    entity,
}
