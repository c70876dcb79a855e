namespace HostSend
{
    /// <summary>
    /// Host-side senders for the entitySync packet group. Each method writes its fields in a fixed
    /// order, and the receiving side must read them back in exactly that order and with the same
    /// widths.
    /// </summary>
    public static class EntitySync
    {
        /// <summary>
        /// Wraps from 255 back to 0, so receivers comparing indices have to allow for the wrap.
        /// </summary>
        private static byte sentPacketCounter = 0;

        #region Syncing

        /// <summary>
        /// Sends every entity's full state unreliably, so a dropped packet is simply superseded by
        /// the next one. The leading counter and fixedTime let receivers order packets and discard
        /// stale ones.
        /// </summary>
        public static void FullSync(System.Collections.Generic.List<HostEntity> entities)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.fullSync,
                NetPacket.Reliability.unreliableImmediate);

            // Reads the current value and then advances it, so the first packet carries index 0
            // and the 257th carries 0 again.
            byte index = sentPacketCounter; sentPacketCounter++;
            packet.Write(index);
            packet.Write(NetTime.fixedTime);

            // Write amount of entities
            ushort entityCount = (ushort)entities.Count;
            packet.Write(entityCount);

            // The loop is bounded by the truncated count, so the number of entries written always
            // matches the count field.
            for (ushort i = 0; i < entityCount; i++)
            {
                HostEntity entity = entities[i];
                // The parent is written before the entity's own data so the receiver can find the
                // entity first and then hand the rest of the stream to it.
                packet.Write(entity.parent); // Write the entity's parent to packet
                entity.WriteFullSync(packet); // Write the entity's data to packet
            }

            // Send this data to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        /// <summary>
        /// Same layout as FullSync but without the counter and timestamp, and each entity writes
        /// only its minimal state.
        /// </summary>
        public static void MinSync(System.Collections.Generic.List<HostEntity> entities)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.minSync,
                NetPacket.Reliability.unreliableImmediate);

            // Write amount of entities
            ushort entityCount = (ushort)entities.Count;
            packet.Write(entityCount);

            for (ushort i = 0; i < entityCount; i++)
            {
                HostEntity entity = entities[i];
                packet.Write(entity.parent); // Write the entity's parent to packet
                entity.WriteMinSync(packet); // Write the entity's data to packet
            }

            // Send this data to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Damagable

        public static void FireWeaponImmediately(GameEntity entity, Weapon weapon)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.fireWeaponImmediately,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that will be firing its gun
            // The weapon id is narrowed to a byte, so ids above 255 would wrap.
            packet.Write((byte)weapon.id); // Write ID of weapon they'll be firing

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void ProcessBulletRicochet(GameEntity entity, Weapon weapon,
            GameEntity originalTarget, GameEntity ricochetTarget)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.processBulletRicochet,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that used the weapon and shot it
            packet.Write((byte)weapon.id); // Write ID of weapon that caused the ricochet
            packet.Write(originalTarget); // Write target of ricocheting bullet
            packet.Write(ricochetTarget); // Write target of the ricochet

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void AmbushRicochetChain(GameEntity user, GameEntity[] chain)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.ambushRicochetChain,
                NetPacket.Reliability.reliable);

            packet.Write(user); // Write entity that used the weapon and shot it

            // The length is sent as a byte. A chain longer than 255 writes all its entries but
            // announces length mod 256, for example 256 entries announced as 0.
            packet.Write((byte)chain.Length); // Write chain length
            for(int i = 0; i < chain.Length; i++)
            {
                packet.Write(chain[i]); // Write each entity in entity chain
            }

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region AI

        public static void TargetChange(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.targetChange,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity
            // The cast yields null when the target isn't a GameEntity, so the packet carries a
            // null reference in that case.
            packet.Write(entity.target as GameEntity); // Write target

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Health

        public static void HealthChange(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.healthChange,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity
            // Sends the absolute health rather than a delta, so a receiver can apply it without
            // knowing earlier values.
            packet.Write(entity.actualStatics.health); // Write the new health of the entity

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void Damage(GameEntity entity, GameEntity attacker, float damage, Weapon weapon, DamageType type)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.damage,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that recieved damage
            packet.Write(attacker); // Write entity that caused damage (can be null)
            // Health after the damage is sent alongside the damage amount so receivers set the
            // value directly instead of subtracting.
            packet.Write(entity.actualStatics.health); // Post damage health of entity
            packet.Write(damage); // Write amount of damage
            // 255 marks "no weapon", so a real weapon id of 255 could not be told apart from null.
            packet.Write((byte)(weapon != null ? weapon.id : 255)); // Write weapon that caused the damage (can be null)
            packet.Write((byte)type); // Write type of damage

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void Death(GameEntity entity, GameEntity killer)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.death,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that died
            packet.Write(killer); // Write entity that caused damage (can be null)

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void Incapacitated(GameEntity entity, GameEntity killer)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.incapacitated,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that died
            packet.Write(killer); // Write entity that caused damage (can be null)

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void SecondWind(GameEntity entity, GameEntity healer)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.secondWind,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that gets back up
            packet.Write(healer); // Write entity that healed it

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void Dissolve(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.dissolve,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that died

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void SayLine(GameEntity entity, string line, bool confirmation = false)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.sayLine,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity that spoke
            packet.Write(line); // Write line
            packet.Write(confirmation); // Write confirmation

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Character

        /// <summary>
        /// Sent only to the owning player, unlike most events here.
        /// </summary>
        public static void GainExperience(NetPlayer player, Character character, float xpGain)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.gainExperience,
                NetPacket.Reliability.reliable);
            packet.Write(character); // Write character
            // The running total is sent together with the gain so the client can both set its
            // value and show the increase.
            packet.Write(character.stats.experience); // Write new XP
            packet.Write(xpGain); // Write gained XP

            // Send this packet to player who gained xp
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
        }

        public static void GainLevel(Character character)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.gainLevel,
                NetPacket.Reliability.reliable);
            packet.Write(character); // Write character
            packet.Write((byte)character.stats.level); // Write new level
            packet.Write(character.stats.experience); // Write new XP

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region State effects

        public static void AddStatusEffect(StatusEffect effect, bool spreading)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.addStatusEffect,
                NetPacket.Reliability.reliable);

            // The spreading flag goes before the effect's own serialized data, and receivers read
            // it first.
            packet.Write(spreading); // Write if effect is spreading via contagious
            effect.Serialize(packet); // Write status effect

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void RemoveStatusEffect(StatusEffect effect)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.removeStatusEffect,
                NetPacket.Reliability.reliable);

            packet.Write(effect.parentGameEntity); // Write parent game entity
            // The effect is identified by its parent entity plus its ID. The effect's full data is
            // not resent.
            packet.Write(effect.ID); // Write effect ID

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Utility

        public static void SetPosition(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.setPosition,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity
            packet.Write(entity.transform.position); // Write entity position
            packet.Write(entity.overrideDepth); // Write entity override depth

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void CombatRevive(Character character, Room room, UnityEngine.Vector3 position)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.combatRevive,
                NetPacket.Reliability.reliable);

            // A null room means the receiver picks the location. In that case no room ID or
            // position is written, so the packet is shorter.
            bool overrideLocation = room == null;

            packet.Write(character);
            packet.Write(overrideLocation);
            if (!overrideLocation)
            {
                packet.Write(room.roomID);
                packet.Write(position);
            }

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void ToggleStealth(GameEntity entity, bool enable, bool effect)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.toggleStealth,
                NetPacket.Reliability.reliable);

            packet.Write(entity);
            packet.Write(enable);
            packet.Write(effect);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void Teleport(GameEntity entity, bool beamIn, bool soundEffect, bool switchCameraTarget)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.teleport,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity
            packet.Write(beamIn);
            packet.Write(soundEffect);
            packet.Write(switchCameraTarget);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void DummyHit(GameEntity dummy, GameEntity attacker, bool rewardsXP)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.dummyHit,
                NetPacket.Reliability.reliable);

            packet.Write(dummy); // Write entity
            packet.Write(attacker);
            packet.Write(rewardsXP);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void ModifierActionProc(GameEntity entity, GameEntity target,
            InventoryItem.EquipSlotType equipSlot, int actionIndex)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.modifierActionProc,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity using tool
            packet.Write(target); // Write entity target

            packet.Write((byte)equipSlot); // Write equipSlot
            packet.Write((byte)actionIndex); // Write action index

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Items and Abilites

        public static void StartUsingTool(GameEntity entity, int toolIndex)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.startUsingTool,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity using tool
            // The index is sent as sbyte, covering -128 to 127. Negative indices survive the cast.
            packet.Write((sbyte)toolIndex); // Write tool index

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void StartUsingToolOnTarget(GameEntity entity, GameEntity target, int toolIndex)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.startUsingToolOnTarget,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity using tool
            packet.Write(target); // Write entity target
            packet.Write((sbyte)toolIndex); // Write tool index

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void StopUsingTool(GameEntity entity, int toolIndex, bool toolWasUsed)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.stopUsingTool,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity using tool
            packet.Write((sbyte)toolIndex); // Write tool index
            packet.Write(toolWasUsed);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void StartToolWarmup(GameEntity entity, int toolIndex)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.startToolWarmup,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity using tool
            packet.Write((sbyte)toolIndex); // Write tool index

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void UseTool(GameEntity entity, GameEntity target, int toolIndex, int seed)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.useTool,
                NetPacket.Reliability.reliable);

            packet.Write(entity); // Write entity using tool
            packet.Write(target); // Write target ID
            packet.Write((sbyte)toolIndex); // Write tool index (can be negative)
            // The seed is shared so every client rolls the same random results for this use.
            packet.Write(seed); // Write random seed, needed for sync

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void SetToolMode(GameEntity entity, int toolIndex, byte toolMode)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.setToolMode,
                NetPacket.Reliability.reliable);

            packet.Write(entity);
            // Written as one byte; the receiver reads it back as sbyte, like the other tool packets.
            packet.Write((byte)toolIndex);
            packet.Write(toolMode);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        /// <summary>
        /// Sent only to the given player. A null character sends nothing.
        /// </summary>
        public static void AbilityUseFailed(NetPlayer player, Character character, byte abilityIndex)
        {
            if (character == null)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.abilityUseFailed,
                NetPacket.Reliability.reliable);

            packet.Write(character);
            packet.Write(abilityIndex);

            // Send this packet to their owner
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
        }

        public static void FireOrbitalBeam(GameEntity character, UnityEngine.Vector2 position)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.fireOrbitalBeam,
                NetPacket.Reliability.reliable);

            packet.Write(character);
            packet.Write(position);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Consumable

        /// <summary>
        /// Uses SendPacketToAll, so the local host receives this packet too. The player argument is
        /// not used in routing.
        /// </summary>
        public static void UseConsumable(NetPlayer player, Character character, ConsumableType type)
        {
            if (character == null)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.useConsumable,
                NetPacket.Reliability.reliable);
            packet.Write(character); // Write ID of character using it
            packet.Write((byte)type); // Write type of consumable

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
        }

        public static void UsePlaceableConsumable(NetPlayer player, Character character, ConsumableType type,
            UnityEngine.Vector2 position)
        {
            if (character == null)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.usePlaceableConsumable,
                NetPacket.Reliability.reliable);
            packet.Write(character); // Write ID of character using it
            // The type goes before the position, and the receiver reads them in that order.
            packet.Write((byte)type); // Write type of consumable
            packet.Write(position); // Write position of consumable to place

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
        }

        #endregion

        #region Spawning

        public static void SpawnEnemy(string modelName, ushort id, UnityEngine.Vector3 position, float floorOffset,
            int randomSeed, GameEntity owner, NetEntity.SpawnFlags flags = NetEntity.SpawnFlags.none)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.spawnEnemy,
                NetPacket.Reliability.reliable);

            packet.Write(modelName);
            packet.Write(id);
            packet.Write(position);
            packet.Write(floorOffset);
            packet.Write(randomSeed);
            packet.Write(owner);
            // Flags are narrowed to a byte, so only the low eight bits reach clients.
            packet.Write((byte)flags);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void SpawnDrone(string modelName, ushort id, UnityEngine.Vector3 position, float floorOffset,
            int randomSeed, GameEntity owner, float damageBonus, bool rotating)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.spawnDrone,
                NetPacket.Reliability.reliable);

            packet.Write(modelName);
            packet.Write(id);
            packet.Write(position);
            packet.Write(floorOffset);
            packet.Write(randomSeed);
            packet.Write(owner);

            packet.Write(damageBonus);
            packet.Write(rotating);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void SpawnTurret(string modelName, ushort id, UnityEngine.Vector3 position,
            float floorOffset, int randomSeed, GameEntity owner)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.spawnTurret,
                NetPacket.Reliability.reliable);

            packet.Write(modelName);
            packet.Write(id);
            packet.Write(position);
            packet.Write(floorOffset);
            packet.Write(randomSeed);
            packet.Write(owner);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Run

        public static void TransferEntityEventID(Room room, GameEntity entity, string id)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.transferEntityEventID,
                NetPacket.Reliability.reliable);

            packet.Write(room.roomID);
            packet.Write(entity);
            packet.Write(id);

            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Movement

        /// <summary>
        /// Nothing is sent while the ship builder is active. Otherwise the packet goes to all
        /// players, the local one included.
        /// </summary>
        public static void SetFormation(NetPlayer player, byte formation, float tightness)
        {
            if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.setFormation,
                NetPacket.Reliability.reliable);

            packet.Write(player.id);
            packet.Write(formation);
            packet.Write(tightness);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet);
        }

        public static void SetEntityMovementFlag(NetPlayer player, GameEntity entity, ClientSend.EntitySync.MovementFlag flag, bool enabled)
        {
            if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.setEntityMovementFlag,
                NetPacket.Reliability.reliable);

            packet.Write(entity);
            packet.Write((byte)flag);
            packet.Write(enabled);

            // Send this packet to the player
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacket(player, packet);
        }

        public static void ToggleSprint(NetPlayer player, bool sprinting)
        {
            if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.toggleSprint,
                NetPacket.Reliability.reliable);

            packet.Write(player.id); // Write ID of player sprinting
            packet.Write(sprinting); // Write bool sprinting status

            // Send this packet to all other remote clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAll(packet, 
                plr => plr != player && !plr.local
            );
        }

        public static void FormLinkWithEntity(GameEntity entity1, GameEntity entity2, GameEntity.LinkType linkType)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.formLinkWithEntity,
                NetPacket.Reliability.reliable);

            // Write entity info
            packet.Write(entity1);
            packet.Write(entity2);
            packet.Write((byte)linkType);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void DisconnectLink(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.disconnectLink,
                NetPacket.Reliability.reliable);

            packet.Write(entity);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Utility

        public static void Mutate(GameEntity mutator, byte stage)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.mutate,
                NetPacket.Reliability.reliable);

            packet.Write(mutator);
            packet.Write(stage);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Objects

        public static void Deactivate(GameEntity enemy, bool fadeOut)
        {
            if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.deactivate,
                NetPacket.Reliability.reliable);

            packet.Write(enemy);
            packet.Write(fadeOut);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void Activate(GameEntity enemy)
        {
            if (MonoSingletonMultiScene<GameManager>.instance.shipBuilder)
                return;

            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.activate,
                NetPacket.Reliability.reliable);

            packet.Write(enemy);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void AttachEntity(GameEntity entity, GameEntity attacher,
            UnityEngine.Vector3 offset, UnityEngine.Vector3 rotation)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.attachEntity,
                NetPacket.Reliability.reliable);

            packet.Write(entity);
            packet.Write(attacher);
            packet.Write(offset);
            packet.Write(rotation);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void DetachEntity(GameEntity entity, GameEntity attacher)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.detachEntity,
                NetPacket.Reliability.reliable);

            packet.Write(entity);
            packet.Write(attacher);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void AttachToPosition(GameEntity entity, UnityEngine.Vector3 position, UnityEngine.Vector3 rotation)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.attachToPosition,
                NetPacket.Reliability.reliable);

            packet.Write(entity);
            packet.Write(position);
            packet.Write(rotation);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void DetachFromPosition(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.detachFromPosition,
                NetPacket.Reliability.reliable);

            packet.Write(entity);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        public static void DestroyGooEffect(GameEntity entity)
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.destroyGooEffect,
                NetPacket.Reliability.reliable);

            packet.Write(entity);

            // Send this packet to all clients
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion

        #region Run State

        public static void DamageMeterUpdate()
        {
            NetPacket packet = NetPacket.Create(
                PacketGroup.entitySync,
                EntitySyncPacket.damageMeterUpdate,
                NetPacket.Reliability.reliable);

            // DamageMeter decides what goes into the packet. Its name suggests changes only, so
            // the receiver must already hold the earlier state.
            DamageMeter.instance.WriteChangesToPacket(packet);
            MonoSingletonMultiScene<NetworkManager>.instance.host.SendPacketToAllExceptLocal(packet);
        }

        #endregion
    }
}
