/*
 * Marks the parent as the caster's target and carries a hit-rating bonus that is exposed through
 * bonusHitRating. While the caster is alive and holds a weapon whose base name is Sniper Rifle
 * with no LineRenderer on it yet, Process adds one to the caster. Each later tick it stretches the
 * line from the caster's grip point to the effect object, or to the parent's grip point when there
 * is none. The effect is flagged for removal when the caster dies, loses sight of the parent or
 * changes target, and the line is destroyed with it. Only the bonus is serialized.
 */
using UnityEngine;

public class SE_TargetHighlight : StatusEffect
{
    private float targetHitRatingBonus;
    public LineRenderer laserSight = null;

    public SE_TargetHighlight(GameEntity parent, GameEntity caster, float hitRatingBonus) : base(parent, caster)
    {
        effectType = StatusEffectType.targetHighlight;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_TargetHighlight";
        targetHitRatingBonus = hitRatingBonus;
        effectPrefab = MonoSingleton<EffectContainer>.instance.targetHighlightPrefab;

        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Target Highlight");
				
        // Example: a bonus of 15.4 shows as +15 in that colour code.
        string hitRatingStr = "[56C25B]+" + hitRatingBonus.ToString("N0") + white;
        statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Gives attackers {0} bonus to hit rating against this enemy."), hitRatingStr);
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.sniperAimPrefab;
    }

    public float bonusHitRating
    {
        get { return targetHitRatingBonus; }
    }

    public override void Process()
    {
        // Once the line exists it is only repositioned; creation is tried on each tick while it is
        // missing.
        if (laserSight != null)
        {
            laserSight.SetPosition(0, caster.weaponGripPoint.transform.position);
            laserSight.SetPosition(1, (effectObject == null) ? parentEntity.weaponGripPoint.transform.position : effectObject.transform.position);
        }
        else if (casterEntity != null && !casterEntity.dead && casterEntity.weapon != null
                                      && casterEntity.weapon.actualStats != null && casterEntity.weapon.actualStats.baseName == "Sniper Rifle"
                                      && casterEntity.gameObject.GetComponent<LineRenderer>() == null)
        {
            // The GetComponent check in the condition keeps a second renderer from being added to
            // a caster that already has one.
            laserSight = caster.gameObject.AddComponent<LineRenderer>();
            laserSight.SetWidth(0.01F, 0.01F);
            laserSight.SetVertexCount(2);
            // Red, from 0.1 alpha at the caster end to 0.6 at the target end.
            laserSight.SetColors(new Color(1.0f, 0.0f, 0.0f, 0.1f), new Color(1.0f, 0.0f, 0.0f, 0.6f));
            laserSight.renderer.material.shader = Shader.Find("Sprites/Default");
        }
		
        if (casterEntity.dead) toBeRemoved = true;
        if (!casterEntity.CanOurEntitySee(parentEntity)) toBeRemoved = true;
        if (casterEntity.target != parentEntity) toBeRemoved = true;

        // On removal the line is destroyed here and base.Process is skipped for that tick.
        if (toBeRemoved)
        {
            if (laserSight != null)
            {
                GameObject.Destroy(laserSight);
                laserSight = null;
            }
            return;
        }

        base.Process();
    }

    public override void Destroy()
    {
        // Handles teardown when Process has not already destroyed the line; after that cleanup the
        // field is null and this does nothing.
        if (laserSight != null) GameObject.Destroy(laserSight);      
        base.Destroy();
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(targetHitRatingBonus);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        float hitRatingBonus = p.ReadFloat();
        return new SE_TargetHighlight(parent, caster, hitRatingBonus);
    }
}
