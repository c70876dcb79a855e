/*
 * Implements the game's consumables as handler objects. Each subclass sets its type, cooldown and
 * placement flags in its constructor, checks in IsUsableBy whether a character may use it, and
 * applies its effect in Use. ActivateConsumable is the entry point: a client or host sends the
 * request over the network, and Use runs directly only when neither role is set. Placeable
 * consumables need SetTargetPosition before activation, because their Use reads the stored
 * targetPosition. Most Use methods first record cooldown end times through UseConsumable and play
 * visuals on every peer, and many return early on clients before changing game state. Handlers
 * come from the two Create factories, one keyed by ConsumableType and one by type name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

#region Consumable Handler Abstract Base
/// <summary>
/// Abstract base built on ToolUsageHandler, whose cooldownTime, hasTarget and Use members the
/// subclasses set and override.
/// </summary>
public abstract class ConsumableHandler : ToolUsageHandler
{
    /// <summary>
    /// Identifies the consumable in network messages and is the key for per-entity cooldown end
    /// times; each subclass returned by Create(ConsumableType) sets it in its constructor.
    /// </summary>
    protected ConsumableType consumableHandlerType;
    /// <summary>
    /// Exposed as panicConsumable; among the handlers here only the health cube sets it to true.
    /// </summary>
    protected bool isPanicConsumable = false;
    /// <summary>
    /// When true, ActivateConsumable sends the placeable form of the request, which carries
    /// targetPosition.
    /// </summary>
    protected bool isPlaceable = false;
    
    // For placeable consumables
    protected Vector3 targetPosition;

    // Some consumables do not get consumed, such as Hazmat Suit, because they are a buildkit, not an actual item
    protected bool consumeOnUse = true;

    // Any player residing in the same party cooldown would apply for this consumable
    protected bool hasGlobalCooldown = false;

    /// <summary>
    /// Passes null to the ToolUsageHandler constructor; subclass constructors then fill in type,
    /// cooldown and flags.
    /// </summary>
    public ConsumableHandler() : base(null) { }

    /// <summary>
    /// Read-only views of the protected settings for code outside the handler hierarchy.
    /// </summary>
    public ConsumableType consumableType => consumableHandlerType;
    public bool panicConsumable => isPanicConsumable;
    public bool placeable => isPlaceable;
    public bool isConsumedOnUse => consumeOnUse;
    
    /// <summary>
    /// The base rule accepts every character with no error; overrides add checks and return a
    /// translated reason through error, reporting only the first check that fails.
    /// </summary>
    public virtual bool IsUsableBy(Character character, out string error)
    {
        error = null;
        return true;
    }
    
    /// <summary>
    /// Overload for callers that only need the yes/no answer; the reason is discarded.
    /// </summary>
    public bool IsUsableBy(Character character)
    {
        return IsUsableBy(character, out _);
    }

    /// <summary>
    /// Dispatches by network role. A client forwards the request with ClientSend, and a host
    /// broadcasts it with HostSend, naming its local player as the sender. When neither flag is
    /// set, Use runs here directly. On the client and host paths this method does not call Use.
    /// Placeable handlers add targetPosition to the message, so it must already be set.
    /// </summary>
    public void ActivateConsumable(Character character)
    {
        if (isPlaceable)
        {
            if (NetworkManager.instance.isClient)
            {
                ClientSend.EntitySync.UsePlaceableConsumable(character, consumableHandlerType, targetPosition);
            }
            else if (NetworkManager.instance.isHost)
            {
                HostSend.EntitySync.UsePlaceableConsumable(NetworkManager.instance.host.localPlayer, character, consumableHandlerType, targetPosition);
            }
            else
            {
                Use(character);
            }
        }
        else
        {
            if (NetworkManager.instance.isClient)
            {
                ClientSend.EntitySync.UseConsumable(character, consumableHandlerType);
            }
            else if (NetworkManager.instance.isHost)
            {
                HostSend.EntitySync.UseConsumable(NetworkManager.instance.host.localPlayer, character, consumableHandlerType);
            }
            else
            {
                Use(character);
            }    
        }
    }
    
    /// <summary>
    /// Stores the time the cooldown ends rather than a countdown: Time.time 100 with cooldownTime
    /// 30 stores 130. Nothing is stored when cooldownTime is 0 or there is no user.
    /// </summary>
    protected void UseConsumable(GameEntity user)
    {
        if (cooldownTime == 0 || user == null) return;
        
        float endTime = Time.time + cooldownTime;
        
        // Apply consumable cooldown to players in the same landing party
        if (hasGlobalCooldown && user is Character user1)
        {
            LandingParty party = LandingPartyHandler.instance.GetParty(user1);
        
            foreach (var member in party.members)
            {
                member.SetConsumableCooldownEnd(consumableHandlerType, endTime);    
            }    
        }
        else
        {
            user.SetConsumableCooldownEnd(consumableHandlerType, endTime);
        }
    }

    /// <summary>
    /// Returns whether the consumable is currently in cooldown period
    /// </summary>
    public bool IsConsumableInCooldown(GameEntity user)
    {
        // A zero cooldownTime means the consumable is never in cooldown. Otherwise the clock is
        // compared with the stored end: an end of 130 at Time.time 120 is still in cooldown.
        if (cooldownTime == 0) return false;
        return Time.time < user.GetConsumableCooldownEnd(consumableHandlerType);
    }
    
    public float GetConsumableCooldownLeft(GameEntity user)
    {
        if (cooldownTime == 0) return 0;
        // Uses the same stored end time: an end of 130 at Time.time 120 leaves 10 seconds. The
        // result is negative once the end has passed.
        return user.GetConsumableCooldownEnd(consumableHandlerType) - Time.time;
    }

    /// <summary>
    /// Stores the point that placeable Use methods and ActivateConsumable's placeable messages
    /// read; checking it is a separate call to IsTargetPositionValid.
    /// </summary>
    public void SetTargetPosition(Vector3 position)
    {
        targetPosition = position;
    }

    /// <summary>
    /// Default reachability rule: a point is valid in the user's current room, or in the room at
    /// that point when DoorsOpenToRoom, asked from the user's room, returns that same room. Any
    /// other point gets a translated error.
    /// </summary>
    public virtual bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error)
    {
        Room myRoom = user.currentRoom;
        error = null;
                
        // If position is in same room, it's probably fine (for most consumables)
        if (myRoom.IsInRoom(position))
        {
            return true;
        }
                
        // Otherwise, check if target position is in any nearby room
        Room roomAtPosition = IMap.instance.GetRoom(position);

        // When GetRoom finds no room, the null test fails first and DoorsOpenToRoom is not called.
        if (roomAtPosition != null && myRoom.DoorsOpenToRoom(roomAtPosition, Boundary.everything) == roomAtPosition)
        {
            return true;
        }

        error = Language.GetTranslationByOriginal("Targeted position is not accessible");
        return false;
    }
    
    /// <summary>
    /// Builds a handler by reflection. The name must resolve through Type.GetType and name a
    /// ConsumableHandler subtype with a public parameterless constructor. Unknown names, types that
    /// are not consumables and failed construction are logged and yield null. This is the only path
    /// that sets consumeOnUse from a caller.
    /// </summary>
    public static ConsumableHandler Create(string consumableName, bool consumeOnUse = true)
    {
        Type type = Parse(consumableName);
                
        if (!IsValidConsumable(type))
        {
            Debug.LogWarning($"Unable to create consumable handler, type {(type != null ? type.Name : consumableName)} does not exist or is not a consumable");
            return null;
        }
                
        try
        {
            // Any exception thrown while constructing the instance or setting the field is logged
            // with the type name and turned into a null result.
            ConsumableHandler handler = Activator.CreateInstance(type) as ConsumableHandler;
            handler.consumeOnUse = consumeOnUse;
            return handler;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Could not instantiate consumable handler {type.Name}: " + e.Message);
            return null;
        }
    }
            
    /// <summary>
    /// Maps each listed ConsumableType to its handler through plain constructors; any other value
    /// returns null. Handlers made here keep consumeOnUse at its default of true.
    /// </summary>
    public static ConsumableHandler Create(ConsumableType type)
    {
        switch (type)
        {
            case ConsumableType.medkit:
                return new Consumable_Medkit();
            case ConsumableType.healthCube:
                return new Consumable_HealthCube();
            case ConsumableType.reloadCube:
                return new Consumable_ReloadCube();
            case ConsumableType.bioscanner:
                return new Consumable_Bioscanner();
            case ConsumableType.stimpackInjector:
                return new Consumable_StimpackInjector();
            case ConsumableType.mine:
                return new Consumable_Mine();
            case ConsumableType.stasisChamber:
                return new Consumable_StasisChamber();
            case ConsumableType.radioactiveShit:
                return new Consumable_RadioactiveShit();
            case ConsumableType.spiderTrap:
                return new Consumable_SpiderTrap();
            case ConsumableType.cooldownReset:
                return new Consumable_CooldownReset();
            case ConsumableType.trainingDummy:
                return new Consumable_TrainingDummy();
            case ConsumableType.combatTeleporter:
                return new Consumable_CombatTeleporter();
            case ConsumableType.droneSwarm:
                return new Consumable_DroneSwarm();
            case ConsumableType.airStrike:
                return new Consumable_AirStrike();
            case ConsumableType.environmentScanner:
                return new Consumable_EnvironmentScanner();
        }
        
        return null;
    }

    private static Type Parse(string consumableName)
    {
        // A null or empty name returns null before reflection; Type.GetType(string) also returns
        // null for names it cannot find.
        if (string.IsNullOrEmpty(consumableName)) return null;
        return Type.GetType(consumableName);
    }
    
    private static bool IsValidConsumable(Type consumableType)
    {
        // IsAssignableFrom also accepts ConsumableHandler itself and abstract subclasses;
        // Activator.CreateInstance throws for those, and Create catches the exception.
        return consumableType != null && typeof(ConsumableHandler).IsAssignableFrom(consumableType);
    }

}
#endregion


#region Consumable handlers
/// <summary>
/// Party-wide status consumable usable outside combat, with a 10-second cooldown shared by the
/// whole landing party.
/// </summary>
public class Consumable_Medkit : ConsumableHandler
{
    public Consumable_Medkit()
    {
        consumableHandlerType = ConsumableType.medkit;
        hasTarget = false;
        cooldownTime = 10;
        hasGlobalCooldown = true;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;
        
        // Combat state and alive count come from LandingPartyHandler.instance.party, not from a
        // party looked up for the character.
        LandingParty party = LandingPartyHandler.instance.party;
        if (party.inCombat)
        {
            error = Language.GetTranslationByOriginal("Can't be used while in combat");
            return false;
        }
        
        if (party.GetNumberOfAliveMembers() == 0)
        {
            error = Language.GetTranslationByOriginal("Entire landing party is dead");
            return false;
        }

        // The cooldown is tested on the character passed in; because the cooldown is global,
        // UseConsumable wrote the end time to every party member.
        if (IsConsumableInCooldown(character))
        {
            error = Language.GetTranslationByOriginal("Medkit is in cooldown");
            return false;
        }
        
        return true;
    }
        
    /// <summary>
    /// The cooldown is applied on every peer, but only non-clients add statuses. The user must be a
    /// Character for the party lookup. Nothing is applied when no party is found or the party is in
    /// combat at this point.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);

        if (NetworkManager.instance.isClient) return;
        
        LandingParty party = LandingPartyHandler.instance.GetParty((Character)user);
        
        if (party == null || party.inCombat) return;
        
        foreach (Character member in party.members)
        {
            // Dead members still received the shared cooldown but are skipped here, so only living
            // members get SE_Medkit.
            if (member.dead) continue;
            member.actualStatics.AddNewStatusEffect(new SE_Medkit(member));
        }
    }
}

/// <summary>
/// Self-heal panic consumable with a 60-second cooldown that applies only to the user, since
/// hasGlobalCooldown stays false.
/// </summary>
public class Consumable_HealthCube : ConsumableHandler
{
    public Consumable_HealthCube()
    {
        consumableHandlerType = ConsumableType.healthCube;
        hasTarget = true;
        isPanicConsumable = true;
        cooldownTime = 60;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;

        if (character.dead)
        {
            error = Language.GetTranslationByOriginal("Character is dead");
            return false;
        }
        
        // relativeHealth is compared with 1, so the cube is refused only at or above full health;
        // any missing health allows it.
        if (character.actualStatics.relativeHealth >= 1f)
        {
            error = Language.GetTranslationByOriginal("Character does not require healing");
            return false;
        }
        
        if (IsConsumableInCooldown(character))
        {
            error = Language.GetTranslationByOriginal("Character is suffering from Wound Gel Exhaustion");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// The tint, the effect and the tutorial flag run on every peer. The sound and the heal itself
    /// run only when this peer is not a client.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);
        
        user.tintEntity.ApplyTintOverTime(Color.green, 0.75f, false, 1.2f);
        EntityEffect.Create(user, EffectContainer.instance.healthCubePrefab);
        TutorialManager.instance.hasUsedPanicBar = true;
        
        if (NetworkManager.instance.isClient)
            return;
        
        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.hyperWoundGel);
        
        // The heal is a fraction of total max health: 50%, or 80% once general_VIII is achieved in
        // the local tech tree. For example, max health 200 heals 100, or 160 with the tech.
        user.OnHeal(user, (TechTree.local.general_VIII.achieved ? 0.8f : 0.5f) * user.actualStatics.TotalMaxHealth());
    }
}

/// <summary>
/// Reload consumable; its constructor sets no cooldownTime and no global flag.
/// </summary>
public class Consumable_ReloadCube : ConsumableHandler
{
    public Consumable_ReloadCube()
    {
        consumableHandlerType = ConsumableType.reloadCube;
        hasTarget = true;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;
        
        if (character.dead)
        {
            error = Language.GetTranslationByOriginal("Character is dead");
            return false;
        }
        
        // && binds tighter than ||, so this reads as (primary exists and needs reloading or is
        // mid-reload) or (secondary exists and does the same); either weapon alone qualifies.
        bool canRefuel = character.weapon != null && (character.weapon.NeedsReloading() || character.weapon.reloading) || character.secondaryWeapon != null && (character.secondaryWeapon.NeedsReloading() || character.secondaryWeapon.reloading);
        
        if (!canRefuel)
        {
            error = Language.GetTranslationByOriginal("Weapon doesn't need reloading");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Runs in full on every peer, with no client early return. Each weapon is handled on its own:
    /// one already reloading gets SetOverrideReload(1f), and one that only needs ammo starts
    /// ReloadWeapon(false).
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);

        if (user.weapon != null)
        {
            if (user.weapon.NeedsReloading() || user.weapon.reloading)
            {
                if (user.weapon.reloading)
                {
                    user.weapon.SetOverrideReload(1f);
                }
                else
                {
                    user.weapon.ReloadWeapon(false);
                }

                // Only the primary weapon gets this bonus. With general_IX it is overloaded by 10%
                // of its ammo value, read after the reload call above, truncated to int with a
                // floor of 1. For example, ammo 25 gives 2 and ammo 5 gives 1.
                if (TechTree.local.general_IX.achieved)
                {
                    user.weapon.OverloadAmmo((int)Mathf.Max(1, user.weapon.ammo * 0.1f));
                }
            }
        }

        if (user.secondaryWeapon != null)
        {
            if (user.secondaryWeapon.NeedsReloading() || user.secondaryWeapon.reloading)
            {
                if (user.secondaryWeapon.reloading)
                {
                    user.secondaryWeapon.SetOverrideReload(1f);
                }
                else
                {
                    user.secondaryWeapon.ReloadWeapon(false);
                }
            }
        }
        
        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.unimagTurbo);
        EntityEffect.Create(user, EffectContainer.instance.reloadCubePrefab);
    }
}

/// <summary>
/// Debuff-removal consumable with a 60-second per-character cooldown.
/// </summary>
public class Consumable_Bioscanner : ConsumableHandler
{
    public Consumable_Bioscanner()
    {
        consumableHandlerType = ConsumableType.bioscanner;
        hasTarget = true;
        cooldownTime = 60;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;

        if (character.dead)
        {
            error = Language.GetTranslationByOriginal("Character is dead");
            return false;
        }
        
        if (IsConsumableInCooldown(character))
        {
            error = Language.GetTranslationByOriginal("Character is suffering from Bioscan Exhaustion");
            return false;
        }
        
        // Runs after the dead and cooldown tests, so those reasons take priority in the error when
        // several apply.
        if (!character.actualStatics.HasNegativeDebuffs())
        {
            error = Language.GetTranslationByOriginal("Character does not have bioscannable debuffs");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// The dispel visuals play on every peer. Debuff removal and the optional
    /// SE_WoundProtectionField happen only off clients. That status is gated by the user's own
    /// postTrauWouProFie tech, not by TechTree.local.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);

        EntityEffect.Create(user, EffectContainer.instance.disspellPrefab);
        EntityEffect.Create(user, EffectContainer.instance.dispelliPrefab);

        if (NetworkManager.instance.isClient) return;
        
        user.actualStatics.RemoveDebuffsWithBioscan(user);

        if (user.techs.postTrauWouProFie.achieved)
        {
            user.actualStatics.AddNewStatusEffect(new SE_WoundProtectionField(user, user));
        }
    }
}

/// <summary>
/// Speed-boost consumable; its constructor sets no cooldownTime.
/// </summary>
public class Consumable_StimpackInjector : ConsumableHandler
{
    public Consumable_StimpackInjector()
    {
        consumableHandlerType = ConsumableType.stimpackInjector;
        hasTarget = true;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;

        if (character.dead)
        {
            error = Language.GetTranslationByOriginal("Character is dead");
            return false;
        }
        
        // An active stimpackInjection status blocks a second injection, which limits repeat use
        // without a cooldown.
        if (character.actualStatics.HasDebuffOfType(StatusEffectType.stimpackInjection))
        {
            error = Language.GetTranslationByOriginal("Character is already under the influence of stims");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Unity's Mathf.Log(f, p) is a base-p logarithm, so the term is -0.01x·log12(1/(100x)) with x
    /// = level·0.04, and it rises with level. At level 25, x = 1 and log12(0.01) ≈ -1.853. Times
    /// -0.01 that gives 0.01853; adding 0.0053 gives 0.02383; times 34 gives 0.81, so the bonus is
    /// about 10.81.
    /// </summary>
    private float GetSpeedBonus(GameEntity user)
    {
        float mod = 0.04f;
        return 10f + 34 * ((((((user.stats.level) * mod) * -0.01f) * Mathf.Log(1f / ((user.stats.level * mod) * 100f), 12f)) + 0.0053f) * 1f);
    }
        
    /// <summary>
    /// The sound and the status effect that carries the computed bonus are applied only off
    /// clients.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);

        if (NetworkManager.instance.isClient) return;

        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.stimpackInjector);
        
        user.actualStatics.AddNewStatusEffect(new SE_StimpackInjection(user, user, GetSpeedBonus(user)));
    }
}

/// <summary>
/// Shared base for placed traps: 30-second party-wide cooldown and placeable. Subclasses set
/// consumableHandlerType and trapModel, the model key passed to Trap.Create.
/// </summary>
public class Consumable_GenericTrap : ConsumableHandler
{
    protected string trapModel;

    public Consumable_GenericTrap()
    {
        hasTarget = false;
        cooldownTime = 30;
        hasGlobalCooldown = true;
        isPlaceable = true;
    }

    /// <summary>
    /// Checks run in order: cooldown, then dead, then cloaked.
    /// </summary>
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;
        
        if (IsConsumableInCooldown(character))
        {
            error = Language.GetTranslationByOriginal("Consumable is in cooldown");
            return false;
        }
        
        if (character.dead)
        {
            error = Language.GetTranslationByOriginal("Character is dead");
            return false;
        }
        
        if (character.cloaked)
        {
            error = Language.GetTranslationByOriginal("Can't deploy trap while cloaked");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Uses the same reachability rule as the base but keeps the resolved room, so it can also
    /// require the point to lie on that room's floor.
    /// </summary>
    public override bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error)
    {
        Room myRoom = user.currentRoom;
        Room roomAtPosition = myRoom;
        error = null;
                
        // If position is in same room, it's probably fine (for most consumables)
        if (!roomAtPosition.IsInRoom(position))
        {
            roomAtPosition = IMap.instance.GetRoom(position);

            if (roomAtPosition == null || myRoom.DoorsOpenToRoom(roomAtPosition, Boundary.everything) != roomAtPosition)
            {
                error = Language.GetTranslationByOriginal("Targeted position is not accessible");
                return false;
            }
        }

        // FloorBoundaries gives the floor's Y band at this point; a y below minY or above maxY is
        // off the floor and rejected.
        roomAtPosition.FloorBoundaries(position.x, position.y, false, out float minY, out float maxY);

        if (position.y < minY || position.y > maxY)
        {
            error = Language.GetTranslationByOriginal("Traps must be placed on the ground.");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// If no room exists at the target, the method returns after the cooldown has already been
    /// recorded. Otherwise it snaps the point onto the floor, shows the vfx on every peer and
    /// spawns the trap only off clients.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);
        
        Room targetRoom = IMap.instance.GetRoom(targetPosition);

        if (targetRoom == null) return;
        
        targetRoom.FloorBoundaries(targetPosition.x, targetPosition.y, false, out float minY, out float maxY);

        // The clamp keeps the point slightly inside the band: with minY 1.0 and maxY 2.0, y 0.9
        // becomes 1.05 and y 2.0 becomes 1.925. z is then derived from the height above minY, so
        // it follows the clamped y.
        targetPosition.y = Mathf.Clamp(targetPosition.y, minY + 0.05f, maxY - 0.075f);
        targetPosition.z = targetRoom.CalculateZFromFloorOffset(targetPosition.x, targetPosition.y - minY);
                
        // Spawn vfx for spawn animation
        GameObject placeableFloorVfx = EffectContainer.instance.SpawnEffect("itemTeleport", targetRoom);
        placeableFloorVfx.transform.position = targetPosition + new Vector3(0, 0.025f, -1f);
                
        if (NetworkManager.instance.isClient) return;
        
        // The 0.2-second delayed spawn runs as a coroutine on GameManager.instance.
        GameManager.instance.StartCoroutine(SpawnTrapWithDelay(user, targetPosition));
    }
    
    private System.Collections.IEnumerator SpawnTrapWithDelay(GameEntity user, Vector3 position)
    {
        yield return new WaitForSeconds(0.2f);
        // Trap level comes from the user's stats, and quality is always common.
        Trap.Create(trapModel, user.stats.level, ItemQuality.common, targetPosition, user);
    }
    
}

/// <summary>
/// The trap subclasses differ only in consumable type and trap model key; usage, placement and
/// cooldown rules all come from Consumable_GenericTrap.
/// </summary>
public class Consumable_Mine : Consumable_GenericTrap
{
    public Consumable_Mine()
    {
        consumableHandlerType = ConsumableType.mine;
        trapModel = "trap_mine";
    }
}

public class Consumable_StasisChamber : Consumable_GenericTrap
{
    public Consumable_StasisChamber()
    {
        consumableHandlerType = ConsumableType.stasisChamber;
        trapModel = "trap_stasischamber";
    }
}

public class Consumable_RadioactiveShit : Consumable_GenericTrap
{
    public Consumable_RadioactiveShit()
    {
        consumableHandlerType = ConsumableType.radioactiveShit;
        trapModel = "trap_radioactiveshit";
    }
}

public class Consumable_SpiderTrap : Consumable_GenericTrap
{
    public Consumable_SpiderTrap()
    {
        consumableHandlerType = ConsumableType.spiderTrap;
        trapModel = "trap_spiders";
    }
}

/// <summary>
/// Resets the cooldowns of the character's tool and abilities; its constructor sets no
/// cooldownTime.
/// </summary>
public class Consumable_CooldownReset : ConsumableHandler
{
    public Consumable_CooldownReset()
    {
        consumableHandlerType = ConsumableType.cooldownReset;
        hasTarget = true;
        isPanicConsumable = false;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;

        if (IsConsumableInCooldown(character))
        {
            error = Language.GetTranslationByOriginal("Consumable is in cooldown");
            return false;
        }
        
        if (character.dead)
        {
            error = Language.GetTranslationByOriginal("Character is dead");
            return false;
        }
        
        // One tool or one ability in cooldown is enough, so the search returns true at the first
        // hit and skips null ability slots.
        if (character.tool != null && character.tool.IsInCooldown())
        {
            return true;
        }
        
        for (int i = 0; i < character.abilityArray.Length; i++)
        {
            var ability = character.abilityArray[i];
            
            if (ability != null && ability.IsInCooldown())
            {
                return true;
            }
        }
        
        error = Language.GetTranslationByOriginal("Character has no tools or abilities in cooldown");
        return false;
    }
    
    /// <summary>
    /// UseConsumable runs before the Character check, so a user that is not a Character still has
    /// the cooldown recorded but gets no reset. There is no client early return, and every non-null
    /// ability is reset, not only those in cooldown.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);

        if (!(user is Character character)) return;
        
        if (character.tool != null)
        {
            character.tool.ResetCooldown();
        }

        EntityEffect.Create(user, EffectContainer.instance.activateSkipgetPrefab);
        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.panTemporalSkipget);

        // Reset ability cooldowns
        for (int i = 0; i < character.abilityArray.Length; i++)
        {
            var ability = character.abilityArray[i];
            
            if (ability != null)
            {
                ability.ResetCooldown();
            }
        }
    }
}

/// <summary>
/// Placeable consumable that spawns a training sub-entity; usable only outside combat, and its
/// constructor sets no cooldownTime.
/// </summary>
public class Consumable_TrainingDummy : ConsumableHandler
{
    public Consumable_TrainingDummy()
    {
        consumableHandlerType = ConsumableType.trainingDummy;
        hasTarget = false;
        isPlaceable = true;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;
        
        LandingParty party = LandingPartyHandler.instance.party;
        if (party.inCombat)
        {
            error = Language.GetTranslationByOriginal("Can't be used while in combat");
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Applies the same room, door and floor-band rule as the trap base, with its own error text.
    /// </summary>
    public override bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error)
    {
        Room myRoom = user.currentRoom;
        Room roomAtPosition = myRoom;
        error = null;
                
        // If position is in same room, it's probably fine (for most consumables)
        if (!roomAtPosition.IsInRoom(position))
        {
            roomAtPosition = IMap.instance.GetRoom(position);

            if (roomAtPosition == null || myRoom.DoorsOpenToRoom(roomAtPosition, Boundary.everything) != roomAtPosition)
            {
                error = Language.GetTranslationByOriginal("Targeted position is not accessible");
                return false;
            }
        }
        
        roomAtPosition.FloorBoundaries(position.x, position.y, false, out float minY, out float maxY);

        if (position.y < minY || position.y > maxY)
        {
            error = Language.GetTranslationByOriginal("Training dummy must be placed on the ground.");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Follows the trap placement steps but spawns a sub-entity from the "training_donkey" model.
    /// If no prefab is returned, only the cooldown and the vfx have happened.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);
        
        Room targetRoom = IMap.instance.GetRoom(targetPosition);

        if (targetRoom == null) return;
        
        targetRoom.FloorBoundaries(targetPosition.x, targetPosition.y, false, out float minY, out float maxY);

        // Same clamp as the traps: a y below minY + 0.05 is raised to it, and a y above maxY -
        // 0.075 is lowered to it.
        targetPosition.y = Mathf.Clamp(targetPosition.y, minY + 0.05f, maxY - 0.075f);
        targetPosition.z = targetRoom.CalculateZFromFloorOffset(targetPosition.x, targetPosition.y - minY);
                
        // Spawn vfx for spawn animation
        GameObject placeableFloorVfx = EffectContainer.instance.SpawnEffect("itemTeleport", targetRoom);
        placeableFloorVfx.transform.position = targetPosition + new Vector3(0, 0.1f, -1f);
                
        if (NetworkManager.instance.isClient) return;
        
        // Finally, spawn the entity
        GameObject prefab = EntityModelManager.instance.GetModel("training_donkey");
        if (prefab == null) return;
        
        GameManager.instance.StartCoroutine(SpawnDummyWithDelay(user, prefab, targetRoom, targetPosition));
    }
    
    /// <summary>
    /// The sound plays from the user's object when the spawn happens, after the delay, and the
    /// sub-entity appears at the position passed in.
    /// </summary>
    private System.Collections.IEnumerator SpawnDummyWithDelay(GameEntity user, GameObject prefab, Room room, Vector3 position)
    {
        yield return new WaitForSeconds(0.2f);
        AudioHandler.instance.PlaySoundFromGO(user.gameObject, CombatSound.trainingDummy);
        SubEntity.SpawnSubEntity(prefab, room, position);
    }
    
}

/// <summary>
/// Teleports every selected party member to the target in two phases with a 2.5-second gap;
/// 30-second party-wide cooldown.
/// </summary>
public class Consumable_CombatTeleporter : ConsumableHandler
{
    public Consumable_CombatTeleporter()
    {
        consumableHandlerType = ConsumableType.combatTeleporter;
        hasTarget = false;
        cooldownTime = 30;
        hasGlobalCooldown = true;
        isPlaceable = true;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;

        LandingParty party = LandingPartyHandler.instance.party;
        // Reads the selection of LandingPartyHandler.instance.party, and at least one selected
        // member must be alive; an empty selection fails with the same message.
        List<Character> selected = party.selected;
        
        bool hasAlive = false;
        foreach (Character member in selected)
        {
            if (!member.dead)
            {
                hasAlive = true;
                break;
            }
        }

        if (!hasAlive)
        {
            error = Language.GetTranslationByOriginal("All selected characters are dead");
            return false;
        }
        
        if (IsConsumableInCooldown(character))
        {
            error = Language.GetTranslationByOriginal("Teleporter is in cooldown");
            return false;
        }
        
        return true;
    }
    
    public override bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error)
    {
        Room myRoom = user.currentRoom;
        error = null;
        
        // Refuses while the user's room is a boss room whose random event named
        // glorious_boss_hydroid has triggered and is not completed.
        if (myRoom.hasBoss && myRoom.randomEvent.eventData.name == "glorious_boss_hydroid" && myRoom.randomEvent.triggered && !myRoom.randomEvent.completed)
        {
            error = Language.GetTranslationByOriginal("Teleporter is being blocked by the Hydroid!");
            return false;
        }
        
        // If position is in same room, it's probably fine (for most consumables)
        if (myRoom.IsInRoom(position))
        {
            // Even within the same room, a bulkhead between the user's position and the target
            // refuses the teleport.
            if (myRoom.IsBulkheadBlockingPath(user.transform.position, position))
            {
                error = Language.GetTranslationByOriginal("Target position is not accessible");
                return false;
            }

            return true;
        }
                
        // Otherwise, check if target position is in any nearby room
        Room roomAtPosition = IMap.instance.GetRoom(position);

        if (roomAtPosition == null || myRoom.DoorsOpenToRoom(roomAtPosition, Boundary.everything) != roomAtPosition)
        {
            error = Language.GetTranslationByOriginal("Target position is not accessible");
            return false;
        }
        
        if (roomAtPosition.IsBulkheadBlockingPath(user.transform.position, position))
        {
            error = Language.GetTranslationByOriginal("Target position is not accessible");
            return false;
        }

        // An unvisited room is accepted only if its random event is completed.
        if (!roomAtPosition.visited && !roomAtPosition.IsRandomEventCompleted())
        {
            error = Language.GetTranslationByOriginal("Teleporter target must be a previously visited room");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Copies the selected list so the coroutine works on the characters selected at use time, even
    /// if the selection changes during the wait. Dead members are not filtered out here, and the
    /// user must be a Character.
    /// </summary>
    public override void Use(GameEntity user)
    {
        UseConsumable(user);

        if (NetworkManager.instance.isClient) return;
        
        LandingParty party = LandingPartyHandler.instance.GetParty((Character)user);

        List<Character> teleported = new List<Character>();

        party.selected.ForEach(c =>
        {
            teleported.Add(c);
        });
        
        Room room = IMap.instance.GetRoom(targetPosition);

        // The cooldown is already recorded when no room is found at the target.
        if (room == null) return;
        
        GameManager.instance.StartCoroutine(ProcessTeleport((Character)user, teleported, room, targetPosition));
    }
    
    /// <summary>
    /// Phase one calls Teleport(false, …) on each character and, when hosting, mirrors it to
    /// clients. In each phase only the first character in the list gets firstTeleported true.
    /// </summary>
    private System.Collections.IEnumerator ProcessTeleport(Character teleportUser, List<Character> teleported, Room room, Vector3 position)
    {
        bool firstTeleported = true;
        
        foreach (var character in teleported)
        {
            character.Teleport(false, firstTeleported);

            if (NetworkManager.instance.isHost)
            {
                HostSend.EntitySync.Teleport(character, false, firstTeleported, false);
            }
            
            firstTeleported = false;

            // A deployed AmpField has Use called on it once more, and the character's snare state
            // and ignoreKnockbacks are cleared before the move.
            if (character.tool is AmpField field && field.isDeployed)
            {
                field.Use(character);
                character.SetState(Entity.State.snare, false);
                character.ignoreKnockbacks = false;
            }
        
        }

        yield return new WaitForSeconds(2.5f);
        
        // Set new positions
        firstTeleported = true;
        foreach (var character in teleported)
        {
            Vector3 pos = position;

            // Keeps close spacing: offset is the user's x minus this character's x, and the
            // landing x is the target x minus offset. User at 3.0 and character at 3.2 give -0.2,
            // so the character lands 0.2 right of the target, as it stood 0.2 right of the user;
            // the user itself gets 0 and lands on the target x.
            float offset = teleportUser.transform.position.x - character.transform.position.x;
            float startX = pos.x;
            float randomOffset;
		
            if (Mathf.Abs(offset) < 0.5f)
            {
                randomOffset = offset;
            }
            else
            {
                // Characters 0.5 or more away in x are instead placed 0.25 to 0.5 to a side chosen
                // by Utils.FlipCoin(0.5f).
                randomOffset = (Utils.FlipCoin(0.5f) ? -1f : 1f) * Random.Range(0.25f, 0.5f);
            }
                
            pos.x = startX - randomOffset;

            // If the landing x is not safely inside the room, it is replaced by the x of the
            // closest safe position; y and z are still computed below.
            if (!room.IsReallySafelyInsideRoom(pos))
            {
                pos.x = room.GetClosestSafePositionInsideRoom(pos).x;
            }

            room.FloorBoundaries(pos.x, pos.y, false, out float minY, out float maxY);
            // y comes from the character's current floorOffset, clamped into the band. With minY
            // 1.0, maxY 1.5 and floorOffset 0.6, y becomes 1.425 and the stored floorOffset
            // becomes 0.425, which also sets z.
            pos.y = Mathf.Clamp(minY + character.floorOffset, minY + 0.05f, maxY - 0.075f);
            character.floorOffset = pos.y - minY;
            pos.z = room.CalculateZFromFloorOffset(pos.x, character.floorOffset);
			
            if (character.thruster != null)
            {
                character.thruster.SetTargetPosition(pos);
            }

            character.SetPosition(pos);
            // Phase two calls Teleport(true, …) after the position is set and is mirrored to
            // clients by the host, as in phase one.
            character.Teleport(true, firstTeleported);
            
            if (NetworkManager.instance.isHost)
            {
                HostSend.EntitySync.Teleport(character, true, firstTeleported, false);
            }
            
            firstTeleported = false;
        }
    }
    
}

/// <summary>
/// Placeable scanner acting on a small area around the target: 2-second party-wide cooldown,
/// blocked in combat, with useInCombatOnly cleared.
/// </summary>
public class Consumable_EnvironmentScanner : ConsumableHandler
{
    /// <summary>
    /// Holds the most recently spawned scanner effect; each use replaces the reference.
    /// </summary>
    private GameObject effectObject;

    public Consumable_EnvironmentScanner()
    {
        consumableHandlerType = ConsumableType.environmentScanner;
        hasTarget = false;
        cooldownTime = 2;
        hasGlobalCooldown = true;
        isPlaceable = true;
        useInCombatOnly = false;
    }
    
    public override bool IsUsableBy(Character character, out string error)
    {
        error = null;

        LandingParty party = LandingPartyHandler.instance.party;
        if (party.inCombat)
        {
            error = "Can't be used while in combat";
            return false;
        }
        
        if (party.GetNumberOfAliveMembers() == 0)
        {
            error = Language.GetTranslationByOriginal("Entire landing party is dead");
            return false;
        }

        if (IsConsumableInCooldown(character))
        {
            error = "Environment Scanner is in cooldown";
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Applies only the base reachability rule, with no floor check, so any point in the same room
    /// or a door-reachable room is accepted.
    /// </summary>
    public override bool IsTargetPositionValid(GameEntity user, Vector3 position, out string error)
    {
        Room myRoom = user.currentRoom;
        error = null;
        
        // If position is in same room, it's probably fine (for most consumables)
        if (myRoom.IsInRoom(position))
        {
            return true;
        }
        
        // Otherwise, check if target position is in any nearby room
        Room roomAtPosition = IMap.instance.GetRoom(position);

        if (roomAtPosition == null || myRoom.DoorsOpenToRoom(roomAtPosition, Boundary.everything) != roomAtPosition)
        {
            error = Language.GetTranslationByOriginal("Target position is not accessible");
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Unlike the other placeables, the room check comes before UseConsumable, so a target with no
    /// room costs no cooldown. The effect object is created on every peer at the user's position.
    /// </summary>
    public override void Use(GameEntity user)
    {
        Room targetRoom = IMap.instance.GetRoom(targetPosition);

        if (targetRoom == null) return;
        
        UseConsumable(user);
        
        effectObject = Object.Instantiate(EffectContainer.instance.scannerEffectPrefab, user.transform.position, Quaternion.identity);
        
        float sizeX = 0.8f;
        float sizeY = 0.5f;
        // The rectangle is centred on the target: target (5, 2) gives x 4.6, y 1.75, width 0.8 and
        // height 0.5.
        Rect position = new Rect(targetPosition.x - sizeX / 2f,
            targetPosition.y - sizeY / 2f,
            sizeX,
            sizeY);

        ScannerEffect scannerEffect = effectObject.GetComponent<ScannerEffect>();
                
        scannerEffect.Setup(user, position, targetRoom);
        
        // Calling Update right after Setup makes the effect's first update run immediately with
        // the new area.
        scannerEffect.Update();
        
        if (NetworkManager.instance.isClient) return;

        // Only off clients does the user get an idle AI task that lasts scannerEffect.effectTime.
        user.ai.AddTask(new EntityAITask_Idle(user.ai, scannerEffect.effectTime), 100, true);
    }
    
}
#endregion
