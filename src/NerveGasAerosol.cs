/*
 * Releases a cone of nerve gas in front of the user. Every living, hostile, non-mechanical entity
 * inside the cone gets a damage-over-time effect. SetParent creates the sector area at the parent.
 * Use moves the sector to the parent, turns it to the parent's facing and the weapon's
 * orientation, and collects the entities inside it. On the host it then applies SE_NerveGas to
 * each one. Clients only play the release effect and sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NerveGasAerosol : ToolUsageHandler
{
	private float tickAmount;

	private AreaDamageEffect.DamageArea gasArea;

	private List<Entity> affectedEntities;

	public NerveGasAerosol(InventoryToolItem tool, GameEntity parent) :
		base(parent)
	{
		usageType = ToolUsage.nerve_gas_aerosol;
		hasTarget = true;
		range = 1.0f;
		cooldownTime = 15f;
		executionTime = 0.5f;
		useInCombatOnly = true;
		parentTool = tool;
        affectedEntities = new List<Entity>();
		GetGasStats();
		skillBarIconSprite = "Nervegas Aerosol";
	}

	public override void SetParent(GameEntity parent)
	{
		base.SetParent(parent);
		if (parent != null)
		{
			// gasArea exists only after SetParent has run with a non-null parent, and Use relies
			// on it.
			gasArea = new AreaDamageEffect.SectorArea(parent.transform.position, 1.1f, 35f);
		}
	}

	public override bool CanBeUsedOn(GameEntity user, GameEntity target)
	{
		// The target must already be aggroed or within aggro range.
		if (!(user.threat.IsStillAggroing(target) || user.IsWithinAggroRange(target)))
			return false;
		return !target.dead && !target.incapacitated && !user.IsFriendly(target) && !target.IsType(GameEntityType.mechanical);
	}

	protected void GetGasStats()
	{
		// Level 0 gives log 0, so the value is 25. Level 199 gives a log of 1: at quality 0 that
		// is 16 × 200 / 4 + 25 = 825.
		tickAmount = 16 * Mathf.Log(parentTool.itemLevel + 1, 200) * ((parentTool.itemLevel + 1) + ((parentTool.itemLevel + 1) * (int)parentTool.quality)) / 4 + 25;
    }

	public override string GetStatString()
	{
		return Language.GetTranslationByOriginal("DAMAGE / S:");
	}

	public override string GetStatValueString()
	{
		if (parentTool.unidentified)
			return "???";
		return tickAmount.ToString("N0");
	}

	public override void Use(GameEntity caster, GameEntity target)
	{
		base.Use(caster, target);
		StopUsing(caster, true);
		gasArea.SetOrigin(parent.transform.position, parent.transform);

		// Have to rotate with the parent transform or weapon
		Transform rotator = parent.weapon.actualStats.baseStats.isTwoHanded ? 
			parent.weapon.parentEntity.leftArm.transform : parent.weapon.instance.transform.parent.parent;

		gasArea.RotateArea(parent.transform.rotation, rotator);
		// The list is reused across uses, so it is cleared before each collection.
		affectedEntities.Clear();

        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // Entities are collected first and effects applied afterwards in a separate pass.
            parent.currentRoom.ForEachEntity(delegate (Entity e)
            {
                if (gasArea.IsEntityInsideArea(e) &&
                    !e.IsFriendly(parent.weapon.parentEntity) &&
                    !e.dead &&
                    !((GameEntity)e).IsType(GameEntityType.mechanical))
                {
                    affectedEntities.Add(e);
                }
            });

            foreach (var e in affectedEntities)
                ((GameEntity)e).actualStatics.AddNewStatusEffect(new SE_NerveGas((GameEntity)e, caster, tickAmount, 10f), false);
        }

		// Spawn gas release visual
		Vector3 effectPos = new Vector3(parent.transform.position.x, parent.transform.position.y + parent.entityHeight / 2, parent.transform.position.z);
		GameObject effect = (GameObject)UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.nerveGasRelease,
            effectPos, Quaternion.identity);
		// Faces the visual opposite to the parent's yaw.
		effect.transform.localRotation = Quaternion.Euler(0, 180 - parent.transform.eulerAngles.y, 0);

		AudioHandler.instance.PlaySoundFromGO(caster.gameObject, CombatSound.nerve_gas_aerosol);
	}
}
