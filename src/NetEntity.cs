/*
 * Base for network-synced wrappers around a GameEntity: it holds the entity, its transform and the
 * flag words decoded from sync packets, and gives subclasses bit tests on them. A subclass sets
 * flags from each packet and copies them into previousFlags afterwards, which is what lets
 * FlagChanged report edges. Process is left to subclasses.
 */
using UnityEngine;

public abstract class NetEntity
{
    /// <summary>
    /// About 1/15 of a second, so 15 syncs per second.
    /// </summary>
    public const float SyncInterval = 0.06666667F;
    public const float MinSyncInterval = 1.0F;
    public const int FullSyncPacketBytes = 30;
    public const int MinSyncPacketBytes = 20;

    protected GameEntity entity;
    protected Transform syncTransform;
    protected float previousUpdate;
    protected bool shouldBeStatic;
    protected SyncFlags flags;
    protected SyncFlags previousFlags;

    public enum SpawnFlags
    {
        none = 0,
        merged = 1,
    }

	/// <summary>
	/// Each flag is one bit of a 16-bit word; packets carry it as a ushort, and onPlatform at
	/// 0x8000 uses the top bit.
	/// </summary>
	protected enum SyncFlags
	{
		walking = 1,
		inAir = 2,
		facingLeft = 4,
		attackingPrimary = 8,
		attackingSecondary = 0x10,
		reloadingPrimary = 0x20,
		reloadingSecondary = 0x40,
		aggroed = 0x80,
		velocity = 0x100,
		usingTool = 0x200,
		overrideDepth = 0x400,
		dashing = 0x800,
		canBeAttacked = 0x1000,
		invincible = 0x2000,
		hasTarget = 0x4000,
		onPlatform = 0x8000,
    }

    public ushort id
    {
        get
        {
            return entity.id;
        }
    }

    public GameEntity parent
    {
        get
        {
            return entity;
        }
    }

    public NetEntity(GameEntity parent)
    {
        entity = parent;
        syncTransform = parent.transform;
        // Copied once at construction; later changes to entity.isStatic are not seen here.
        shouldBeStatic = entity.isStatic;
    }

    /// <summary>
    /// With a mask of several flags, this is true if any of them is set.
    /// </summary>
    protected bool GetState(SyncFlags state)
    {
        return (flags & state) != 0;
    }

    protected bool FlagChanged(SyncFlags state)
    {
        // Compares only the masked bits; with a multi-bit mask, a difference in any bit counts as
        // a change.
        return (previousFlags & state) != (flags & state);
    }

    /// <summary>
    /// Melee weapons never qualify. Ranged weapons count as state-synced when the total fire rate
    /// is at least 2, or, for non-NPC entities, when the Character is firing rapidly; the cast
    /// means every non-NPC entity reaching that test must be a Character.
    /// </summary>
    public bool ShouldWeaponSyncBeHandledAsState(Weapon weapon)
    {
        return !weapon.actualStats.baseStats.isMelee && (entity.actualStatics.TotalFireRate(weapon.actualStats) >= 2f || (!entity.isNPC && ((Character)entity).firingRapidly));
    }

    public abstract void Process();
}
