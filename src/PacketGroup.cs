/// <summary>
/// Top-level network packet groups: core, misc, game state, world sync, entity sync and net debug.
/// </summary>
public enum PacketGroup
{
    core,
    misc,
    gameState,
    worldSync,
    entitySync,
    netDebug
}
