/*
 * Mind-controls an entity on the caster's behalf. Activate sets the zombified state, adds an AI
 * task tied to the caster, adds a wander task for non-static entities, equips a zombie attack
 * weapon and shifts the channel mixer. Destroy clears the state, removes AI tasks, drops the
 * zombie weapon, clears former allies from the threat list and reverts the shift. While active,
 * stamina is scaled by 1.5, speed by 0.75 and movement speed by 0.7, and Process ends the effect
 * only when time runs out.
 */
using UnityEngine;

public class SE_Zombified : StatMultiplyEffect
{
    /// <summary>
    /// Duration is 15 seconds times the parent's diminished factor for zombification; for example,
    /// a factor of 0.5 gives 7.5 s.
    /// </summary>
    public SE_Zombified(GameEntity parent, GameEntity caster) : base(parent, caster,15f * parent.actualStatics.GetDiminishedFactor(StatusEffectType.zombification), new float[] { 1.5f, 0.75f, 0.7f },
        new StatusModifyEffect[] { parent.actualStatics.staminaMultiplier, parent.actualStatics.speedMultiplier, parent.actualStatics.movementSpeedMultiplier})
	{
		effectType = StatusEffectType.zombification;
		stackAmount = 1;
        effectGlobalStacking = false;
		statusEffectIconName= "SEIcon_Zombify";
		statusEffectGroup= new StatusEffectGroupContainer( false, false, false, false, true, false, true, false, true, false, false, false, false, false, false, true );
		statusEffectName= Language.GetTranslationByOriginal("Zombified");
		statusEffectDescription= Language.GetTranslationByOriginal("Target entity is mind controlled by the caster. Increases stamina, decreases speed.");
		AddStatusEffectGroupsToDescription();
		effectCastPrefab = EffectContainer.instance.zombificationStartPrefab;
		effectPrefab = EffectContainer.instance.zombificationLoopPrefab;
		indicatorPrefab = EffectContainer.instance.mcPrefab;
    }

	public override void Process()
	{
		if (toBeRemoved)
		{
			return;
		}
        base.Process();

        if (timeSinceStartup > duration)
		{
			toBeRemoved = true;
		}
	}

	public override void Activate()
	{
        base.Activate();

        //Change to zombified state
        parentEntity.SetState(GameEntity.State.zombified, true);

		//Taunt task for target acquisition
		parentEntity.ai.AddTask(new GameEntityAITask_Zombified(parentEntity.ai, casterEntity), 100, true);

		if (!parentEntity.isStatic)
		{
			//Always wander during status effect
			parentEntity.ai.AddTask(new EnemyAITask_Wander(parentEntity.ai), 0, true);
		}

        //Add zombie attack (or give already existing one)
        CreateZombieAttack();
    
        // This is cleared and the AI state refreshed only after the tasks and weapon are in place,
        // so the AI re-evaluates with them.
        parentEntity.stopAllTasks = false;
        parentEntity.ai.RefreshState();

        // Shifts the last vector by (-0.5, -0.5, 0.1, 0), and Destroy applies the exact opposite.
        parentEntity.ModifyChannelMixerSettings(new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0),
            new Vector4(0, 0, 0, 0), new Vector4(-0.5f, -0.5f, 0.1f, 0));
    }

	public override void Destroy()
	{
		base.Destroy();

        //Change back state
        parentEntity.SetState(GameEntity.State.zombified, false);

        //Remove all aggro inducing tasks
        parentEntity.ai.RemoveAllTasks(214);
        parentEntity.ai.RemoveAllTasks(301);

        //Remove zombie attack
        if (parentEntity.weapon.actualStats.baseStats.lootName == "Zombie Attack")
        {
            // Only the zombie weapon is destroyed; any other current weapon is left alone.
            parentEntity.DestroyCurrentWeapon();
        }

        // The first weapon in the list is equipped, whatever was held before the effect.
        if (parentEntity.weapons.Count>0)
        {
            parentEntity.SetCurrentWeapon(parentEntity.weapons[0]);
        }

        //Remove former allies from threat and reset target
        parentEntity.threat.RemoveAllEntitiesMatching(e => parentEntity.IsSupposedToBeFriendly(e));
        // Retargets to the threat component's threatening entity now that former allies are gone.
        parentEntity.SetTargetEntity(parentEntity.threat.threateningEntity, true);
        parentEntity.ai.RefreshState();

        // The reverse shift is guarded by hasBeenActivated, so it stays paired with the shift
        // applied in Activate.
        if (hasBeenActivated)
        {
            parentEntity.ModifyChannelMixerSettings(new Vector4(0, 0, 0, 0), new Vector4(0, 0, 0, 0),
                new Vector4(0, 0, 0, 0), new Vector4(0.5f, 0.5f, -0.1f, 0));
        }
	}

    private void CreateZombieAttack()
    {
        // Reuses a zombie attack already in the weapon list, so repeated zombifications add no
        // duplicates. Otherwise a new one is built from the loot template at the entity's level,
        // added and equipped.
        Weapon weaponToEquip = parentEntity.weapons.Find(w => w.actualStats.baseStats.lootName == "Zombie Attack");
        if (weaponToEquip != null)
        {
            parentEntity.SetCurrentWeapon(weaponToEquip);
            return;
        }

        InventoryWeaponItem zombieAttack = null;
        Loot loot = LootHandler.instance.GetItemTemplate("Zombie Attack");
        if (loot != null)
        {
            zombieAttack = new InventoryWeaponItem("Zombie Attack", (WeaponItem)loot, parentEntity.stats.level);
            zombieAttack.CalculateActualStats();
        }

        weaponToEquip = parentEntity.AddWeapon(zombieAttack);
        parentEntity.SetCurrentWeapon(weaponToEquip);
        return;
    }


    public static StatusEffect Deserialize(NetPacket p, GameEntity parent, GameEntity caster)
	{
		return new SE_Zombified(parent, caster);
	}
}
