/*
 * Slow fields slow qualifying entities; with the owner's engineer_XI tech, the first entity hit
 * gets the effect's special flag, while later ones get the normal effect until
 * UnregisterInhibition resets the count.
 */
using UnityEngine;

public class TrapSlowField : Trap
{
    protected int enemiesInhibited;

    public void UnregisterInhibition()
    {
        enemiesInhibited = 0;
    }

    protected override void Start()
    {
        base.Start();

        AudioHandler.instance.AttachSoundToGameObject(CombatSound.slowFieldLoop, gameObject);
    }

    protected override bool TriggerCondition(GameEntity entity)
	{
        return (!entity.actualStatics.HasDebuffOfType(StatusEffectType.slowField) && base.TriggerCondition(entity));
	}
	
	public override void Trigger(GameEntity entity, bool isSynced = false)
	{
        if (NetworkManager.instance.isClient && !isSynced)
        {
            return;
        }

        // Example: an aura multiplier of 0.2 gives 0.8, and with the fixed 0.5 speed multiplier
        // the effect gets 0.4.
        float aurabonus = Mathf.Clamp(1f - ownerEntity.actualStatics.TotalAuraEffectMultiplier(), 0, 1);

        if (!owner.techs.engineer_XI.achieved)
        {
            entity.actualStatics.AddNewStatusEffect(new SE_SlowField(entity, ownerEntity ?? entity, GetSpeedMultiplier(trapLevel, trapQuality) * aurabonus, this, false));
        }
        else if (enemiesInhibited < 1)
        {
            // The flagged effect is applied only if diminishing returns leave a positive factor,
            // yet the slot is used up either way.
            if (entity.actualStatics.GetDiminishedFactor(StatusEffectType.slowField) > 0)
            {
                entity.actualStatics.AddNewStatusEffect(new SE_SlowField(entity, ownerEntity ?? entity, GetSpeedMultiplier(trapLevel, trapQuality) * aurabonus, this, true));
            }
            enemiesInhibited = 1;
        }
        else
        {
            entity.actualStatics.AddNewStatusEffect(new SE_SlowField(entity, ownerEntity ?? entity, GetSpeedMultiplier(trapLevel, trapQuality) * aurabonus, this, false));
        }
    }

    public static float GetSpeedMultiplier(int level, ItemQuality quality)
    {
        return 0.5f;
    }
}
