using UnityEngine;

/// <summary>
/// Chooses who receives the vanguard's cast shield, and speaks a line when that is someone else.
/// GetTarget scans the landing party crew and skips anyone CanUseToolOn rejects. It keeps the
/// member with the most aggroed entities. On a tie it keeps the earlier member, except that another
/// member replaces the vanguard itself. If nobody qualifies, it returns null.
/// </summary>
public class VanguardAITask_CastShield : GameEntityAITask_UseToolOnTarget<CastShield>
{
    public VanguardAITask_CastShield(EntityAI ai) : base(ai)
    {
        taskType = VanguardAITask.castShield;
    }

    public override string GetDescription() => "Activating shield";

    protected override GameEntity GetTarget()
    {
        Character best = null;
        
        foreach (var character in LandingPartyHandler.instance.crew)
        {
            if (!CanUseToolOn(character))
            {
                continue;
            }
            
            if (best == null)
            {
                best = character;
                continue;
            }
            
            // Prefer allies that have the most opponents
            if (best.aggroedEntities < character.aggroedEntities)
            {
                best = character;
                continue;
            }

            // If all else fails, prefer other allies to self
            if (best == entity && best.aggroedEntities == character.aggroedEntities)
            {
                best = character;
            }
        }

        return best;
    }

    protected override void OnToolUsed()
    {
        // Self-casts stay silent; the line is spoken only when the shield goes to another crew
        // member.
        if (targetEntity != entity)
        {
            entity.SayLine("cast_shield", false);
        }
    }
}
