/*
 * Microwave shield traps hurt entities not friendly to the owner with the parent tool's tick
 * damage, one effect at a time per entity.
 */
using UnityEngine;

public class TrapMicrowaveShield : Trap
{
    private MicrowaveShield parentTool;

    public MicrowaveShield shield { get { return parentTool; } }

    protected override void Start()
    {
        base.Start();

        AudioHandler.instance.PlaySoundFromGO(gameObject, CombatSound.microwavefieldEngage);
        AudioHandler.instance.AttachSoundToGameObject(CombatSound.microwavefieldLoop, gameObject);

        if (particleEffectObject != null)
        {
            // Parenting ties the particle effect to the trap's position and lifetime.
            particleEffectObject.transform.parent = transform;
        }
    }

    protected override bool TriggerCondition(GameEntity entity)
    {
        // Requires an owner.
        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.microwaveShield) && !ownerEntity.IsFriendly(entity));
    }

    public override void Trigger(GameEntity entity, bool isSynced = false)
    {
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        // Without SetParentTool nothing is applied.
        if (parentTool != null && !NetworkManager.instance.isClient)
        {
            entity.actualStatics.AddNewStatusEffect(new SE_MicrowaveShieldEffect(entity, ownerEntity, triggerRange, parentTool.tickDamage));
        }
    }

    public void SetParentTool(MicrowaveShield tool)
    {
        parentTool = tool;
    }
}
