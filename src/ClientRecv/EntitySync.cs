/*
 * Applies server-sent entity events on the client: one packet per event, whose first byte picks a
 * handler, which reads the remaining fields in a fixed order and applies them to the matching
 * GameEntity. Every handler reads all of its fixed fields before it checks whether the entities
 * exist, so the read position in the packet stays in step with the sender's field layout even when
 * an entity is missing locally. Most handlers simply ignore the event when an entity is missing.
 * The bulk sync handlers stop reading instead, because per-entity data has no length prefix. Spawn
 * and tool handlers seed UnityEngine.Random with a server-supplied value, so random rolls made
 * during the spawn or use run from the server's seed.
 */
using UnityEngine;
using System;

namespace ClientRecv {
public static class EntitySync
{
    /// <summary>
    /// Entry point for every entity-sync packet. The first byte is cast to EntitySyncPacket and
    /// selects exactly one handler, which consumes the rest of the packet. A byte that matches no
    /// case falls through the switch, and nothing more is read.
    /// </summary>
    public static void Parse(NetPacket p)
    {
        EntitySyncPacket entitySyncP = (EntitySyncPacket)p.ReadByte();

        switch (entitySyncP)
        {
            // A snapshot is read only when a SyncManager instance exists; otherwise the packet is
            // dropped without reading its body.
            case EntitySyncPacket.worldSnapshot:
                // Snapshots are special as they need SyncManager callback to work
                if (SyncManager.instance != null)
                    SyncManager.instance.ReadSnapshot(p);
                break;

            case EntitySyncPacket.fullSync:
                FullSync(p);
                break;
            case EntitySyncPacket.minSync:
                MinSync(p);
                break;
            case EntitySyncPacket.fireWeaponImmediately:
                FireWeaponImmediately(p);
                break;
            case EntitySyncPacket.processBulletRicochet:
                ProcessBulletRicochet(p);
                break;
            case EntitySyncPacket.ambushRicochetChain:
                AmbushRicochetChain(p);
                break;
            case EntitySyncPacket.targetChange:
                TargetChange(p);
                break;
            case EntitySyncPacket.healthChange:
                HealthChange(p);
                break;
            case EntitySyncPacket.damage:
                Damage(p);
                break;
            case EntitySyncPacket.death:
                Death(p);
                break;
            case EntitySyncPacket.incapacitated:
                Incapacitated(p);
                break;
            case EntitySyncPacket.secondWind:
                SecondWind(p);
                break;
            case EntitySyncPacket.dissolve:
                Dissolve(p);
                break;
            case EntitySyncPacket.sayLine:
                SayLine(p);
                break;
            case EntitySyncPacket.gainExperience:
                GainExperience(p);
                break;
            case EntitySyncPacket.gainLevel:
                GainLevel(p);
                break;
            case EntitySyncPacket.addStatusEffect:
                AddStatusEffect(p);
                break;
            case EntitySyncPacket.removeStatusEffect:
                RemoveStatusEffect(p);
                break;
            case EntitySyncPacket.setPosition:
                SetPosition(p);
                break;
            case EntitySyncPacket.combatRevive:
                CombatRevive(p);
                break;
            case EntitySyncPacket.toggleStealth:
                ToggleStealth(p);
                break;
            case EntitySyncPacket.teleport:
                Teleport(p);
                break;
            case EntitySyncPacket.dummyHit:
                DummyHit(p);
                break;
            case EntitySyncPacket.modifierActionProc:
                ModifierActionProc(p);
                break;
            case EntitySyncPacket.startUsingTool:
                StartUsingTool(p);
                break;
            case EntitySyncPacket.startUsingToolOnTarget:
                StartUsingToolOnTarget(p);
                break;
            case EntitySyncPacket.stopUsingTool:
                StopUsingTool(p);
                break;
            case EntitySyncPacket.startToolWarmup:
                StartToolWarmup(p);
                break;
            case EntitySyncPacket.useTool:
                UseTool(p);
                break;
            case EntitySyncPacket.setToolMode:
                SetToolMode(p);
                break;
            case EntitySyncPacket.abilityUseFailed:
                AbilityUseFailed(p);
                break;
            case EntitySyncPacket.fireOrbitalBeam:
                FireOrbitalBeam(p);
                break;
            case EntitySyncPacket.useConsumable:
                UseConsumable(p);
                break;
            case EntitySyncPacket.usePlaceableConsumable:
                UsePlaceableConsumable(p);
                break;
            case EntitySyncPacket.spawnEnemy:
                SpawnEnemy(p);
                break;
            case EntitySyncPacket.spawnDrone:
                SpawnDrone(p);
                break;
            case EntitySyncPacket.spawnTurret:
                SpawnTurret(p);
                break;
            case EntitySyncPacket.transferEntityEventID:
                TransferEntityEventID(p);
                break;
            case EntitySyncPacket.setFormation:
                SetFormation(p);
                break;
            case EntitySyncPacket.setEntityMovementFlag:
                SetEntityMovementFlag(p);
                break;
            case EntitySyncPacket.toggleSprint:
                ToggleSprint(p);
                break;
            case EntitySyncPacket.formLinkWithEntity:
                FormLinkWithEntity(p);
                break;
            case EntitySyncPacket.disconnectLink:
                DisconnectLink(p);
                break;
            case EntitySyncPacket.mutate:
                Mutate(p);
                break;
            case EntitySyncPacket.deactivate:
                Deactivate(p);
                break;
            case EntitySyncPacket.activate:
                Activate(p);
                break;
            case EntitySyncPacket.attachEntity:
                AttachEntity(p);
                break;
            case EntitySyncPacket.detachEntity:
                DetachEntity(p);
                break;
            case EntitySyncPacket.attachToPosition:
                AttachToPosition(p);
                break;
            case EntitySyncPacket.detachFromPosition:
                DetachFromPosition(p);
                break;
            case EntitySyncPacket.destroyGooEffect:
                DestroyGooEffect(p);
                break;
            case EntitySyncPacket.damageMeterUpdate:
                DamageMeterUpdate(p);
                break;
        }
    }

