/*
 * Base class for non-player characters: Awake adds the npc type flag, and InteractWith forwards an
 * interaction to the static OnInteractWithNPC callback.
 */
using UnityEngine;

public class NPC : GameEntity
{
    public static OnInteractWithNPCcb OnInteractWithNPC;
    public static System.Action<GameEntity> OnNPCClicked;

    public GameObject mouth; //this stays for now so that inherited prefabs don't break

    protected override void Awake()
    {
        base.Awake();

        gameEntityType |= GameEntityType.npc;
    }

    public override void OnDeath(Entity killer)
    {
        base.OnDeath(killer);
    }

    public static void InteractWith(GameEntity npc)
    {
        // Nothing happens when no callback is subscribed.
        if (OnInteractWithNPC != null)
            OnInteractWithNPC(npc);
    }

    public delegate void OnInteractWithNPCcb(GameEntity npc);
}
