/*
 * Puddle traps spawn a separate puddle object scaled by puddleScale, widen their trigger range by
 * the same factor, and let the puddle play a death animation before both objects are removed.
 */
using UnityEngine;

public abstract class TrapPuddle : Trap
{
	public GameObject puddlePrefab;
	public float puddleScale = 1;
	
	private GameObject puddleInstance;
	private Animator puddleAnimator;
	
	protected override void Start()
	{
		base.Start();
		
		// Created after base Start, so the room and timer are already set up.
		puddleInstance = (GameObject)Instantiate(puddlePrefab, transform.position, Quaternion.identity);
		puddleAnimator = puddleInstance.GetComponent<Animator>();
		// Example: range 0.2 with puddleScale 1.5 becomes 0.3.
		triggerRange *= puddleScale;
		puddleInstance.transform.localScale = new Vector3(puddleScale, puddleScale, 1);
	}

    public override void DestroySelf(bool isSynced = false)
    {
        bool shipBuilder = GameManager.instance.shipBuilder;
        // Prevent clients from destroying Save! traps
        if (NetworkManager.instance.isClient && !isSynced && !shipBuilder)
        {
            return;
        }

        // Trigger death animation
        if (puddleAnimator != null)
        {
            puddleAnimator.SetTrigger("death");
        }

        // Emission is switched off so existing particles fade during the one-second delay.
        ParticleSystem[] systems = puddleInstance.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem s in systems)
        {
            s.emissionRate = 0;
            s.enableEmission = false;
        }

        TriggerDestroyCallbacks();
        DestroyObject();
        
        if (elevatorPlatform != null)
        {
            elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
        }

        // Destroy after animation
        Destroy(gameObject, 1f);
        // The puddle is a separate object, not a child, so it is destroyed explicitly.
        Destroy(puddleInstance, 1f);
    }
}