    /// <summary>
    /// Bulk state update. A header of one random-state byte and one float is read once and handed
    /// unchanged to each entity's ReadFullSync, followed by a ushort count of entity records.
    /// </summary>
    private static void FullSync(NetPacket p)
    {
        byte randomState = p.ReadByte();
        float unityState = p.ReadFloat();

        ushort entityCount = p.ReadUShort();

        // Each record is an entity ID followed by a body whose length only the entity's
        // ClientEntity knows, so the records must be read strictly in order.
        for (ushort i = 0; i < entityCount; i++)
        {
            ushort entityID;
            GameEntity entity = p.ReadEntity(out entityID);
            // The entity must exist and have a sync component, because the body is parsed by that
            // component; the cast assumes syncEntity is a ClientEntity on the client.
            if (entity != null && entity.syncEntity != null)
            {
                ClientEntity clientE = (ClientEntity)entity.syncEntity;
                clientE.ReadFullSync(p, randomState, unityState);
            }
            else
            {
                Debug.LogError("FullSync: Entity ID " + entityID + " does not exist, discarding snapshot...");
                // After an unknown ID, later records cannot be located, so every remaining entity
                // in this packet goes without an update until the next sync.
                break; // Skip the rest, we dont know how many bytes this Entity's data uses (varies depending on ai and flags)
            }
        }
    }

    /// <summary>
    /// Same record walk as FullSync but with no shared header; each body is parsed by ReadMinSync,
    /// and the loop stops at the first unknown entity for the same reason.
    /// </summary>
    private static void MinSync(NetPacket p)
    {
        ushort entityCount = p.ReadUShort();

        for (ushort i = 0; i < entityCount; i++)
        {
            ushort entityID;
            GameEntity entity = p.ReadEntity(out entityID);
            if (entity != null && entity.syncEntity != null)
            {
                ClientEntity clientE = (ClientEntity)entity.syncEntity;
                clientE.ReadMinSync(p);
            }
            else
            {
                Debug.LogError("MinSync: Entity ID " + entityID + " does not exist, discarding snapshot...");
                break; // Skip the rest, we dont know how many bytes this Entity's data uses (varies depending on ai flags)
            }
        }
    }

    /// <summary>
    /// Looks up the weapon by its byte ID in the entity's weapon list; List.Find returns null when
    /// no weapon matches, and in that case nothing fires.
    /// </summary>
    private static void FireWeaponImmediately(NetPacket p) {
        GameEntity e = p.ReadEntity();
        byte weaponID = p.ReadByte();

        if(e != null) {
            Weapon w = e.weapons.Find(delegate (Weapon weapon) {
                return weapon.id == weaponID;
            });

            if(w != null)
                w.FireImmediately();
        }
    }

    /// <summary>
    /// Packet order is attacker, weapon ID, bullet, hit entity. All four are read before checking,
    /// and the ricochet runs only if every entity resolves and the attacker owns a weapon with that
    /// ID; the trailing 0 is passed as the ricochet argument.
    /// </summary>
    private static void ProcessBulletRicochet(NetPacket p) {
        GameEntity attackerEntity = p.ReadEntity();
        byte weaponID = p.ReadByte();
        GameEntity bulletEntity = p.ReadEntity();
        GameEntity hitEntity = p.ReadEntity();

        if(attackerEntity != null && bulletEntity != null && hitEntity != null) {
            Weapon w = attackerEntity.weapons.Find(delegate (Weapon weapon) {
                return weapon.id == weaponID;
            });

            if(w != null)
                attackerEntity.ProcessBulletRicochet(w, bulletEntity, hitEntity, 0);
        }
    }

    /// <summary>
    /// Layout is the attacker, a count byte, then that many entity IDs. The target IDs are read
    /// only after the attacker is a Character, the count is non-zero and the attacker has an
    /// AssassinateAbility.
    /// </summary>
    private static void AmbushRicochetChain(NetPacket p) {
        Character attacker = p.ReadEntity() as Character;
        byte chainTargetCount = p.ReadByte();

        if(attacker == null || chainTargetCount == 0) return;

        AssassinateAbility assassinate = attacker.GetAbility<AssassinateAbility>();
        if(assassinate == null) return;

        GameEntity[] targets = new GameEntity[chainTargetCount];
        // Up to 255 targets (byte counter and count); one unresolved target abandons the whole
        // chain rather than building a shorter one.
        for(byte i = 0; i < chainTargetCount; i++) {
            targets[i] = p.ReadEntity();
            if(targets[i] == null)
                return;
        }

        // The array passed here is fully populated with non-null entities, in the order the server
        // sent them.
        assassinate.CreateBulletRicochetChain(targets);
    }

