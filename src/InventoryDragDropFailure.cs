/// <summary>
/// Reasons an inventory drag-and-drop is refused; none is zero, the default, meaning no failure.
/// </summary>
public enum InventoryDragDropFailure
{
    none,
    inactiveSlot,
    wrongSlot,
    stimPack,
    weightLimit,
    levelLimit,
    twoHander,
    bigTool,
    meleeRanged,
    rangedTool,
	statDependencyPreventsRemoval
}
