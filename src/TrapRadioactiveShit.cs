/*
 * Radioactive traps apply a radiation damage effect, one at a time per entity; damage grows with
 * level and quality.
 */
using UnityEngine;

public class TrapRadioactiveShit : Trap
{
    protected override void Start()
    {
        base.Start();

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.radiationLoop, gameObject);
    }

    protected override bool TriggerCondition(GameEntity entity)
	{
        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.radioactiveShit) && base.TriggerCondition(entity));
	}
	
	public override void Trigger(GameEntity entity, bool isSynced = false)
	{
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        entity.actualStatics.AddNewStatusEffect(new SE_RadioactiveShit(entity, ownerEntity ?? entity, GetDamage(trapLevel, trapQuality), this));
    }

    public static float GetDamage(int level, ItemQuality quality)
    {
        // Example: level 4 with (int)quality 2 gives 4 × 7 = 28.
        return level * (5 + (int)quality);
    }
}
