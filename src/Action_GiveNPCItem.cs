/*
 * Gives each target that is not the player's an item in the post-generation pass, but only if this
 * action happened. The item is created from a model name at the event level, using either the
 * default quality table or one fixed to a quality. It may be renamed and is then placed by its
 * type. Weapons are equipped on the entity, while armor, helmet and tool go only to a Character's
 * crew member record. Textures are refreshed at the end.
 */
using UnityEngine;

public class Action_GiveNPCItem : EventAction {

    private string entity;
    private string itemModel;
    private string itemUniqueName;
    private ItemQuality itemQuality;

    public Action_GiveNPCItem(string entityID, string item, string uniqueName, ItemQuality quality) {
        entity = entityID;
        itemModel = item;
        itemUniqueName = uniqueName;
        itemQuality = quality;
    }

    public override void PostGenerate() {
        // This pass checks the happened flag instead of calling WillHappen.
        if (!happened)
            return;

        ForEachTarget(entity, GiveEntityItem);
    }

    private void GiveEntityItem(Entity e) {
        GameEntity gameEntity = (GameEntity)e;

        if (gameEntity == null || gameEntity.IsPlayerOrOwnedByPlayer() || string.IsNullOrEmpty(itemModel))
            return;

        // numTypes acts as the choice for the default table. Any other quality builds a table for
        // just that quality.
        QualityTable table = (itemQuality == ItemQuality.numTypes) ? QualityTable.defaultTable : new QualityTable(itemQuality);
        InventoryItem newItem = InventoryManager.instance.CreateRandomFromModel(itemModel, randomEvent.eventLevel, table);
        if (newItem == null)
            return;

        if (!string.IsNullOrEmpty(itemUniqueName)) {
            // A unique name replaces the item's name, and its base name is passed along as well.
            newItem.SetName(itemUniqueName, newItem.baseName);
        }

        Character character = gameEntity as Character;

        // Items of any other type hit default: they are created but not placed anywhere.
        switch (newItem.type) {
            case InventoryItem.Type.weapon: {
                InventoryWeaponItem weapon = newItem as InventoryWeaponItem;
                if (weapon != null) {
                    gameEntity.DestroyCurrentWeapon();
                    Weapon equippedWeapon = gameEntity.AddWeapon(weapon);
                    gameEntity.SetCurrentWeapon(equippedWeapon);

                    if (character != null)
                        character.crewMember.weapon = weapon;
                }
                break;
            }
            case InventoryItem.Type.armour: {
                InventoryArmorItem armor = newItem as InventoryArmorItem;
                if (armor != null) {
                    if (character != null)
                        character.crewMember.armor = armor;
                }
                break;
            }
            case InventoryItem.Type.helmet: {
                InventoryHelmetItem helmet = newItem as InventoryHelmetItem;
                if (helmet != null) {
                    if (character != null)
                        character.crewMember.helmet = helmet;
                }
                break;
            }
            case InventoryItem.Type.tool: {
                InventoryToolItem tool = newItem as InventoryToolItem;
                if (tool != null) {
                    if (character != null)
                        character.crewMember.tool = tool;
                }
                break;
            }
            default: {
                break;
            }
        }


        // Runs for every created item type, so a character whose item was not equipped still gets
        // a texture refresh.
        if (character != null && character.paperDoll != null)
            character.paperDoll.ApplyTextures();
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_GiveNPCItem eventAction = new Action_GiveNPCItem(entity, itemModel, itemUniqueName, itemQuality);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
