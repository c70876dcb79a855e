/*
 * Base for paired boss debuffs that deal damage over time, scaled by how many living crew nearby
 * share the same debuff, minus those carrying the opposite one. Each frame Process recounts these
 * neighbours into fakeStackSize and charactersWithSameDebuff. Every quarter second it redraws
 * beams to the closest matching crew, and on each damage tick it hits the parent for fakeStackSize
 * times tickAmount. Subclasses supply the tick and beam prefabs and the opposite type. Destroy
 * fades out and destroys every beam still held.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SE_FinalBossDebuff : SE_HealthOverTime
{
    /// <summary>
    /// Radius within which other crew affect the stack. The 0.8 is compared against a Vector2
    /// distance, so the z difference between positions is ignored.
    /// </summary>
    private const float effectRange = 0.8f;

    /// <summary>
    /// The debuff which is the opposite of this one. If there are both
    /// of these types of debuffs, they cancel each other out.
    /// </summary>
    private StatusEffectType oppositeDebuffType;

    protected GameObject tickEffectPrefab;
    protected GameObject beamEffectPrefab;

    /// <summary>
    /// Crew members with the same debuff within the effect radius.
    /// </summary>
    protected List<Character> charactersWithSameDebuff;

    /// <summary>
    /// Beams drawn from this character to all the characters with the 
    /// same debuff.
    /// </summary>
    protected Dictionary<Character, BeamAnimator> beams;

    /// <summary>
    /// Accumulates frame time so that ProcessBeams runs about four times a second rather than on
    /// every frame.
    /// </summary>
    private float timeSinceLastBeamUpdate;

    public SE_FinalBossDebuff(GameEntity parent, GameEntity caster, float tick, DamageType dmgType, StatusEffectType oppositeType)
        : base(parent, caster, tick, 0f, 1f, dmgType) {
        stackAmount = 1;
        effectGlobalStacking = false;
        usesFakeStack = true;
        fakeStackSize = 1;
        oppositeDebuffType = oppositeType;
        charactersWithSameDebuff = new List<Character>();
        beams = new Dictionary<Character, BeamAnimator>();
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }

        timeSinceStartup += Time.deltaTime;
        bkb += Time.deltaTime;
        timeSinceLastBeamUpdate += Time.deltaTime;

        // The stack is recounted every frame before the damage check, so each tick uses the
        // current neighbour count.
        CalculateStackSize();
        if(timeSinceLastBeamUpdate > 0.25f) {
            timeSinceLastBeamUpdate = 0f;
            ProcessBeams();
        }

        // bkb holds the time since the last tick; with ticksPerSecond at 2, a tick fires once bkb
        // passes 0.5 seconds.
        if (bkb > (1f / ticksPerSecond)) {
            bkb = 0f;
            // No tick happens while the parent is dead, while opposite debuffs cancel the stack to
            // zero, or while the parent is feared. When a tick does happen, the visual plays
            // everywhere but only the non-client applies damage.
            if (!parentEntity.dead && fakeStackSize > 0 && !parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.fear)) {
                if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                    parentEntity.OnDamage(casterEntity, null, fakeStackSize * tickAmount, damageType, false, true, null);
                }
                EntityEffect.Create(parentEntity, tickEffectPrefab);
            }
        }
        if (casterEntity.dead) {
            toBeRemoved = true;
        }
    }

    private void CalculateStackSize() {
        //Assumes parentEntity is a character
        int count = 1;
        var entityPosition = parentEntity.transform.position;
        charactersWithSameDebuff.Clear();
        foreach (var crew in MonoSingleton<LandingPartyHandler>.instance.crew) {
            if (crew.dead || crew == parentEntity) {
                continue;
            }

            var distance = Vector2.Distance(entityPosition, crew.transform.position);
            // Crew outside the radius are skipped entirely and neither add nor subtract.
            if (distance > effectRange) {
                continue;
            }

            if (crew.actualStatics.HasDebuffOfType(effectType)) {
                count++;
                // A feared parent still counts matches but collects no beam targets, so
                // ProcessBeams fades out all of its beams.
                if (!parentEntity.actualStatics.HasDebuffOfType(StatusEffectType.fear)) {
                    charactersWithSameDebuff.Add(crew);
                }
            }

            // This check is separate from the one above, so a crew member carrying both debuff
            // types adds one and subtracts one, for a net of zero.
            if (crew.actualStatics.HasDebuffOfType(oppositeDebuffType)) {
                count--;
            }
        }
        // A negative total clamps to 0, and a zero stack stops the damage in Process.
        fakeStackSize = (byte)Mathf.Max(0, count);
    }

    private void ProcessBeams() {
        Vector3 entityPosition = parentEntity.transform.position;

        //If there are too many crew within range to meet all of them with a beam,
        //we need to pick the closest ones.
        charactersWithSameDebuff.Sort((c1, c2) => {
            var c1Distance = Vector2.Distance(entityPosition, c1.transform.position);
            var c2Distance = Vector2.Distance(entityPosition, c2.transform.position);
            if (c1Distance < c2Distance) return -1;
            if (c1Distance > c2Distance) return 1;
            return 0;
        });

        // Every existing beam starts as a removal candidate. Beams kept for a current target are
        // struck off in the loop below, so whatever remains belongs to crew who left range or fell
        // out of the closest set.
        var oldBeams = new List<BeamAnimator>();
        foreach (var kv in beams) {
            oldBeams.Add(kv.Value);
        }

        // The beam count is capped by the stack size, so opposite debuffs also reduce the number
        // of beams. For example, a stack of 2 with three matches draws beams to the two closest.
        int maxTargets = Mathf.Min(fakeStackSize, charactersWithSameDebuff.Count);
        for (int i = 0; i < maxTargets; i++) {
            Character character = charactersWithSameDebuff[i];
            if (beams.ContainsKey(character)) {
                oldBeams.Remove(beams[character]);
            } else {
                //Create beam
                GameObject beamObject = (GameObject)Object.Instantiate(beamEffectPrefab, parentEntity.transform.position + new Vector3(0f, 0.35f, 0f), Quaternion.identity);
                BeamAnimator beam = beamObject.GetComponent<BeamAnimator>();
                beam.SetupBeam(parentEntity, character);
                beams.Add(character, beam);
            }
        }

        foreach (var aBeam in oldBeams) {
            // The dictionary key is the receiver cast back to Character, which matches the key
            // used when the beam was added.
            beams.Remove((Character)aBeam.receiverEntity);
            aBeam.FadeOut(0.5f);
            // Destruction is delayed by one second so that the 0.5 second fade can finish first.
            Object.Destroy(aBeam.gameObject, 1f);
        }
    }

    public override void Destroy() {
        base.Destroy();
        foreach (var beamAnimatorKV in beams) {
            beamAnimatorKV.Value.FadeOut(0.5f);
            Object.Destroy(beamAnimatorKV.Value.gameObject, 1f);
        }
        // Clearing the dictionary leaves no stale references to the beam objects that are now
        // being destroyed.
        beams.Clear();
    }

    public override void Serialize(NetPacket p) {
        base.Serialize(p);
        p.Write(tickAmount);
    }
}