    /// <summary>
    /// The target may be null and is still forwarded, so the server can clear an entity's target as
    /// well as set one.
    /// </summary>
    private static void TargetChange(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity target = p.ReadEntity();
        if(entity != null)
            entity.ForceTargetEntity(target);
    }

    /// <summary>
    /// Overwrites health with the server's absolute value rather than applying a delta, so repeated
    /// packets give the same result.
    /// </summary>
    private static void HealthChange(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        float health = p.ReadFloat();
        if(entity != null && entity.actualStatics != null)
            entity.actualStatics.health = health;
    }

    /// <summary>
    /// Layout: victim, attacker, current health, damage amount, weapon ID, damage type. The weapon
    /// may resolve to null when the attacker has no weapon with that ID, and it is passed through
    /// as null.
    /// </summary>
    private static void Damage(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity attacker = p.ReadEntity();
        float curHealth = p.ReadFloat();
        float damage = p.ReadFloat();
        byte weaponID = p.ReadByte();
        byte damageType = p.ReadByte();

        if (entity != null && attacker != null)
        {
            Weapon w = attacker.weapons.Find(delegate (Weapon weapon) {
                return weapon.id == weaponID;
            });
            // The damage type byte is cast straight to DamageType; the final two flags are passed
            // as false and true.
            entity.OnDamage(attacker, w, damage, (DamageType)damageType, false, true);
            // Written after OnDamage, so the server's health value is what remains, whatever
            // OnDamage computed locally from the damage amount.
            entity.actualStatics.health = curHealth;
        }
    }

    /// <summary>
    /// Requires both victim and attacker; an event whose attacker is unknown locally is dropped
    /// entirely.
    /// </summary>
    private static void Death(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity attacker = p.ReadEntity();
        if(entity != null && attacker != null)
        {
            // Flags are reset only after OnDeath has run; the `is` check also rejects a null
            // syncEntity, so entities without a ClientEntity skip the reset.
            entity.OnDeath(attacker);

            // Reset upcoming input flags, prevent potential unset movement/aim issues
            if(entity.syncEntity != null && entity.syncEntity is ClientEntity)
                ((ClientEntity)entity.syncEntity).ResetFlags();
        }
    }

    /// <summary>
    /// Same shape as Death, calling OnIncapacitated instead and then clearing the ClientEntity's
    /// pending input flags.
    /// </summary>
    private static void Incapacitated(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity attacker = p.ReadEntity();
        if(entity != null && attacker != null)
        {
            entity.OnIncapacitated(attacker);

            // Reset upcoming input flags, prevent potential unset movement/aim issues
            if(entity.syncEntity != null && entity.syncEntity is ClientEntity)
                ((ClientEntity)entity.syncEntity).ResetFlags();
        }
    }

    /// <summary>
    /// Needs both entities resolved; unlike Death and Incapacitated, no input flags are reset here.
    /// </summary>
    private static void SecondWind(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity attacker = p.ReadEntity();
        if(entity != null && attacker != null)
            entity.OnSecondWind(attacker);
    }

    /// <summary>
    /// Single-entity event with no further fields.
    /// </summary>
    private static void Dissolve(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        if(entity != null)
            entity.Dissolve();
    }

    /// <summary>
    /// The line text and ignoreChance come from the server; true is passed as the third argument of
    /// SayLineActual.
    /// </summary>
    static void SayLine(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        string line = p.ReadString();
        bool ignoreChance = p.ReadBool();
        if(entity != null)
            entity.SayLineActual(line, ignoreChance, true);
    }

    /// <summary>
    /// Experience is set to the server's absolute total. shareAmount is always read so the layout
    /// stays fixed, but it is used only on the owning player's client.
    /// </summary>
    static void GainExperience(NetPacket p)
    {
        Character entity = p.ReadEntity() as Character;
        float experience = p.ReadFloat();
        float shareAmount = p.ReadFloat();
        if(entity != null)
        {
            entity.stats.experience = experience;

            // Sharing happens only when the character belongs to the local player and the player's
            // ship has a training module, so exactly one client runs it per gain.
            if (entity.IsOwnedByLocalPlayer() && MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.trainingModule))
            {
                MonoSingleton<LandingPartyHandler>.instance.ShareExperienceWithOthers(entity, shareAmount);
            }
        }
    }

