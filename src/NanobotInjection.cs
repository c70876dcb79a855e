/*
 * Puts a nanobot heal-over-time effect on a friendly target and, with the caster's traAdjPris
 * tech, chains a smaller copy to one nearby ally. Use takes the total from ActualTotalHeal,
 * divides it by effectDuration and passes that value with the duration to SE_Nanobots.
 * effectDuration depends on the owner's nanBRefuelStre tech and is set in SetParent. CanBeUsedOn
 * both vets the main target and filters the neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

public class NanobotInjection : HealingTool
{
    float baseHealAmount;
    float effectDuration = 8; // default nanobots effect value

    public NanobotInjection(InventoryToolItem tool, GameEntity parent) : base(parent)
    {
        range = 1.15f;
        hasTarget = true;
        cooldownTime = 5;
        executionTime = 1;
        parentTool = tool;
        toolHealType = HealType.overTime;
        skillBarIconSprite = "Nanobot Injector";
        baseHealAmount = CalculateHealAmount();
        usageType = ToolUsage.nanobot_injection;
    }
    public override void SetParent(GameEntity parent)
    {
        base.SetParent(parent);
        if(parent != null)
        {
            // Field initializers run before the base constructor, which calls this override, so a
            // non-null parent already sets 11 or 8 during construction.
            effectDuration = parent.techs.nanBRefuelStre.achieved ? 7 + 4 : 7 + 1;            
        }        
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // && binds tighter than ||. An airborne target passes only as an engineer with the jetpack
        // tech, and a target busy with a tool is rejected unless it is the user.
        if (target.dead || target.disabled || !user.IsFriendly(target) || target.inAir && (target.techs == null || target.stats == null || !target.techs.jetpack.achieved || target.stats.characterClass != CharacterClass.engineer)
            || target != user && target.usingTool || target.IsType(GameEntityType.decoy) || target.IsType(GameEntityType.mechanical) || target.actualStatics == null) return false;

        if (!IsTargetOnSameFloor(user, target))
            return false;
        
        // A target already under nanobots is accepted only when the first nanobot effect in its
        // list reports that it will not heal to maximum health.
        if(target.actualStatics.HasDebuffOfType(StatusEffectType.nanobots))
        {
            return !((SE_Nanobots)target.actualStatics.typeSortedStatusEffects[(int)StatusEffectType.nanobots][0]).WillHealToMaxHealth();
        }
        else
        {
            return true;
        }        
    }

    private float CalculateHealAmount()
    {
        // Quality scales the level term by (1 + quality). Level 0 gives exactly 25 because log 1
        // is 0, and level 199 at quality 0 gives 14.5 × 1 × 200 / 5 + 25 = 605.
        return (((14.5f * Mathf.Log(parentTool.itemLevel + 1, 200 )) * (parentTool.itemLevel + 1 +((parentTool.itemLevel + 1) * (int)parentTool.quality))) / 5) + 25;
    }

    public float ActualTotalHeal(GameEntityStats caster)
    {
        // The healing bonus is added after the ×9 here. For example, base 25 and intelligence 10
        // give 75 × 40 / 230 ≈ 13.0, plus 25 is 38.0, and times 9 that is ≈ 342, plus the bonus.
        return ((((((baseHealAmount * 3) * ((caster.ActualIntelligence() * 4)) / 230) + baseHealAmount)) * 9) + caster.TotalHealingBonus());
    }

    public override void Use(GameEntity caster, GameEntity target)
    {
        base.Use(caster, target);
        StopUsing(caster, true);
        GameObject go = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.nanobotStreamBeamPrefab, caster.transform.position, Quaternion.identity);
        BeamAnimator beam = go.GetComponent<BeamAnimator>();
        beam.SetupBeam(caster, target);
        Object.Destroy(go, 2);
        AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.nanobotStream);
        float healAmount = ActualTotalHeal(caster.actualStatics);
        // For example, a total of 342 with duration 8 passes 42.75 together with 8.
        target.actualStatics.AddNewStatusEffect(new SE_Nanobots(target, caster, healAmount / effectDuration, effectDuration));

        EntityEffect.Create(target, MonoSingleton<EffectContainer>.instance.healCastPrefab);
        
        //  ADJACENT SUPPLIES BUFF
        
        if (caster.techs.traAdjPris.achieved)
        {
            List<Entity> closeEntities = new List<Entity>();
            int healTargets = 0;
            if(caster.techs.traAdjPris.achieved)
            {
                healTargets++;
            }
            // Neighbours must themselves be valid nanobot targets, must be neither the target nor
            // the caster, and must be within 1.2 units of the target, not of the caster.
            target.currentRoom.ForEachEntity(delegate (Entity ent)
            {
                if (CanBeUsedOn(caster, (GameEntity)ent) && ent != target && ent != caster && Vector2.Distance(target.transform.position, ent.transform.position) < 1.2f)
                    closeEntities.Add(ent);
            });

            GameEntity randomEnt = null;
            GameEntity randomEnt2 = null;
     

            // With no neighbour the method ends here, after the main target has already received
            // its effect.
            if (closeEntities.Count > 0)
            {
                randomEnt = (GameEntity)closeEntities[Random.Range(0, closeEntities.Count)];
            }
            else
            {
                return;
            }

            if(closeEntities.Count > 1 && healTargets == 2)
            {
                // Count > 1 ensures that a second, different entity exists, so the redraw loop
                // ends.
                do
                {
                    randomEnt2 = (GameEntity)closeEntities[Random.Range(0, closeEntities.Count)];
                } while (randomEnt == randomEnt2);
            }
            

            GameObject go2 = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.nanobotStreamBeamPrefab, target.transform.position, Quaternion.identity);
            BeamAnimator beam2 = go2.GetComponent<BeamAnimator>();
            beam2.SetupBeam(target, randomEnt);
            Object.Destroy(go2, 2);

            // The neighbour's beam starts at the target. Its amount is half the main target's,
            // unless healTargets is 2, in which case it gets 0.66 and the next neighbour 0.33.
            randomEnt.actualStatics.AddNewStatusEffect(new SE_Nanobots(randomEnt, caster, (healTargets == 2 ? 0.66f : 0.5f) * healAmount / effectDuration, effectDuration));

            EntityEffect.Create(randomEnt, MonoSingleton<EffectContainer>.instance.healCastPrefab);

            if (randomEnt2 != null)
            {
                GameObject go3 = (GameObject)Object.Instantiate(MonoSingleton<EffectContainer>.instance.nanobotStreamBeamPrefab, randomEnt.transform.position, Quaternion.identity);
                BeamAnimator beam3 = go3.GetComponent<BeamAnimator>();
                beam3.SetupBeam(randomEnt, randomEnt2);
                Object.Destroy(go3, 2);

                randomEnt2.actualStatics.AddNewStatusEffect(new SE_Nanobots(randomEnt2, caster, 0.33f * healAmount / effectDuration, effectDuration));

                EntityEffect.Create(randomEnt2, MonoSingleton<EffectContainer>.instance.healCastPrefab);
            }

        }
    }

    public override string GetStatString()
    {
        return Language.GetTranslationByOriginal("HEALING BOOST");
    }

    public override string GetStatValueString()
    {
        if (parentTool.unidentified)
        {
            return "???";
        }
        else
        {
            // Shows the item's base amount, not the caster-scaled ActualTotalHeal.
            return baseHealAmount.ToString("N0");
        }
    }
}
