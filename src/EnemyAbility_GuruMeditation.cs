using UnityEngine;
using System.Collections.Generic;

public class EnemyAbility_GuruMeditation : EnemyAbilityHandler
{
    /// <summary>
    /// The ticks will last 5 seconds.
    /// The acceleration depends on the avg. incoming damage last 10 secs.
    /// </summary>
    private const float TicksPerSecond = 2f;
    /// <summary>
    /// The cooldown equals this window, so each new meditation sees a full window of recent damage.
    /// </summary>
    private const float DamageWindow = 10f;
    private struct DmgEntry
    {
        public float damage;
        public float time;
    }

    private GameObject meditationEffect;
    private float nextTick;
    private float minTick;
    private float maxTick;

    /// <summary>
    /// Filled by OnGuruDamage for as long as the handler exists and pruned only inside Meditate, so
    /// it can grow while the guru does not meditate.
    /// </summary>
    private List<DmgEntry> damageEntries;

    public EnemyAbility_GuruMeditation(GameEntity parent)
        : base(parent)
    {
        hasTarget = false;
        cooldownTime = DamageWindow;

        executionTime = 5f;
        stationaryTime = 1.0f;
        castBarVisible = false;

        range = 0.15f; // default: lower hitbox

        usageType = ToolUsage.enemy_guru_meditation;
        aiTaskIDs = new int[] { EnemyAITask.guruMeditation, EnemyAITask.guruMeditationMounted };

        // Subscribed once in the constructor and never removed, so damage is recorded for this
        // handler's whole lifetime.
        parentEntity.OnEntityDamage += OnGuruDamage;

        // Both heal bounds come from max health when the handler is built. At 1000 max health, min
        // is 20 and max is 100 per tick.
        minTick = 0.02f * parentEntity.actualStatics.TotalMaxHealth(false);
        maxTick = 5f * minTick;

        damageEntries = new List<DmgEntry>();
    }

    /// <summary>
    /// Should only use it if the caster is not full health
    /// </summary>
    /// <returns></returns>
    public override bool CanBeUsed()
    {
        // Meditation is allowed only below 90% health.
        return parentEntity.actualStatics.relativeHealth < 0.9f;
    }

    /// <summary>
    /// Important prep
    /// </summary>
    /// <param name="user"></param>
    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.SetSpecialState(1, true);
        }

        meditationEffect = EntityEffect.Create(user, MonoSingleton<EffectContainer>.instance.guruMeditationPrefab);

        // The first heal comes 0.5 seconds after the cast starts.
        nextTick = Time.time + 0.5f;
    }

    /// <summary>
    /// Stows stuff away
    /// </summary>
    /// <param name="user"></param>
    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);

        if (user.entityAnimator != null)
        {
            user.entityAnimator.SetSpecialState(1, false);
        }

        if (meditationEffect != null)
        {
            // The effect is destroyed after a one second delay and the reference is cleared, so a
            // second StopUsing does nothing.
            EntityEffect.DestroyEffect(meditationEffect, 1f);
            meditationEffect = null;
        }
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);

        StopUsing(user, true);
    }

    /// <summary>
    /// Heal while we're standing still.
    /// Should be called manually. Not much variance in the timing
    /// </summary>
    public void Meditate()
    {
        float now = Time.time;

        if (now < nextTick)
            return;

        // No heal while incapacitated, and because nextTick is not moved, the next call checks
        // again.
        if (parentEntity.GetState(Entity.State.incapacitated) || parentEntity.incapacitated)
            return;

        nextTick = now + 0.5f;

        //remove all entries that are older than the window
        damageEntries.RemoveAll((x) =>
            {
                return x.time < (now - DamageWindow);
            }
        );

        //accumulate damages
        float damageSum = 0f;
        damageEntries.ForEach((x) =>
            {
                damageSum += x.damage;
            }
        );
        
        // The damage sum is divided by the full 10 second window even if fewer seconds are
        // recorded, so a single hit early on counts at a tenth of its value.
        float avgDps = damageSum / DamageWindow; //gives a window to collect value, over-times as well

        // Ratio of the average damage per second to 2% of max health. At 1000 max health, taking
        // 10 damage per second gives 10 / 20 = 0.5, so the heal is halfway between min and max
        // (60).
        float test = avgDps / (2f / 100f * parentEntity.actualStatics.TotalMaxHealth(false));
        float toHeal = Mathf.Lerp(minTick, maxTick, Mathf.Clamp01(test));

        parentEntity.OnHeal(parentEntity, toHeal, false, false, false);
    }

    private void OnGuruDamage(Entity entity, Entity attacker, Weapon weapon, float damage, DamageType type, bool reflectedDamage)
    {
        DmgEntry entry = new DmgEntry();
        entry.time = Time.time;
        entry.damage = damage;

        damageEntries.Add(entry);
    }
}
