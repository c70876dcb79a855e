/*
 * Puts the parent into a distracted state for a set duration: the constructor incapacitates it at
 * once. GetDistractionTargetAndIncapacitateIfNecessary looks for the living NPC nearest on the x
 * axis in the same room and records whether one was found. Destroy uses that record: with a target
 * it clears the override target, otherwise it lifts the incapacitated state. Only the duration is
 * serialized.
 */
using UnityEngine;

public class SE_Distracted : StatusEffect {
    private bool hasOverrideTargetSet;

	public SE_Distracted(GameEntity parent, GameEntity caster, float effectDuration) : base(parent,caster) {
		duration = effectDuration;
        timeSinceStartup = 0.0f;
		
		effectType = StatusEffectType.distracted;
		
		effectGlobalStacking = false;
		stackAmount = 1;
        statusEffectIconName = "SEIcon_Distracted";
		
		statusEffectGroup = new StatusEffectGroupContainer(false,false,false,true,false,false,true,false,false,false,false,false,false,false,false,false);
		
		statusEffectName = Language.GetTranslationByOriginal("Distracted");
		statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Entity is distracted for the next {0}s."),duration.ToString("N1"));

        parent.SayLine("distracted");
        parent.SetState(Entity.State.incapacitated, true);

        effectCastPrefab = MonoSingleton<EffectContainer>.instance.distractedPrefab;
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.distractedIndicatorPrefab;
    }

    public override void Destroy()
    {
        base.Destroy();

        // The branch depends on the last call to GetDistractionTargetAndIncapacitateIfNecessary.
        // If that was never called, the flag is false and the incapacitated state is cleared.
        if (hasOverrideTargetSet) parentEntity.SetOverrideTargetEntity(null);
        else parentEntity.SetState(Entity.State.incapacitated, false);
    }

    public override void Process()
    {
        if (toBeRemoved) return;

        base.Process();

        if (timeSinceStartup > duration)
        {
            toBeRemoved = true;
            return;
        }
    }

    public Entity GetDistractionTargetAndIncapacitateIfNecessary()
    {
        // The starting value is also the search limit: NPCs 5000 or more units away horizontally
        // are never picked.
        float closestNPCRange = 5000f;
        Entity closestNPC = null;

        foreach (Entity ent in parentEntity.currentRoom.entities)
        {
            if (ent == this.parentEntity) continue;
            if (!ent.isNPC || ent.dead) continue;

            // Only horizontal distance counts. Example: with the parent at x 0 and NPCs at x 3 and
            // x -1, the distances are 3 and 1, so the NPC at -1 is chosen.
            float distToNPC = Mathf.Abs(ent.transform.position.x - parentEntity.transform.position.x);

            if (distToNPC < closestNPCRange)
            {
                closestNPC = ent;
                closestNPCRange = distToNPC;
            }
        }
        hasOverrideTargetSet = closestNPC != null;
        
        // With no NPC found, the parent is incapacitated again and null is returned.
        if (!hasOverrideTargetSet) parentEntity.SetState(Entity.State.incapacitated, true);

        return closestNPC;
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(duration);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float dur = p.ReadFloat();
        return new SE_Distracted(parent, caster, dur);
    }
}