    /// <summary>
    /// Applies a level-up from the server: level, total experience and the threshold for the next
    /// level are all overwritten rather than incremented.
    /// </summary>
    static void GainLevel(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        byte level = p.ReadByte();
        float curExperience = p.ReadFloat();
        if(entity != null)
        {
            entity.stats.level = level;
            entity.stats.experience = curExperience;
            entity.stats.experienceToNextLvl = EntityStats.ExperienceNeededToLvl(level);
            // Free talent points grow by 3 on even levels and 2 on odd ones; reaching level 4 adds
            // 3, level 5 adds 2. The bonus is added to the existing freeTP, so a duplicate packet
            // would grant it twice.
            entity.stats.SetFreeTP(entity.stats.freeTP + (level % 2 == 0 ? 3 : 2));

            // Fully restore health and morale on level up
            entity.actualStatics.health = entity.actualStatics.TotalMaxHealth(false);
            // Morale is raised through ModifyMorale by the full maximum morale, while health is
            // assigned directly to its maximum.
            entity.actualStatics.ModifyMorale(entity.actualStatics.TotalMaxMorale());

            // Sound and effect are purely visual and use the entity's GameObject and transform.
            AudioHandler.instance.PlaySoundFromGO(entity.gameObject, CombatSound.levelUp);

            // Spawn level up "ding" effect
            GameObject go = (GameObject)GameObject.Instantiate(entity.dingPrefab, entity.transform.position + new Vector3(0, 0.05f, -0.5f), Quaternion.identity);
            // The effect is spawned slightly above and in front of the entity (0, 0.05, -0.5) and
            // then follows the entity's transform through FollowParent.
            go.GetComponent<FollowParent>().parent = entity.transform;
        }
    }

    /// <summary>
    /// The spreading flag is read before the effect, because StatusEffect.Deserialize consumes the
    /// rest of the packet, including the entity the effect belongs to.
    /// </summary>
    static void AddStatusEffect(NetPacket p)
    {
        bool isSpreading = p.ReadBool();
        StatusEffect effect = StatusEffect.Deserialize(p);

        // An effect whose parent entity is unknown locally is discarded; the flag picks which add
        // method receives it, and both are passed true.
        if(effect != null && effect.parentGameEntity != null)
        {
            if(isSpreading)
                effect.parentGameEntity.actualStatics.AddNewSpreadingStatusEffect(effect, true);
            else
                effect.parentGameEntity.actualStatics.AddNewStatusEffect(effect, true);
        }
    }

    /// <summary>
    /// The type byte is forwarded as-is to RemoveStatusEffect.
    /// </summary>
    static void RemoveStatusEffect(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        byte type = p.ReadByte();
        if(entity != null)
            entity.actualStatics.RemoveStatusEffect(type);
    }

    /// <summary>
    /// snapRotation is forwarded to GameEntity.SetPosition with the position.
    /// </summary>
    static void SetPosition(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        Vector3 position = p.ReadVector3();
        bool snapRotation = p.ReadBool();
        if(entity != null)
            entity.SetPosition(position, snapRotation);
    }

    /// <summary>
    /// Layout depends on revivingFromDeath: only when it is false do a room ID and a position
    /// follow. When it is true, room stays null and pos stays Vector3.zero, and those defaults are
    /// passed on.
    /// </summary>
    static void CombatRevive(NetPacket p)
    {
        Character entity = p.ReadEntity() as Character;
        bool revivingFromDeath = p.ReadBool();
        Room room = null;
        Vector3 pos = Vector3.zero;

        if(!revivingFromDeath) {
            ushort roomID = p.ReadUShort();
            pos = p.ReadVector3();

            // The ushort ID is widened to int for the map lookup; an unknown ID yields whatever
            // GetRoom returns.
            room = MonoSingleton<IMap>.instance.GetRoom((int)roomID);
        }

        if(entity != null) {
            // The revive goes through the character's landing-party grid button; characters
            // without a button are not revived on this client.
            UILandingPartyGridButton button = MonoSingleton<LandingPartyGrid>.instance.GetCharacterButton(entity);
            if(button != null)
                entity.CombatTeleportClone(room, pos, button, false);
        }
    }

    /// <summary>
    /// Both flags are forwarded with true as the third argument of ApplyStealthEffect.
    /// </summary>
    static void ToggleStealth(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        bool enabled = p.ReadBool();
        bool activateBonus = p.ReadBool();
        if(entity != null)
            entity.ApplyStealthEffect(enabled, activateBonus, true);
    }

    /// <summary>
    /// Three flags are read in this order: into ship, instant, follow.
    /// </summary>
    static void Teleport(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        bool intoShip = p.ReadBool();
        bool instant = p.ReadBool();
        bool shouldFollow = p.ReadBool();

        // Whether the teleport is followed is decided locally: true only for the character
        // selected in the SkillBar while the RTS camera setting is off.
        if(entity != null)
            entity.Teleport(intoShip, instant, entity == SkillBar.instance.character && !Singleton<SettingsManager>.instance.RTSCamera, true, true);
    }

    /// <summary>
    /// The IsType check guards the cast: only entities typed as dummy are cast to DummyEntity, and
    /// the attacker must also resolve.
    /// </summary>
    static void DummyHit(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity attacker = p.ReadEntity();
        bool playerForce = p.ReadBool();
        if(entity != null && entity.IsType(GameEntityType.dummy) && attacker != null)
            ((DummyEntity)entity).OnDummyHit(attacker, playerForce);
    }

