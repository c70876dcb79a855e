/// <summary>
/// TradeResult is 0 for a successful trade, and each nonzero value names another outcome.
/// </summary>
public enum TradeResult
{
    tradeSucceeded = 0,
    alreadyTrading = 1,
    targetAlreadyTrading = 2,
    playerCancelled = 3,
    playerDisconnected = 4,
    shipBuilder = 5,
    inventoryFull = 6,
}
