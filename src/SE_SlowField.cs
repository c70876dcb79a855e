/*
 * Slows movement while the entity is tied to a slow field trap, with an inhibitor mode that roots
 * the entity for a limited time. In plain mode it multiplies movementSpeedMultiplier and lasts
 * while a non-client sees the entity inside the trap's range, or until the trap is destroyed. In
 * inhibitor mode, Activate sets the snare state and aims a beam from the trap at the entity,
 * Destroy undoes both and unregisters the inhibition on the trap, and Process runs a timer.
 * Serialize and Deserialize carry the multiplier, the trap id and the mode.
 */
using UnityEngine;

public class SE_SlowField : StatMultiplyEffect
{
    private Trap slowField;

    private float multiplier;

    private bool inhibitor;

    private GameObject beamGO;

    public SE_SlowField(GameEntity parent, GameEntity caster, float speedMultiplier, Trap trap, bool inhibitor) : base(parent, caster, 0f, new float[]
    {
        speedMultiplier
    }, new StatusModifyEffect[]
    {
        parent.actualStatics.movementSpeedMultiplier
    })
    {
        effectType = StatusEffectType.slowField;
        stackAmount = 1;
        effectGlobalStacking = false;
        statusEffectIconName = "SEIcon_SlowField";
        // The tenth group flag follows whether the caster has engineer_XI achieved.
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, true, true, false, true, caster.techs.engineer_XI.achieved, false, false, false, false, false, true);
        statusEffectName = Language.GetTranslationByOriginal("Slow Field");
        multiplier = speedMultiplier;
        this.inhibitor = inhibitor;
        if (inhibitor)
        {
            // The diminished factor scales the 5 second root; a factor of 0.5 gives 2.5s. A factor
            // of 0 makes the duration 0 and triggers the downgrade below.
            duration = 5f * parent.actualStatics.GetDiminishedFactor(StatusEffectType.slowField);
            if (duration == 0f)
            {
                // This clears both the parameter and the field set above, leaving a plain slow.
                this.inhibitor = inhibitor = false;
            }
        }
        // This tests the parameter, which the downgrade also cleared, so a fully diminished root
        // shows the slow text.
        if (inhibitor)
        {
            statusEffectDescription = Language.GetTranslationByOriginal("The entity is unable to move.");
        }
        else
        {
            // A multiplier of 0.6 shows as "40".
            statusEffectDescription = string.Format(Language.GetTranslationByOriginal("Decreases movement speed by {0}%."), red + (100f * (1f - speedMultiplier)).ToString("N0") + white);
        }
        if (trap != null)
        {
            slowField = trap;
            slowField.OnDestroySelf += OnTrapDestroy;
        }
        indicatorPrefab = MonoSingleton<EffectContainer>.instance.snarePrefab;
    }

    public override void Activate()
    {
        base.Activate();
        if (inhibitor)
        {
            parentEntity.SetState(Entity.State.snare, true);
            // Inhibitor mode reads the trap's position, so it depends on slowField having been set
            // in the constructor.
            beamGO = Object.Instantiate(MonoSingleton<EffectContainer>.instance.hackingBeamPrefab, slowField.transform.position + new Vector3(0f, 0.05f, 0f), Quaternion.identity) as GameObject;
            BeamAnimator beam = beamGO.GetComponent<BeamAnimator>();
            beam.ForceInFront();
            beam.SetupBeam(parentEntity);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        if (inhibitor)
        {
            parentEntity.SetState(Entity.State.snare, false);
            (slowField as TrapSlowField).UnregisterInhibition();
            Object.Destroy(beamGO);
        }
    }

    public override void Process()
    {
        // Only inhibitor mode counts time, and it counts before the removal check. A plain slow
        // has no timer here.
        if (inhibitor)
        {
            timeSinceStartup += Time.deltaTime;
            if (timeSinceStartup > duration)
            {
                toBeRemoved = true;
            }
        }
        if (toBeRemoved)
        {
            return;
        }
        // Clients skip the range check and end the effect only when it is flagged by other means,
        // such as OnTrapDestroy.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && slowField != null && !slowField.IsInTrapRange(parentEntity))
        {
            toBeRemoved = true;
        }
    }

    private void OnTrapDestroy(Trap trap)
    {
        toBeRemoved = true;
    }

    public override void Serialize(NetPacket p)
    {
        base.Serialize(p);
        p.Write(multiplier);
        // Writes the trap id, or the invalid id without a trap. Field order must match
        // Deserialize.
        p.Write(slowField != null ? slowField.id : NetObject.InvalidID);
        p.Write(inhibitor);
    }

    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
    {
        // The fields are read in the order Serialize writes them. When inhibitor is true, the
        // constructor recomputes the root duration from this peer's diminished factor.
        float speedMultiplier = p.ReadFloat();
        byte trapId = p.ReadByte();
        bool inhibitor = p.ReadBool();
        Trap trap = Singleton<NetObjectManager<Trap>>.instance.GetObject(trapId);
        return new SE_SlowField(parent, caster, speedMultiplier, trap, inhibitor);
    }
}