    /// <summary>
    /// Replays an item action proc. The item is chosen by equip slot and the action by its index in
    /// that item's action list.
    /// </summary>
    static void ModifierActionProc(NetPacket p)
    {
        GameEntity target = p.ReadEntity();
        GameEntity attacker = p.ReadEntity();
        InventoryItem.EquipSlotType slotType = (InventoryItem.EquipSlotType)p.ReadByte();
        byte actionIndex = p.ReadByte();

        if(target != null) {
            InventoryItem item = null;
            // Weapon slots read the item from the target itself, which works for NPCs too.
            if(slotType == InventoryItem.EquipSlotType.weapon) {
                item = target.weapon.actualStats;
            } else if(slotType == InventoryItem.EquipSlotType.secondaryWeapon) {
                item = target.secondaryWeapon.actualStats;
            } else if(!target.isNPC) {
                CrewMember cm = ((Character)target).crewMember;
                switch(slotType) {
                    case InventoryItem.EquipSlotType.armour:
                        item = cm.armor;
                        break;
                    case InventoryItem.EquipSlotType.helmet:
                        item = cm.helmet;
                        break;
                    case InventoryItem.EquipSlotType.tool:
                        item = cm.tool;
                        break;
                }
            }

            // The index is a byte, so only the upper bound needs checking; an index past the end
            // of the list, or a missing item, skips the proc.
            if(item != null && actionIndex < item.actions.Count)
                item.actions[actionIndex].Proc(target, attacker, item);
        }
    }

    /// <summary>
    /// The signed index selects the tool handler through GetToolUsage; a user without that handler
    /// ignores the event.
    /// </summary>
    static void StartUsingTool(NetPacket p) {
        GameEntity user = p.ReadEntity();
        sbyte index = p.ReadSByte();

        if(user != null) {
            ToolUsageHandler handler = user.GetToolUsage(index);
            if(handler != null)
                handler.StartUsing(user);
        }
    }

    /// <summary>
    /// When the target cannot be resolved locally, the tool is still started, but without a target.
    /// </summary>
    static void StartUsingToolOnTarget(NetPacket p) {
        GameEntity user = p.ReadEntity();
        GameEntity target = p.ReadEntity();
        sbyte index = p.ReadSByte();

        if(user != null) {
            ToolUsageHandler handler = user.GetToolUsage(index);
            if(handler != null) {
                if(target != null)
                    handler.StartUsing(user, target);
                else
                    handler.StartUsing(user);
            }
        }
    }

    /// <summary>
    /// forceStop is passed to StopUsing unchanged.
    /// </summary>
    static void StopUsingTool(NetPacket p) {
        GameEntity user = p.ReadEntity();
        sbyte index = p.ReadSByte();
        bool forceStop = p.ReadBool();

        if(user != null) {
            ToolUsageHandler handler = user.GetToolUsage(index);
            if(handler != null)
                handler.StopUsing(user, forceStop);
        }
    }

    /// <summary>
    /// Same lookup as StartUsingTool, but calls WarmUp instead of StartUsing.
    /// </summary>
    static void StartToolWarmup(NetPacket p) {
        GameEntity user = p.ReadEntity();
        sbyte index = p.ReadSByte();

        if(user != null) {
            ToolUsageHandler handler = user.GetToolUsage(index);
            if(handler != null)
                handler.WarmUp(user);
        }
    }

    /// <summary>
    /// Layout: user, target, tool index, then an int random seed. The target is always read, even
    /// when the tool does not need one.
    /// </summary>
    static void UseTool(NetPacket p) {
        GameEntity user = p.ReadEntity();
        GameEntity target = p.ReadEntity();
        sbyte index = p.ReadSByte();
        int randomSeed = p.ReadInt();

        if(user != null) {
            ToolUsageHandler handler = user.GetToolUsage(index);
            if(handler != null) {
                // The seed is set immediately before Use, so random rolls made during the use
                // start from the server's seed.
                UnityEngine.Random.seed = randomSeed;
                // targetNeeded picks the overload; for tools that need a target, a null target is
                // still passed through.
                if(handler.targetNeeded) {
                    handler.Use(user, target);
                } else {
                    handler.Use(user);
                }
            }
        }
    }

    /// <summary>
    /// Sets the handler's mode from the server byte; the second argument is true.
    /// </summary>
    static void SetToolMode(NetPacket p) {
        GameEntity user = p.ReadEntity();
        sbyte index = p.ReadSByte();
        byte mode = p.ReadByte();

        if(user != null) {
            ToolUsageHandler handler = user.GetToolUsage(index);
            if(handler != null)
                handler.SetMode(mode, true);
        }
    }

    /// <summary>
    /// The server rejected an ability use. The cooldown the client started locally is reset, and
    /// the UI is told the ability was unavailable.
    /// </summary>
    static void AbilityUseFailed(NetPacket p) {
        Character character = p.ReadEntity() as Character;
        byte abilityIndex = p.ReadByte();

        if(character != null) {
            CharacterAbilityHandler ability = character.GetAbility(abilityIndex);
            if(ability != null) {
                ability.ResetCooldown();
                LandingPartyControlUI.instance.OnUnavailableAbilityUse();
            }
        }
    }

    /// <summary>
    /// Only a user with a LaserScope tool handler fires; the beam position is a 2D point sent by
    /// the server.
    /// </summary>
    static void FireOrbitalBeam(NetPacket p) {
        GameEntity user = p.ReadEntity();
        Vector2 beamPosition = p.ReadVector2();

        if(user != null) {
            LaserScope laserScopeTool = user.GetToolUsage<LaserScope>();
            if(laserScopeTool != null)
                laserScopeTool.FireOrbitalBeam(beamPosition);
        }
    }

