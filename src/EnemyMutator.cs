/*
 * An enemy that advances through ordered mutation stages, each gated by a condition checked every
 * frame on non-client peers. When the current stage's condition holds, the host broadcasts the
 * stage index and the mutation runs locally. A mutation restores full health and raises OnMutate
 * with the new stage number.
 */
using System.Collections.Generic;
using System;

public class EnemyMutator : Enemy
{
    public event Action<EnemyMutator, int> OnMutate;

    /// <summary>
    /// If no conditions were added, this is true at once and nothing ever mutates.
    /// </summary>
    bool fullyMutated => currentStage >= mutationStageConditions.Count;
    public bool mutationsInitialized => mutationsHaveBeenInitialized;

    List<Func<EnemyMutator, bool>> mutationStageConditions;
    int currentStage;
    bool mutationsHaveBeenInitialized;

    protected override void Awake()
    {
        base.Awake();
        mutationStageConditions = new List<Func<EnemyMutator, bool>>();
    }

    protected override void Update()
    {
        base.Update();

        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        if(!mutationsHaveBeenInitialized)
        {
            return;
        }

        if(fullyMutated)
        {
            return;
        }

        // Only the current stage's condition is tested; a later stage's condition is never
        // evaluated while an earlier stage is pending.
        if (mutationStageConditions[currentStage](this))
        {
            if(MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            {
                HostSend.EntitySync.Mutate(this, (byte)currentStage);
            }

            Mutate(currentStage);
        }
    }

    public void Mutate(int mutationStage)
    {
        if(entityAnimator != null)
            entityAnimator.TriggerSpecialAction(1);
        // The stage is set from the argument, not incremented, so Mutate(1) moves to stage 2
        // whatever the previous value was.
        currentStage = mutationStage + 1;
        OnMutate?.Invoke(this, currentStage);

        actualStatics.health = actualStatics.TotalMaxHealth(false);
    }

    public void AddMutationStage(Func<EnemyMutator, bool> condition)
    {
        if(condition != null)
        {
            mutationStageConditions.Add(condition);
        }
        // This flag is set even when the condition is null, which still enables the checks in
        // Update.
        mutationsHaveBeenInitialized = true;
    }
}
