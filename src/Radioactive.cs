/*
 * A passive skill whose Activate gives its owner a radioactive aura status effect. The aura is
 * added only when one is not already present, so repeated calls never stack it.
 */
using UnityEngine;

public class Radioactive : EnemySkillHandler
{
    public Radioactive(GameEntity parent) : base(parent)
    {
        hasTarget = false;
        isPassive = true;
        // No aiTaskID is set, so aiTask stays at -1.
        enemySkill = EnemySkill.radioactive;
    }

    public override void Activate(GameEntity parent)
    {
        if(!parent.actualStatics.HasDebuffOfType(StatusEffectType.radioactiveAura))
        {
            parent.actualStatics.AddNewStatusEffect(new SE_RadioactiveAura(parent, parent, 0.8f));
        }
    }
}
