/*
 * Turns an entity against its own side for thirty seconds. Activate replaces its threat condition
 * so it chases only the hacker's current target, seeds its threat list with allies in the room and
 * picks a new target. Destroy restores the condition and cuts the ally threat links in both
 * directions. The original condition is held in a field between those calls, so Activate must run
 * before Destroy. The effect also ends early if the hacker dies.
 */
using System;

public class SE_Hacked : StatusEffect
{
    private Predicate<Entity> originalThreatCondition;

    public SE_Hacked(GameEntity parent, GameEntity caster) : base(parent, caster)
    {
	    timeSinceStartup=0f;
	    duration=30f;
	    effectType=StatusEffectType.hacked;
        effectGlobalStacking = false;
	    stackAmount = 1;
	    statusEffectIconName = "SEIcon_Hacked";
	    statusEffectGroup = new StatusEffectGroupContainer( false, false, false, false, false, false, true, false, false, false, false, false, false, false, false, false );
	    statusEffectName = Language.GetTranslationByOriginal("Hacked");
	    statusEffectDescription = Language.GetTranslationByOriginal("Target has been hacked");
	    AddStatusEffectGroupsToDescription();
	    indicatorPrefab=EffectContainer.instance.ccWhirlPrefab;
    }

	public override void Activate()
	{
        base.Activate();

        parentEntity.threat.DropAggroOnAllTargets();

        //Set threat condition to lock on the hacker's target
        originalThreatCondition = parentEntity.threat.GetCondition();
		// A candidate qualifies only if it is not the entity itself, is the hacker's current
		// target at the moment of the check, and is within aggro range. Because the hacker's
		// target is read on every check, the condition follows the hacker's target switches.
		parentEntity.threat.SetCondition(e => e != this.parentEntity && e == casterEntity.target && parentEntity.IsWithinAggroRange(e));

        //Add former allies in the room to the threat list
        foreach (var entity in parentEntity.currentRoom.entities)
        {
            if (parentEntity.IsSupposedToBeFriendly(entity) && entity != parentEntity)
            {
                parentEntity.threat.AddEntity(entity);
                // Each ally receives the threat that ally holds on its own target, or 1 when it
                // has no target.
                parentEntity.threat.IncreaseThreat(entity, entity.target != null ? entity.threat.GetThreat(entity.target) : 1f);
            }
        }

        //Set new threat target
        parentEntity.threat.UpdateThreatEntity();

        //Update health bar
        if (parentEntity.HealthBar != null) parentEntity.HealthBar.OnStanceChange();

    }

    public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}

        base.Process();

        if (timeSinceStartup > duration || casterEntity.dead)
		{
			toBeRemoved = true;
		}
	}

	public override void Destroy()
	{
        //Set threat condition back to normal
        parentEntity.threat.SetCondition(originalThreatCondition);

        //Remove all threaten hackable team members. Remove parent from their threat lists too
        var entities = parentEntity.threat.GetEntities(e => parentEntity.IsSupposedToBeFriendly(e));
        // The links are removed from both sides, so former allies also drop the entity from their
        // threat lists.
        foreach (var entity in entities)
        {
            parentEntity.threat.RemoveEntity(entity);
            entity.threat.RemoveEntity(parentEntity);
        }

        //Set new threat target
        parentEntity.threat.UpdateThreatEntity();

        //Update health bar
        if (parentEntity.HealthBar != null) parentEntity.HealthBar.OnStanceChange();

        base.Destroy();
	}

	public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_Hacked(parent, caster);
	}
}
