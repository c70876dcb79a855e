/*
 * A friendly, invincible ship NPC that stays where it was placed. Awake holds the animator off for
 * a random delay of up to 1.5 s, so instances spawned together start animating at different times.
 * Start switches off threat detection, tags the ship-dude type, records the initial position and
 * can disable the floor collider once collisionEntity has created it. LateUpdate snaps a live
 * static NPC back to that position and re-enables the floor collider once the NPC is grounded or
 * dead. SetSprite swaps the main sprite, either from npcSprites by ShipNPC value or directly.
 */
using UnityEngine;
using System.Collections;

public class NPC_ShipDude : NPC
{
    public bool disableFloorCollider = true;
    public string aiProfileName;
    public Vector2 positionInRoom; //used by Room

    public Sprite[] npcSprites;

    protected Vector3 initialPosition;
    protected bool initialPositionSet;

    protected override void Awake()
    {
        base.Awake();

        if (entityAnimator != null && entityAnimator.entityAnimator != null)
        {
            StartCoroutine(StartAnimatorDelayed());
        }
    }

    protected override void Start()
    {
        base.Start();

        isNPCFriendly = true;
        isInvincible = true;
        // The condition rejects every entity, so nothing qualifies as a threat for this NPC.
        threatHandler.SetCondition(e => false);
        if (barHandler != null)
        {
            BarManager.instance.ToggleBarHandler(this, true);
        }

        gameEntityType |= GameEntityType.shipDude;

        collisionEntity.ForceKinematicEntityOnFloor();

        //only set initial position if it wasn't set already
        if (!initialPositionSet)
            SetInitialPosition(transform.position);

        if (disableFloorCollider)
            StartCoroutine(DisableFloorColliderComponentSometimeInTheFutureYO());
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (!dead && isStatic)
        {
            // This runs after base.LateUpdate, so any movement from this frame is undone while the
            // NPC is alive and static.
            transform.position = initialPosition;
        }

        //evaluate this at the end of game entity update (and if we're dead)
        //so that we don't get lerped through the ground
        if (dead || !isInAir)
        {
            if (collisionEntity.floorColliderComponent != null && !collisionEntity.floorColliderComponent.enabled)
                collisionEntity.floorColliderComponent.enabled = true;
        }
    }

    private IEnumerator StartAnimatorDelayed()
    {
        entityAnimator.entityAnimator.enabled = false;
        // The float overload of Random.Range gives a delay from 0 to 1.5 seconds.
        yield return new WaitForSeconds(Random.Range(0, 1.5f));
        entityAnimator.entityAnimator.enabled = true;
    }

    private IEnumerator DisableFloorColliderComponentSometimeInTheFutureYO()
    {
        while (collisionEntity.floorColliderComponent == null)
        {
            //We should be here for one frame at the most
            //because collisionEntity also waits a frame to initialize
            yield return null;
        }

        collisionEntity.floorColliderComponent.enabled = false;
    }

    public void SetSprite(ShipNPC npc)
    {
        SpriteRenderer npcRenderer = tintEntity.mainRenderer as SpriteRenderer;
        if (npcRenderer != null)
        {
            // The sprite index is the enum value minus 9, so ShipNPC value 9 maps to
            // npcSprites[0]. Values below 9 give a negative index.
            npcRenderer.sprite = npcSprites[(int)npc - 9];
        }
    }

    public void SetSprite(Sprite sprite)
    {
        SpriteRenderer npcRenderer = tintEntity.mainRenderer as SpriteRenderer;
        if (npcRenderer != null)
        {
            npcRenderer.sprite = sprite;
        }
    }

    public void SetInitialPosition(Vector3 position)
    {
        initialPosition = position;
        initialPositionSet = true;
    }
}