    /// <summary>
    /// A fresh handler is created from the type byte for every packet, even before the user is
    /// checked; nothing is used when either is null.
    /// </summary>
    static void UseConsumable(NetPacket p) {
        Character user = p.ReadEntity() as Character;
        ConsumableType consumableType = (ConsumableType)p.ReadByte();

        ConsumableHandler consumable = ConsumableHandler.Create(consumableType);

        if(user != null && consumable != null) {
            consumable.Use(user);
        }
    }

    /// <summary>
    /// The target position must be set before Use, because the same handler instance is used for
    /// both calls.
    /// </summary>
    static void UsePlaceableConsumable(NetPacket p) {
        Character user = p.ReadEntity() as Character;
        ConsumableType consumableType = (ConsumableType)p.ReadByte();
        Vector2 targetPosition = p.ReadVector2();

        ConsumableHandler consumable = ConsumableHandler.Create(consumableType);

        if(user != null && consumable != null) {
            consumable.SetTargetPosition(targetPosition);
            consumable.Use(user);
        }
    }

    /// <summary>
    /// Layout: prefab name, UID, position, floor offset, seed, owner, flags byte. All are read
    /// before the random state is touched.
    /// </summary>
    static void SpawnEnemy(NetPacket p) {
        string prefabName = p.ReadString();
        ushort spawnedEnemyUID = p.ReadUShort();
        Vector3 spawnPos = p.ReadVector3();
        float floorOffset = p.ReadFloat();
        int randomSeed = p.ReadInt();
        GameEntity ownerEntity = p.ReadEntity();
        NetEntity.SpawnFlags spawnFlags = (NetEntity.SpawnFlags)p.ReadByte();

        // The seed is applied only inside the BeginRandom/EndRandom pair, and EndRandom is reached
        // on both the success and the failure path.
        Utils.BeginRandom();
        UnityEngine.Random.seed = randomSeed;

        GameObject model = EntityModelManager.instance.GetModel(prefabName);
        if(model != null) {
            Room room = MonoSingleton<IMap>.instance.GetRoom(spawnPos);

            // The server's UID is passed to Spawn. The result is cast with `as`, and the following
            // lines assume it is non-null.
            GameEntity spawnedEnemy = Enemy.Spawn(model, null, room, spawnPos, floorOffset, false, null, spawnedEnemyUID) as GameEntity;
            Enemy enemy = spawnedEnemy.GetComponent<Enemy>();
            // Only the Enemy component gets spawnRoom; the room comes from a lookup by spawn
            // position, not from a room ID.
            if(enemy != null) enemy.spawnRoom = room;
            spawnedEnemy.owner = ownerEntity;
            // Spawned enemies are enabled, made non-kinematic so physics moves them, and tagged as
            // sub-entities.
            spawnedEnemy.disabled = false;

            spawnedEnemy.rigidbody.isKinematic = false;

            spawnedEnemy.AddType(GameEntityType.subEntity);

            // The merged bit of the flags byte triggers the merge animation; other bits are
            // ignored here.
            if((spawnFlags & NetEntity.SpawnFlags.merged) != 0)
                EnemyMerger.TriggerMergeAnimation(spawnedEnemy);
        } else {
            // A missing prefab leaves this client without the entity; the on-screen error is the
            // only signal.
            MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Could not find enemy prefab '" + prefabName + "'! The game will desync", Color.red);
        }

        Utils.EndRandom();
    }

    /// <summary>
    /// Layout: prefab, UID, position, floor offset, seed, owner, damage multiplier, rotating flag;
    /// the seed is applied between BeginRandom and EndRandom as for enemies.
    /// </summary>
    static void SpawnDrone(NetPacket p) {
        string prefabName = p.ReadString();
        ushort spawnedDroneUID = p.ReadUShort();
        Vector3 spawnPos = p.ReadVector3();
        float floorOffset = p.ReadFloat();
        int randomSeed = p.ReadInt();
        GameEntity ownerEntity = p.ReadEntity();
        float damageMult = p.ReadFloat();
        bool rotating = p.ReadBool();

        Utils.BeginRandom();
        UnityEngine.Random.seed = randomSeed;

        // Position and floor offset are applied after Spawn returns, overriding whatever Spawn
        // placed.
        Drone spawnedDrone = Drone.Spawn(prefabName, ownerEntity, damageMult, spawnedDroneUID);
        if(spawnedDrone != null) {
            spawnedDrone.transform.position = spawnPos;
            spawnedDrone.floorOffset = floorOffset;
            // rotating is only ever assigned true here; a false value leaves the drone's existing
            // setting.
            if(rotating)
                spawnedDrone.rotating = rotating;
        } else {
            MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Could not spawn drone of model '" + prefabName + "'! The game will desync", Color.red);
        }

        Utils.EndRandom();
    }

