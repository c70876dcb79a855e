/*
 * Dome shield traps give the aura shield effect to entities friendly to the owner and scale their
 * particle effect to the trigger range.
 */
using UnityEngine;

public class TrapDomeShield : Trap
{    
	private AuraShield parentTool;

    public AuraShield shield { get { return parentTool; } }

	protected override void Start()
	{		
		base.Start();

        // Needs the particle object built by base Start and at least one child particle system
        // besides the root.
        ScaleEffect();

        AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.domeshieldEngage);
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.domeshieldLoop, gameObject);

        if (particleEffectObject != null)
        {
            particleEffectObject.transform.parent = transform;
        }
    }

    protected override bool TriggerCondition(GameEntity entity)
	{
        // Requires an owner; entities carrying disruptor shards or already shielded are skipped.
        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.disruptorShards) &&
            !entity.actualStatics.HasDebuffOfType(StatusEffectType.auraShield) &&
         ownerEntity.IsFriendly(entity));
	}
	
	public override void Trigger(GameEntity entity, bool isSynced = false)
	{
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        // Without SetParentTool having been called, triggering does nothing.
        if (parentTool != null)
		{
			entity.actualStatics.AddNewStatusEffect(new SE_AuraShieldEffect(entity, ownerEntity, this));
        }
    }

	public void SetParentTool(AuraShield tool)
	{
		parentTool = tool;
	}

    void ScaleEffect()
    {
        // Example: triggerRange 0.2 gives a 0.5 scale and multiplies the root start size by 0.3.
        particleEffectObject.transform.localScale = new Vector3(2.5f * triggerRange, 2.5f * triggerRange, 1);
        particleEffectObject.particleSystem.startSize *= 1.5f * triggerRange;
        ParticleSystem quadsParticles = null;
        foreach (ParticleSystem childParticles in particleEffectObject.GetComponentsInChildren<ParticleSystem>())
        {
            if (childParticles != particleEffectObject.particleSystem)
            {
                quadsParticles = childParticles;
                break;
            }
        }
        quadsParticles.emissionRate *= triggerRange;
        quadsParticles.maxParticles = (int)(quadsParticles.maxParticles * triggerRange);
        quadsParticles.startSize *= 1.5f * triggerRange;
    }
}
