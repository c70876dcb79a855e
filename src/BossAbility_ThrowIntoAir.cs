/*
 * A targeted boss ability that picks random enemies from the boss's threat list, links each one to
 * the boss with a beam, and after a one-second execution puts them in an anti-gravity bubble.
 * StartUsing fills targets and beamAnimators. Use applies the bubbles on the server side and then
 * calls StopUsing, which fades and destroys the beams and clears both lists, so Use must read
 * targets before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

public class BossAbility_ThrowIntoAir : BossAbilityHandler
{
    List<BeamAnimator> beamAnimators;
    List<GameEntity> targets;
    /// <summary>
    /// Set once at construction from the crew total: 4 or fewer allow 1 target, 5 or 6 allow 2, and
    /// 7 or more allow 3.
    /// </summary>
    int maxTargets;

    public BossAbility_ThrowIntoAir(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.throwIntoAir;
        range = 4.5f;
        hasTarget = true;
        targetRequiredBeforeUsing = true;
        executionTime = 1.0f;
        stationaryTime = 0.5f;
        castBarVisible = false;
        isChanneling = false;
        cooldownTime = 15.0f;
        isInterrutable = false;
        aiTaskIDs = new int[] { 729 };

        beamAnimators = new List<BeamAnimator>();
        targets = new List<GameEntity>();

        int crewCount = MonoSingleton<LandingPartyHandler>.instance.crewMemberTotalCount;
        if (crewCount <= 4) {
            maxTargets = 1;
        }
        else if (crewCount <= 6) {
            maxTargets = 2;
        }
        else {
            maxTargets = 3;
        }
    }

    public override bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // A target qualifies if it is alive, not incapacitated, not an NPC and not friendly; the
        // check also fails whenever the user itself has an antiGravityBubble debuff.
        return !target.dead && !target.incapacitated && !target.isNPC &&
               !user.IsFriendly(target) && !user.actualStatics.HasDebuffOfType(StatusEffectType.antiGravityBubble);
    }

    public override void StartUsing(GameEntity user, GameEntity target)
    {
        base.StartUsing(user, target);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(5);
        }

        // Find some targets.
        targets.Clear();
        // Only GameEntity threats that pass CanBeUsedOn are candidates; the target passed in is
        // used only if it is drawn from this list.
        List<Entity> possibleTargets = user.threat.GetEntities(e => { return e is GameEntity && CanBeUsedOn(user, (GameEntity)e); });
        // With maxTargets 2 and 5 candidates, two random draws are made; with a single candidate,
        // only one.
        int possibleTargetCount = Mathf.Min(maxTargets, possibleTargets.Count);
        while (--possibleTargetCount >= 0) {
            targets.Add((GameEntity)possibleTargets.GetRandom(true));
        }

        // Set up the particle beams for each target...
        foreach (GameEntity targetEntity in targets)
        {
            // Each beam starts 0.35 above the boss's position and runs between the boss and its
            // target.
            var liftBeamObject = UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingBeamPrefab, 
                            user.transform.position + new Vector3(0, 0.35f, 0), Quaternion.identity) as GameObject;
            BeamAnimator beamAnimator = liftBeamObject.GetComponent<BeamAnimator>();
            beamAnimator.ForceInFront();
            beamAnimator.SetupBeam(user, targetEntity);
            beamAnimators.Add(beamAnimator);
        }
    }

    public override void StopUsing(GameEntity user, bool usedTool = false)
    {
        base.StopUsing(user, usedTool);

        if (user.entityAnimator != null) {
            user.entityAnimator.TriggerSpecialAction(7);
        }

        // Clean up beams
        foreach (BeamAnimator beam in beamAnimators) {
            // Beams fade over 1 second and their objects are destroyed after 2 seconds; both lists
            // are then cleared for the next use.
            beam.FadeOut(1.0f);
            UnityEngine.Object.Destroy(beam.gameObject, 2.0f);
        }
        beamAnimators.Clear();

        targets.Clear();
    }

    public override void Use(GameEntity user, GameEntity target)
    {
        base.Use(user, target);

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            foreach (GameEntity targetEntity in targets)
            {
                // Target might have gained the bubble after setup so check for it again.
                if (!targetEntity.actualStatics.HasDebuffOfType(StatusEffectType.antiGravityBubble))
                {
                    // The bubble names the target as its own source and is built with 6.0f, a
                    // random value from 0.25 to 0.4, and 1.0f.
                    targetEntity.actualStatics.AddNewStatusEffect(new SE_AntiGravityBubble(targetEntity, targetEntity, 
                                6.0f, UnityEngine.Random.Range(0.25f, 0.4f), 1.0f), false);
                }
            }
        }

        // StopUsing comes after the bubbles because it clears targets.
        StopUsing(user, true);
    }
}
