/*
 * When any landing party crew member stands less than one unit away horizontally, the ability can
 * fire, and it takes effect at once. It plays the special attack animation and gives eight seconds
 * of fear to each qualifying hostile entity in the user's room that is within that horizontal
 * range. CanBeUsed checks only the crew list, but Use filters every entity in the room, so other
 * hostile non-NPC entities nearby are feared as well.
 */
using UnityEngine;

public class EnemyAbility_AoeFear : EnemyAbilityHandler
{
    public EnemyAbility_AoeFear(GameEntity parent) : base(parent)
    {
        this.hasTarget = false;
        this.executionTime = 0;
        this.stationaryTime = 2.0f;
        this.castBarVisible = false;
        this.isInterrutable = false;
        this.range = 1.0f;
        this.usageType = ToolUsage.enemy_aoe_fear;
    }

    public override bool CanBeUsed()
    {
        return IsSomeoneWithinRange();
    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);
        if (user.entityAnimator != null)
        {
            user.entityAnimator.TriggerSpecialAction(MutantAnimatorState.special_attack);
        }

        Vector3 userPosition = user.transform.position;
        user.currentRoom.ForEachEntity(delegate (Entity e)
        {
            GameEntity targetEntity = (GameEntity)e;
            // NPCs, dead or incapacitated entities, allies and anyone already feared are skipped,
            // so a repeat cast neither stacks nor refreshes fear.
            if (targetEntity.isNPC || targetEntity.dead || targetEntity.incapacitated || user.IsFriendly(targetEntity) || targetEntity.actualStatics.HasDebuffOfType(StatusEffectType.fear))
            {
                return;
            }

            // Only the x axis is compared, so height is ignored. With range 1.0, a target 0.99
            // units away is hit and one exactly 1.0 away is not.
            if (Mathf.Abs(userPosition.x - targetEntity.transform.position.x) < range)
            {
                targetEntity.actualStatics.AddNewStatusEffect(new SE_Fear(targetEntity, user, 8f));
            }
        }, true, true);
    }

    private bool IsSomeoneWithinRange()
    {
        Vector3 position = parentEntity.transform.position;
        foreach(Character crewMember in MonoSingleton<LandingPartyHandler>.instance.crew)
        {
            if (Mathf.Abs(position.x - crewMember.transform.position.x) < range)
            {
                return true;
            }
        }

        return false;
    }
}
