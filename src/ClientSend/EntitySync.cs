/*
 * Client-side senders for the entitySync packet group. Each method builds one packet with
 * NetPacket.Create, writes its arguments in a fixed order and passes it to the client connection's
 * SendPacket, so the order of the Write calls is that packet's layout. Entities, room IDs, vectors
 * and narrowed bytes are written directly, with no client-side validation beyond a few early
 * returns: SelectCharacters skips an empty list, SetLeader skips a null character, and
 * RequestFormation, RequestEntityMovementFlag and ToggleSprint send nothing in map view mode.
 * WorldSnapshotAck is the only sender here that uses unreliableImmediate instead of reliable
 * delivery.
 */
using UnityEngine;

namespace ClientSend {
    public static class EntitySync {

        /// <summary>
        /// RequestEntityMovementFlag sends these values as a single byte, so their declaration
        /// order sets the wire value: holdPosition is 0 and stopMovement is 5. Reordering the
        /// members or inserting a new one changes what is sent for the existing flags.
        /// </summary>
        public enum MovementFlag {
            holdPosition, holdPositionGlobal, stopAllTasks, attackMyTarget, automaticTool, stopMovement
        }

        /// <summary>
        /// Sends the snapshot number unchanged. With unreliableImmediate delivery the
        /// acknowledgement can be lost, and nothing in this method resends it.
        /// </summary>
        public static void WorldSnapshotAck(uint snapshot) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.worldSnapshotAck, NetPacket.Reliability.unreliableImmediate);
            p.Write(snapshot);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// The effect is identified by its ID rather than written as an object, and it follows the
        /// character entity.
        /// </summary>
        public static void RemoveStatusEffectByClicking(GameEntity character, StatusEffect effect) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.removeStatusEffectByClicking, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(effect.ID);
            NetworkManager.instance.client.SendPacket(p);
        }


        /// <summary>
        /// The layout is character, room ID, then the full position. This is the only sender here
        /// that writes a Vector3; every other position is a Vector2.
        /// </summary>
        public static void CombatRevive(Character character, Room room, Vector3 position) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.combatRevive, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(room.roomID);
            p.Write(position);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void SetToolTarget(GameEntity entity, GameEntity target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.setToolTarget, NetPacket.Reliability.reliable);
            p.Write(entity);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void SetToolTargetPosition(GameEntity entity, Vector3 position) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.setToolTargetPosition, NetPacket.Reliability.reliable);
            p.Write(entity);
            // The cast drops z, so only x and y are sent. For example, (3, 4, 7) goes out as (3,
            // 4).
            p.Write((Vector2)position);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// toolIndex is narrowed to a byte, so only 0 to 255 arrive intact. Under default unchecked
        /// arithmetic, 256 is sent as 0 and -1 as 255. The mode byte follows it.
        /// </summary>
        public static void SetToolMode(GameEntity entity, int toolIndex, byte mode) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.setToolMode, NetPacket.Reliability.reliable);
            p.Write(entity);
            p.Write((byte)toolIndex);
            p.Write(mode);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// The layout is caster, target entity, then the ability index narrowed to a byte, which
        /// has the same 0 to 255 range as toolIndex in SetToolMode.
        /// </summary>
        public static void RequestUseAbility(Character character, GameEntity target, int ability) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.requestUseAbility, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(target);
            p.Write((byte)ability);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// The hackable is not written as an entity. NetUtils.WriteHackableToPacket serializes it,
        /// so the helper decides what follows the character.
        /// </summary>
        public static void ActivateHacking(Character character, IHackable hackable) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateHacking, NetPacket.Reliability.reliable);
            p.Write(character);
            NetUtils.WriteHackableToPacket(p, hackable);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// ActivatePainSuppression, ActivateTractorBeam and ActivateTranquilizerDart use the same
        /// layout, caster entity then target entity. Only the packet ID tells them apart.
        /// </summary>
        public static void ActivatePainSuppression(Character character, GameEntity target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activatePainSuppression, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void ActivateTractorBeam(Character character, GameEntity target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateTractorBeam, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// ActivateEMP and ActivateSmokeBomb aim at a ground point. They send a Vector2 after the
        /// caster instead of a target entity.
        /// </summary>
        public static void ActivateEMP(Character character, Vector2 target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateEMP, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void ActivateSmokeBomb(Character character, Vector2 target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateSmokeBomb, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void ActivateTranquilizerDart(Character character, GameEntity target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateTranquilizerDart, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// A door is sent by its id alone, with no room ID. MoveToControl and AttackObject, by
        /// contrast, pair an id with its room.
        /// </summary>
        public static void ActivateGrenadeDoorOpen(GameEntity character, Door door) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateGrenadeDoorOpen, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(door.id);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void ActivateAssaultFrameDoorOpen(GameEntity character, Door door) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateAssaultFrameDoorOpen, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(door.id);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// The charge target is written as an entity, in the same way as the target of the ability
        /// senders above.
        /// </summary>
        public static void ActivateAssaultFrameEnemyCharge(GameEntity character, GameEntity enemy) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateAssaultFrameEnemyCharge, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(enemy);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void ActivateOrbitalBeam(GameEntity character, Vector2 position) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.activateOrbitalBeam, NetPacket.Reliability.reliable);
            p.Write(character);
            p.Write(position);
            NetworkManager.instance.client.SendPacket(p);
        }


        /// <summary>
        /// The consumable type is written as one byte after the character. UsePlaceableConsumable
        /// uses the same layout and adds the placement point at the end.
        /// </summary>
        public static void UseConsumable(GameEntity character, ConsumableType type) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.useConsumable, NetPacket.Reliability.reliable);
            p.Write(character); p.Write((byte)type);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void UsePlaceableConsumable(GameEntity character, ConsumableType type, Vector2 position) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.usePlaceableConsumable, NetPacket.Reliability.reliable);
            p.Write(character); p.Write((byte)type); p.Write(position);
            NetworkManager.instance.client.SendPacket(p);
        }


        /// <summary>
        /// An empty list returns before any packet is created. Otherwise the count byte comes
        /// first, then the camera flag, then one entity per character in list order. For example,
        /// three characters are sent as 3, flag, c1, c2, c3.
        /// </summary>
        public static void SelectCharacters(System.Collections.Generic.List<Character> characters, bool changeCameraTarget = true) {
            if (characters.Count == 0) {
                return;
            }
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.selectCharacters, NetPacket.Reliability.reliable);
            p.Write((byte)characters.Count);
            p.Write(changeCameraTarget);
            foreach (var character in characters) {
                p.Write(character);
            }
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// A null character returns before a packet is created, so no leader change is sent.
        /// </summary>
        public static void SetLeader(Character character) {
            if (character == null) {
                return;
            }
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.setLeader, NetPacket.Reliability.reliable);
            p.Write(character);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// MoveToPosition, MoveToControl, MoveToNPC, MoveToPlatform, AttackTarget and AttackObject
        /// name no acting character. Each packet carries only its destination or target.
        /// </summary>
        public static void MoveToPosition(Vector2 position) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.moveToPosition, NetPacket.Reliability.reliable);
            p.Write(position);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// A control is identified by its room's ID followed by its own id. AttackObject uses the
        /// same room-then-id pair for destroyable objects.
        /// </summary>
        public static void MoveToControl(RoomControl control) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.moveToControl, NetPacket.Reliability.reliable);
            p.Write(control.room.roomID);
            p.Write(control.id);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void MoveToNPC(GameEntity npc) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.moveToNPC, NetPacket.Reliability.reliable);
            p.Write(npc);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void MoveToPlatform(Vector2 position) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.moveToPlatform, NetPacket.Reliability.reliable);
            p.Write(position);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void AttackTarget(GameEntity target) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.attackTarget, NetPacket.Reliability.reliable);
            p.Write(target);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void AttackObject(DestroyableObject destroyable) {
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.attackObject, NetPacket.Reliability.reliable);
            p.Write(destroyable.room.roomID);
            p.Write(destroyable.id);
            NetworkManager.instance.client.SendPacket(p);
        }

        /// <summary>
        /// Nothing is sent while the game is in map view mode. The formation goes out as a byte and
        /// the tightness as an unchanged float.
        /// </summary>
        public static void RequestFormation(Formation formation, float tightness) {
            if (GameManager.instance.mapViewMode) {
                return;
            }
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.requestFormation, NetPacket.Reliability.reliable);
            p.Write((byte)formation);
            p.Write(tightness);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void RequestEntityMovementFlag(GameEntity entity, MovementFlag flag, bool enabled) {
            if (GameManager.instance.mapViewMode) {
                return;
            }
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.requestEntityMovementFlag, NetPacket.Reliability.reliable);
            // The layout is entity, flag byte (its MovementFlag ordinal), then the enabled bool.
            p.Write(entity); p.Write((byte) flag); p.Write(enabled);
            NetworkManager.instance.client.SendPacket(p);
        }

        public static void ToggleSprint(bool sprinting) {
            if (GameManager.instance.mapViewMode) {
                return;
            }
            var p = NetPacket.Create(PacketGroup.entitySync, EntitySyncPacket.toggleSprint, NetPacket.Reliability.reliable);
            // This also returns early in map view mode. Outside it, only the new sprint state is
            // sent, with no entity.
            p.Write(sprinting);
            NetworkManager.instance.client.SendPacket(p);
        }
    }
}
