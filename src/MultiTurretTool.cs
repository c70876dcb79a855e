/*
 * Deploys a single combat turret whose type follows the selected tool mode, and reports its
 * fire-rate bonus and estimated damage per second for each mode. The constructor computes the
 * bonus and a per-mode DPS table from the tool's level and quality. SetParent decides which modes
 * the owner may pick, using the owner's engineer techs. Use runs only on the host: it retires the
 * previous turret, then spawns and places the new one. CreateTurret places it on the floor, syncs
 * it to clients and links it to the user's current threats. DestroyTurret is the single removal
 * path, used both for replacement and when a turret dies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiTurretTool : ToolUsageHandler
{
	public const byte ToolModeLaser = 0;

	public const byte ToolModeMinigun = 1;

	public const byte ToolModeFlameThrower = 2;
	/// <summary>
	/// Mode values index turretDpsValues, so NumToolModes must stay one above the highest mode.
	/// </summary>
	public const byte ToolModeAntiAir = 3;

	public const byte ToolModeMissile = 4;

	public const byte ToolModeAirBlast = 5;

	public const byte NumToolModes = 6;

	public MultiTurretTool(InventoryToolItem tool, GameEntity parent) :
		base(parent)
	{
		cooldownTime = 2f;
		executionTime = 1.5f;
		hasTarget = false;
		useAutomagically = false;
		range = 2;
		usageType = ToolUsage.multiturret;
		defaultCursorType = CursorType.hoverFriendly;
		hoverCursorType = CursorType.hoverFriendly;
		parentTool = tool;
		turretFireRateBonus = GetStatValue();
		CalculateTurretDpsValue();
	}

	public float fireRateBonus
	{
        get { return turretFireRateBonus; }
    }

	private float GetStatValue()
	{
		const float kMinFireRateBonus = 0.6f;
		const float kMaxFireRateBonus = 1.4f;
		// Quality scales the second term by twice its base-9 log. Example: level 50 and quality
		// value 2 give (30 + 70 × 1) / 100 = 1.0, shown as +100.0%. At quality 0 the log is 0, so
		// only 0.3 remains.
		return (parentTool.itemLevel * kMinFireRateBonus + parentTool.itemLevel * kMaxFireRateBonus *
				(Mathf.Log((int)parentTool.quality + 1, 9f) * 2)) / 100f;
	}


	public override void StartUsing(GameEntity caster)
	{
		const float kMultiTurretExecutionTimeWithEngineer14 = 0.75f;
		// Set before the base call so that this use's cast time reflects the engineer_XIV tech.
		executionTime = caster.techs.engineer_XIV.achieved ? kMultiTurretExecutionTimeWithEngineer14 : 1.5f;
		base.StartUsing(caster);
	}

	public override void StopUsing(GameEntity caster, bool usedTool = false)
	{
		base.StopUsing(caster, usedTool);
		// Restores the object cursor that the constructor set to the friendly hover style.
		MonoSingletonMultiScene<CursorManager>.instance.ResetObjectCursor();
	}

	public override string GetStatString()
	{
		string statString = Language.GetTranslationByOriginal("FIRE RATE BONUS: ");
		// The rows here must line up with GetStatValueString: a bonus line, a blank line, the DPS
		// heading, then one line for each unlocked mode.
		statString += "\n" + "\n" +
			Language.GetTranslationByOriginal("TURRET DPS:");
		statString += "\n" + " * " + Language.GetTranslationByOriginal("LASER");
		statString += "\n" + " * " + Language.GetTranslationByOriginal("MINIGUN");
		// Visibility follows the local player's tech tree, not the tool owner's techs as used in
		// SetParent.
		if (TechTree.local.engineer_IV.achieved)
			statString += "\n" + " * " + Language.GetTranslationByOriginal("FLAME THROWER");
		if (TechTree.local.engineer_V.achieved)
			statString += "\n" + " * " + Language.GetTranslationByOriginal("ANTI-AIR");
		if (TechTree.local.engineer_XIII.achieved)
			statString += "\n" + " * " + Language.GetTranslationByOriginal("ROCKET");
		if (TechTree.local.engineer_XVIII.achieved)
			statString += "\n" + " * " + Language.GetTranslationByOriginal("AIR BLAST");

		return statString;
	}

    public override string GetStatValueString()
	{
		string statString;
		if (parentTool.unidentified)
		{
			// The extra blank lines mirror the label layout: the bonus, a blank, the heading row,
			// then laser and minigun.
			statString = "???" + "\n" + "\n" +
				"\n" + "???" + "\n" + "???";
			if (TechTree.local.engineer_IV.achieved)
				statString += "\n" + "???";
			if (TechTree.local.engineer_V.achieved)
				statString += "\n" + "???";
			if (TechTree.local.engineer_XIII.achieved)
				statString += "\n" + "???";
			if (TechTree.local.engineer_XVIII.achieved)
				statString += "\n" + "???";
		}
		else
		{
			statString = "+" + (turretFireRateBonus * 100f).ToString("N1") + "%";
			// The second blank line sits beside the TURRET DPS heading, so each DPS value lines up
			// with its mode name.
			statString += "\n" + "\n" +
				"\n" + turretDpsValues[ToolModeLaser].ToString("N1");
			statString += "\n" + turretDpsValues[ToolModeMinigun].ToString("N1");
			if (TechTree.local.engineer_IV.achieved)
				statString += "\n" + turretDpsValues[ToolModeFlameThrower].ToString("N1");
			if (TechTree.local.engineer_V.achieved)
				statString += "\n" + turretDpsValues[ToolModeAntiAir].ToString("N1");
			if (TechTree.local.engineer_XIII.achieved)
				statString += "\n" + turretDpsValues[ToolModeMissile].ToString("N1");
			if (TechTree.local.engineer_XVIII.achieved)
				statString += "\n" + turretDpsValues[ToolModeAirBlast].ToString("N1");
		}
		return statString;
	}

	public override string GetModeName(int mode)
	{
		switch (mode)
		{
			case ToolModeLaser:
				return Language.GetTranslationByOriginal("Laser");
			case ToolModeMinigun:
				return Language.GetTranslationByOriginal("Minigun");
			case ToolModeFlameThrower:
				return Language.GetTranslationByOriginal("Flame Thrower");
			case ToolModeAntiAir:
				return Language.GetTranslationByOriginal("Anti-Air");
			case ToolModeMissile:
				return Language.GetTranslationByOriginal("Rocket");
			case ToolModeAirBlast:
				return Language.GetTranslationByOriginal("Air Blast");
			default:
				return base.GetModeName(mode);
		}
	}

	public override string GetModeDescription(int mode)
	{
		switch (mode)
		{
			case ToolModeLaser:
				// Unlike GetModeName, these descriptions are returned without translation.
				return "Laser Turret (Basic turret)";
			case ToolModeMinigun:
				return "Minigun Turret (high damage and firerate)";
			case ToolModeFlameThrower:
				return "Flamethrower Turret (Fire AoE damage)";
			case ToolModeAntiAir:
				return "Anti-Air Turret (+50% damage, +20% hit chance against flying targets)";
			case ToolModeMissile:
				return "Missile Turret (Fires missiles which cause an explosion when hitting the target)";
			case ToolModeAirBlast:
				return "Air Blast Turret (Throws nearby enemies back in 2 second intervals)";
			default:
				return "No description for this mode";
		}
	}

	public override string GetModeSkillBarIcon(int mode)
	{
		switch (mode)
		{
			case ToolModeLaser:
				return "Laser Turret";
			case ToolModeMinigun:
				return "Minigun Turret";
			case ToolModeFlameThrower:
				return "Flamethrower Turret";
			case ToolModeAntiAir:
				return "Anti-air Turret";
			case ToolModeMissile:
				return "Missile Turret";
			case ToolModeAirBlast:
				return "AirBurst Turret";
			default:
				return skillBarIconSprite;
		}
	}

	public override bool CanChangeMode()
	{
		return true;
	}

    public override void Use(GameEntity caster)
    {
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            // maxTurrets is 1, so every use retires the current turret through DestroyTurret,
            // effect included, before spawning.
            if (deployedTurrets.Count >= maxTurrets)
            {
                var turretToRemove = deployedTurrets[0];
                DestroyTurret(turretToRemove);
            }

            var turret = CreateTurret(caster);
            if (turret != null)
            {
                // Turret deaths go through DestroyTurret, so the list never holds a dead turret.
                turret.OnEntityDeath += OnTurretDeath;
                deployedTurrets.Add(turret);
            }
        }

        base.Use(caster);
        StopUsing(caster, true);
    }

    public string GetTurretModelName(byte mode)
	{
		switch (mode)
		{
			case ToolModeLaser:
				return "multiturret_laser";
			case ToolModeMinigun:
				return "multiturret_minigun";
			case ToolModeAntiAir:
				return "multiturret_antiair";
			case ToolModeMissile:
				return "multiturret_rocket";
			case ToolModeFlameThrower:
				return "multiturret_flamethrower";
			case ToolModeAirBlast:
				return "multiturret_tremor";
			default:
				// An unknown mode yields an empty model name, which CreateTurret passes to
				// Turret.Spawn as it is.
				return string.Empty;
		}
	}

    protected Turret CreateTurret(GameEntity user)
    {
        var modelName = GetTurretModelName(toolMode);
        // The seed is read before Turret.Spawn runs, and that value is what the host sends with
        // the spawn message.
        var turretSeed = UnityEngine.Random.seed;
        var turret = Turret.Spawn(modelName, user);

        if (turret != null)
        {
            var position = turret.transform.position;

            // A chosen tool target replaces the spawn position.
            if (user.hasToolTarget)
                position = user.toolPosition;

            float minFloorY;
            float maxFloorY;

            user.currentRoom.FloorBoundaries(position.x, position.y, user.onPlatform, out minFloorY, out maxFloorY);

            const float kBotRenderThreshold = 0.075f;
            // Same floor band as the bots: at least 0.05 above the floor minimum and at least
            // 0.075 below its maximum.
            position.y = Mathf.Clamp(position.y, minFloorY + 0.05f, maxFloorY - kBotRenderThreshold);

            position.z = user.currentRoom.CalculateZFromFloorOffset(position.x, position.y - minFloorY, user.onPlatform);

            if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
                HostSend.EntitySync.SpawnTurret(modelName, turret.id, position, turret.floorOffset, turretSeed, user);

            user.AddChildEntity(turret);

            turret.isStatic = true;
            turret.idleRotationDisabled = true;
            turret.SetPosition(position);
            // Recomputes the turret's room for its new position before the elevator check reads
            // currentRoom.
            turret.ForceRoomUpdate(null);

            var elevatorShaft = turret.currentRoom as ElevatorShaft;
            // A turret placed on a moving elevator platform is attached to it.
            if (elevatorShaft != null && elevatorShaft.IsOnPlatform(position) && elevatorShaft.IsPlatformMoving())
                turret.ForcePositionOnPlatform(elevatorShaft.elevatorPlatform);

            // An idle user brings no fight, so the turret joins combat only when the user's AI is
            // active.
            if (user.ai.state != EntityAI.State.idle)
            {
                user.currentRoom.RegisterThreatEntity(turret, false);
                foreach (Threat.ThreatEntity threatEntity in user.threat.threatEntityList)
                {
                    if (threatEntity.entity.dead)
                        continue;

                    // Threat is linked both ways, but only for living enemies the turret does not
                    // already threaten, so no enemy is added twice.
                    if (!turret.threat.IsThreatening(threatEntity.entity))
                    {
                        turret.threat.AddEntity(threatEntity.entity);
                        threatEntity.entity.threat.AddEntity(turret);
                    }
                }
            }
        }

        return turret;
    }

	private void DestroyTurret(Turret turret)
	{
		// Turrets not in the list are ignored, so a second call for the same turret does nothing.
		if (deployedTurrets.Contains(turret))
		{
			var turretSpawnEffect = MonoSingleton<EffectContainer>.instance.SpawnEffect("itemTeleport", turret.currentRoom);
			turretSpawnEffect.transform.position = turret.gameObject.transform.position + new Vector3(0, 0.1f, 0);
			if (turret.owner != null)
				turret.owner.RemoveChildEntity(turret);
			turret.Deactivate();
			deployedTurrets.Remove(turret);
		}
	}

    private void OnTurretDeath(Entity turret, Entity killer)
    {
        // The sender is cast straight to Turret; only turrets subscribe this handler, in Use.
        DestroyTurret((Turret)turret);
    }

	public override void SetParent(GameEntity parent)
	{
		base.SetParent(parent);
		deployedTurrets = new List<Turret>();
		maxTurrets = 1;
		toolModeList = new List<byte>();
		// Laser and minigun are always selectable; the other modes each need their own engineer
		// tech.
		toolModeList.Add(ToolModeLaser);
		toolModeList.Add(ToolModeMinigun);
		if (parent != null && parent.techs != null)
		{
			if (parent.techs.engineer_IV.achieved)
				toolModeList.Add(ToolModeFlameThrower);
			if (parent.techs.engineer_V.achieved)
				toolModeList.Add(ToolModeAntiAir);
			if (parent.techs.engineer_XIII.achieved)
				toolModeList.Add(ToolModeMissile);
			if (parent.techs.engineer_XVIII.achieved)
				toolModeList.Add(ToolModeAirBlast);
		}
		// A mode that is no longer unlocked falls back to laser. With no parent, the stored mode
		// is kept.
		if (!toolModeList.Contains(toolMode) && parent != null)
			toolMode = toolModeList[0];
	}

	private void CalculateTurretDpsValue()
	{
		// Every mode is computed whether unlocked or not; modes that fail below keep a DPS of 0.
		turretDpsValues = new float[NumToolModes];
		CalculateDpsForMode(ToolModeLaser);
		CalculateDpsForMode(ToolModeMinigun);
		CalculateDpsForMode(ToolModeFlameThrower);
		CalculateDpsForMode(ToolModeAntiAir);
		CalculateDpsForMode(ToolModeMissile);
		CalculateDpsForMode(ToolModeAirBlast);
    }

	private void CalculateDpsForMode(byte turretMode)
	{
        var stats = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(GetTurretModelName(turretMode));
		// Missing stats or a missing weapon leaves that mode's entry at 0.
		if (stats == null)
			return;
		// The figure comes from one weapon generated from the turret's weapon model at the tool's
		// item level and uncommon quality.
		var weapon = Singleton<InventoryManager>.instance.CreateRandomFromModel(stats.weaponName,
			parentTool.itemLevel, new QualityTable(ItemQuality.uncommon), true, false) as InventoryWeaponItem;
		if (weapon == null)
			return;
		var actualRateOfFire = weapon.actualFireRate * (1 + GetStatValue());
		// Example: damage 10–20 with no elemental damage averages 15. A fire rate of 2 with a
		// bonus of 1.0 gives 4 shots, so 15 × 4 = 60 DPS.
		var actualDamage = (weapon.actualMinDmg + weapon.actualMaxDmg) / 2f + weapon.actualFireDmg +
			weapon.actualCorrDmg + weapon.actualRadDmg;
		turretDpsValues[turretMode] = actualDamage * actualRateOfFire;
	}

	protected List<Turret> deployedTurrets;
	protected float turretFireRateBonus;
	protected float[] turretDpsValues;
	protected int maxTurrets = 1;
}
