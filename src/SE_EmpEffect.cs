/*
 * Stuns an entity for five seconds. Activate sets the incapacitated state and spawns a visual on
 * the entity, Destroy clears that state, and Process flags removal once timeSinceStartup exceeds
 * the duration. The state is cleared only in Destroy, so ending the stun depends on Destroy being
 * called. Deserialize reads no packet data.
 */
using UnityEngine;

public class SE_EmpEffect : StatusEffect
{
    public SE_EmpEffect(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        duration = 5f;
        timeSinceStartup = 0f;
        effectType = StatusEffectType.emp;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_EMPStun";
        statusEffectDescription = Language.GetTranslationByOriginal("You are incapable of any doing any actions.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, true, false, false, true, false, false, false, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("EMP Stun");
        effectPrefab = MonoSingleton<EffectContainer>.instance.stunPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.ccWhirlPrefab;
    }

    public override void Process()
    {
        if (toBeRemoved)
        {
            return;
        }
        base.Process();
        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
        }
    }

    public override void Activate()
    {
        base.Activate();
        parentEntity.SetState(Entity.State.incapacitated, true);
        // The visual starts at half the entity's height above its position; for example, a height
        // of 2 places it 1 unit up. The next line parents it so it moves with the entity.
        GameObject deathEffect = Object.Instantiate(MonoSingleton<EffectContainer>.instance.droneDeathPrefab,
            parentEntity.transform.position + new Vector3(0f, parentEntity.entityHeight / 2f, 0f),
            Quaternion.identity) as GameObject;
        deathEffect.transform.parent = parentEntity.transform;
    }

    public override void Destroy()
    {
        base.Destroy();
        parentEntity.SetState(Entity.State.incapacitated, false);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_EmpEffect(parent, caster);
    }
}
