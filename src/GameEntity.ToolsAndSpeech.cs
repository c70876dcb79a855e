/*
 * Extends GameEntity with tool use, weapon reload reactions, AI and combat state handling, child
 * entity tracking, death and revival, stealth and teleport effects, and speech bubbles. Tool
 * callbacks set isUsingTool and usedTool and drive the bar handler's progress bars. On the host
 * they also forward each event, naming the tool by its index in toolUsageList. AI state changes
 * update the health bar, the combat flag and nearby allies, then pass the state to child entities.
 * The speech methods share previousLine as a one second throttle, and on the host they send the
 * shown text through HostSend.EntitySync.SayLine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class GameEntity : Entity, IHackable
{
    /// <summary>
    /// Reacts to a reload starting: the eject sound always plays, while the buff, the reload bar
    /// and the reload flag are handled only when the reload was not cancelled.
    /// </summary>
    protected override void OnWeaponReload(WeaponEventArgs args)
    {
        base.OnWeaponReload(args);
        AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.eject1);
        // A cancelled reload stops here, so no buff is given, the bar is not started and the
        // reload flag is not set.
        if (!args.cancel)
        {
            // handle automatic reload
            if (techTree.battleSymphReload.achieved && !isNPC && toolActualStats != null && toolActualStats.usageContainer != null && toolActualStats.usageContainer.type == ToolUsage.automatic_reload)
            {
                // Read once so every crew distance check uses the same point. Only living crew
                // within the tool's toolRange get the effect, and this includes the entity itself
                // if it is in the crew list.
                Vector2 myPos = transform.position;
                foreach (Character crew in LandingPartyHandler.instance.crew)
                {
                    if (crew.dead)
                        continue;
                    if (Vector2.Distance(myPos, crew.transform.position) > toolActualStats.usageContainer.toolRange)
                        continue;
                    crew.actualStats.AddNewStatusEffect(new SE_SymphonicRelief(crew, this), false);
                }
            }

            // Starts the bar at a small non-zero value rather than zero.
            if (barHandler != null)
                barHandler.SetReloadProgress(0.01f);

            if (hasAttackedCurrentTarget)
            {
                // Records that the entity reloaded after it attacked its current target.
                hasReloadedSinceAttackingCurrentTarget = true;
            }
        }
    }

    /// <summary>
    /// Runs when the reload finishes: plays the reload sound, then applies the on-reload modifiers
    /// before hiding the bar.
    /// </summary>
    protected override void OnWeaponReloadEnd(Weapon wep)
    {
        AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.reload1);
        ApplyOnWeaponReloadModifiers();
        if (barHandler != null)
            barHandler.InactivateReloadBar();
    }

    /// <summary>
    /// Marks this tool as the one being used and starts the use bar if the tool has a cast bar. On
    /// the host, it tells other machines by sending the tool's list index.
    /// </summary>
    public virtual void OnStartUsingTool(ToolUsageHandler tool)
    {
        isUsingTool = true;
        usedTool = tool;
        if (barHandler != null && tool.castBar)
            barHandler.SetUseProgress(0.01f);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.StartUsingTool(this, GetToolIndex(tool));
        }
    }
    /// <summary>
    /// Same as the untargeted overload, but the host message also names the target.
    /// </summary>
    public virtual void OnStartUsingTool(ToolUsageHandler tool, GameEntity target)
    {
        isUsingTool = true;
        usedTool = tool;
        if (barHandler != null && tool.castBar)
            barHandler.SetUseProgress(0.01f);

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.StartUsingToolOnTarget(this, target, GetToolIndex(tool));
        }
    }
    /// <summary>
    /// Clears usedTool only if it still points at this tool, so stopping a tool that is not current
    /// does not drop another tool's reference. isUsingTool is cleared in either case.
    /// </summary>
    public virtual void OnStopUsingTool(ToolUsageHandler tool, bool toolWasUsed)
    {
        isUsingTool = false;
        if (usedTool == tool)
            usedTool = null;
        if (barHandler != null && tool.castBar)
            barHandler.InactivateUseBar();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            // toolWasUsed goes along so receivers can tell a completed use from an aborted one.
            HostSend.EntitySync.StopUsingTool(this, GetToolIndex(tool), toolWasUsed);
        }
    }
    
    /// <summary>
    /// Local-only reset: unlike OnStopUsingTool it clears usedTool without checking which tool it
    /// is, and it sends nothing over the network.
    /// </summary>
    public void ResetToolCast(ToolUsageHandler tool)
    {
        if (barHandler != null && tool.castBar)
            barHandler.InactivateUseBar();
        isUsingTool = false;
        usedTool = null;
    }
    
    public void OnToolWarmupStart(ToolUsageHandler tool)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.EntitySync.StartToolWarmup(this, GetToolIndex(tool));
        }
    }

    /// <summary>
    /// Handles a tool actually firing: the host broadcasts it, the parent item's modifiers apply on
    /// every machine, and the tool target is cleared last.
    /// </summary>
    public void OnUseTool(ToolUsageHandler tool, GameEntity target)
	{
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            // The seed goes into the use message and is written back after sending, so any Random
            // draws made while sending do not move the host's sequence away from the seed that was
            // sent.
            int seed = Random.seed;
            HostSend.EntitySync.UseTool(this, target, GetToolIndex(tool), seed);
            Random.seed = seed;
        }
        if (tool.parentToolItem != null)
        {
            tool.parentToolItem.ApplyOnToolUseModifiers(this, target);
        }
        // Cleared after the modifiers run, so they still see the current target state.
        ResetToolTarget();
    }
	
	public void OnToolUseInterrupted(ToolUsageHandler tool)
	{
        // Only the host or a single-player game speaks the line. SayLine itself also returns early
        // on clients.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            SayLine("tool_ability_interrupted");
	}

    public void SetMovingToToolTarget(bool moving)
    {
        isMovingToToolTarget = moving;
    }

	/// <summary>
	/// No-op when the entity has no blob shadow instance.
	/// </summary>
	public void ToggleShadow(bool toggle)
	{
		if (blobShadowInstance != null)
		{
			blobShadowInstance.SetActive(toggle);
		}
	}

	/// <summary>
	/// Keeps the shadow's visibility in step with the entity's own active state.
	/// </summary>
	public void ToggleActive(bool toggle)
	{
		base.gameObject.SetActive(toggle);
		ToggleShadow(toggle);
	}

	/// <summary>
	/// Returns the usable firing band. max is the total range with the weapon's stats, and min is
	/// 15 percent of max for ranged weapons or 0 for melee. For example, a ranged weapon with total
	/// range 10 gives min 1.5 and max 10.
	/// </summary>
	public void GetMinAndMaxWeaponRange(out float min, out float max)
	{
        min = 0f;
        max = 0f;
        if (actualStatics == null)
        {
            min = 0f;
            max = 0f;
        }
		// With two weapons the band must suit both, so max is the shorter range. min becomes 15
		// percent of that max if either weapon is ranged. For example, ranges 8 and 12 with one
		// ranged weapon give max 8 and min 1.2.
		if (dualWielding)
		{
			max = Mathf.Min(actualStatics.TotalRange(weapon.actualStats), actualStatics.TotalRange(secondaryWeapon.actualStats));
			min = Mathf.Max((!weapon.actualStats.baseStats.isMelee) ? 0.15f * max : 0f, (!secondaryWeapon.actualStats.baseStats.isMelee) ? 0.15f * max : 0f);
		}
		else if (weapon != null && actualStatics != null)
		{
			max = actualStatics.TotalRange(weapon.actualStats);
			min = ((!weapon.actualStats.baseStats.isMelee) ? 0.15f * max : 0f);
		}
		// Clears the flag on every call, including when no weapon is set and both outputs stay 0.
		hasWeaponListChanged = false;
	}

	public override void OnAIStateChange(EntityAI.State state)
	{
        #region UI State Changes
        // The health bar should show only when the AI is not idle and the entity is visible,
        // active, enabled and not told to hide its bar.
        bool shouldBeInAIState = state != EntityAI.State.idle;
        bool barToggle = !isCloaked && shouldBeInAIState && deactivationTimer == 0f && !disabled && !hideHealthBar;
        if (isNPC && BarManager.instance.IsBarActiveFor(this) != barToggle)
        {
            // The second argument is the negation of the wanted state; Revive and Teleport pass
            // false when the bar should appear.
            barHandler = BarManager.instance.ToggleBarHandler(this, !barToggle);
        }
        // Entering aggro while out of combat starts combat. NPCs, or player entities without an
        // override target, then pull idle allies in the same room toward the current target.
        if (state == EntityAI.State.aggro && !isInCombat)
        {
            OnCombatStateChange(true);
            if (isNPC || !targetIsOverride)
            {
                if (currentRoom != null && targetEntity != null)
                {
                    currentRoom.ForEachEntity(AggroOthersAroundMe, false, true);
                }
            }
        }
        else if (state != EntityAI.State.aggro && isInCombat)
        {
            // Any state other than aggro ends combat, though OnCombatStateChange may keep the
            // entity in combat when allowedToExitCombat is false.
            OnCombatStateChange(false);
        }
        #endregion

        base.OnAIStateChange(state);

        // Child entities follow the parent's AI state. Clients skip this step.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            foreach (Entity entity in childEntityList)
            {
                entity.ai.SetState(state);
            }
        }
    }

    /// <summary>
    /// Room callback that wakes one idle ally and points it at this entity's target. Each check
    /// below rejects a candidate, and all checks must pass.
    /// </summary>
    private void AggroOthersAroundMe(Entity other)
    {
        if (other == this) // check if not self
            return;

        if (other.ai.state != EntityAI.State.idle)
            return;

        if (other.dead || other.disabled || other.isCritter)
            return;

        // Needs both friendliness and the same NPC flag, so player units never aggro NPCs or the
        // other way round.
        if (!IsFriendly(other) || isNPC != other.isNPC)
            return;

        // Allies sitting in a hatch are left alone.
        if (((GameEntity)other).occupiedHatch != null)
            return;
        
        if (((GameEntity)other).IsType(GameEntityType.boss) || other.dontRegisterAsThreat)
            return;

        // Only horizontal distance counts; an ally more than 0.8 units away on x is ignored
        // whatever its other coordinates.
        float xDif = Mathf.Abs(transform.position.x - other.transform.position.x);
        if (xDif > 0.8f)
            return;

        other.ai.SetState(EntityAI.State.active);
        if (targetEntity != null)
        {
            // The target is added to the ally's threat list only if it is not already there and
            // the ally is not meant to be friendly to it. AggroUs is still called either way.
            if (!other.threat.IsThreatening(targetEntity) && !((GameEntity)other).IsSupposedToBeFriendly(targetEntity))
            {
                other.threat.AddEntity(targetEntity);
            }
            other.threat.AggroUs(targetEntity);
        }
    }

    /// <summary>
    /// Only NPCs get AI tasks from their tools. On aggro, every tool's aiTasks are queued. On idle,
    /// only tools flagged useAlways are queued.
    /// </summary>
    public override void OnPostAIStateChange(EntityAI.State state)
    {
        if (!isNPC)
        {
            return;
        }

        if (state == EntityAI.State.aggro)
        {
            foreach (ToolUsageHandler toolUsage in toolUsageList)
            {
                if (toolUsage.aiTasks != null)
                {
                    foreach (int task in toolUsage.aiTasks)
                    {
                        // Each task id is turned into a task object bound to aiHandler, then added
                        // with the priority argument 2.
                        EntityAITask aiTask = Utils.CreateAITask(task, aiHandler);
                        aiHandler.AddTask(aiTask, 2, false);
                    }
                }
            }
        }
        else if (state == EntityAI.State.idle)
        {
            foreach (ToolUsageHandler toolUsage in toolUsageList)
            {
                if (toolUsage.useAlways && toolUsage.aiTasks != null)
                {
                    foreach (int task in toolUsage.aiTasks)
                    {
                        EntityAITask aiTask = Utils.CreateAITask(task, aiHandler);
                        aiHandler.AddTask(aiTask, 2, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates isInCombat and runs side effects only when the value actually changes. A request to
    /// leave combat is ignored while allowedToExitCombat is false, so the events do not fire then.
    /// </summary>
    protected virtual void OnCombatStateChange(bool enteredCombat)
    {
        bool wasInCombat = isInCombat;
        if (enteredCombat)
        {
            isInCombat = true;
        }
        else if (allowedToExitCombat)
        {
            isInCombat = false;
        }
        if (isInCombat != wasInCombat)
        {
            // The damage meter tracks player units only, keyed by id and entity name.
            if (DamageMeter.instance != null && !isNPC)
            {
                DamageMeter.instance.OnCombatStateChange(enteredCombat, id, stats.entityName);
            }
            if (isInCombat)
            {
                if (actualStats != null)
                {
                    // Entering combat removes any medkit status effects.
                    if (actualStats.typeSortedStatusEffects[(int)StatusEffectType.medkit].Count > 0)
                    {
                        actualStats.RemoveStatusEffectsOfType(StatusEffectType.medkit);
                    }
                }
                // The combat timer and damage totals restart on each entry into combat.
                timeInCombat = 0f;
                damageCausedInCombat = 0f;
                if (actualStatics != null)
                {
                    // Adds the entity's danger cost to the combat intensity on entering combat.
                    CombatIntensityAnalyzator.instance.AddAggroDangerBonus(actualStatics.baseStats.dangerCost);
                }
            }
            // Listeners hear only real changes, with enteredCombat as it was requested.
            if (OnEntityCombatStateChange != null)
            {
                OnEntityCombatStateChange(this, enteredCombat);
            }
        }
    }
    /// <summary>
    /// true means the entity landed: the air flags clear and any UIPlayTween is enabled again.
    /// false means it left the floor: the take-off time is recorded, and the tween is disabled with
    /// resetIfDisabled set.
    /// </summary>
    public override void OnTouchFloorCollider(bool collision)
    {
        if (collision)
        {
            isInAir = false;
            spawnedInAir = false;
            UIPlayTween playTween = GetComponent<UIPlayTween>();
            if (playTween == null)
            {
                return;
            }
            playTween.enabled = true;
        }
        else
        {
            isInAir = true;
            startedFlying = Time.time;
            UIPlayTween playTween = GetComponent<UIPlayTween>();
            if (playTween == null)
            {
                return;
            }
            playTween.resetIfDisabled = true;
            playTween.enabled = false;
        }
    }

    /// <summary>
    /// Death callback hooked up in AddChildEntity; it removes the dead child from the list.
    /// </summary>
    private void OnChildEntityDeath(Entity entity, Entity killer)
    {
        if (childEntityList.Contains(entity))
        {
            childEntityList.Remove(entity);
        }
    }

    /// <summary>
    /// Duplicates are ignored, so the death handler is subscribed at most once per child through
    /// this method.
    /// </summary>
    public void AddChildEntity(GameEntity child)
    {
        if (!childEntityList.Contains(child))
        {
            childEntityList.Add(child);
            
            child.OnEntityDeath += OnChildEntityDeath;
        }
    }

    /// <summary>
    /// Unsubscribes the death handler only if the child was in the list, matching the add path.
    /// </summary>
    public void RemoveChildEntity(GameEntity child)
    {
        if (childEntityList.Contains(child))
        {
            childEntityList.Remove(child);
            
            child.OnEntityDeath -= OnChildEntityDeath;
        }
    }

    /// <summary>
    /// Builds a new list of matching children; the local list shadows the field, which the loop
    /// reads through this.
    /// </summary>
    public List<Entity> GetChildEntities(System.Predicate<Entity> match)
    {
        List<Entity> childEntityList = new List<Entity>();
        foreach (Entity entity in this.childEntityList)
        {
            if (match(entity))
            {
                childEntityList.Add(entity);
            }
        }
        return childEntityList;
    }

    /// <summary>
    /// Counts matches without building a list; an empty child list gives 0.
    /// </summary>
    public int CountChildEntities(System.Predicate<Entity> match)
    {
        int count = 0;
        foreach (Entity entity in this.childEntityList)
        {
            if (match(entity))
            {
                count++;
            }
        }
        return count;
    }

    public int GetChildEntityCount()
    {
        return childEntityList.Count;
    }

    /// <summary>
    /// Health is set to 0 on every call, but OnDeath runs only on the first transition to dead, so
    /// repeated kills do not repeat death handling.
    /// </summary>
    public override void Kill(Entity killer)
    {
        actualStatics.health = 0f;
        if (!isDead)
        {
            isDead = true;
            OnDeath(killer);
        }
    }

    /// <summary>
    /// Marks the entity dead without calling OnDeath. Calls on an entity that is already dead
    /// change nothing.
    /// </summary>
    public void SetDead()
    {
        if (!isDead)
        {
            actualStatics.health = 0f;
            isDead = true;
        }
    }

    /// <summary>
    /// Tools added after the entity has started are equipped at once. Earlier additions are only
    /// stored here.
    /// </summary>
    public void AddToolUsage(ToolUsageHandler usage)
    {
        toolUsageList.Add(usage);
        if (gameEntityStarted)
        {
            usage.Equip(this);
        }
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of T is not returned. Returns null if there is
    /// no match.
    /// </summary>
    public T GetToolUsage<T>() where T : ToolUsageHandler
    {
        foreach (ToolUsageHandler toolUsageHandler in toolUsageList)
        {
            if (toolUsageHandler.GetType() == typeof(T))
            {
                return toolUsageHandler as T;
            }
        }
        return null;
    }

    /// <summary>
    /// Out-of-range indexes, including the -1 from GetToolIndex, give null instead of throwing.
    /// </summary>
    public ToolUsageHandler GetToolUsage(int index)
    {
        if (index < 0 || index >= toolUsageList.Count)
        {
            return null;
        }
        return toolUsageList[index];
    }

    /// <summary>
    /// Reference search used to build network messages. It returns -1 when the tool is not in
    /// toolUsageList.
    /// </summary>
    public int GetToolIndex(ToolUsageHandler tool)
    {
        for (int i = 0; i < toolUsageList.Count; i++)
        {
            if (tool == toolUsageList[i])
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// True if any other tool is being used or needs the entity to stay still; excludeTool is
    /// skipped.
    /// </summary>
    public bool HasOtherActiveTools(ToolUsageHandler excludeTool)
    {
        foreach (ToolUsageHandler toolUsageHandler in toolUsageList)
        {
            if (toolUsageHandler != excludeTool && (toolUsageHandler.beingUsed || toolUsageHandler.ShouldStayStationary()))
            {
                return true;
            }
        }
        return false;
    }

    public virtual bool CanBeRevived()
    {
        return !isDisabled && !hasDissolved && canBeResurrected;
    }

    /// <summary>
    /// A corpse may dissolve only when it is in a room, is not hosting eggs, has been dead for at
    /// least 3 seconds, and passes the room check with HasNoAbilitiesAffectingDeadEntities.
    /// </summary>
    public bool IsAllowedToDissolve()
    {
        if (currentRoom == null)
        {
            return false;
        }
        if (isHostingEggs)
        {
            return false;
        }
        if (timeDead < 3f)
        {
            return false;
        }
        // The predicate is static, so it reads the entity under test from this shared field. The
        // field must be set before the room is walked.
        currentlyInspectedIndividual = this;
        return currentRoom.IsTrueForEachEntity(HasNoAbilitiesAffectingDeadEntities, true, true);
    }

    public virtual bool HasResurrectingAbilities()
    {
        return GetToolUsage<EnemyAbility_Defibrillator>() != null || GetToolUsage<EnemyAbility_AoeResurrect>() != null || GetToolUsage<EnemyAbility_SongAoeResurrect>() != null;
    }

    public virtual bool HasAoeHealAbilities()
    {
        return GetToolUsage<EnemyAbility_SongAoeHeal>() != null || GetToolUsage<EnemyAbility_StaticAoeHeal>() != null;
    }

    /// <summary>
    /// Dead entities never block. A living entity blocks if it is friendly to the inspected corpse
    /// and can resurrect, or if it has the egg-laying ability, whether friendly or not.
    /// </summary>
    protected static bool HasNoAbilitiesAffectingDeadEntities(Entity self)
    {
        GameEntity gameEntity = (GameEntity)self;
        if (gameEntity.dead)
        {
            return true;
        }
        bool hasResurrectAbility = currentlyInspectedIndividual.IsFriendly(gameEntity) ? gameEntity.HasResurrectingAbilities() : false;
        bool cannotLayEggs = gameEntity.GetToolUsage<EnemyAbility_LayEggs>() == null;
        return !hasResurrectAbility && cannotLayEggs;
    }

    /// <summary>
    /// Does nothing unless the entity is dead. Health becomes baseHP plus healthBonus; for example,
    /// baseHP 50 with a bonus of 10 gives 60.
    /// </summary>
    public virtual void Revive(GameEntity medic, float healthBonus = 0f)
    {
        if (!isDead)
        {
            return;
        }
        if (entityAnimator != null) // update the Entity's animator to idle; and force it so it doesn't play out the transition
        {
            entityAnimator.ForceIdleState(true);
        }

        actualStats.health = stats.baseHP + healthBonus;
        isDead = false;
        isIncapacitated = false;
        potentialKiller = null;
        // A SphereCollider on the entity is treated as the death collider. It is taken out of the
        // collision entity and destroyed before the regular colliders are switched back on.
        SphereCollider deathCollider = GetComponent<SphereCollider>();
        if (deathCollider != null)
        {
            if (collisionEntity != null)
            {
                collisionEntity.RemoveCollider(deathCollider);
            }
            Destroy(deathCollider);
        }
        foreach (Collider collider in collisionEntity.colliders)
        {
            collider.enabled = true;
        }
        // Tells the collider handler about the changed colliders once every one has been
        // re-enabled.
        MonoSingleton<ColliderHandler>.instance.CollidersChanged(collisionEntity);
        if (aggroArrow != null)
        {
            aggroArrow.Activate(true);
        }
        if (!hideHealthBar)
        {
            barHandler = BarManager.instance.ToggleBarHandler(this, false);
        }
        SayLine("defib_revive");
        // Restores the physics mode to match isStatic.
        if (base.rigidbody != null)
        {
            base.rigidbody.isKinematic = isStatic;
        }
        ToggleShadow(true);
        if (weapon != null)
        {
            weapon.ToggleAnimations(true);
        }
        if (secondaryWeapon != null)
        {
            secondaryWeapon.ToggleAnimations(true);
        }
        EntityEffect.Create(this, MonoSingleton<EffectContainer>.instance.rezPrefab);
    }

    public virtual float GetCoverWidth()
    {
        return 0.025f;
    }

    /// <summary>
    /// Switches cloak on or off. Clients act only on synced calls, and a request that matches the
    /// current state does nothing. The host broadcasts the change unless the entity is marked
    /// isSynced.
    /// </summary>
    public void ApplyStealthEffect(bool activate, bool effect = true, bool synced = false)
    {
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !synced)
        {
            return;
        }
        if (isCloaked == activate)
        {
            return;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost && !isSynced)
        {
            HostSend.EntitySync.ToggleStealth(this, activate, effect);
        }
        // Same bar rule as OnAIStateChange: an NPC's bar shows only when it is uncloaked, its AI
        // is not idle, and the bar is not hidden.
        bool shouldBeInAIState = aiHandler.state != EntityAI.State.idle;
        bool shouldBarBeActive = !activate && shouldBeInAIState && !hideHealthBar;
        if (isNPC && BarManager.instance.IsBarActiveFor(this) != shouldBarBeActive)
        { 
            barHandler = BarManager.instance.ToggleBarHandler(this, !shouldBarBeActive);
        }
        isCloaked = activate;
        // A cloaked entity is never targetable; uncloaking makes it targetable again.
        isTargetable = !activate; // all cloaked entities are not targetable
        tintableEntity.ApplyStealthEffect(activate, true);
        ToggleShadow(!activate);
        if (effect)
        {
            EntityEffect.Create(this, stealthEffectPrefab != null ? stealthEffectPrefab : MonoSingleton<EffectContainer>.instance.stealthEnablePrefab);
        }
        // Dropping the cloak also removes any stealth field status effect.
        if (!activate && actualStatics.HasDebuffOfType(StatusEffectType.stealthField))
        {
            actualStatics.RemoveStatusEffectsOfType(StatusEffectType.stealthField);
        }
        // NPCs with the fast stealth ability keep their current target for a short time after they
        // reappear.
        if (!activate && isNPC && GetToolUsage<EnemyAbility_FastStealth>() != null)
        {
            base.StartCoroutine(KeepTargetForNext5Seconds());
        }
        // Player scouts keep their stealth ability in step: uncloaking starts its cooldown, and
        // the mode is set to 1 while cloaked and 0 otherwise.
        if (!isNPC && entityStats.characterClass == CharacterClass.scout)
        {
            Character character = this as Character;
            StealthAbility ability = character.GetAbility<StealthAbility>();
            if (ability != null)
            {
                if (!activate)
                {
                    ability.ActivateCooldown();
                }
                ability.ForceSetMode(activate ? (byte)1 : (byte)0);
            }
        }
    }

    /// <summary>
    /// Locks the current target as an override for 5 seconds. The override is cleared afterwards
    /// only if the target is still the same one, so a newer target set meanwhile is kept.
    /// </summary>
    private IEnumerator KeepTargetForNext5Seconds()
    {
        Entity currentTarget = targetEntity;
        if (currentTarget == null)
        {
            yield break;
        }
        SetOverrideTargetEntity(currentTarget);
        yield return new WaitForSeconds(5f);
        if (targetEntity == currentTarget)
        {
            SetOverrideTargetEntity(null);
        }
        yield break;
    }

    /// <summary>
    /// Waits about 1.4 seconds of frame time, then lifts the incapacitated state and makes the
    /// entity targetable again.
    /// </summary>
    public IEnumerator FreeFromTransportationIncapacitation()
    {
        float timeSinceStartup = 0f;
        do
        {
            timeSinceStartup += Time.deltaTime;
            yield return false;
        }
        while (timeSinceStartup < 1.4f);
        SetState(Entity.State.incapacitated, false);
        isTargetable = true;
        yield break;
    }

    /// <summary>
    /// teleportIn shows and reactivates the entity, removes its cloak and may stun it briefly.
    /// Teleporting out stuns it, cloaks it without an effect, frees its hatch and deactivates it
    /// after 1 second.
    /// </summary>
    public void Teleport(bool teleportIn, bool soundEffect = false, bool setAsCameraTarget = false, bool neutralizeThreat = true, bool incapacitate = true)
    {
        if (teleportIn)
        {
            Instantiate(teleportInPrefab != null ? teleportInPrefab : MonoSingleton<EffectContainer>.instance.transportINPrefab, this.transform.position, Quaternion.identity);
            // Starts a timed tint with the given color and settings as the entity appears.
            tintEntity.ApplyTintOverTime(new Color(0f, 0f, 1f, 0f), 1f, true, 1f, false, true);
            disabled = false;
            gameObject.SetActive(true);            
            ApplyStealthEffect(false);
            if (incapacitate)
            {
                // The stun set here is lifted by FreeFromTransportationIncapacitation after about
                // 1.4 seconds.
                SetState(Entity.State.incapacitated, true);
                StartCoroutine(FreeFromTransportationIncapacitation());
            }
            if (!hideHealthBar)
            {
                barHandler = BarManager.instance.ToggleBarHandler(this, false);
            }
            // Calls IgnoreEntitiesInRoom on the collision entity with the current room and true,
            // so the arriving entity can overlap others.
            collisionEntity.IgnoreEntitiesInRoom(currentRoom, true);
        }
        else
        {
            SetState(Entity.State.incapacitated, true); // prevent player from giving input while the transportation animation is playing
            Instantiate(teleportOutPrefab != null ? teleportOutPrefab : MonoSingleton<EffectContainer>.instance.transportPrefab, this.transform.position, Quaternion.identity);
            tintEntity.ApplyTintOverTime(new Color(0.23529412f, 0.84313726f, 1f, 1f), 0.5f, false, 1f, true, true);
            // Cloaking without the effect hides the entity and makes it untargetable while the
            // teleport-out visuals play.
            ApplyStealthEffect(true, false);

            if (!isNPC)
            {
                // Player units have their bars deactivated here; NPC bars are handled by the cloak
                // change above.
                DeactivateBars();
            }
            if (occupiedHatch != null)
            {
                occupiedHatch.RemoveOccupant(this);
            }
            // Deactivates after 1 second and neutralizes threat as requested.
            Deactivate(1f, neutralizeThreat);
        }
        if (soundEffect)
        {
            AudioHandler.instance.PlaySoundFromGO(AudioHandler.instance.gameObject, CombatSound.transportLong);
        }
        if (setAsCameraTarget)
        {
            LandingPartyCamera.instance.SetTargetEntity(this, true, true);
        }
    }

    /// <summary>
    /// Replaces %key=ACTION% tokens with the bound button name, colored yellow. A position counts
    /// as a token only when it holds the first remaining %key= match. For example, "Press %key=X%
    /// now" finds the token "%key=X%" at 6 with its closing % at 12, and parts becomes ["key","X"].
    /// </summary>
    private string parseKeys(string message)
    {
        if (!message.Contains("%key="))
        {
            return message;
        }
        for (int i = 0; i < message.Length; i++)
        {
            if (message[i] == '%' && message.IndexOf("%key=") == i)
            {
                int tokenEnd = message.IndexOf('%', i + 1);
                if (tokenEnd > i)
                {
                    try
                    {
                        string token = message.Substring(i, tokenEnd - i + 1);
                        string tokenBody = token.Substring(1, token.Length - 2);
                        string[] parts = tokenBody.Split(new char[] { '=' });
                        // Throws if the name is not an InputAction member; the catch logs the
                        // problem and leaves the token in the text.
                        InputAction action = (InputAction)System.Enum.Parse(typeof(InputAction), parts[1]);
                        string buttonName = Singleton<InputManager>.instance.GetButtonName(action);
                        buttonName = NGUIText.EncodeColor2(buttonName, Color.yellow);
                        // Replace swaps every copy of the same token at once.
                        message = message.Replace(token, buttonName);
                    }
                    catch
                    {
                        Debug.Log("Could not parse key for speech bubble message");
                    }
                }
            }
        }
        return message;
    }

    // The format of an xmlline is:
    // %line=file_name::line_id% where file_name is the name of the dialogue document and line_id is the ID of the line in that document
    private string ParseXmlLines(string message)
    {
        if (!message.Contains("%line="))
        {
            return message;
        }
        for (int i = 0; i < message.Length; i++)
        {
            // Works like parseKeys: the text after "=" is looked up as a line id in this entity's
            // dialogue class.
            if (message[i] == '%' && message.IndexOf("%line=") == i)
            {
                int tokenEnd = message.IndexOf('%', i + 1);
                if (tokenEnd > i)
                {
                    try
                    {
                        string token = message.Substring(i, tokenEnd - i + 1);
                        string tokenBody = token.Substring(1, token.Length - 2);
                        string[] parts = tokenBody.Split(new char[] { '=' });
                        Color color;
                        DialogueLine dialogueLine;
                        // The color and line outputs are not used; only the text is put into the
                        // message.
                        string lineText = DialogueManager.instance.GetLine(dialogueClass, parts[1], out color, out dialogueLine);
                        message = message.Replace(token, lineText);
                    }
                    catch
                    {
                        Debug.Log("Could not parse key for speech bubble message");
                    }
                }
            }
        }
        return message;
    }

    public MessageDisplay.MessageBubble mostRecentBubble
    {
        get { return mostRecentChatBubble; }
    }

    /// <summary>
    /// Shows a conversation node. actualValue takes priority over value, and an empty result shows
    /// nothing. Unlike SayLine there is no throttle here, but previousLine is still updated, so
    /// SayLine stays quiet for a second afterwards.
    /// </summary>
    public void Say(ConversationNode node, System.Action hideCallback = null, bool confirmationRequired = false)
    {
        float time = Time.time;
        string message = node.actualValue == null ? node.value : node.actualValue;

        if (!string.IsNullOrEmpty(message))
        {
            // Formatting nodes replace tokens in a fixed order: name, map target name, key
            // bindings, then dialogue lines.
            if (node.formatting)
            {
                message = message.Replace("%name%", entityStats.entityName);
                message = message.Replace("%map%", ((GameMap)MonoSingleton<IMap>.instance).mapTarget.targetName);
                message = parseKeys(message);
                message = ParseXmlLines(message);
            }
            bool immersiveView = false;
            if (modelInfo != null && modelInfo.modelName == "nub_technorabbit")
            {
                immersiveView = true;
            }

            // Fixed bubble color: one for player units and another for NPCs.
            Color color = !isNPC ? new Color(0.043137256f, 0.7372549f, 0.9647059f, 1f) : new Color(1f, 0.3764706f, 0f, 1f);
            // A confirmation goes to the modal dialog box, and its close callback is set to
            // hideCallback. Otherwise a bubble appears above the entity, and hideCallback runs
            // when that bubble is destroyed.
            if (confirmationRequired)
            {
                DialogBox.instance.DisplayMessage(message, stats.entityName, this);
                if (hideCallback != null)
                    DialogBox.instance.closeWindowCallback = hideCallback;
            }
            else
            {
                mostRecentChatBubble = MessageDisplay.instance.AddBubble(message, this, Camera.main.WorldToScreenPoint(transform.position - new Vector3(0f, 0f, 6f)), 0.05f, 0.4f, color, false, 1.5f, confirmationRequired, immersiveView);
                if (hideCallback != null)
                    mostRecentChatBubble.OnBubbleDestroy += hideCallback;
            }
            if (NetworkManager.instance.isHost)
            {
                // The host sends the finished text, so receivers do not redo the token
                // replacement.
                HostSend.EntitySync.SayLine(this, message, confirmationRequired);
            }
            previousLine = time;
        }
    }

    /// <summary>
    /// Speaks a dialogue line by id. Clients return at once, and calls within 1 second of the last
    /// line are dropped. Nothing shows if the dialogue manager returns null for the id.
    /// </summary>
    public void SayLine(string line, bool confirmationRequired = false, bool toUpper = false, bool NoFollow = false, System.Action hideCallback = null)
    {
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        
        float time = Time.time;
        if (time - previousLine < 1f)
        {
            return;
        }
        Color color;
        DialogueLine dialogueLine;
        string lineText = DialogueManager.instance.GetLine(dialogueClass, line, out color, out dialogueLine);
        // The color from the dialogue file is replaced by the fixed player or NPC color.
        color = (!isNPC ? new Color(0.043137256f, 0.7372549f, 0.9609375f, 1f) : new Color(1f, 0.3764706f, 0f, 1f));

        if (lineText != null)
        {
            if (IsType(GameEntityType.crewMember))
            {
                AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.maleChatterGeneric);
            }
            string bubbleText = lineText;
            // Only %name% is replaced here, and only when the text contains a %.
            if (lineText.Contains("%"))
            {
                bubbleText = bubbleText.Replace("%name%", entityStats.entityName);
            }
            bool immersiveView = false;
            if (modelInfo != null && modelInfo.modelName == "nub_technorabbit")
            {
                immersiveView = true;
            }
            // toUpper changes only the local bubble; the network message carries bubbleText as it
            // was. The line's deathMessage flag is passed on to the bubble.
            mostRecentChatBubble = MessageDisplay.instance.AddBubble(toUpper ? bubbleText.ToUpper() : bubbleText, this, Camera.main.WorldToScreenPoint(transform.position - new Vector3(0f, 0f, 6f)), 0.05f, 0.4f, color, dialogueLine.deathMessage, 1.5f, confirmationRequired, immersiveView);
            previousLine = time;
            if (hideCallback != null)
                mostRecentChatBubble.OnBubbleDestroy += hideCallback;
            if (NetworkManager.instance.isHost)
            {
                HostSend.EntitySync.SayLine(this, bubbleText, confirmationRequired);
            }
        }
    }

    /// <summary>
    /// Shows literal text without a dialogue lookup, and it runs on clients too. ignoreTimeChecks
    /// skips the 1 second throttle.
    /// </summary>
    public void SayLineActual(string line, bool confirmationRequired = false, bool ignoreTimeChecks = false)
    {
        float time = Time.time;
        if (time - previousLine < 1f && !ignoreTimeChecks)
        {
            return;
        }
        Color color = !isNPC ? new Color(0.043137256f, 0.7372549f, 0.9609375f, 1f) : new Color(1f, 0.3764706f, 0f, 1f);
        if (!string.IsNullOrEmpty(line))
        {
            bool immersiveView = false;
            if (modelInfo != null && modelInfo.modelName == "nub_technorabbit")
            {
                immersiveView = true;
            }

            // Confirmation lines use the dialog box, and closing it lets the conversation manager
            // proceed. This path does not update previousLine.
            if (confirmationRequired)
            {
                DialogBox.instance.DisplayMessage(line, stats.entityName, this);
                DialogBox.instance.closeWindowCallback = MonoSingleton<ConversationManager>.instance.OnReadyToProceed;
                MonoSingleton<ConversationManager>.instance.RegisterConfirmableBubble(null);
            }
            else
            {
                mostRecentChatBubble = MessageDisplay.instance.AddBubble(line, this, Camera.main.WorldToScreenPoint(transform.position - new Vector3(0f, 0f, 6f)), 0.05f, 0.4f, color, false, 1.5f, confirmationRequired, immersiveView);
                previousLine = time;

                if (NetworkManager.instance.isClient && confirmationRequired)
                {
                    MonoSingleton<ConversationManager>.instance.RegisterConfirmableBubble(mostRecentBubble);
                    mostRecentChatBubble.OnBubbleDestroy += MonoSingleton<ConversationManager>.instance.OnReadyToProceed;
                }
            }

            if (NetworkManager.instance.isHost)
            {
                // The host always sends this line without the confirmation flag.
                HostSend.EntitySync.SayLine(this, line, false);
            }
        }
    }

    /// <summary>
    /// Like SayLine, but %arg% is also replaced with arg, and the bubble gets 2.5 where the other
    /// overloads pass 1.5.
    /// </summary>
    public void SayLine(string line, string arg)
    {
        if (NetworkManager.instance.isClient)
        {
            return;
        }
        float time = Time.time;
        if (time - previousLine < 1f)
        {
            return;
        }
        Color color;
        DialogueLine dialogueLine;
        string lineText = DialogueManager.instance.GetLine(dialogueClass, line, out color, out dialogueLine);
        color = (!isNPC ? new Color(0.043137256f, 0.7372549f, 0.9609375f, 1f) : new Color(1f, 0.3764706f, 0f, 1f));
        if (lineText != null)
        {
            if (IsType(GameEntityType.crewMember))
            {
                AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.maleChatterGeneric);
            }
            string bubbleText = lineText;
            if (lineText.Contains("%"))
            {
                bubbleText = bubbleText.Replace("%name%", entityStats.entityName);
                bubbleText = bubbleText.Replace("%arg%", arg);
            }
            mostRecentChatBubble = MessageDisplay.instance.AddBubble(bubbleText, this, Camera.main.WorldToScreenPoint(transform.position - new Vector3(0f, 0f, 6f)), 0.05f, 0.4f, color, dialogueLine.deathMessage, 2.5f, false, false);
            previousLine = time;
            if (NetworkManager.instance.isHost)
            {
                HostSend.EntitySync.SayLine(this, bubbleText, false);
            }
        }
    }

    public void ToggleOutline(bool toggle)
    {
        if (outlineObject != null)
        {
            outlineObject.SetActive(toggle);
        }
    }

    /// <summary>
    /// Copies the outline and glow colors and the inner and outer glow strengths for the given
    /// state from LandingPartyHandler's settings. Other enum values change nothing.
    /// </summary>
    public void SetOutlineValues(OutlineValuesType type)
    {
        switch (type)
        {
            case OutlineValuesType.SelectedSkillbar:
                SetOutlineValues(LandingPartyHandler.instance.selectedLeaderOutlineColor, LandingPartyHandler.instance.selectedLeaderGlowColor, LandingPartyHandler.instance.selectedLeaderInnerGlowIntensity, LandingPartyHandler.instance.selectedLeaderOuterGlowIntensity);
                break;
            case OutlineValuesType.Selected:
                SetOutlineValues(LandingPartyHandler.instance.selectedMemberOutlineColor, LandingPartyHandler.instance.selectedMemberGlowColor, LandingPartyHandler.instance.selectedMemberInnerGlowIntensity, LandingPartyHandler.instance.selectedMemberOuterGlowIntensity);
                break;
            case OutlineValuesType.Incapacitated:
                SetOutlineValues(LandingPartyHandler.instance.incapacitatedMemberOutlineColor, LandingPartyHandler.instance.incapacitatedMemberGlowColor, LandingPartyHandler.instance.incapacitatedMemberInnerGlowIntensity, LandingPartyHandler.instance.incapacitatedMemberOuterGlowIntensity);
                break;
            case OutlineValuesType.Hovered:
                SetOutlineValues(LandingPartyHandler.instance.hoveredMemberGlowColor, LandingPartyHandler.instance.hoveredMemberGlowColor, LandingPartyHandler.instance.hoveredMemberInnerGlowIntensity, LandingPartyHandler.instance.hoveredMemberOuterGlowIntensity);
                break;
        }
    }
}
