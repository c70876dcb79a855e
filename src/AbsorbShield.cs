/*
 * Gives the caster an absorb-shield status effect whose amount depends on the caster's level, then
 * starts the skill's 25 s cooldown.
 */
using UnityEngine;

public class AbsorbShield : EnemySkillHandler
{
    public AbsorbShield(GameEntity parent) : base(parent)
    {
        cooldownTime = 25f; 
        executionTime = 1.5f; 

        hasTarget = false;
        enemySkill = EnemySkill.absorbShield;
        aiTaskID = 506;
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user);
        cooldownEnds = Time.time + cooldownTime;

        // Traced for level 1: 1 × 0.06 × -0.012 = -0.00072; the base-12 log of 1/6 is about
        // -0.721; the product is about 0.00052. Adding 0.0053 and multiplying by 9 gives about
        // 0.0524. Adding 0.01 and multiplying by 20000 gives a shield of about 1247.
        float shield = 20000f * (0.01f + ((user.stats.level * 0.06f * -0.012f) * Mathf.Log(1f / (user.stats.level * 0.06f * 100f), 12f) + 0.0053f) * 9f);
        // These scale factors read actualStatics.baseStats.level, not the stats.level used above.
        // At level 1 the shield of 1247 drops to about 374.
        if (user.actualStatics.baseStats.level == 1)
        {
            shield *= 0.3f;
        }
        if (user.actualStatics.baseStats.level == 2)
        {
            shield *= 0.45f;
        }
        if (user.actualStatics.baseStats.level == 3)
        {            
            shield *= 0.75f;
        }
        if (user.actualStatics.baseStats.level == 4)
        {
            shield *= 0.8f;
        }
        if (user.actualStatics.baseStats.level == 5)
        {            
            shield *= 0.9f;
        }

        user.actualStatics.AddNewStatusEffect(new SE_CastShieldEffect(user, user, 10, shield));
    }
}
