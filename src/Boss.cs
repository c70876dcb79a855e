/*
 * Runs a boss enemy. Start matches the configured BossAbility values against the handlers in
 * toolUsageList and builds two lists from them: an ordered sequence and a weighted random list.
 * GetNextAbilityInSequence and GetRandomAbility hand abilities out from these lists. The boss
 * cannot be hurt or attacked until its AI first leaves the idle state. Stage changes, by name or
 * by index, swap the AI profile and notify every ability handler. When NetworkManager does not
 * report a client, a boss with a valid type may also add an abyss gem to its loot.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boss : Enemy
{
    /// <summary>
    /// SetStage(string) looks entries up by name and takes the first match; SetStage(int) indexes
    /// this array directly.
    /// </summary>
    public BossStage[] stages;
    BossStage currentStage;

    public BossAbility[] abilitySequence;
    public BossRandomAbility[] randomAbilitySequence;

    List<BossAbilityHandler> sequenceAbilities;
    /// <summary>
    /// The next GetNextAbilityInSequence scan starts at this index. A successful pick keeps it
    /// within 0 to count-1, and it stays unchanged when nothing is usable.
    /// </summary>
    int currentAbilityInSequence = 0;

    WeightedList<BossAbilityHandler> randomAbilities;
    /// <summary>
    /// Holds the last handler GetRandomAbility returned. When alwaysNewRandomAbility is set, the
    /// next draw rejects this same handler.
    /// </summary>
    protected BossAbilityHandler previousRandomAbility;

    public GameObject[] fireSpawnPoints;
    public BossType bossType = BossType.invalid;

    public bool alwaysNewRandomAbility = true;

    public GameObject torso;

    /// <summary>
    /// This class only stores this value, through SetNextAbility, and exposes it through
    /// nextAbility.
    /// </summary>
    BossAbilityHandler nextAbilityHandler;

    public bool disableThreatScaling = false;

    public BossStage stage
    {
        get { return currentStage; }
    }

    public WeightedList<BossAbilityHandler> randomAbilityList
    {
        get { return randomAbilities; }
    }

    public BossAbilityHandler previousAbility
    {
        get { return previousRandomAbility; }
    }

    public BossAbilityHandler nextAbility
    {
        get { return nextAbilityHandler; }
    }

    protected override void Start()
    {
        base.Start();

        if (disableThreatScaling)
        {
            threatHandler.SetUseThreatScalingWithMelee(false);
        }

        sequenceAbilities = new List<BossAbilityHandler>();
        randomAbilities = new WeightedList<BossAbilityHandler>();

        // An entry with no matching handler in toolUsageList is dropped silently, so the sequence
        // can be shorter than abilitySequence.
        if (abilitySequence.Length > 0)
        {
            for (int i = 0; i < abilitySequence.Length; ++i)
            {
                BossAbilityHandler ability = GetAbility(abilitySequence[i]);

                if (ability != null)
                {
                    sequenceAbilities.Add(ability);
                }
            }
        }

        if (randomAbilitySequence.Length > 0)
        {
            for (int i = 0; i < randomAbilitySequence.Length; ++i)
            {
                BossAbilityHandler ability = GetAbility(randomAbilitySequence[i].ability);

                if (ability != null)
                {
                    randomAbilities.Add(ability, randomAbilitySequence[i].weight);
                }
            }

            randomAbilities.CalculateWeightSums();
        }

        gameEntityType |= GameEntityType.boss;

        // OnAIStateChange clears both flags the first time the AI enters a non-idle state.
        isInvincible = true;
        canbeAttacked = false;

        SetDroppedGem();
    }

    protected override void Update()
    {
        base.Update();

        // While the boss is alive and engaged, the current target is refreshed in the threat table
        // every frame.
        if (!isDead && aiHandler.state != EntityAI.State.idle && targetEntity != null)
        {
            threatHandler.RefreshEntity(targetEntity);
        }
    }

    public override void OnAIStateChange(EntityAI.State state)
    {
        base.OnAIStateChange(state);

        // Any non-idle state makes the boss hittable, and returning to idle does not restore
        // invincibility here.
        if (state != EntityAI.State.idle)
        {
            isInvincible = false;
            canbeAttacked = true;
        }
    }

    public override void OnNeutralTargetAttacking(Entity attacker)
    {
        // ignore idle bosses and bosses which are not in aggro state, anymore
        if (aiHandler.state == EntityAI.State.idle) return;

        base.OnNeutralTargetAttacking(attacker);
    }

    public override void OnDeath(Entity killer)
    {
        base.OnDeath(killer);

        SayLine("boss_death");
    }

    /// <summary>
    /// Searches toolUsageList in order and returns the first BossAbilityHandler whose ability
    /// matches, or null if none does.
    /// </summary>
    public BossAbilityHandler GetAbility(BossAbility ability)
    {
        foreach (var handler in toolUsageList)
        {
            BossAbilityHandler abilityHandler = handler as BossAbilityHandler;

            if (abilityHandler != null && abilityHandler.ability == ability) return abilityHandler;
        }

        return null;
    }

    /// <summary>
    /// Draws from the weighted list until a draw is accepted. A draw is rejected if CanBeUsed(this)
    /// fails, which includes cooldown, or if alwaysNewRandomAbility is set and the draw equals the
    /// previous pick. After 20 rejected draws the method returns null. Example: with a single
    /// ability and alwaysNewRandomAbility on, every call after the first returns null.
    /// previousRandomAbility changes only on success.
    /// </summary>
    public virtual BossAbilityHandler GetRandomAbility()
    {
        BossAbilityHandler ability = null;
        int retries = 20;
        while (true)
        {
            ability = randomAbilities.GetRandom();
            if (
                (alwaysNewRandomAbility && ability == previousRandomAbility) || 
                !ability.CanBeUsed(this)
            )
            {
                ability = null;
            }

            // Because of short-circuiting, retries is decremented only when the draw was rejected.
            if (
                ability != null || 
                --retries <= 0
            )
            {
                break;
            }
        }

        if (ability != null)
        {
            previousRandomAbility = ability;
        }

        return ability;
    }

    /// <summary>
    /// Scans the whole sequence once, starting at the cursor and wrapping, and returns the first
    /// handler whose parameterless CanBeUsed is true; the cursor then moves just past it. Example:
    /// with 3 entries and the cursor at 2, if entry 2 is unusable and entry 0 is usable, it returns
    /// entry 0 and the cursor becomes 1.
    /// </summary>
    public BossAbilityHandler GetNextAbilityInSequence()
    {
        int count = sequenceAbilities.Count;

        if (count == 0) return null;

        BossAbilityHandler ability = null;
        int index = currentAbilityInSequence;

        for (int i = 0; i < count; ++i)
        {
            ability = sequenceAbilities[index];

            if (ability.CanBeUsed()) break;

            ability = null;

            if (++index >= count) index = 0;
        }

        if (ability == null) return null;

        currentAbilityInSequence = index + 1;
        if (currentAbilityInSequence >= sequenceAbilities.Count) currentAbilityInSequence = 0;

        return ability;
    }

    public void SetNextAbility(BossAbilityHandler ability)
    {
        nextAbilityHandler = ability;
    }

    /// <summary>
    /// An unknown name only logs an error, and the current stage stays in place.
    /// </summary>
    public void SetStage(string stageName)
    {
        BossStage stage = null;

        foreach (var s in stages)
        {
            if (s.name == stageName)
            {
                stage = s;
                break;
            }
        }

        if (stage != null)
        {
            OnStageChange(stage);
        }
        else
        {
            Debug.LogError(this + ": Boss fight stage name '" + stageName + "' does not exist!");
        }
    }

    /// <summary>
    /// There is no lookup here, so an out-of-range ID throws IndexOutOfRangeException.
    /// </summary>
    public void SetStage(int stageID)
    {
        OnStageChange(stages[stageID]);
    }

    /// <summary>
    /// The AI profile is switched only when EntityAIProfileManager knows the stage's profile;
    /// otherwise the old profile stays. Every BossAbilityHandler in toolUsageList is notified, not
    /// just those in the sequence or random lists.
    /// </summary>
    protected virtual void OnStageChange(BossStage stage)
    {
        currentStage = stage;

        if (EntityAIProfileManager.instance.ProfileExists(stage.aiProfile))
        {
            EntityAIProfile profile = EntityAIProfileManager.instance.GetProfile(stage.aiProfile);
            aiHandler.SetProfile(profile);
        }

        foreach (var handler in toolUsageList)
        {
            BossAbilityHandler abilityHandler = handler as BossAbilityHandler;

            if (abilityHandler != null)
            {
                abilityHandler.OnBossStageChange(this, stage);
            }
        }
    }

    void SetDroppedGem()
    {
        if (NetworkManager.instance.isClient) return;
        if (bossType == BossType.invalid) return;

        BossDataContainer data = BossData.instance.Get(bossType);
        if (data == null) return;

        // The gem is added only if its type is valid and the player has neither collected nor
        // placed that gem yet.
        if (data.droppedGemType != AbyssGemMiscItem.Type.invalid && !GameManager.instance.gems.HasCollectedGem(data.droppedGemType) && !GameManager.instance.gems.HasPlacedGem(data.droppedGemType))
        {
            InventoryAbyssGemMiscItem gem = null;

            switch (data.droppedGemType)
            {
                case AbyssGemMiscItem.Type.green:
                    gem = InventoryManager.instance.CreateRandomFromModel("Essence of Electromagnetism", 1) as InventoryAbyssGemMiscItem;
                    break;

                case AbyssGemMiscItem.Type.blue:
                    gem = InventoryManager.instance.CreateRandomFromModel("Essence of Logic", 1) as InventoryAbyssGemMiscItem;
                    break;

                case AbyssGemMiscItem.Type.pink:
                    gem = InventoryManager.instance.CreateRandomFromModel("Essence of Mutation", 1) as InventoryAbyssGemMiscItem;
                    break;

                case AbyssGemMiscItem.Type.yellow:
                    gem = InventoryManager.instance.CreateRandomFromModel("Essence of Gravity", 1) as InventoryAbyssGemMiscItem;
                    break;

                case AbyssGemMiscItem.Type.red:
                    gem = InventoryManager.instance.CreateRandomFromModel("Essence of Morphallaxis", 1) as InventoryAbyssGemMiscItem;
                    break;
            }

            // A type outside the switch, or a failed creation or cast, leaves gem null and adds
            // nothing.
            if (gem != null)
            {
                AddAdditionalLootItem(gem);
            }
        }
    }
}
