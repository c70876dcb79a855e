/*
 * Base class for combat tools, holding timing, targeting, charge and mode state and the shared use
 * lifecycle. A use begins with StartUsing, which stamps executionStarted and executionEnds from
 * the cast time scaled by the owner's tool-usage multiplier. Use then applies the effect, and the
 * healing subclasses follow it with StopUsing(caster, true), which clears the cast times and
 * starts the cooldown and stationary windows. executionEnds doubles as the in-use flag, with zero
 * meaning idle. PushBack delays or shortens a running cast, and Interrupt ends it into cooldown.
 * Two static Create methods build a handler, from a ToolUsage value or by reflection from a Type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class ToolUsageHandler
{
    protected bool useAutomagically = true;
    protected bool canBeUsedManually = true;
    /// <summary>
    /// Scales every PushBack amount; a value of 1 leaves the amount unchanged.
    /// </summary>
    protected float toolInterruptMultiplier = 1f;
    protected bool castBarVisible = true;
    /// <summary>
    /// Holds the modes SetMode will accept. While it is empty, hasModes is false and CanChangeMode
    /// returns false unless overridden.
    /// </summary>
    protected List<byte> toolModeList = new List<byte>();
    protected CursorType defaultCursorType = CursorType.grey;
    protected CursorType hoverCursorType = CursorType.green;

    public ToolUsageHandler(GameEntity parent)
    {
        // SetParent is virtual and runs here, so subclass overrides execute before the subclass
        // constructor body; only field initializers have run by then.
        SetParent(parent);
    }

    // basic properties

    protected float range;
    protected bool hasTarget;
    protected bool targetRequiredBeforeUsing;
    protected bool hasSpecialTarget;
    protected float cooldownTime;
    /// <summary>
    /// Absolute Time.time at which the cooldown ends; IsInCooldown compares the clock against it.
    /// </summary>
    protected float cooldownEnds;
    protected float executionTime; // executionTime is the cast time of the ability
    /// <summary>
    /// Absolute times of the current cast. executionEnds is zero when no cast is running, and
    /// beingUsed and IsUsing read that.
    /// </summary>
    protected float executionStarted;
    protected float executionEnds;

    protected float stationaryTime;
    /// <summary>
    /// Absolute time until which ShouldStayStationary holds; it is set to now plus stationaryTime
    /// when a use finishes.
    /// </summary>
    protected float stationarityEnds;

    protected float toolIdleTime;

    protected ToolUsage usageType;

    protected bool isChanneling;
    protected bool useInCombatOnly;
    protected bool isPassive;
    protected bool isStaticTool;
    protected bool isHealingTool;
    protected bool isInterrutable;
    protected int[] aiTaskIDs;
    protected bool canBeUsedAlways;
    protected InventoryToolItem parentTool;

    protected float warmupCycle;
    /// <summary>
    /// IsWarmingUp holds until this absolute time, which WarmUp sets to now plus warmupCycle.
    /// </summary>
    protected float warmupCycleEnds;

    // stacks
    protected int charges;
    protected int chargesUsed;
    protected float chargeInterval;

    protected byte toolMode;

    protected string skillBarIconSprite;
    
    /// <summary>
    /// Set by StartUsing and cleared when a pushback takes effect; PushBack reads it for NPC casts.
    /// </summary>
    private bool startedUsing;

    protected GameEntity parentEntity;

    // properties

    public GameEntity parent { get { return parentEntity; } }
    public float cooldown { get { return cooldownTime; } }
    public virtual float executionPeriod
    {
        get
        {
            if (parentEntity != null && parentEntity.actualStatics != null)
            {
                // Cast time scaled by the owner's multiplier, for example 2 s × 0.8 = 1.6 s. With
                // no owner or no statics, the raw time is used.
                return executionTime * parentEntity.actualStatics.TotalToolUsageMultiplier();
            };
            return executionTime;
        }
    }
    public float toolRange { get { return range; } }
    public bool targetNeeded { get { return hasTarget; } }
    public bool targetNeededBeforeUsing { get { return targetRequiredBeforeUsing; } }
    public bool specialTargetNeeded { get { return hasSpecialTarget; } }
    /// <summary>
    /// Reads the raw executionTime, so the owner's multiplier cannot change the result.
    /// </summary>
    public bool requiresPreparation { get { return executionTime > 0; } }
    public ToolUsage type { get { return usageType; } }
    public bool channeling { get { return isChanneling; } }
    public bool useInCombat { get { return useInCombatOnly; } }
    public bool useAutomatically { get { return useAutomagically; } }
    public bool useManually { get { return canBeUsedManually; } }
    public bool passive { get { return isPassive; } }
    public virtual bool staticTool { get { return isStaticTool; } }
    public bool healingTool { get { return isHealingTool; } }
    public bool beingUsed { get { return executionEnds != 0; } }
    /// <summary>
    /// Negative once the cooldown has passed.
    /// </summary>
    public float cooldownLeft { get { return cooldownEnds - Time.time; } }
    public float stationarityPeriod { get { return stationaryTime; } }
    public float idleTime { get { return toolIdleTime; } }
    public bool interruptable { get { return isInterrutable; } }
    public bool castBar { get { return castBarVisible; } }
    public int[] aiTasks { get { return aiTaskIDs; } }
    public bool useAlways { get { return canBeUsedAlways; } }
    public string toolName { get { return parentTool != null ? parentTool.baseName : "Tool";  } }
    public InventoryToolItem parentToolItem { get { return parentTool; } }
    public virtual bool specialTargetSet { get { return false; } }
    public virtual Vector3 specialTargetPosition { get { return Vector3.zero; } }

    public byte mode { get { return toolMode; } }
    public List<byte> modeList { get { return toolModeList; } }
    public bool hasModes { get { return modeList.Count != 0; } }

    public string skillBarIcon
    {
        get
        {
            string iconSprite = GetModeSkillBarIcon(toolMode);
            return iconSprite;
        }
    }
    public virtual bool IsInCooldown()
    {
        return Time.time < cooldownEnds;
    }

    public void ResetCooldown()
    {
        float currentTime = Time.time;
        // Setting both ends to the current time clears them at once, because IsInCooldown and
        // ShouldStayStationary use a strict <.
        cooldownEnds = currentTime;
        stationarityEnds = currentTime;
    }

    public bool ShouldStayStationary()
    {
        return Time.time < stationarityEnds;
    }

    public virtual void StartUsing(GameEntity caster)
    {
        executionStarted = Time.time;
        // The two StartUsing overloads differ only in whether the target reaches the caster's
        // callback. The end time is fixed here, so a later change to the multiplier does not alter
        // this cast.
        executionEnds = executionStarted + executionPeriod;
        startedUsing = true;
        caster.OnStartUsingTool(this);
        StartVisualEffect(caster.toolStartEffect);
    }

    public virtual void StartUsing(GameEntity caster, GameEntity target)
    {
        executionStarted = Time.time;
        executionEnds = executionStarted + executionPeriod;
        startedUsing = true;
        caster.OnStartUsingTool(this, target);
        StartVisualEffect(caster.toolStartEffect);
    }

    public virtual void StopUsing(GameEntity caster, bool usedTool = false)
    {
        // Zeroing executionEnds marks the tool idle.
        executionEnds = 0;
        executionStarted = 0;
        caster.OnStopUsingTool(this, usedTool);
        StopVisualEffect(caster.toolStartEffect);

        // Only a completed use starts the cooldown and the stationary window; a cancelled use
        // leaves both as they were. For example, cooldownTime 20 with multiplier 0.5 gives 10 s,
        // while stationaryTime is not scaled.
        if (usedTool)
        {
            float currentTime = Time.time;
            float abilityCDMul = parentEntity != null && parentEntity.actualStatics != null ? parentEntity.actualStatics.TotalAbilityCDMultiplier() : 1; 
            cooldownEnds = currentTime + abilityCDMul * cooldownTime;
            stationarityEnds = currentTime + stationaryTime;
        }
    }

    public virtual void ActivateCooldown()
    {
        // Same timing as a completed StopUsing, but without the caster callbacks or stopping the
        // start effect.
        float currentTime = Time.time;
        float abilityCDMul = parentEntity != null && parentEntity.actualStatics != null ? parentEntity.actualStatics.TotalAbilityCDMultiplier() : 1;
        executionEnds = 0;
        executionStarted = 0;
        cooldownEnds = currentTime + abilityCDMul * cooldownTime;
        stationarityEnds = currentTime + stationaryTime;
    }

    private bool canbePushedBack;

    public void PushBack(float amount)
    {
        // Returns when no cast is in progress, either because the tool is idle (executionEnds 0)
        // or because the cast is already past its end.
        if (IsReadyToUse()) return;

        amount *= toolInterruptMultiplier;

        if (!canbePushedBack)
        {
            // A cast becomes pushable once past 15% progress, or for an NPC whose startedUsing is
            // false. This class only ever sets the flag to true, so once set, the check is skipped
            // from then on.
            canbePushedBack = ((parentEntity.isNPC && !startedUsing) || actualProgress > .15f);
        }

        if (canbePushedBack)
        {
            startedUsing = false;
            // A channel loses time: both times move earlier, shortening what is left.
            if (isChanneling)
            {
                executionEnds -= amount;
                executionStarted -= amount;
            }
            else
            {
                // A normal cast is delayed, but executionStarted may not pass the current time.
                // With start 10, period 2, now 11 and amount 0.5, progress drops from 0.5 to 0.25.
                // With amount 2 instead, the amount is cut to 1, progress falls to 0 and the cast
                // is interrupted below.
                float currentTime = Time.time;
                if (executionStarted + amount > currentTime)
                    amount = currentTime - executionStarted;
                executionEnds += amount;
                executionStarted += amount;
            }
            PushBack(parentEntity);
            // A non-channeled cast pushed all the way back reaches zero here, and Interrupt then
            // applies the full cooldown.
            if(actualProgress <= 0f)
            {
                Interrupt(parentEntity);
            }
        }
    }

    public virtual bool IsReadyToUse()
    {
        // True while idle, since executionEnds is then 0, and also once a cast's end time has
        // passed.
        return Time.time > executionEnds;
    }

    public bool IsUsing()
    {
        return executionEnds != 0;
    }

    public virtual float progress
    {
        get
        {
            // Zero cast time counts as complete. The ratio is not clamped, and a channel reports 1
            // − ratio so that it counts down.
            if (executionTime == 0) return 1;
            float ratio = (Time.time - executionStarted) / executionPeriod;
            return isChanneling ? 1 - ratio : ratio;
        }
    }

    protected float actualProgress
    {
        get
        {
            if (executionTime == 0) return 1;
            return (Time.time - executionStarted) / executionPeriod;
        }
    }

    public void SetOverrideProgress(float progress)
    {
        float currentTime = Time.time;
        // Moves only the start time; executionEnds is left unchanged. For example, progress 0.5
        // with a 2 s period puts the start 1 s back.
        executionStarted = currentTime - progress * executionPeriod;
    }

    public bool IsWarmingUp()
    {
        return Time.time < warmupCycleEnds;
    }

    public bool NeedsWarmup()
    {
        // A warmup is due only while no charge has been used.
        return chargesUsed == 0;
    }

    public bool HasChargesLeft()
    {
        return chargesUsed != 0;
    }

    public virtual void WarmUp(GameEntity user)
    {
        warmupCycleEnds = Time.time + warmupCycle;
        user.OnToolWarmupStart(this);
    }

    public virtual void SetParent(GameEntity parent)
    {
        parentEntity = parent;
        // A new owner starts with no cooldown and no stationary wait.
        ResetCooldown();
    }

    public virtual void Use(GameEntity caster)
    {
        // Subclasses call this first. It reports the action for combat intensity and notifies the
        // caster with a null target.
        CombatIntensityAnalyzator.instance.AddIntensityViaAction();
        caster.OnUseTool(this, null);
    }

    public virtual void Use(GameEntity caster, GameEntity target)
    {
        CombatIntensityAnalyzator.instance.AddIntensityViaAction();
        caster.OnUseTool(this, target);
    }

    protected void StartVisualEffect(GameObject effect)
    {
        if (effect == null) return;
        ParticleSystem ps = effect.GetComponentInChildren<ParticleSystem>();
        if (ps != null) ps.Play(true);
        effect.SetActive(true);
    }

    protected void StopVisualEffect(GameObject effect)
    {
        if (effect == null) return;
        ParticleSystem ps = effect.GetComponentInChildren<ParticleSystem>();
        if (ps != null) ps.Stop(true);
        effect.SetActive(false);
    }

    // virtual methods

    public virtual void Equip(GameEntity user) { }
    public virtual void PushBack(GameEntity user) { }

    public virtual void Interrupt(GameEntity user)
    {
        // Ignored when idle. An interrupted cast is stopped as not used, and ActivateCooldown then
        // still charges the full cooldown.
        if (!beingUsed) return;

        StopUsing(user);
        ActivateCooldown();
        user.OnToolUseInterrupted(this);
    }

    public virtual bool CanBeUsedOn(GameEntity user, GameEntity target)
    {
        // Targeted tools must override this; the default logs an error and rejects every target.
        if (hasTarget)
        {
            Debug.LogError("Tool '" + GetType() + "' requires a target but no condition for the target has been set! This is a problematic situation!");
            return false;
        }
        return true;
    }

    public virtual bool IsTargetActuallyAllowed(GameEntity user, GameEntity target, out string reason)
    {
        // A second check after CanBeUsedOn that can explain a refusal through reason; the default
        // allows everything.
        reason = null;
        return true;
    }

    public virtual bool CanBeUsed()
    {
        return true;
    }
        
    public virtual string GetStatString()
    {
        return "IMPLEMENTED THIS STAT IS NOT ";
    }

    public virtual string GetStatValueString()
    {
        return "616";
    }

    public virtual void SetRandomProperties() { }

    public void RemoveAITasks()
    {
        aiTaskIDs = null;
    }

    // modes

    public virtual void SetMode(byte mode, bool isSynced = false)
    {
        // Modes outside toolModeList are ignored. A host always broadcasts the change, while a
        // client sends it only when isSynced is false, so passing true changes the mode locally
        // only.
        if (toolModeList.Contains(mode))
        {
            toolMode = mode;
            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {                
                HostSend.EntitySync.SetToolMode(parentEntity, parentEntity.GetToolIndex(this), mode);
            }
            else if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced)
            {
                ClientSend.EntitySync.SetToolMode(parentEntity, parentEntity.GetToolIndex(this), mode);               
            }
        }
    }

    /// <summary>
    /// This should not be used outside of a SetMode
    /// </summary>
    /// <param name="mode"></param>
    public void ForceSetMode(byte mode)
    {
        // Skips the list check and sends nothing over the network.
        toolMode = mode;
    }

    public virtual string GetModeName(int mode)
    {
        return "-";
    }

    public virtual string GetModeDescription(int mode)
    {
        return string.Empty;
    }

    public virtual string GetModeSkillBarIcon(int mode)
    {
        return skillBarIconSprite;
    }

    public virtual bool CanChangeMode()
    {
        return hasModes;
    }

    // input

    public CursorType defaultCursor { get { return defaultCursorType; } }
    public CursorType hoverCursor { get { return hoverCursorType; } }

    public virtual bool OnHoverObject(GameObject obj)
    {
        // Tools without a target accept any hover. Otherwise the entity hovered in CombatUI must
        // pass CanBeUsedOn for the owner.
        if (!hasTarget) return true;

        GameEntity hitEntity = MonoSingleton<CombatUI>.instance.hoveredEntity;
        return hitEntity != null && CanBeUsedOn(parentEntity, hitEntity);
    }

    public virtual bool IsHoveredSpecialTargetValid()
    {
        return false;
    }

    public virtual void ActivateForUseOnSpecialTarget(GameEntity caster, out Vector3 clickPos)
    {
        clickPos = Vector3.zero;
    }

    public virtual void OnToolOverrideTargetChanged(GameEntity user)
    { }

    public virtual void UseOnSpecialTarget(GameEntity caster)
    { }

    public static ToolUsageHandler Create(Type toolType, GameEntity entity)
    {
        // Rejects null and any type not derived from ToolUsageHandler before reflection is tried.
        if (!IsValidAbility(toolType))
        {
            Debug.LogWarning("Unable to create tool, type" + (toolType != null ? toolType.Name : string.Empty) + " is not compatible");
            return null;
        }
        try
        {
            // Reflection needs a constructor that takes just the entity. A missing or throwing
            // constructor, or an abstract type, lands in the catch and yields null.
            var ability = Activator.CreateInstance(toolType, entity) as ToolUsageHandler;
            return ability;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not instantiate tool " + toolType.Name + ": " + e.Message);
            return null;
        }
    }

    public static Type Parse(string toolName)
    {
        if (string.IsNullOrEmpty(toolName))
        {
            return null;
        }
        // Type.GetType returns null for a name it cannot resolve. Types outside the calling
        // assembly and the core library need an assembly-qualified name.
        return Type.GetType(toolName);
    }

    public static bool IsValidAbility(Type toolType)
    {
        return toolType != null && typeof(ToolUsageHandler).IsAssignableFrom(toolType);
    }
    public static ToolUsageHandler Create(ToolUsage usage, InventoryToolItem tool, GameEntity parent)
    {
        // Maps each ToolUsage to its handler. StealthDevice is built without the item, and unknown
        // values give null.
        switch (usage)
        {
            case ToolUsage.nanobot_injection:
                return new NanobotInjection(tool, parent);
            case ToolUsage.defib:
                return new Defibrillator(tool, parent);
            case ToolUsage.tissue_repair:
                return new TissueRepair(tool, parent);
            case ToolUsage.mphaseboost:
                return new MPhaseBooster(tool, parent);
            case ToolUsage.automatic_reload:
                return new AutomaticReloader(tool, parent);
            case ToolUsage.hastefield:
                return new HasteField(tool, parent);
            case ToolUsage.drone_launch:
                return new DroneLauncher(tool, parent);
            case ToolUsage.grenades:
                return new Grenades(tool, parent);
            case ToolUsage.personal_shield:
                return new PersonalShield(tool, parent);
            case ToolUsage.assault_frame:
                return new AssaultFrame(tool, parent);
            case ToolUsage.aura_shield:
                return new AuraShield(tool, parent);
            case ToolUsage.microwave_shield:
                return new MicrowaveShield(tool, parent);
            case ToolUsage.cast_shield:
                return new CastShield(tool, parent);
            case ToolUsage.ampfield:
                return new AmpField(tool, parent);
            case ToolUsage.stealth_device:
                return new StealthDevice(parent);
            case ToolUsage.laser_scope:
                return new LaserScope(tool, parent);
            case ToolUsage.biocidic_suppressor:
                return new BiocidicSuppressor(tool, parent);
            case ToolUsage.holoprojector:
                return new HoloProjector(tool, parent);
            case ToolUsage.weapon_malfunction:
                return new WeaponJammer(tool, parent);
            case ToolUsage.nerve_gas_aerosol:
                return new NerveGasAerosol(tool, parent);
            case ToolUsage.multibot:
                return new MultiBotTool(tool, parent);
            case ToolUsage.multiturret:
                return new MultiTurretTool(tool, parent);
            default:
                return null;
        }
    }
}
