/*
 * A two-step boss ability that spawns raging turbulences at the boss and later ends its own
 * animation state. Each Use toggles the tool mode. From spawn mode it switches to fade mode and,
 * on the server side, starts a coroutine that creates turbulence pairs and gives the boss an AI
 * task holding this handler. From fade mode it switches back and clears special state 1.
 * turbulenceList tracks live turbulences, shrinks as each one finishes, and is emptied by
 * destroying them when the boss dies.
 */
using System.Collections;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class BossAbility_RagingTurbulences : BossAbilityHandler
{
    public const int AbilityModeSpawn = 0;
    public const int AbilityModeFade = 1;

    /// <summary>
    /// This list is created in SetParent, and hasActiveTurbulences reads it, so it is only valid
    /// once SetParent has run.
    /// </summary>
    List<RagingTurbulence> turbulenceList;
    /// <summary>
    /// Number of turbulence pairs spawned per startup; OnBossStageChange raises it and nothing in
    /// this class lowers it.
    /// </summary>
    int maxTurbulenceWaves = 1;

    public BossAbility_RagingTurbulences(GameEntity parent) : base(parent)
    {
        bossAbility = BossAbility.ragingTurbulences;
        hasTarget = false;
        castBarVisible = false;
        isInterrutable = false;
        cooldownTime = 10.0f;
        executionTime = 0.5f;
        stationaryTime = 3.0f;
        actionDescription = "Spawning turbulences";

        // Clean up turbulences on death.
        parent.OnEntityDeath += OnBossDeath;
        aiTaskID = 700;
    }

    public override bool CanBeUsed(Boss user)
    { 
        return !IsInCooldown();
    }

    public bool hasActiveTurbulences => turbulenceList.Count != 0;

    public override void StartUsing(GameEntity user)
    {
        base.StartUsing(user);

        if (user.entityAnimator != null) {
            user.entityAnimator.SetSpecialState(1, true);
        }

    }

    public override void Use(GameEntity user)
    {
        base.Use(user);
        StopUsing(user, true);

        bool startup = false;
        // Only the spawn-mode branch sets startup, so the Use in fade mode spawns nothing.
        if (toolMode == AbilityModeSpawn) {
            SetMode(AbilityModeFade);
            startup = true;
        }
        else if (toolMode == AbilityModeFade) {
            SetMode(AbilityModeSpawn); 
            
            if (user.entityAnimator != null) {
                user.entityAnimator.SetSpecialState(1, false);
            }
        }

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient || !startup) { return; }

        // Damage scales with boss level: at level 10 each tick deals 75, and it is passed with 4
        // ticks per second.
        float damage = 7.5f * user.stats.level;
        float tickrate = 4;

        Vector3 pos = user.transform.position;
        // The spawn point sits 0.05 above the floor height the room reports for the boss's
        // position.
        pos.y = user.currentRoom.FloorHeight(pos.x, pos.y) + 0.05f;

        user.StartCoroutine(SpawnTurbulenceWaves(user, pos, damage, tickrate));

        // The boss's AI receives a BossAITask_ControlTurbulences that holds this handler, queued
        // with priority 100.
        user.ai.AddTask(new BossAITask_ControlTurbulences(user.ai, this), 100, true);
    }

    IEnumerator SpawnTurbulenceWaves(GameEntity user, Vector3 pos, float tickDamage, float ticksPerSecond)
    {
        // Each wave creates two turbulences at the same point that differ only in the boolean
        // passed to SetupTurbulence, then waits 2.5 seconds. With 3 waves the coroutine waits 7.5
        // seconds in total, including after the last wave.
        for (int i=0; i < maxTurbulenceWaves; ++i)
        {
            RagingTurbulence turbulence = DynamicObject.Create(pos, "raging_turbulence", user) as RagingTurbulence;
            turbulence.SetupTurbulence(4.0f, true, ticksPerSecond, tickDamage, DamageType.radiation);
            turbulenceList.Add(turbulence);
            // OnFinish removes the turbulence from turbulenceList, so hasActiveTurbulences turns
            // false once every tracked turbulence has finished.
            turbulence.OnFinish += OnTurbulenceFade;

            turbulence = DynamicObject.Create(pos, "raging_turbulence", user) as RagingTurbulence;
            turbulence.SetupTurbulence(4.0f, false, ticksPerSecond, tickDamage, DamageType.radiation);
            turbulenceList.Add(turbulence);
            turbulence.OnFinish += OnTurbulenceFade;

            yield return new WaitForSeconds(2.5f);
        }
    }

    private void OnTurbulenceFade(RagingTurbulence turbulence) 
    {
        if (turbulenceList.Contains(turbulence))
        {
            turbulenceList.Remove(turbulence);
        }
    }

    public override void SetParent(GameEntity parent)
    {
        base.SetParent(parent);

        turbulenceList = new List<RagingTurbulence>();
        toolModeList = new List<byte>();
        toolModeList.Add(AbilityModeSpawn);
        toolModeList.Add(AbilityModeFade);
    }

    public override void OnBossStageChange(Boss boss, BossStage stage)
    {
        // Any other stage name keeps the current wave count.
        switch (stage.name) {
            // Spawn two sets
            case "entropy_stage2": maxTurbulenceWaves = 2; break;

            // Spawn three sets
            case "entropy_stage4": maxTurbulenceWaves = 3; break;
        }
    }

    private void OnBossDeath(Entity boss, Entity killer)
    {
        // The loop runs over a copy because destroying a turbulence may raise OnFinish. If it
        // does, OnTurbulenceFade removes that turbulence from turbulenceList, and changing a list
        // inside a foreach over it would throw.
        var clone = turbulenceList.Clone();
        foreach (RagingTurbulence turbulence in clone)
        {
            turbulence.DestroySelf();
        }
    }

}
