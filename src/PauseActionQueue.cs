/*
 * Holds back ability uses requested while the game is paused. The constructor subscribes to
 * GameManager's OnPause event. AddAbilityAction uses the ability at once when the game is not
 * paused; otherwise it queues a PauseAction and starts the cooldown immediately. When the game
 * unpauses, OnPause runs every queued action in order and empties the list.
 */
using System.Collections.Generic;

public class PauseActionQueue
{
    private GameEntity parent;
    private List<PauseAction> actionList;

    public PauseActionQueue(GameEntity parentEntity)
    {
        parent = parentEntity;
        actionList = new List<PauseAction>();
        MonoSingletonMultiScene<GameManager>.instance.OnPause += OnPause;
    }

    public void AddAbilityAction(CharacterAbilityHandler ability, GameEntity target)
    {
        if (!MonoSingletonMultiScene<GameManager>.instance.paused)
        {
            if (ability.targetNeeded)
            {
                ability.Use(ability.parent, target);
            }
            else
            {
                ability.Use(ability.parent);
            }
        }
        //Currently only supporting abilities with targets
        else
        {
            // The queued user is ability.parent, not the entity this queue belongs to.
            actionList.Add(new PauseAction(ability, ability.parent, target));
            // Starting the cooldown now stops the same ability from being queued again during the
            // pause.
            ability.ActivateCooldown();
        }
    }

    private void OnPause(bool paused)
    {
        if (!paused)
        {
            if (actionList.Count > 0)
            {
                foreach (PauseAction action in actionList)
                {
                    action.Execute();
                }

                // The list is cleared only after the loop, because a List cannot be changed while
                // foreach is enumerating it.
                actionList.Clear();
            }
        }
    }

    internal class PauseAction
    {
        private IPauseableAction action;
        private GameEntity userEntity;
        private GameEntity targetEntity;
        private bool hasTarget;

        internal PauseAction(IPauseableAction actionToRun, GameEntity user, GameEntity target)
        {
            this.action = actionToRun;
            this.userEntity = user;
            this.targetEntity = target;
            // This constructor always sets hasTarget to true, so Execute always calls the action
            // with the stored user and target.
            this.hasTarget = true;
        }

        internal void Execute()
        {
            if (hasTarget)
            {
                action.Execute(userEntity, targetEntity);
            }
        }
    }
}