    /// <summary>
    /// Same pattern as SpawnDrone, without a damage multiplier or rotating flag.
    /// </summary>
    static void SpawnTurret(NetPacket p) {
        string prefabName = p.ReadString();
        ushort spawnedTurretUID = p.ReadUShort();
        Vector3 spawnPos = p.ReadVector3();
        float floorOffset = p.ReadFloat();
        int randomSeed = p.ReadInt();
        GameEntity ownerEntity = p.ReadEntity();

        Utils.BeginRandom();
        UnityEngine.Random.seed = randomSeed;

        // Position and floor offset come from the packet and are set after Spawn.
        Turret turret = Turret.Spawn(prefabName, ownerEntity, spawnedTurretUID);
        if(turret != null) {
            turret.transform.position = spawnPos;
            turret.floorOffset = floorOffset;
        } else {
            MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Could not spawn turret of model '" + prefabName + "'! The game will desync", Color.red);
        }

        Utils.EndRandom();
    }

    /// <summary>
    /// The room index comes first in this packet, before the entity, unlike most other layouts
    /// here.
    /// </summary>
    static void TransferEntityEventID(NetPacket p) {
        ushort newIndex = p.ReadUShort();
        GameEntity entity = p.ReadEntity();
        string id = p.ReadString();

        // The event ID string moves to the room only when both the room and the entity resolve.
        Room newRoom = MonoSingleton<IMap>.instance.GetRoom((int)newIndex);
        if(newRoom != null && entity != null) {
            newRoom.TransferEntityEventID(id, entity);
        }
    }

    /// <summary>
    /// xPos is always read, but only remote players' formations use it.
    /// </summary>
    static void SetFormation(NetPacket p) {
        byte senderPlayerID = p.ReadByte();
        byte formationID = p.ReadByte();
        float xPos = p.ReadFloat();

        NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(senderPlayerID);

        if(player != null && MonoSingleton<LandingPartyHandler>.instance != null) {
            // The local player's formation is set through the FormationPanel, and true is passed
            // with the formation; remote players update their party's FormationGroup directly.
            if(player.local) {
                FormationPanel.instance.SetFormation((Formation)formationID, true);
            } else {
                LandingParty party = MonoSingleton<LandingPartyHandler>.instance.GetParty(player);

                if(party != null && party.formation != null) {
                    party.formation.SetFormation((Formation)formationID, xPos);
                }
            }
        } else {
            // This branch also runs when the player ID is unknown, not only when the handler is
            // missing.
            Debug.LogError("Remote player is trying to set a formation while LandingPartyHandler instance is null!");
        }
    }

    /// <summary>
    /// The flag byte uses the sender-side ClientSend.EntitySync.MovementFlag enum, so both sides
    /// must share its numbering.
    /// </summary>
    static void SetEntityMovementFlag(NetPacket p) {
        GameEntity entity = p.ReadEntity();
        byte flagType = p.ReadByte();
        bool enabled = p.ReadBool();

        ClientSend.EntitySync.MovementFlag movementFlag = (ClientSend.EntitySync.MovementFlag)flagType;

        // Without a local party formation, the whole packet is ignored, even for flags that do not
        // touch the formation.
        FormationGroup formation = MonoSingleton<LandingPartyHandler>.instance.party.formation;
        if(formation == null) return;

        if(entity != null) {
            // Hold position changes entity state; the button border is updated only if the entity
            // is the character currently shown in the SkillBar.
            if(movementFlag == ClientSend.EntitySync.MovementFlag.holdPosition) {
                if(SkillBar.instance.character == entity)
                    SkillBar.instance.holdPositionButton.borderToggled = enabled;

                entity.SetState(Entity.State.holdPosition, enabled);
            } else if(movementFlag == ClientSend.EntitySync.MovementFlag.stopAllTasks) {
                // The tooltip is rebuilt from the new stopAllTasks value, so it offers "Resume
                // tasks" while stopped and the stop description otherwise.
                entity.stopAllTasks = enabled;

                if(SkillBar.instance.character == entity) {
                    SkillBar.instance.stopButton.Toggle(enabled);
                    SkillBar.instance.stopButton.SetTooltipText("[22FF22]" + Language.GetTranslationByOriginal("STOP") + "\n\n[FFFFFF]" +
                        (entity.stopAllTasks ? "- " + Language.GetTranslationByOriginal("Resume tasks") : "- " + Language.GetTranslationByOriginal("Stop everything the selected character is doing")));
                }
            } else if(movementFlag == ClientSend.EntitySync.MovementFlag.attackMyTarget) {
                // attackMyTarget only affects the SkillBar button; no entity state is changed
                // here.
                if(SkillBar.instance.character == entity)
                    SkillBar.instance.attackMyTargetButton.borderToggled = enabled;
            } else if(movementFlag == ClientSend.EntitySync.MovementFlag.automaticTool) {
                // Automatic tool use is stored on the entity; for the shown character, the
                // button's toggle is cleared and the auto-cast animation follows the flag.
                entity.usingToolAutomatically = enabled;

                if(SkillBar.instance.character == entity) {
                    SkillBar.instance.toolUsageButton.toggled = false;
                    SkillBar.instance.toolUsageButton.AutoCastAnimation.SetActive(enabled);
                }
            }
        } else if(movementFlag == ClientSend.EntitySync.MovementFlag.holdPosition) {
            // A null entity with holdPosition applies the flag to every selected member of the
            // local party.
            MonoSingleton<LandingPartyHandler>.instance.party.SetHoldPositionForSelected(enabled);
            SkillBar.instance.UpdateHoldPositionButton();
        }
    }

