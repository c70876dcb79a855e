/// <summary>
/// Tags what kind of object is hovered; none is zero, so a default value means no type.
/// </summary>
public enum HoveredObjectType
{
    none,
    entity,
    doorControl,
    elevatorButton,
    lootContainer,
    trap,
    destroyableObject,
    door,
    lootItem,
    roomControl
}
