/*
 * Base for one step of a random event. Each action carries a chance, a delay, an index and sync
 * flags, and subclasses supply Clone plus whatever runs in Generate, PostGenerate, Prepare,
 * Trigger and Cleanup. Templates become per-event copies through Clone, which uses CloneFrom to
 * copy the shared settings and bind the copy to its RandomEvent. That bound event is the state
 * ForEachTarget reads when resolving targets, so it must be set before any targeting runs.
 */
using System;
using UnityEngine;
using Extensions;
using System.Collections.Generic;

public abstract class EventAction
{
    protected RandomEvent randomEvent;
    protected bool ignoreWhenCompleted;
    protected bool manualTriggerSync;
    protected bool isCinematic;
    protected bool requiresAllPlayersToBePresent;

    /// <summary>
    /// Starts true in the constructor, so happened reports true until WillHappen rolls; a Generate
    /// override that never calls WillHappen leaves it true.
    /// </summary>
    private bool actionHappened;
    /// <summary>
    /// Stays 0 unless SetChance, CloneFrom or SetRandomEvent sets it; with 0 the roll in WillHappen
    /// never succeeds, because Random.Range returns at least 0.
    /// </summary>
    private float chance;
    private float triggerDelay;
    private int actionIndex;

    public abstract EventAction Clone(RandomEvent randomEvent);

    public EventAction()
    {
        ignoreWhenCompleted = false;
        actionHappened = true;
        isCinematic = false;
    }

    public bool ignore
    {
        get { return ignoreWhenCompleted; }
    }

    public void SetIgnoreWhenCompleted(bool ignore)
    {
        ignoreWhenCompleted = ignore;
    }

    public bool manualSync
    {
        get { return manualTriggerSync; }
    }

    public bool canBeTriggered
    {
        get
        {
            // True on a host or offline. On a client, only actions without manual sync pass, so a
            // client skips Trigger for manual-sync actions.
            return (!manualTriggerSync || !NetworkManager.instance.isClient);
        }
    }

    public void SetManualSync(bool syncManually)
    {
        manualTriggerSync = syncManually;
    }

    public bool cinematic
    {
        get { return isCinematic; }
    }

    public bool requiresAllPlayers
    {
        get { return requiresAllPlayersToBePresent; }
    }

    public bool happened
    {
        get { return actionHappened; }
    }

    public void SetChance(float chanceToHappen)
    {
        chance = chanceToHappen;
    }

    public float delay
    {
        get { return triggerDelay; }
    }

    public void SetDelay(float actionDelay)
    {
        triggerDelay = actionDelay;
    }

    public int index
    {
        get { return actionIndex; }
    }

    public void SetIndex(int id)
    {
        actionIndex = id;
    }

    protected bool WillHappen()
    {
        // Rolls in 0..1 and stores the outcome; with chance 0.25 the action happens when the roll
        // is below 0.25, about one time in four.
        actionHappened = UnityEngine.Random.Range(0.0f, 1.0f) < chance;
        return actionHappened;
    }

    /// <summary>
    /// The base only records the roll in happened; the early return has nothing after it.
    /// </summary>
    public virtual void Generate()
    {
        if (!WillHappen())
            return;
    }

    public virtual void PostGenerate()
    {
    }

    public virtual void Prepare()
    {
    }

    public virtual void Trigger()
    {
    }

    public virtual void Cleanup()
    {
    }

    public virtual bool RoomMeetsRequirements(Room room)
    {
        return true;
    }

    /// <summary>
    /// Copies chance, delay, index and ignoreWhenCompleted from the template and binds the copy to
    /// the given event. Manual sync, cinematic and all-players flags are not copied and keep what
    /// the subclass constructor set.
    /// </summary>
    protected void CloneFrom( EventAction template, RandomEvent roomEvent)
    {
        randomEvent         = roomEvent;
        chance              = template.chance;
        triggerDelay        = template.delay;
        actionIndex         = template.actionIndex;
        ignoreWhenCompleted = template.ignoreWhenCompleted;
    }

    public void SetRandomEvent(RandomEvent e)
    {
        // Resets chance to 1, so an action bound this way counts as certain when WillHappen rolls.
        chance = 1.0f;
        randomEvent = e;
    }

    /// <summary>
    /// Resolves targetID to entities and runs proc on each living one. The keywords below are
    /// checked first, then a single entity by event ID, then every entity in the ID group.
    /// condition filters only that group case, and a null or empty ID does nothing.
    /// </summary>
    protected void ForEachTarget(string targetID, Action<Entity> proc, Predicate<Entity> condition = null)
    {
        if (string.IsNullOrEmpty(targetID))
            return;

        if (targetID == "all")
        {
            randomEvent.entities.ForEach(e => ExecuteIfTargetValid(e, proc));
        }
        else if (targetID == "random")
        {
            ExecuteIfTargetValid(randomEvent.entities.GetRandom(), proc);
        }
        else if (targetID == "team")
        {
            MonoSingleton<LandingPartyHandler>.instance.crew.ForEach(e => ExecuteIfTargetValid(e, proc));
        }
        else if (targetID == "leader")
        {
            ExecuteIfTargetValid(MonoSingleton<LandingPartyHandler>.instance.leader, proc);
        }
        else if (targetID == "crewRanged")
        {
            // Picks only the first crew member who is alive and whose weapon is not melee; if none
            // exists, Find yields null and nothing runs.
            ExecuteIfTargetValid(MonoSingleton<LandingPartyHandler>.instance.crew.Find(e => (!e.dead && !e.weapon.actualStats.baseStats.isMelee)), proc);
        }
        else
        {
            // An exact event-ID match wins; group matching is only tried when no single entity has
            // this ID.
            var target = randomEvent.GetEntityByEventID(targetID);
            if (target != null)
            {
                ExecuteIfTargetValid(target, proc);
            }
            else
            {
                // Iterates over a copy, so proc may add or remove event entities without
                // disturbing this loop.
                var allEntities = new List<Entity>(randomEvent.entities);
                for (int i = 0; i < allEntities.Count; i++)
                {
                    var entity = allEntities[i];
                    if (entity.IsInEventIDGroup(targetID))
                    {
                        if (condition == null || condition(entity))
                            ExecuteIfTargetValid(entity, proc);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every route in ForEachTarget ends here, so null picks from empty lists or failed lookups,
    /// and dead entities, are skipped.
    /// </summary>
    private void ExecuteIfTargetValid(Entity entity, Action<Entity> proc)
    {
        if (entity != null && !entity.dead)
        {
            proc(entity);
        }
    }
}