    /// <summary>
    /// Sprint is per player, not per entity, and needs both a known player and the control UI.
    /// </summary>
    static void ToggleSprint(NetPacket p) {
        byte senderPlayerID = p.ReadByte();
        bool sprint = p.ReadBool();

        NetPlayer player = MonoSingletonMultiScene<NetworkManager>.instance.peer.FindPlayerByID(senderPlayerID);

        if(player != null && LandingPartyControlUI.instance != null) {
            LandingPartyControlUI.instance.SetSprinting(player, sprint);
        }
    }

    /// <summary>
    /// The link type byte is cast to GameEntity.LinkType; both ends must resolve.
    /// </summary>
    static void FormLinkWithEntity(NetPacket p) {
        GameEntity entity = p.ReadEntity();
        GameEntity linked = p.ReadEntity();
        GameEntity.LinkType linkType = (GameEntity.LinkType)p.ReadByte();

        if(entity != null && linked != null) {
            entity.FormLinkWith(linked, linkType);
        }
    }

    /// <summary>
    /// Single-entity event; true is passed to DisconnectLink.
    /// </summary>
    static void DisconnectLink(NetPacket p) {
        GameEntity entity = p.ReadEntity();

        if(entity != null) {
            entity.DisconnectLink(true);
        }
    }

    /// <summary>
    /// The `as` cast covers both a missing entity and one that is not an EnemyMutator; the mutation
    /// byte is passed through unchanged.
    /// </summary>
    static void Mutate(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        byte mutation = p.ReadByte();

        EnemyMutator mutator = entity as EnemyMutator;
        if(mutator != null)
            mutator.Mutate(mutation);
    }

    /// <summary>
    /// instant selects DeactivateAndFadeOut; otherwise the plain Deactivate is used.
    /// </summary>
    static void Deactivate(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        bool instant = p.ReadBool();

        if(entity != null) {
            if(instant)
                entity.DeactivateAndFadeOut();
            else
                entity.Deactivate();
        }
    }

    /// <summary>
    /// Calls ActuallyActivate on the resolved entity.
    /// </summary>
    static void Activate(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        if(entity != null)
            entity.ActuallyActivate();
    }

    /// <summary>
    /// Offset and rotation are read as Euler angles and handed to AttachEntity as Vector3s.
    /// </summary>
    static void AttachEntity(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity toAttach = p.ReadEntity();
        Vector3 parentOffset = p.ReadVector3();
        Vector3 eulerRotation = p.ReadVector3();

        if(entity != null && toAttach != null)
        {
            entity.AttachEntity(toAttach, parentOffset, eulerRotation);
        }
    }

    /// <summary>
    /// Both parent and child must resolve for the detach to run.
    /// </summary>
    static void DetachEntity(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        GameEntity toDetach = p.ReadEntity();

        if(entity != null && toDetach != null)
        {
            entity.DetachEntity(toDetach);
        }
    }

    /// <summary>
    /// Unlike AttachEntity, the Euler angles are converted to a Quaternion before the call.
    /// </summary>
    static void AttachToPosition(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        Vector3 parentOffset = p.ReadVector3();
        Vector3 eulerRotation = p.ReadVector3();

        if(entity != null)
        {
            entity.AttachToPosition(parentOffset, Quaternion.Euler(eulerRotation));
        }
    }

    /// <summary>
    /// Single-entity event with no extra fields.
    /// </summary>
    static void DetachFromPosition(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();

        if(entity != null)
        {
            entity.DetachFromPosition();
        }
    }

    /// <summary>
    /// The goo effect is removed through the static SE_SolidifyingGoo helper, keyed by the entity.
    /// </summary>
    static void DestroyGooEffect(NetPacket p)
    {
        GameEntity entity = p.ReadEntity();
        if(entity != null) {
            SE_SolidifyingGoo.DestroyGooEffect(entity);
        }
    }

    /// <summary>
    /// Each entity record is an entity followed by three optional sections (damage dealt, damage
    /// taken, healing), each a bool and, if true, one float. An entity with only damage dealt is
    /// sent as true, float, false, false.
    /// </summary>
    private static void DamageMeterUpdate(NetPacket p) {
        ushort entityCount = p.ReadUShort();
        for(ushort i = 0; i < entityCount; ++i) {
            GameEntity entity = p.ReadEntity();

            // Damage results
            if(p.ReadBool()) {
                // The float is read before the null check so the next section stays aligned even
                // when the entity is unknown.
                float damage = p.ReadFloat();

                if(entity != null) {
                    // Meter entries are keyed by the entity's id and labelled with its stats name.
                    DamageMeter.instance.OnDamage(damage, entity.id, entity.stats.entityName);
                }
            }

            // Damage taken results
            if(p.ReadBool()) {
                // Read unconditionally once its flag is set, for the same alignment reason as the
                // damage value.
                float damageTaken = p.ReadFloat();

                if(entity != null) {
                    DamageMeter.instance.OnDamageTaken(damageTaken, entity.id, entity.stats.entityName);
                }
            }

            // Healing results
            if(p.ReadBool()) {
                // The last of the three optional sections; the loop then moves to the next entity
                // record.
                float healing = p.ReadFloat();

                if(entity != null) {
                    DamageMeter.instance.OnHealing(healing, entity.id, entity.stats.entityName);
                }
            }
        }
    }
}
}
