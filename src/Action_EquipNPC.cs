/*
 * During generation, creates and equips gear for each target that is not the player's, from up to
 * four template names, one per slot. Each name is looked up, checked against the expected loot
 * type and instanced at the event level. An empty name, unknown template or wrong type leaves that
 * slot as it was. The weapon is swapped on the entity itself, while armor, helmet and tool reach
 * only a Character's crew member record. Textures are reapplied once after all slots so the paper
 * doll shows the new gear.
 */
using UnityEngine;

public class Action_EquipNPC : EventAction {

    private string entity;
    private string weaponName;
    private string armorName;
    private string helmetName;
    private string toolName;

    public Action_EquipNPC(string entityID, string weapon, string armor, string helmet, string tool) {
        entity = entityID;

        weaponName = weapon;
        armorName = armor;
        helmetName = helmet;
        toolName = tool;
    }

    public override void Generate() {

        if (!WillHappen())
            return;

        ForEachTarget(entity, (e) => {

            GameEntity gameEntity = (GameEntity)e;

            if (gameEntity != null && !gameEntity.IsPlayerOrOwnedByPlayer()) {

                // Character is null for entities that are not characters, and then only the weapon
                // slot has an effect.
                Character character = gameEntity as Character;

                if (!string.IsNullOrEmpty(weaponName)) {
                    Loot weaponLoot = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(weaponName);
                    // The type check keeps, for example, an armour template named in the weapon
                    // slot from being equipped as a weapon.
                    if (weaponLoot != null && weaponLoot.type == LootType.weapon) {
                        InventoryWeaponItem weapon = InventoryManager.instance.CreateRandomFromModel(weaponLoot.lootName, randomEvent.eventLevel) as InventoryWeaponItem;

                        if (weapon != null) {
                            // The current weapon is destroyed before the new one is added, and the
                            // Weapon returned by AddWeapon is then made current.
                            gameEntity.DestroyCurrentWeapon();
                            Weapon droppedWeapon = gameEntity.AddWeapon(weapon);
                            gameEntity.SetCurrentWeapon(droppedWeapon);

                            if (character != null)
                                character.crewMember.weapon = weapon;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(armorName)) {
                    Loot armorLoot = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(armorName);
                    if (armorLoot != null && armorLoot.type == LootType.armour) {

                        // The as cast gives null if the created item is not armor, which skips the
                        // slot.
                        InventoryArmorItem armor = InventoryManager.instance.CreateRandomFromModel(armorLoot.lootName, randomEvent.eventLevel) as InventoryArmorItem;

                        if (armor != null) {
                            if (character != null)
                                character.crewMember.armor = armor;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(helmetName)) {
                    Loot helmetLoot = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(helmetName);
                    if (helmetLoot != null && helmetLoot.type == LootType.helmet) {

                        InventoryHelmetItem helmet = InventoryManager.instance.CreateRandomFromModel(helmetLoot.lootName, randomEvent.eventLevel) as InventoryHelmetItem;

                        if (helmet != null) {
                            if (character != null)
                                character.crewMember.helmet = helmet;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(toolName)) {
                    Loot toolLoot = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate(toolName);

                    if (toolLoot != null && toolLoot.type == LootType.tool) {
                        InventoryToolItem tool = InventoryManager.instance.CreateRandomFromModel(toolLoot.lootName, randomEvent.eventLevel) as InventoryToolItem;

                        if (tool != null) {
                            if (character != null)
                                character.crewMember.tool = tool;
                        }
                    }
                }

                // Runs after all four slots, so the textures are applied once whatever changed.
                if (character != null && character.paperDoll != null)
                    character.paperDoll.ApplyTextures();
            }
        });
    }

    public override EventAction Clone(RandomEvent myEvent) {
        Action_EquipNPC eventAction = new Action_EquipNPC(entity, weaponName, armorName, helmetName, toolName);
        eventAction.CloneFrom(this, myEvent);
        return eventAction;
    }
}
