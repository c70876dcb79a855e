/*
 * Pulls the parent toward the caster. Activate incapacitates the parent, spawns the beam and two
 * end markers attached to caster and target, and takes control of the parent's thruster, attaching
 * one if none exists. Each frame Process steers that thruster toward a point just short of the
 * caster. On the non-client side it also drains health once per second when the caster has the
 * needed tech, and ends the link on any breaking condition. Destroy undoes Activate and restores
 * the thruster's earlier power state unless the parent died.
 */
using UnityEngine;

public class SE_TractorBeam : StatusEffect {
    /// <summary>
    /// This is set in Activate. It is false when the effect had to attach a thruster, so Destroy
    /// powers that thruster off again.
    /// </summary>
    private bool originalThrusterState;
    private BeamAnimator tracktorBeamBeam;
    private GameObject beamEnd1;
    private GameObject beamEnd2;
    private float timeSinceLastTick;

    public SE_TractorBeam(GameEntity parent, GameEntity caster)
        : base(parent, caster) {
        timeSinceStartup = 0f;
        effectType = StatusEffectType.tractorBeam;
        effectGlobalStacking = false;
        stackAmount = 1;
        statusEffectIconName = "SEIcon_TracktorBeam";
        statusEffectDescription = Language.GetTranslationByOriginal("Target is pulled towards the vanguard.");
        statusEffectGroup = new StatusEffectGroupContainer(false, false, false, false, false, false, false, false, false, true, true, false, false, false, false, false);
        statusEffectName = Language.GetTranslationByOriginal("Tractor Beam");
        // Duration is 60 seconds with vanguard_VI and 30 without; an NPC caster always gets 10
        // seconds instead.
        duration = caster.techs.vanguard_VI.achieved ? 60f : 30f;
        if (caster.isNPC) {
            duration = 10f;
        }
        indicatorPrefab = EffectContainer.instance.snarePrefab;

        // The engage sound plays in the constructor, so it also plays for copies built by
        // Deserialize.
        AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.tractorbeamEngage);
    }

    public override void Activate() {
        base.Activate();
        parentEntity.SetState(Entity.State.incapacitated, true);
        GameObject beamObject = (GameObject)Object.Instantiate(EffectContainer.instance.tractorBeamBeamPrefab, parentEntity.transform.position, Quaternion.identity);
        tracktorBeamBeam = beamObject.GetComponent<BeamAnimator>();
        tracktorBeamBeam.SetupBeam(caster, parentEntity);

        beamEnd1 = (GameObject)Object.Instantiate(EffectContainer.instance.tractorBeamEndPrefab, parentEntity.transform.position, Quaternion.identity);
        beamEnd2 = (GameObject)Object.Instantiate(EffectContainer.instance.tractorBeamEndPrefab, parentEntity.transform.position, Quaternion.identity);
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.tractorbeamLoop, beamEnd2, -1f);

        // Both end markers sit at half the height of their entity, with a small z offset.
        beamEnd1.transform.position = casterEntity.transform.position + new Vector3(0f, casterEntity.entityHeight / 2f, 0.01f);
        beamEnd2.transform.position = parentEntity.transform.position + new Vector3(0f, parentEntity.entityHeight / 2f, 0.01f);

        // Parenting makes each marker follow its entity as it moves.
        beamEnd1.transform.parent = casterEntity.transform;
        beamEnd2.transform.parent = parentEntity.transform;

        beamEnd1.GetComponent<EntityComponentController>().parentTransform = casterEntity.transform;
        beamEnd2.GetComponent<EntityComponentController>().parentTransform = parentEntity.transform;

        // Any existing thruster is forced on, and its previous state is saved for Destroy.
        if (parentEntity.thruster == null) {
            Thruster.Attach(parentEntity);
            originalThrusterState = false;
        } else {
            originalThrusterState = parentEntity.thruster.activated;
            parentEntity.thruster.TogglePower(true);
        }
    }

    public override void Destroy() {
        base.Destroy();
        // The incapacitated state set in Activate is cleared before the visuals are torn down.
        parentEntity.SetState(Entity.State.incapacitated, false);
        if (tracktorBeamBeam != null) {
            Object.Destroy(tracktorBeamBeam.gameObject);
        }
        if (beamEnd1 != null) {
            Object.Destroy(beamEnd1);
        }
        if (beamEnd2 != null) {
            Object.Destroy(beamEnd2);
        }
        if (parentEntity.thruster != null) {
            // A dead parent's thruster is always powered off; otherwise it returns to its state
            // before the beam.
            parentEntity.thruster.TogglePower(!parentEntity.dead && originalThrusterState);
        }
    }

    public override void Process() {
        if (toBeRemoved) {
            return;
        }
        base.Process();

        //update beam
        timeSinceLastTick += Time.deltaTime;
        Vector2 entityPos = parentEntity.transform.position;
        Vector2 casterPos = casterEntity.transform.position;

        // The parent is steered only when it is more than 0.1 away horizontally, and the target
        // point is shifted 0.1 toward the parent. For example, a caster at x 5 and a parent at x 2
        // give a target x of 4.9, with y taken from the caster.
        if (Mathf.Abs(casterPos.x - entityPos.x) > 0.1f) {
            casterPos.x += casterPos.x < entityPos.x ? 0.1f : -0.1f;
            parentEntity.thruster.SetTargetPosition(casterPos);
        }
        // Thruster power, altitude and wobble are reapplied every frame, so anything else changing
        // them is overridden while the beam holds.
        if (!parentEntity.thruster.activated) {
            parentEntity.thruster.TogglePower(true);
        }
        parentEntity.thruster.SetPower(1f);
        parentEntity.thruster.SetAltitude(0.25f);
        parentEntity.thruster.SetWobbleMultiplier(0.1f);
        // A parent outside any room while the caster is inside one is snapped to 0.2 units above
        // the caster.
        if (parentEntity.currentRoom == null && casterEntity.currentRoom != null) {
            parentEntity.transform.position = casterEntity.transform.position + new Vector3(0f, 0.2f, 0f);
        }
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
            if (timeSinceLastTick >= 1f) {
                timeSinceLastTick = 0f;
                // The drain needs a non-NPC caster with vanguard_VII and a parent at 35% health or
                // more. It moves 1% of max health per second, so a parent with 500 max health
                // loses 5 and the caster heals 5.
                if (!caster.isNPC && caster.techs.vanguard_VII.achieved && parentEntity.actualStatics.relativeHealth >= 0.35) {
                    float drainAmount = 0.01f * parentEntity.actualStatics.TotalMaxHealth();
                    if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
                        parentEntity.OnDamage(caster, null, drainAmount, DamageType.physical, false, false, null);
                        casterEntity.OnHeal(casterEntity, drainAmount, false, false);
                    }
                }
            }

            // None of these checks returns early; any one of them that holds flags the effect for
            // removal on this frame.
            if (casterEntity.dead || casterEntity.incapacitated) {
                toBeRemoved = true;
            }
            // The link breaks when the target is in a room, the rooms differ and no open door within
            // depth 6 leads from the target's room to the caster's.
            if (parentEntity.currentRoom != null && parentEntity.currentRoom != casterEntity.currentRoom &&
                parentEntity.currentRoom.DoorsOpenToRoom(casterEntity.currentRoom, 6) != casterEntity.currentRoom) {
                toBeRemoved = true;
            }
            if (parentEntity.cloaked || parentEntity.disabled || parentEntity.dead || parentEntity.incapacitated) {
                toBeRemoved = true;
            }
            // The link breaks at 5 units of 2D distance or more.
            if (Vector2.Distance(parentEntity.transform.position, casterEntity.transform.position) >= 5f) {
                toBeRemoved = true;
            }
            if (timeSinceStartup > duration) {
                toBeRemoved = true;
            }
            // Any teleport of the landing party ends the beam.
            if (MonoSingleton<LandingPartyHandler>.instance.isTeleporting) {
                toBeRemoved = true;
            }
        }
    }

    /// <summary>
    /// No packet data is read, so the copy recomputes its duration from the caster's techs.
    /// </summary>
    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster) {
        return new SE_TractorBeam(parent, caster);
    }
}
