/*
 * Gives a boss a frontal damage-reduction status with a particle visual that turns to match the
 * direction the boss faces. Activate creates the particle object, keeps its ParticleSystem and
 * parents it to the boss torso, or to the entity itself when the parent is not a Boss. Process
 * rewrites the particle start rotation whenever the entity's yaw changes, and Destroy removes the
 * object. Deserialize reads nothing from the packet and rebuilds the effect with its defaults.
 */
using UnityEngine;

public class SE_BossShield : StatusEffect
{
    private ParticleSystem particleSystem;

    private float previousBossRotation;

    public SE_BossShield(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
        effectType = StatusEffectType.bossShield;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_HighEnergyShield";
        // The settings level is cast to int and divided by 8 before it is scaled. Level 0 gives
        // 0.79, shown as "79"; level 8 gives 0.9919, shown as "99" after N0 rounding.
        statusEffectDescription = "Energy barrier which reduces all incoming damage from the front by " + ((0.79f + 0.2019f * ((int)Singleton<SettingsManager>.instance.actualASSLevel / 8f)) * 100f).ToString("N0") + "%.";
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Shield");
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.protPrefab;
    }

    public override void Activate()
    {
        base.Activate();
        GameObject original = MonoSingleton<EffectContainer>.instance.bossShieldPrefab;
        GameObject shield = Object.Instantiate(original) as GameObject;
        Transform shieldTransform = shield.transform;
        Boss boss = parentEntity as Boss;
        particleSystem = shield.GetComponent<ParticleSystem>();
        // π/2 is the same 90° that Process picks for a yaw of 0. Because previousBossRotation
        // starts at 0, a boss already at yaw 0 needs no first update.
        particleSystem.startRotation = (float)System.Math.PI / 2f;
        // After parenting, the local position set next is measured from the torso or the entity,
        // so the shield moves with it.
        shieldTransform.parent = (boss != null) ? boss.torso.transform : parentEntity.transform;
        shieldTransform.localPosition = new UnityEngine.Vector3(0.13f, 0.12f, 0f);
        shield.GetComponent<EntityEffect>().enabled = false;
    }

    public override void Destroy()
    {
        base.Destroy();
        if (particleSystem != null)
        {
            Object.Destroy(particleSystem.gameObject);
            particleSystem = null;
        }
    }

    public override void Process()
    {
        base.Process();
        // Rotate the boss shield according to the facing direction of the boss
        float y = parentEntity.transform.rotation.eulerAngles.y;
        // startRotation is rewritten only when the yaw changes. Any yaw other than exactly 0
        // counts as facing the other way and gets -90°.
        if (particleSystem != null && y != previousBossRotation)
        {
            previousBossRotation = y;
            particleSystem.startRotation = (y == 0f ? 90f : -90f) * Mathf.Deg2Rad;
        }
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        return new SE_BossShield(parent, caster);
    }
}
