/*
 * Mines explode once on the first qualifying entity and can be hacked by players. Hacking runs
 * OnHackStart, then one of OnHack, OnHackFailed or OnHackCancelled; each shows or clears the
 * effect and the beam, and the host reports the stage to clients. A successful hack disarms the
 * mine through the base fade.
 */
using UnityEngine;


public class TrapMine : Trap, IHoverable, IHackable
{
    public ExplosionType explosionType;

    private GameObject hackingEffectObject;
    private GameObject hackingBeamObject;

    public override void Trigger(GameEntity entity, bool isSynced = false)
    {
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        // Stops a second explosion from another entity in the same sweep or during a disarm fade.
        if (isTriggered == true)
        {
            return;
        }
        bool isWaypointOwner = false;
        if (ownerEntity == null)
        {
            // An ownerless mine credits the explosion to the victim and flags it as a
            // waypoint-owner explosion.
            ownerEntity = entity;
            isWaypointOwner = true;
        }
		
		MonoSingleton<ExplosionHandler>.instance.CreateExplosion(ownerEntity, myTransform.position, ExplosionDamageSpot.feet, explosionType, GetDamage(trapLevel, trapQuality), 0.5f, DamageType.physical, 2f, 0.075f, isWaypointOwner, false);
        // DestroySelf runs before isTriggered is set, so listeners still see the flag false.
        DestroySelf();

        isTriggered = true;
    }

    public static float GetDamage(int mineLevel, ItemQuality mineQuality)
    {
        // Example: level 1 gives (105 × 1 / 1 / 30 + 90) × 1.8 = 168.3; level 10 gives (105 × 50 /
        // 30 + 900) × 1.8 = 1935.
        return ((((105f * (mineLevel * mineLevel / ((Mathf.Log10(mineLevel)) + 1))) / 30f) + (90 * mineLevel)) * 1.8f);
    }

    #region IHackable Implementation

    public Vector3 hackablePosition
    {
        get
        {
            return transform.position;
        }
    }

    public Room hackableRoom
    {
        get
        {
            return room;
        }
    }

    public HackableType hackableType
    {
        get
        {
            return HackableType.trap;
        }
    }

    public HoveredObjectType hoverObjectType
    {
        get
        {
            return HoveredObjectType.trap;
        }
    }

    public Collider hoverCollider
    {
        get
        {
            return GetComponent<BoxCollider>();
        }
    }

    public int hoverPriority
    {
        get
        {
            return 0;
        }
    }

    public T GetHackedObject<T>() where T : MonoBehaviour
    {
        if (typeof(T) == typeof(Trap))
        {
            // Only a request for Trap returns this mine; any other type gets null.
            return this as T;
        }
        return null;
    }

    public bool IsHackable()
    {
        // Can't hack on triggered or non-enemy mines
        return !isTriggered && IsDangerousToPlayer();
    }

    public float GetHackSuccessChance(GameEntity entity)
    {
        return 0.50f;
    }

    public float GetHackTime(GameEntity entity)
    {
        return 5f;
    }

    public void OnHackStart(GameEntity entity)
    {
        entity.SayLine("mine_hacking_attempt");

        // clear hacking effect if there's already one
        if (hackingEffectObject != null)
        {
            DisableHackingEffect();
        }

        Vector3 thisPos = hackablePosition;
        hackingEffectObject = (GameObject)Instantiate(EffectContainer.instance.hackingPrefab);
        hackingEffectObject.transform.position = thisPos;

        Vector3 hackingBeamPos = thisPos;
        hackingBeamPos.z = -1f;
        hackingBeamObject = (GameObject)Instantiate(EffectContainer.instance.hackingBeamPrefab, hackingBeamPos, Quaternion.identity);
        BeamAnimator beamAnimator = hackingBeamObject.GetComponent<BeamAnimator>();
        beamAnimator.SetupBeam(entity);

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.ability_hacking, gameObject);

        // host: send hacking process start info
        if (NetworkManager.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.started);
        }
    }

    public void OnHack(GameEntity entity)
    {
        // Disarm is not marked as synced, so on a client it returns early.
        Disarm();

        if (entity != null)
        {
            entity.SayLine("mine_hacking_attempt_succeeded");
        }

        DisableHackingEffect();        

        // host: send hacking process end info
        if (NetworkManager.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.succeeded);
        }
    }

    public void OnHackFailed(GameEntity entity)
    {
        entity.SayLine("mine_hacking_attempt_failed");

        DisableHackingEffect();

        // host: send hacking process end info
        if (NetworkManager.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.failed);
        }
    }

    public void OnHackCancelled(GameEntity entity)
    {
        DisableHackingEffect();

        // host: send hacking process end info
        if (NetworkManager.instance.isHost)
        {
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.cancelled);
        }
    }

    /// <summary>
    /// Particles stop emitting and the beam fades over a quarter second; both objects go after one
    /// second, and the fields are cleared so repeat calls do nothing.
    /// </summary>
    void DisableHackingEffect()
    {
        if (hackingEffectObject != null)
        {
            ParticleSystem[] systems = hackingEffectObject.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem s in systems)
            {
                s.emissionRate = 0;
            }

            Destroy(hackingEffectObject, 1f);
            hackingEffectObject = null;
        }
        if (hackingBeamObject != null)
        {
            BeamAnimator beamAnimator = hackingBeamObject.GetComponent<BeamAnimator>();
            beamAnimator.FadeOut(0.25f);
            Destroy(hackingBeamObject, 1f);
            hackingBeamObject = null;
        }
    }
    #endregion



    void OnMouseEnter()
    {
    }

    void OnMouseExit()
    {
    }
}
