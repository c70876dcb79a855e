/*
 * Debuffs an enemy under a marine's suppressive fire. It multiplies movement speed by 0.75 and
 * tool-use and reload times by 2, so a 2s reload becomes 4s. It has no time limit: Process keeps
 * it only while the caster still has the suppressiveFire effect, is neither dead nor
 * incapacitated, faces this entity, and stays within the aura range. The range is serialized so a
 * peer rebuilds the same check.
 */
using UnityEngine;

public class SE_SuppressiveFireEnemyChild : StatMultiplyEffect
{
    private float range;

    public SE_SuppressiveFireEnemyChild(GameEntity parent, GameEntity caster, float auraRange) : base(parent, caster, 0f, new float[]
    {
        0.75f,
        2f,
        2f
    }, new StatusModifyEffect[]
    {
        parent.actualStatics.movementSpeedMultiplier,
        parent.actualStatics.toolUsageMultiplierMultiplier,
        parent.actualStatics.reloadTimeMultiplier
    })
    {
        effectType = StatusEffectType.suppressiveFireEnemyChild;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_WeaponOverheat";
        statusEffectName = Language.GetTranslationByOriginal("Suppressive Fire");
        range = auraRange;
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, true, false, true, false, false, false, false, false, false, true);
        statusEffectDescription = Language.GetTranslationByOriginal("Enemy is suppressed by marine's suppressive fire, which decreases movement speed and increases tool/ability use and reload times.");
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        ProcessStatusEffectClassRoot();
        // Vector2.Distance drops the z axis of both positions, so range is measured in x and y
        // only. With a range of 5, offsets of 3 and 4 give exactly 5, which keeps the effect.
        float distance = Vector2.Distance(parentEntity.transform.position, caster.transform.position);
        if (distance > range || casterEntity.dead || casterEntity.incapacitated || !casterEntity.actualStatics.HasDebuffOfType(StatusEffectType.suppressiveFire) || !casterEntity.IsInFront(parentEntity))
        {
            toBeRemoved = true;
        }
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(range);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float range = p.ReadFloat();
        return new SE_SuppressiveFireEnemyChild(parent, caster, range);
    }
}
