/// <summary>
/// Enumerates the bindable player inputs: movement, camera, abilities, items, chat, crew and
/// formation selection, consumables and dialog confirmation.
/// </summary>
public enum InputAction
{
    move,
    interact,
    useTool,
    pause,
    moveCamLeft,
    moveCamRight,
    toggleCombatPanel,
    minimap,
    viewLoot,

    useAbility1,
    useAbility2,
    useAbility3,

    equipItem,
    favoriteItem,

    chat,
    signal,
    playerList,

    moveCamUp,
    moveCamDown,

    stopMovement,
    sprint,

    selectWholeCrew,
    selectCrewMember1,
    selectCrewMember2,
    selectCrewMember3,
    selectCrewMember4,
    selectCrewMember5,
    selectCrewMember6,
    selectCrewMember7,
    selectCrewMember8,

    selectFormation1,
    selectFormation2,
    selectFormation3,
    selectFormation4,
    selectFormation5,
    holdPosition,
    focusCamera,
    confirmDialog,
    toggleCombatInventory,
    useConsumable1,
    useConsumable2,
    useConsumable3,
    stopEverything,
    useSkillbarSlot4,

    /// <summary>
    /// numActions sits last, so it equals the number of actions above it; inserting a member
    /// earlier shifts every later value, which matters wherever these values are stored.
    /// </summary>
    numActions,
}
