/*
 * Runs a game entity's death and the state around it, and also handles walking, targeting and
 * threat registration. OnDeath does visual, audio and log feedback on every peer. Work that
 * decides outcomes runs only when not a client: the deadly-mass explosion, handing status effects
 * back to their casters, releasing tools, awarding XP and killing mechanical child entities. The
 * host also broadcasts the death. NPC corpses fall under physics, and DisableCollidersAfterDeath
 * later freezes the body and switches off its colliders. ToggleWalkState(false) only flags a
 * pending stop with a 0.1 s timer, while ActuallyStopWalking resets rotation and the walk
 * animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameEntity : Entity, IHackable
{
    /// <summary> How we died. </summary>
    public override void OnDeath(Entity killer)
    {
        base.OnDeath(killer);

        tintEntity.ApplyTintOverTime(Color.white, .4f, true, 1, false);
        EntityEffect.Create(this, MonoSingleton<EffectContainer>.instance.generic_death_circle);

        // Clears the downed state and the pending killer, so a dead entity is no longer tracked as
        // incapacitated.
        isIncapacitated = false;
        potentialKiller = null;

        // The translation is looked up by its source string and then filled with level and name.
        // With no translation, a level 3 entity named Drone killed by Marine logs "Level 3 Drone
        // was killed by Marine."
        string deadTxt = string.Format(Language.GetTranslationByOriginal("Level {0} {1} was killed."), stats.level, stats.entityName);
        if (killer != null)
            deadTxt = string.Format(Language.GetTranslationByOriginal("Level {0} {1} was killed by {2}."), stats.level, stats.entityName, killer.stats.entityName);
        CombatLogHandler.instance.AddNewMessage(deadTxt);

        if (Singleton<SettingsManager>.instance.UseBloodAndGoreEffects)
            FloorDecal.CreateDecal(DecalSprite.bloodDecal, transform.position, room);

        // Forces the AI to idle so the corpse stops acting; SetState is called only when the state
        // actually differs.
        if (ai.state != EntityAI.State.idle)
            ai.SetState(EntityAI.State.idle);

        // Cached once because the client/host split decides several blocks below; clients skip
        // every block that changes game outcomes.
        bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;

        if (!isClient)
        {
            // Credits the explosion to the caster of the first deadlyMass effect. Damage is half
            // the entity's total max health, so 200 max health gives 100 corrosion damage.
            if (actualStatics.HasDebuffOfType(StatusEffectType.deadlyMass))
            {
                MonoSingleton<ExplosionHandler>.instance.CreateExplosion(actualStatics.typeSortedStatusEffects[(int)StatusEffectType.deadlyMass][0].caster, transform.position, ExplosionDamageSpot.feet, ExplosionType.deadlyMassExplosion, actualStatics.TotalMaxHealth() * 0.5f, 0.6f, DamageType.corrosion, 2f, 0.075f);
            }

            // The caster keys are copied into new lists so the loops enumerate a copy; a
            // Dictionary's key collection cannot be enumerated while that dictionary is being
            // modified.
            List <GameEntity> strikeCombinationCasters = new List<GameEntity>(actualStatics.casterSortedStatusEffects[(int)StatusEffectType.strikeCombination].Keys);
            List<GameEntity> snipersAimCasters = new List<GameEntity>(actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim].Keys);

            foreach (GameEntity ge in strikeCombinationCasters)
            {
                // Hands each caster the strike-combination effects it placed on this entity, for
                // it to carry to its next target (see SetTargetEntity).
                ge.TransferEffectsToNextTarget(actualStatics.casterSortedStatusEffects[(int)StatusEffectType.strikeCombination][ge]);
            }

            foreach (GameEntity ge in snipersAimCasters)
            {
                ge.TransferEffectsToNextTarget(actualStatics.casterSortedStatusEffects[(int)StatusEffectType.snipersAim][ge]);
            }
        }

        // The faction death sound is optional, but the generic kill sound below plays for every
        // death.
        if (playFactionalDeathSound)
            AudioHandler.instance.PlayDeathSound(this);

        // Play killed sound
        AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.genericKill);

        // Clients don't run the full death logic, so they mark the entity dead and zero its health
        // locally and stop any override attacks.
        if (isClient)
        {
            // Fast 'n' dirty trick to get things up and running.
            actualStatics.health = 0f;
            isDead = true;
            
            if (weapon != null)
                weapon.StopOverrideAttack();

            if (secondaryWeapon != null)
                secondaryWeapon.StopOverrideAttack();
        }

        if (healthLink != null)
        {
            // Keeps the partner in a local because both sides of the link are torn down before the
            // partner is killed.
            GameEntity temp = healthLink;

            healthLink.DisconnectLink(false);
            DisconnectLink(false);

            // The partner gets its own full death run with the same killer credited, after both
            // link sides have been disconnected.
            temp.isDead = true;
            temp.actualStats.health = 0f;
            temp.OnDeath(killer);
        }

        if (linkHose != null)
        {
            Destroy(linkHose.gameObject);
            linkHose = null;
        }

        // Removes the bulkhead from the room it was registered in; ChangeRoom keeps that
        // registration in step while the entity is alive.
        if (currentRoom != null && bulkhead != null)
        {
            currentRoom.RemoveBulkhead(bulkhead);
            bulkhead = null;
        }

        if (toolStartEffect != null)
            toolStartEffect.SetActive(false);

        if (toolFinishEffect != null)
            toolFinishEffect.SetActive(false);

        // Only active systems are touched. Setting emission to zero stops new particles but lets
        // the ones already emitted live out.
        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i].gameObject.activeInHierarchy)
            {
                particleSystems[i].emissionRate = 0f;
            }
        }

        for (int i = 0; i < effectsToBeDisabledOnDeath.Length; i++)
        {
            if (effectsToBeDisabledOnDeath[i].gameObject.activeInHierarchy)
            {
                effectsToBeDisabledOnDeath[i].SetActive(false);
            }
        }

        if (weapon != null)
            weapon.ToggleAnimations(false);
        if (secondaryWeapon != null)
            secondaryWeapon.ToggleAnimations(false);

        if (mount != null)
            mount.Unmount();

        if (!isClient)
        {
            // The tool is released only where game logic runs, and the reference and flag are
            // cleared together so they stay consistent.
            if(isUsingTool && usedTool != null)
            {
                usedTool.StopUsing(this, false);
                usedTool = null;
                isUsingTool = false;
            }
        }

        // XP is granted only for kills by a player or a player-owned entity, only off-client, and
        // only when this entity is set to reward XP.
        if (killer != null && ((GameEntity)killer).IsPlayerOrOwnedByPlayer() && !isClient && rewardsXpOnDeath)
        {
            List<Character> landingPartyMembersWithinExperienceRange = MonoSingleton<LandingPartyHandler>.instance.GetLandingPartyMembersWithinExperienceRange(this);
            int numOfCharsInXpRange = landingPartyMembersWithinExperienceRange.Count;
            
            float xpAmount = 0f;
            foreach (Character ch in landingPartyMembersWithinExperienceRange)
            {
                if (!ch.dead)
                {
                    // Each living member gets the XP for its own level divided by everyone in
                    // range, dead members included. With 3 in range, one dead, and 150 XP for that
                    // level, each living member gets 50.
                    xpAmount = this.stats.XPGainedByKilling(ch.stats.level) / numOfCharsInXpRange;

                    // The bonus comes from the local player's ship for locally owned characters,
                    // otherwise from the owning crew's ship. A counselor module adds 10%, so 50
                    // becomes 55.
                    ShipData shipToGetXpBonusFrom = ch.IsOwnedByLocalPlayer() ? MonoSingletonMultiScene<GameManager>.instance.ship.playerShip : ch.crewMember.owner.ship;

                    if (shipToGetXpBonusFrom.HasModuleOfType(MainShipRoomType.shipCouncelor))
                        xpAmount *= 1.10f;

                    ch.OnGainXP(xpAmount);
                }
            } 
        }

        if (isNPC)
        {
            if(!isStatic && !isIncapacitated)
            {
                // Gives the corpse a small sphere to rest on: radius 0.1 with enemy modifiers,
                // otherwise 0.072, centered just above the pivot. It is registered with the
                // collision entity so the handler below picks it up.
                SphereCollider sc = gameObject.AddComponent<SphereCollider>();
                sc.center = new Vector3(0, .02f, 0);
                sc.radius = hasEnemyModifiers ? .1f : .072f;
                sc.material = phyMat;
                if (collisionEntity != null)
                {
                    collisionEntity.AddCollider(sc);
                }
            }

            if (collisionEntity != null)
                MonoSingleton<ColliderHandler>.instance.CollidersChanged(collisionEntity);

            bool useRigidbodyForDeath = false;
            if (entityAnimator != null)
            {
                if (entityAnimator.forceIdleState)
                {
                    // Clears special states 1 to 3, which map to animation flags 1<<21, 1<<22 and
                    // 1<<23; a state is cleared only if its animation is supported.
                    for (int i = 1; i <= 3; i++)
                    {
                        EntityAnimation anim = (EntityAnimation)(1 << (20 + i));
                        if(entityAnimator.SupportsAnimation(anim))
                            entityAnimator.SetSpecialState(i, false);
                    }
                }

                if (entityAnimator.SupportsAnimation(EntityAnimation.walk))
                    entityAnimator.ToggleWalkAnimation(false);
                if (entityAnimator.SupportsAnimation(EntityAnimation.death))
                {
                    // When grounded, the body is made kinematic so physics forces don't move it
                    // while the death animation plays.
                    entityAnimator.TriggerDeath();
                    if (rigidbody != null && !isInAir)
                        rigidbody.isKinematic = true;
                    // The else-if below is reached only when there is no animator, so this flag is
                    // still false there.
                    useRigidbodyForDeath = true;
                }

            }
            else if (!useRigidbodyForDeath && rigidbody != null && killer != null && !isStatic && !isIncapacitated)
            {
                // The flag is true when the killer has the larger x. The body then tilts 30° about
                // z. A killer at x=2 and victim at x=0 give velocity (-0.3, 0.3, 0) when they
                // share y and z, plus a spin of 5 about z.
                bool isToTheLeft = killer.transform.position.x > transform.position.x ? true : false;

                rigidbody.transform.RotateAround(transform.position, new Vector3(0f, 0f, 1f), isToTheLeft ? 30 : -30);

                if (!rigidbody.isKinematic)
                {
                    Vector3 vel = (transform.position - killer.transform.position).normalized * 0.3f + new Vector3(0f, .3f, 0f);

                    rigidbody.velocity = vel;
                    rigidbody.angularDrag = 0f;
                    rigidbody.angularVelocity = new Vector3(0f, 0f, 5f * (isToTheLeft ? 1 : -1));
                }

                // Unfreezes z rotation so the tilt and spin set above are not locked by the
                // constraints.
                rigidbody.constraints = rigidbody.constraints & ~RigidbodyConstraints.FreezeRotationZ;

            }
        }

        // Airborne bodies are switched to gravity so they drop instead of hanging in place.
        if (isInAir && rigidbody != null)
        {
            rigidbody.useGravity = true;
        }

        if (tweenRotation != null)
        {
            tweenRotation.enabled = false;
        }

        // With no death animation, a non-static entity's animator is switched off so it freezes in
        // its current pose.
        if (entityAnimator != null && !entityAnimator.SupportsAnimation(EntityAnimation.death) && !isStatic)
        {
            entityAnimator.entityAnimator.enabled = false;
        }

        if (positionTweener1 != null)
        {
            positionTweener1.enabled = false;
        }

        if (bloodPrefab != null && Singleton<SettingsManager>.instance.UseBloodAndGoreEffects)
        {
            InstantiateBlood(1000, Vector3.zero, false);
        }

        if (blobShadowInstance != null)
            ToggleShadow(false);

        if (aggroArrow != null)
            aggroArrow.Activate(false);

        if (IsType(GameEntityType.crewMember))
        {
            SphereCollider sc = gameObject.GetComponent<SphereCollider>();
            if (sc != null)
                sc.enabled = false;
        }

        if(!isClient)
        {
            // Mechanical child entities die with their parent and the same killer is credited;
            // only off-client.
            List<Entity> mechEntities = GetChildEntities(x => ((GameEntity)x).IsType(GameEntityType.mechanical));
            foreach (Entity e in mechEntities)
                e.Kill(killer);
        }

        timeOfDeath = Time.time;
        numberOfDeaths += 1;

        // timeOfDeath is zeroed instead of stamped when the deadlyMass debuff is present.
        if (actualStats.HasDebuffOfType(StatusEffectType.deadlyMass))
            timeOfDeath = 0;

        // Reset speed anyway in case it changed
        if (entityAnimator != null)
            entityAnimator.entityAnimator.speed = 1f;

        // ditto
        if (weapon != null)
            weapon.warmupSpeed = 1;

        if (sprintParticles != null)
            sprintParticles.emissionRate = 0;

        SetTargetMarker(null);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            // The killer is sent as a GameEntity; if the killer is not one, null is sent.
            HostSend.EntitySync.Death(this, killer as GameEntity);
        }

        if (isNPC)
        {
            // The coroutine waits for the corpse to settle before it switches off colliders.
            StartCoroutine(DisableCollidersAfterDeath());
        }

        if (additionalLoot.Count > 0)
        {
            // The loot is copied because additionalLoot is cleared right after, while the spawn
            // runs over time. The coroutine runs on the NetworkManager, so stopping this entity's
            // coroutines does not stop it.
            List<InventoryItem> tempList = new List<InventoryItem>(additionalLoot);
            Debug.Log(this + ": Moi, mä olin se entity joka droppaa additional luuttia " + tempList.Count + " kappaletta");
            MonoSingletonMultiScene<NetworkManager>.instance.StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, tempList, transform.position, currentRoom));

            additionalLoot.Clear();
            hasAdditionalQuestItems = false;
        }

        GameEntity killerEntity = killer as GameEntity;
        // The killer's on-kill modifiers are applied only after all of this entity's own death
        // handling.
        if (killerEntity != null)
            killerEntity.ApplyOnKillModifiers(this);

        // Stop looping sounds on death
        PlayAnimationSound pas = GetComponentInChildren<PlayAnimationSound>();
        if (pas != null)
            pas.StopLoopingSounds();

        // Clears the outline highlight if it currently points at this entity's outline.
        if (MonoSingleton<OutlineManager>.instance.outlineTarget == outline)
            MonoSingleton<OutlineManager>.instance.SetCurrentOutlineTarget(null);
    }

    /// <summary>
    /// After 0.1 s, pushes a dynamic, non-static, non-crew body away from the killer with a random
    /// strength of 0.8 to 2. When grounded, it sets z rotation to 90° or -90° by the IsToTheLeft
    /// result. It saves the old constraints in deathConstraints, then freezes all rotation and sets
    /// drag 7. With no killer the impulse is zero.
    /// </summary>
    IEnumerator DelayedRigidbodyForce(Entity killer)
    {
        yield return new WaitForSeconds(.1f);

        if (rigidbody != null && !isStatic && !isIncapacitated && !IsType(GameEntityType.crewMember))
        {
            Vector3 vel = Vector3.zero;

            if(killer != null)
                vel = (transform.position - killer.transform.position).normalized * UnityEngine.Random.Range(0.8f, 2f) + new Vector3(0f, 0f, 0f);

            if (!rigidbody.isKinematic)
            {
                if (killer != null && !isInAir)
                {
                    if (!IsToTheLeft(killer))
                    {
                        rigidbody.transform.eulerAngles = new Vector3(0f, 0f, 90f);
                    }
                    else
                    {
                        rigidbody.transform.eulerAngles = new Vector3(0f, 0f, -90f);
                    }
                }

                deathConstraints = rigidbody.constraints;
                rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
                rigidbody.drag = 7f;
                rigidbody.AddForce(vel, ForceMode.Impulse);
            }
        }
    }

    /// <summary>
    /// Waits 0.25 s, then polls each frame while the body is airborne or still moving faster than
    /// ErrorMargin. The loop stops early once the body dissolves or turns kinematic. If the entity
    /// was revived meanwhile it leaves everything alone; otherwise it freezes the body and disables
    /// every collider.
    /// </summary>
    IEnumerator DisableCollidersAfterDeath()
    {
        yield return new WaitForSeconds(.25f);

        while (rigidbody != null && (isInAir || (rigidbody.velocity.magnitude > ErrorMargin || rigidbody.angularVelocity.magnitude > ErrorMargin)))
        {
            if (isDissolving || rigidbody.isKinematic)
                break;

            yield return null;
        }

        if (!isDead)
            yield break;

        if (rigidbody != null)
            rigidbody.isKinematic = true;

        foreach (Collider coll in collisionEntity.colliders)
            coll.enabled = false;
    }


    /// <summary> Procedure for entity killed, but is incapacitated. </summary>
    public virtual void OnIncapacitated(Entity killer)
    {
        // Marks the entity dead outright; the death handling runs here only for entities that are
        // not synced.
        isIncapacitated = false;
        potentialKiller = null;
        isDead = true;

        if (isSynced == false)
        {
            OnDeath(killer);
        }
    }


    public virtual void OnSecondWind(Entity healer)
    {
        // Only an entity that is downed but not dead can be brought back; any other call does
        // nothing.
        if (!isIncapacitated || isDead)
            return;

        isIncapacitated = false;
        potentialKiller = null;
    }
    
    protected override void ChangeRoom(Room oldRoom, Room newRoom)
    {
        base.ChangeRoom(oldRoom, newRoom);

        // The bulkhead moves only on a real room change, and a null room on either side is
        // skipped.
        if(bulkhead != null && oldRoom != newRoom)
        {
            if(oldRoom != null)
                oldRoom.RemoveBulkhead(bulkhead);
            if (newRoom != null)
                newRoom.AddBulkhead(bulkhead);
        }
    }

    public override void OnRoomVisibilityChange(Room room, bool visible)
    {
        // Only NPCs are affected. A hidden NPC is disabled only while idle and not player-owned,
        // and becoming visible always re-enables it.
        if (!isNPC)
            return;
        if (!visible)
        {
            isDisabled = ai.state == EntityAI.State.idle && !IsPlayerOrOwnedByPlayer();
        }
        else
        {
            isDisabled = false;
        }
    }

    public void Dissolve()
    {
        // Non-NPCs don't dissolve; they are only flagged as having done so.
        if (!isNPC)
        {
            hasDissolved = true;
            return;
        }
            
        DeathDissolve dd = GetComponent<DeathDissolve>();
        if (dd != null)
        {
            dd.StartDissolve();
            // OnDissolveFinish is subscribed right after the dissolve starts, on this entity's
            // DeathDissolve only.
            dd.OnDissolveFinish += new Action(OnDissolveFinish);
        }
        if (isNPC && weapon != null && weapon.instance != null)
        {
            DeathDissolve dd2 = weapon.instance.GetComponent<DeathDissolve>();
            if (dd2 != null)
            {
                dd2.StartDissolve();
            }
        }
        // The secondary weapon dissolves only when the entity carries exactly two weapons.
        if (isNPC && weaponCount == 2 && secondaryWeapon != null && secondaryWeapon.instance != null)
        {
            DeathDissolve dd3 = secondaryWeapon.instance.GetComponent<DeathDissolve>();
            if (dd3 != null)
            {
                dd3.StartDissolve();
            }
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.Dissolve(this);
        }
        if (blobShadowInstance != null)
        {
            Destroy(blobShadowInstance);
            blobShadowInstance = null;
        }
        // Setting this also ends DisableCollidersAfterDeath's settle loop early.
        isDissolving = true;
    }

    /// <summary> Called when the idle state changes, duh. </summary>
    public override void OnIdleStateChange(bool idle)
    {
        // Schedules the next idle animation 3 to 6 seconds ahead, and only for living entities.
        if (idle && !dead)
            idleAnimationTimer = Time.time + UnityEngine.Random.Range(3f, 6f);
    }

    /// <summary> Procedure to follow for walking state change. </summary>
    public override void ToggleWalkState(bool walking, bool walkingLeft = false)
    {
        // Acts only on a change of walking or direction. LRANGLE is the facing yaw: 180 for left,
        // 0 for right.
        if(isWalking != walking || isWalkingLeft != walkingLeft)
        {
            float LRANGLE = walkingLeft == true ? 180f : 0f;

            if (walking)
            {
                bool hasWorkingAnimation = false;
                
                stopWalking = false;
                idleRotation = Quaternion.Euler(0, LRANGLE, 0);

                movementStateChangeHappened = NetTime.time;

                // An animator with a walk animation is used first; otherwise the rotation tween
                // wobbles the body between 10° and -10° about z.
                if (entityAnimator != null && entityAnimator.SupportsAnimation(EntityAnimation.walk))
                {
                    entityAnimator.ToggleWalkAnimation(true);
                    hasWorkingAnimation = true;
                }
                else if(tweenRotation != null && !noWalkAnimations)
                {
                    tweenRotation.enabled = true;
                    hasWorkingAnimation = true;

                    // With character this is on a child that has the walking tweener
                    bool lazyCharacterHack = tweenRotation.transform == transform;
                    // When the tween sits on the root, its y carries the facing; when it sits on a
                    // child, y stays 0 and TurnTowards turns the root instead.
                    tweenRotation.from.y = lazyCharacterHack ? LRANGLE : 0f;
                    tweenRotation.to.y = lazyCharacterHack ? LRANGLE : 0f;
                    tweenRotation.from.z = 10f;
                    tweenRotation.to.z = -10f;

                    if (!lazyCharacterHack)
                    {
                        TurnTowards(walkingLeft);
                    }
                }

                // With neither an animator nor a tween, the entity only turns, and an error is
                // logged unless walk animations are deliberately off.
                if (!hasWorkingAnimation)
                {
                    TurnTowards(walkingLeft);
                    if(!noWalkAnimations)
                        Debug.LogError("I don't have a tweener nor an animator that supports walking, I am " + this);
                }
            }
            else if (!walking && !stopWalking)
            {
                // The stop is deferred 0.1 s. The stopWalking guard keeps repeated false calls
                // from pushing the timer further out.
                stopWalking = true;
                stopWalkingTimer = Time.time + 0.1f;

                movementStateChangeHappened = NetTime.time;

                stationarityStarted = Time.time;
            }
        }
        // The base is always called, including when nothing changed.
        base.ToggleWalkState(walking, walkingLeft);
    }

    public virtual void ActuallyStopWalking()
    {
        stopWalking = false;

        if (!idleRotationDisabled && !isSynced)
        {
            // Applies the facing stored when walking began, then picks the next idle yaw: Range(0,
            // 2) on ints yields 0 or 1, so 0° or 180°.
            transform.rotation = idleRotation;
            idleRotation = Quaternion.Euler(0, 180 * UnityEngine.Random.Range(0, 2), 0f);
        }

        if (entityAnimator != null && entityAnimator.SupportsAnimation(EntityAnimation.walk))
        {
            entityAnimator.ToggleWalkAnimation(false);
            entityAnimator.ToggleBackwardsWalkAnimation(false);
        }
        
        if(tweenRotation != null)
        {
            tweenRotation.enabled = false;

            // With character the walking tweener is on a child
            if (tweenRotation.transform != transform)
            {
                // A child tween is reset to identity so the wobble doesn't leave the body tilted.
                tweenRotation.transform.localRotation = Quaternion.identity;
            }
        }

        movementStateChangeHappened = NetTime.time;

        stationarityStarted = Time.time;
    }

    /// <summary> Does this entity have means to walk? Including both animations and tweeners. </summary>
    public bool SupportsWalking()
    {
        // A rotation tween counts as walking support even when walk animations are turned off.
        return tweenRotation != null || (entityAnimator != null && entityAnimator.SupportsAnimation(EntityAnimation.walk));
    }

    public override void SetTargetEntity(Entity entity, bool isOverride)
    {
        // Effect transfer happens only off-client and only when a real target is given.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && entity != null)
        {
            // If I am a character and my previous target hex marked the target, transfer it to my new target
            if (!isNPC && stats.characterClass == CharacterClass.marine &&
                techs.marine_III.achieved &&
                (Time.time - ((Character)this).lastTargetChange) < 5f &&
                ((Character)this).previousTarget != null && ((Character)this).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.strikeCombination].ContainsKey(this))
            {
                // A marine with marine_III who switches targets within 5 s moves the strike
                // combinations it placed on the previous target.
                TransferEffectsToNextTarget(((Character)this).previousTarget.actualStatics.casterSortedStatusEffects[(int)StatusEffectType.strikeCombination][this]);
            }
            // If I am a character and am transferring statuseffects to my new target
            if (!isNPC && stats.characterClass == CharacterClass.marine &&
                statusEffectsToBeTransferedToNextTarget.Count > 0)
            {
                if (techs.marine_III.achieved && (Time.time - ((Character)this).lastTargetChange) < 5f)
                {
                    // Counts strike combinations still within their duration and marks each for
                    // removal. An effect 3 s old with a 5 s duration counts. The same number of
                    // fresh ones then go on the new entity.
                    int strikeComboNum = 0;
                    foreach (var se in statusEffectsToBeTransferedToNextTarget)
                    {
                        if (se.type == StatusEffectType.strikeCombination)
                        {
                            if (Time.time - se.timeCreated < se.effectdDuration)
                            {
                                strikeComboNum += 1;

                                // Remove the old one
                                se.toBeRemoved = true;
                            }
                        }
                    }
                    if (strikeComboNum > 0)
                    {
                        // Add new ones
                        for (int i = 0; i < strikeComboNum; i++)
                        {
                            ((GameEntity)entity).actualStatics.AddNewStatusEffect(new SE_StrikeCombination((GameEntity)entity, this));
                        }
                    }

                    statusEffectsToBeTransferedToNextTarget.Clear();
                }
                else
                {
                    // Without the tech or past the 5 s window, the pending effects are simply
                    // dropped.
                    statusEffectsToBeTransferedToNextTarget.Clear();
                }
            }

            // Same thing but for snipers aim effect
            if ( !isNPC && stats.characterClass == CharacterClass.scout &&
                statusEffectsToBeTransferedToNextTarget.Count > 0)
            {
                // Every pending effect is marked for removal, of any type; only unexpired sniper's
                // aim effects are re-created, on target.
                int n = 0;
                foreach (var se in statusEffectsToBeTransferedToNextTarget)
                {
                    if (se.type == StatusEffectType.snipersAim)
                    {
                        if (Time.time - se.timeCreated < se.effectdDuration)
                        {
                            n += 1;
                        }
                    }
                    // Remove free kills.
                    se.toBeRemoved = true;
                }
                if (n > 0)
                {
                    // Add new ones
                    for (int i = 0; i < n; i++)
                    {
                        if(target != null)
                            ((GameEntity)target).actualStatics.AddNewStatusEffect(new SE_SnipersAim((GameEntity)target, this));
                    }
                }

                statusEffectsToBeTransferedToNextTarget.Clear();
            }
        }

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isNPC && stats.characterClass == CharacterClass.scout)
        {
            if(entity == null || entity != targetEntity)
            {
                if (sniperAiming)
                {
                    StopCoroutine(SnipersAim());
                }
            }
        }

        // A new target resets per-target attack bookkeeping. startedAttackingCurrentTarget is set
        // to float.MaxValue.
        if (entity != targetEntity)
        {
            hasAttackedCurrentTarget = false;
            hasReloadedSinceAttackingCurrentTarget = false;
            startedAttackingCurrentTarget = float.MaxValue;

            // Raised before base.SetTargetEntity runs.
            if (OnEntityTargetChange != null)
                OnEntityTargetChange(this, entity, isOverride);
        }

        if(entity != null && isOverride)
        {
            if (OnEntitySetOverrideTarget != null)
                OnEntitySetOverrideTarget(this, entity, isOverride);
        }

        base.SetTargetEntity(entity, isOverride);

        // The laser scope tool is used on the new target after the base call, only for non-NPCs
        // and only on targets that have stats.
        if (entity != null && !isNPC && tool != null && tool.type == ToolUsage.laser_scope && ((GameEntity)entity).actualStats != null)
        {
            tool.Use(this, (GameEntity)entity);
        }
    }

    public override Entity GetOverrideTargetEntity()
    {
        // Priority order: a valid override target, then a distraction target if the caster has
        // blameProjTechs, then a taunt that isn't being removed; otherwise null. An override that
        // no longer meets the aggro condition is discarded.
        if (overrideTargetEntity != null)
        {
            if (!threat.MatchesAggroCondition(overrideTargetEntity))
                overrideTargetEntity = null;
            else
                return overrideTargetEntity;
        }

        if (actualStats == null)
            return null;

        if (actualStats.HasDebuffOfType(StatusEffectType.distracted))
        {
            // Only the first effect of each type decides the target.
            SE_Distracted se = (SE_Distracted)actualStats.typeSortedStatusEffects[(int)StatusEffectType.distracted][0];
            if(se.caster.techTree.blameProjTechs.achieved)
                return se.GetDistractionTargetAndIncapacitateIfNecessary();
        }

        if (actualStats.HasDebuffOfType(StatusEffectType.taunt))
        {
            SE_TauntEffect se = (SE_TauntEffect)actualStats.typeSortedStatusEffects[(int)StatusEffectType.taunt][0];
            if(!se.toBeRemoved)
            return se.caster;
        }

        return null;
    }

    public void SetOverrideTargetEntity(Entity entity)
    {
        overrideTargetEntity = entity;
    }

    protected override void OnWeaponPreFire(Weapon wep)
    {
        if (entityAnimator != null && entityAnimator.SupportsAnimation(EntityAnimation.attack))
        {
            entityAnimator.TriggerAttack();
        }

        if (rotateTowardsTarget && targetEntity != null)
        {
            // A target to the left turns the entity to -180° yaw; otherwise it faces 0°.
            bool targetOnTheLeft = transform.position.x > targetEntity.transform.position.x;

            transform.rotation = Quaternion.Euler(0f, targetOnTheLeft ? -180 : 0, 0f);
        }

        if (wep.GetSettings().warmupEffectPrefab != null)
        {
            // The warmup effect is parented to the weapon's fire spawn point and zeroed locally,
            // so it follows the muzzle.
            GameObject warmUp = Instantiate(wep.GetSettings().warmupEffectPrefab, Vector3.zero, Quaternion.identity);
            warmUp.transform.parent = wep.fireSpawnPoint.transform;
            warmUp.transform.localPosition = Vector3.zero;
            warmUp.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }

        AudioHandler.instance.PlayWeaponWarmupSound(wep, this);
    }

    public void RegisterThreatEntity(Entity entity, bool aggroImmediately)
    {
        // Friendly entities are never registered. Otherwise registration runs both ways, except
        // that an entity flagged dontRegisterAsThreat is left out of this entity's own list.
        if (IsSupposedToBeFriendly(entity))
            return;

        if (!entity.dontRegisterAsThreat)
            threatHandler.AddEntity(entity);

        entity.threat.AddEntity(this);

        if (aggroImmediately)
            entity.threat.AggroUs(this);

        // Each child that is neither dead nor downed registers the same threat in turn,
        // recursively through its own children.
        foreach (GameEntity childEntity in childEntityList)
        {
            if(!(childEntity.dead || childEntity.incapacitated))
                childEntity.RegisterThreatEntity(entity, aggroImmediately);
        }
    }
}
