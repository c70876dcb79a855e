/*
 * A passive ability that gives its wearer a heal inhibition aura status effect when equipped,
 * unless one is already present, so equipping it again does not stack the aura.
 */
using UnityEngine;

public class EnemyAbility_HealInhibitionAura : EnemyAbilityHandler
{
    public EnemyAbility_HealInhibitionAura(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.isPassive = true;
        this.usageType = ToolUsage.enemy_heal_inhibition_aura;
    }

    public override void Equip(GameEntity user)
    {
        if (!user.actualStatics.HasDebuffOfType(StatusEffectType.healInhibitionAura))
        {
            user.actualStatics.AddNewStatusEffect(new SE_HealInhibitionAura(user, user, 1f, 0.9f));
        }
    }
}
