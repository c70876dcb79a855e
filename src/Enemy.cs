/*
 * Defines an enemy entity and the static Spawn overloads that create one: they place a prefab
 * clone inside a room, load and level-scale its stats, equip a weapon, attach abilities, actions
 * and an AI profile, and enable it once the map has finished starting. Awake sets the type flags
 * and creates the modifier and skill lists. Callers fill those lists through AddModifier and
 * AddSkill before Start runs. Start then applies modifiers (size, tint, loot tag, doubled health),
 * activates skills and grants status immunities to non-normal enemies. OnDeath handles freezing,
 * burning, exploding, rider death and per-player loot drops, with extra rolls for ships that have
 * an armory.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enemy : GameEntity
{
    /// <summary>
    /// Extra type flags OR'd into gameEntityType in Awake, on top of the enemy flag.
    /// </summary>
    public GameEntityType additionalType;
    /// <summary>
    /// Compared by enum value: elite or higher sets isElite, anything but normal earns immunities
    /// in Start, and elite or boss blocks hacking.
    /// </summary>
    public EnemyQuality enemyQuality;
    public bool spawnWithRandomWeapon = true;
    /// <summary>
    /// Narrows the default weapon condition in Spawn, used only when the stats carry no weapon name
    /// and the caller passes no condition.
    /// </summary>
    public WeaponRestriction weaponRestriction;
    /// <summary>
    /// Key of the loot table from which Spawn draws a random weapon for enemies.
    /// </summary>
    public string weaponLootTable = "weapons";

    /// <summary>
    /// Created in Awake, filled through AddModifier and read by ApplyModifiers during Start, so
    /// modifiers added after Start change nothing here.
    /// </summary>
    List<EnemyModifier> modifierList;
    /// <summary>
    /// Skills are activated in Start; AddSkill also puts each one into the tool usage list.
    /// </summary>
    List<EnemySkillHandler> skillList;
    public DamageSourceMultiplierContainer[] damageSourceMultipliers;
    /// <summary>
    /// When set, OnDeath makes the enemy static and its rigidbody kinematic before the base death
    /// logic runs.
    /// </summary>
    public bool freezeOnDeath;

    //debugging
    public static int origs = 0;
    /// <summary>
    /// Tallies for the non-host armory loot path: origs sums items rolled before extra rolls,
    /// extras sums items those extra rolls added.
    /// </summary>
    public static int extras = 0;

	/// <summary>
	/// Set by the third Spawn overload to the room the enemy was placed in.
	/// </summary>
	public Room spawnRoom { get; set; }

    /// <summary>
    /// First entry of the tool usage list, or null when it is empty; AddSkill, abilities and
    /// actions all feed that list.
    /// </summary>
    public override ToolUsageHandler tool { get { return toolUsageList.Count > 0 ? toolUsageList[0] : null; } }
    public List<EnemyModifier> modifiers { get { return modifierList; } }
    public List<EnemySkillHandler> skills { get { return skillList; } }

    protected override void Awake()
    {
        base.Awake();

        // Flags are OR'd, so type bits already set by the base class or the prefab are kept.
        gameEntityType |= GameEntityType.enemy; 
        gameEntityType |= additionalType;
		modifierList = new List<EnemyModifier>();
        skillList = new List<EnemySkillHandler>();

        // Ordinal comparison, so every quality declared at or after elite counts as elite.
        isElite = (int)enemyQuality >= (int)EnemyQuality.elite;
    }

	protected override void Start()
	{
		// Modifiers are applied after base setup and before any skill's Activate runs, so their
		// size, stat and health changes are already in place.
		base.Start();

		ApplyModifiers();

        foreach (var skill in skillList)
        {
            skill.Activate(this);
        }

        if (enemyQuality != EnemyQuality.normal)
		{
			// Every quality other than normal, not just elite and boss, receives these five
			// inherent immunities.
			actualStatics.AddInherentImmunity(StatusEffectType.stunned);
			actualStatics.AddInherentImmunity(StatusEffectType.blinded);
            actualStatics.AddInherentImmunity(StatusEffectType.fear);
            actualStatics.AddInherentImmunity(StatusEffectType.confused);
            actualStatics.AddInherentImmunity(StatusEffectType.distracted);
        }
	}

    protected override void Update()
    {
        // While the game manager reports paused, the whole base update is skipped; with no game
        // manager the enemy updates normally.
        if (MonoSingletonMultiScene<GameManager>.instance != null && MonoSingletonMultiScene<GameManager>.instance.paused) { return; }

        base.Update();
    }

    void ApplyModifiers()
    {

		// Enemies with no modifiers keep their size, tint, loot groups and health unchanged, and
		// are not counted by the map.
		if (modifierList.Count == 0)
        {
            return;
        }

        // Enemies with modifiers grow by 1.55 on x and y; z is set to 1 rather than scaled.
        transform.localScale = new Vector3(
            transform.localScale.x * 1.55f, transform.localScale.y * 1.55f,
            1);

        BoxCollider box = GetComponent<BoxCollider>();

        // Raising the center by half the added height keeps the collider's bottom in place: with
        // size.y 2 the center rises 0.55 and the size becomes 3.1, so the bottom stays at the old
        // center minus 1.
        box.center = new Vector3(box.center.x, box.center.y + box.size.y * 0.55f / 2, box.center.z);
        box.size = new Vector3(box.size.x * 1.55f, box.size.y * 1.55f, box.size.z);
        

		// The modifier count picks the palette and the loot tag: one, two, or three and more.
		int i = modifierList.Count;
        // One slot longer than the current groups, so a special_loot tag can be written after the
        // copied entries.
        string[] modifierListModelGroups = new string[modelInfo.modelGroups.Length+1];

        IMap map = MonoSingleton<IMap>.instance;

		modelInfo.modelGroups.CopyTo(modifierListModelGroups, 0);

		CharacterCustomChannelMixerSettings charSettings = gameObject.GetComponent<CharacterCustomChannelMixerSettings>();

		//choose colour based on number of modifiers
		if (i == 1)
        {
			// Without a mixer settings component, fixed channel vectors are used; otherwise that
			// component's champion1 channels.
			if (charSettings == null)
			{
                SetChannelMixerSettings(
                    new Vector4(0.55f, 0.17f, 0.20f, 1),
                    new Vector4(-0.2f, 1.2f, 0, 1),
                    new Vector4(0.54f, 0.09f, 0.85f, 1),
                    new Vector4(0, 0, -0.05f, 1)
                );
            }
			else
			{
				SetChannelMixerSettings(
					charSettings.champion1RedChannel,
					charSettings.champion1GreenChannel,
                    charSettings.champion1BlueChannel,
                    charSettings.champion1ConstantChannel
				);
			}

            // The extended array replaces modelGroups only after the tag is written into its last
            // slot.
            modifierListModelGroups[modifierListModelGroups.Length - 1] = "special_loot1";
			modelInfo.modelGroups = modifierListModelGroups;
        }
        else if (i == 2)
        {
            // Two modifiers use a second fixed palette or the component's champion2 channels, and
            // tag special_loot2.
            if (charSettings == null)
            {
                SetChannelMixerSettings(
                    new Vector4(0, 0.25f, 0.25f, 1),
                    new Vector4(1.5f, 1, 1.65f, 1),
                    new Vector4(-1, 0.25f, 0.25f, 1),
                    new Vector4(0, 0, 0.1f, 1)
                );
            }
            else
            {
                SetChannelMixerSettings(
                    charSettings.champion2RedChannel,
                    charSettings.champion2GreenChannel,
                    charSettings.champion2BlueChannel,
                    charSettings.champion2ConstantChannel
                );
            }

            modifierListModelGroups[modifierListModelGroups.Length - 1] = "special_loot2";
            modelInfo.modelGroups = modifierListModelGroups;
        }
        else
        {
            // Three or more modifiers use a third fixed palette, or the component's champion1
            // channels, and tag special_loot3.
            if (charSettings == null)
            {
                SetChannelMixerSettings(
                    new Vector4(3, 1, 0, 1),
                    new Vector4(0, -0.5f, 0, 1),
                    new Vector4(0, 0, -0.5f, 1),
                    new Vector4(0, 0, 0, 1)
                );
            }
            else
            {
                SetChannelMixerSettings(
                    charSettings.champion1RedChannel,
                    charSettings.champion1GreenChannel,
                    charSettings.champion1BlueChannel,
                    charSettings.champion1ConstantChannel
                );
            }

            modifierListModelGroups[modifierListModelGroups.Length - 1] = "special_loot3";
            modelInfo.modelGroups = modifierListModelGroups;
        }

        // Called once for each enemy that has modifiers, since enemies without any return early
        // above.
        map.AddSpecialEnemy();

        // baseTint is written to the material's _Color before SetTint; a missing renderer only
        // logs a warning and the rest still runs.
        if (tintEntity.mainRenderer != null)
		{
			tintEntity.mainRenderer.material.SetColor("_Color", baseTint);
		}
		else
		{
			Debug.LogWarning("Entity " + ToString() + " has no renderer attached, can't apply special enemy colours!");
		}
		
		tintEntity.SetTint();

        // Each modifier applies itself in list order, after the visual changes.
        foreach (EnemyModifier mod in modifierList)
        {
            mod.Apply(this);
		}

		//boost enemy health
		actualStats.totalMaxHealthMultiplier.value *= 2f;

		// The max health multiplier is doubled after the modifiers have applied, and secondary
		// stats are rebuilt here so the doubled value takes effect.
		actualStats.InitSecondaryStats();
		hasEnemyModifiers = true;
    }

	/// <summary>
	/// Scales a base stat by level as sqrt(level/4)*stat*log40(level) +
	/// (level/28000)*(stat*level²/3) + stat, then damps levels 1 to 5. Level 40, stat 10: 31.62 +
	/// 7.62 + 10 ≈ 49.24. Level 1, stat 10: the log term is 0, giving about 10.0001, halved to
	/// about 5. Level must be at least 1: at 0 the log is negative infinity and the product becomes
	/// NaN.
	/// </summary>
	public float EnemyStatScaler(int level, float stat)
	{
        float scaledStat = (Mathf.Sqrt((float)level/4f) * stat * Mathf.Log((level), 40f) + (((float)level / 28000f) * ((stat * level * level) / 3f)) + (stat));

		// Levels 1 to 5 are multiplied by 0.5, 0.6, 0.7, 0.8 and 0.9; higher levels keep the raw
		// formula.
		if (level == 1)
		{
			scaledStat *= 0.5f;
		}

		if (level == 2)
		{
            scaledStat *= 0.6f;
        }

		if (level == 3)
		{
            scaledStat *= 0.7f;
        }

		if (level == 4)
		{
            scaledStat *= 0.8f;
        }

		if (level == 5)
		{
            scaledStat *= 0.9f;
        }

        return scaledStat;
    }

    public override void ScaleStats()
	{
		// Only the six primary stats are scaled; base HP, minimum level, XP reward and name pass
		// through unchanged.
		stats.SetPrimaryStats(
			this.EnemyStatScaler(stats.level, stats.strength),
			this.EnemyStatScaler(stats.level, stats.agility),
			this.EnemyStatScaler(stats.level, stats.speed),
			this.EnemyStatScaler(stats.level, stats.stamina),
			this.EnemyStatScaler(stats.level, stats.intelligence),
			this.EnemyStatScaler(stats.level, stats.willpower),
			stats.baseHP,
            stats.minLevel,
            stats.minXPGainedByKilling,
            stats.entityName
        );
	}

    public override void OnDeath(Entity killer)
    {
        // Freezing happens before base.OnDeath, so the body is already static and kinematic when
        // the base death handling runs.
        if (freezeOnDeath)
        {
            this.isStatic = true;
            if (this.rigidbody != null)
            {
                this.rigidbody.isKinematic = true;
            }
        }

        base.OnDeath(killer);

        // Burning and exploding components react to death when present; the explosion receives the
        // killer.
        Burnable burnable = GetComponent<Burnable>();
        if (burnable != null)
        {
            burnable.StartBurning();
        }

        ExplodingEnemy exploding = GetComponent<ExplodingEnemy>();
        if (exploding != null)
		{
            exploding.Explode(killer);
        }

        // Kill off the rider if we have one.
        MountableEntity mountable = GetComponent<MountableEntity>();
        // The rider is read before Unmount, and is killed only when the mount is set to kill its
        // rider.
        if (mountable != null)
        {
            GameEntity rider = mountable.rider;
            mountable.Unmount();
            if (mountable.killRider && rider != null)
            {
                rider.Kill(killer);
            }
        }

        // Synced entities and sub-entities stop here and drop no loot, though the death effects
        // above have already run.
        if (this.isSynced)
        {
            return;
        }

        if (IsType(GameEntityType.subEntity))
        {
            return;
        }

        ModelInfo info = GetComponent<ModelInfo>();
        // Loot needs both a ModelInfo and a current room; otherwise nothing drops.
        if (info != null && currentRoom != null)
        {
            int[][] memberLevels = MonoSingleton<LandingPartyHandler>.instance.GetCrewMemberLevels();
            List<DroppedLootContainer>[] items = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot(info, memberLevels, 0, -1, -1, Singleton<SettingsManager>.instance.GetQualityTableModifier());
            if (items != null)
            {
                //spawn loot around where the enemy is
                int seedI = 0;
                Vector3 origin = this.transform.position;

				// Even with rolled loot, nothing spawns unless spawnLootOnDeath is set.
				if (spawnLootOnDeath)
				{
					// The host builds a separate drop for each player in the player list: seedI
					// selects that player's loot list and playerId the extra roll's slot, and both
					// advance together.
					if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
					{
						int playerId = 0;
	                    foreach (NetPlayer p in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
						{
							// A player whose ship has an armory gets one extra roll per item in
							// their list. The count is read once at loop start, so added items do
							// not extend the loop: three items give three extra rolls.
							if (p.ship.HasModuleOfType(MainShipRoomType.armory))
							{
								for (int extraDrops = items[seedI].Count, k = 0; k < extraDrops; k++)
								{
									List<DroppedLootContainer>[] moreItems = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot(info, memberLevels, 0.1f, 1, playerId, Singleton<SettingsManager>.instance.GetQualityTableModifier());
									if (moreItems != null)
									{
										items[seedI].AddRange(moreItems[playerId]);
									}

								}
							}

							// Boss quality is passed to GenerateLoot as a flag. The local player's
							// loot spawns here as a coroutine, while every other player receives
							// theirs through a world sync message at the same origin.
							List<InventoryItem> selectedItems = MonoSingletonMultiScene<LootTableHandler>.instance.GenerateLoot(items[seedI++], enemyQuality == EnemyQuality.boss);

							if (p.local)
								StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, selectedItems, origin, currentRoom, 0));
							else
							{
								HostSend.WorldSync.SpawnLootInSequence(p, selectedItems, origin, 0f);
							}

							playerId++;
						}
					}
					else
					{

                        // Otherwise only the first loot list is used, checked against this game's
                        // own player ship, with the same one-extra-roll-per-item rule; origs and
                        // extras record the rolled and added item counts.
                        if (MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.armory))
                        {
                            int initialCount = items[seedI].Count;
                            Enemy.origs += initialCount;

                            for (int extraDrops = 0; extraDrops < initialCount; extraDrops++)
                            {
                                List<DroppedLootContainer>[] moreItems = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot(info, memberLevels, 0.1f, 1, 0, Singleton<SettingsManager>.instance.GetQualityTableModifier());
                                if (moreItems != null)
                                {
                                    items[seedI].AddRange(moreItems[0]);
                                }

                            }

                            Enemy.extras += (items[seedI].Count - initialCount);
                        }
                        List<InventoryItem> selectedItems = MonoSingletonMultiScene<LootTableHandler>.instance.GenerateLoot(items[seedI], enemyQuality == EnemyQuality.boss);
                        StartCoroutine(RoomLootContainer.SpawnLootInSequence(null, selectedItems, origin, currentRoom, 0));
                    }
				}
			}
        }
    }

    public override void OnAIStateChange(EntityAI.State state)
    {
        base.OnAIStateChange(state);

        // Enemies with no room get neither the minimap marker nor the aggro effect.
        if (room == null)
        {
            return;
        }

        if (state == EntityAI.State.aggro)
        {
            // Entering aggro adds a minimap marker whose type follows quality; a quality outside
            // these three cases adds none.
            switch (enemyQuality)
            {
            case EnemyQuality.normal:
                CombatMiniMap.instance.CreateMarker(gameObject, Color.white, CombatMiniMapMarker.MarkerType.enemy);
                break;

            case EnemyQuality.elite:
                CombatMiniMap.instance.CreateMarker(gameObject, Color.white, CombatMiniMapMarker.MarkerType.eliteEnemy);
                break;

            case EnemyQuality.boss:
                CombatMiniMap.instance.CreateMarker(gameObject, Color.white, CombatMiniMapMarker.MarkerType.bossEnemy);
                break;
            }

            // The pooled aggro effect shows only for targetable, uncloaked enemies and is placed
            // entityHeight above them; an empty pool simply skips it.
            if (targetable && !this.cloaked)
            {
                GameObject ae;
                ae = MonoSingleton<PoolManager>.instance.GetPooledObject(PoolManager.PooledObjectTypes.aggroEffect, true);

                if (ae != null)
                {
                    ae.transform.position = transform.position + new Vector3(0, entityHeight, 0);
                    ae.SetActive(true);
                }

            }
        }
    }

    public override bool CanBeRevived()
    {
        // An ExplodingEnemy component rules out revival, in addition to the disabled, dissolved
        // and resurrection checks.
        return !isDisabled && !hasDissolved && canBeResurrected && GetComponent<ExplodingEnemy>() == null;
    }

    public override void Revive(GameEntity medic, float healthBonus = 0)
    {
        // Reviving an enemy that is not dead does nothing.
        if (!isDead)
        {
            return;
        }

        base.Revive(medic, healthBonus);
        // After the base revive, the threat is neutralized, the enemy registers as a threat in its
        // room again, and its AI drops back to idle.
        threat.NeutralizeSelf(false);
        room.RegisterThreatEntity(this);
        aiHandler.SetState(EntityAI.State.idle);
    }

    //for setting up new enemies
    public void AddModifier(EnemyModifier mod)
	{
		// The list exists only after Awake and is read in Start, so modifiers must be added
		// between the two.
		modifierList.Add(mod);
    }

    public void AddSkill(EnemySkillHandler skill)
    {
        // The skill also joins the tool usage list, so it becomes the tool property when that list
        // was empty.
        skillList.Add(skill);
        AddToolUsage(skill);
    }

    public T GetSkill<T>() where T : EnemySkillHandler
    {
        foreach (EnemySkillHandler skill in skillList)
        {
            // Exact type match, so a subclass of T is not returned; the first match in insertion
            // order wins, and null is returned when none matches.
            if (skill.GetType() == typeof(T))
            {
                return skill as T;
            }
        }

        return null;
    }

	public void SetStatsFromModel(string modelName)
	{
		// Replaces the stats with the named model's while keeping the current level, then
		// rescales, rebuilds actual stats and fills health to the new maximum.
		EntityStats model = MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(modelName);
        int level = entityStats.level;
		SetStats(model);
		entityStats.level = level;
        ScaleStats();
        CreateActualStats();
		actualStatics.health = actualStatics.TotalMaxHealth();

        // A null weaponName picks a random equippable weapon at or below the level, where the loot
        // named UGDG-1200 passes only on a 3-in-100 roll. An empty name adds no weapon. Any other
        // name creates that model, kept only if it is a weapon.
        if (entityStats.weaponName == null)
		{
			System.Predicate<Loot> condition = x => x.canBeEquipped && x.minILvl <= level && (x.lootName != "UGDG-1200" || (x.lootName == "UGDG-1200" && UnityEngine.Random.Range(0,100) < 3));
			InventoryWeaponItem itemData = Singleton<InventoryManager>.instance.CreateRandom(InventoryItem.Type.weapon, level, condition, null, new QualityTable(ItemQuality.uncommon)) as InventoryWeaponItem
				?? InventoryWeaponItem.empty;
			Weapon weapon = AddWeapon(itemData);
			SetCurrentWeapon(weapon);
        }
        else if (entityStats.weaponName.Length > 0)
		{
			InventoryItem item = Singleton<InventoryManager>.instance.CreateRandomFromModel(entityStats.weaponName, entityStats.level, new QualityTable(ItemQuality.uncommon));
			if (item != null && item.type == InventoryItem.Type.weapon)
			{
				Weapon weapon = AddWeapon((InventoryWeaponItem)item);
				SetCurrentWeapon(weapon);
			}
		}

        // Clearing removes every earlier tool usage, including skills from AddSkill; skillList
        // itself is untouched.
        toolUsageList.Clear();
		if (entityStats.abilities.Length > 0)
		{
			foreach (System.Type ability in entityStats.abilities)
			{
				EnemyAbilityHandler setAbility = EnemyAbilityHandler.Create(ability, this);
				if (setAbility != null)
				{
					this.AddToolUsage(setAbility);
				}
			}
		}

		if (entityStats.actions.Length > 0)
		{
			foreach (System.Type action in entityStats.actions)
			{
				EntityActionHandler setAction = EntityActionHandler.Create(action, this);
				if (setAction != null)
				{
					this.AddToolUsage(setAction);
				}
			}
		}

		// The AI profile changes only for a non-empty name that the manager resolves; otherwise
		// the current profile stays.
		if (entityStats.aiProfile != null && entityStats.aiProfile.Length > 0)
		{
            EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(entityStats.aiProfile);
            if (profile != null)
            {
                aiHandler.SetProfile(profile);
            }
        }
	}

    protected override void ChangeRoom(Room oldRoom, Room newRoom)
    {
        base.ChangeRoom(oldRoom, newRoom);

        // An aggroed enemy registers as a threat in each room it enters.
        if (newRoom != null && aiHandler.state == EntityAI.State.aggro)
        {
            newRoom.RegisterThreatEntity(this, true);
        }
    }

    public override bool IsHackable()
    {
        // Friendly enemies and elite or boss quality are never hackable; otherwise only cyborg or
        // pacifier factions not already distracted are.
        if (IsFriendlyTowardsPlayer()) { return false; }

        if (enemyQuality == EnemyQuality.elite || enemyQuality == EnemyQuality.boss) { return false; }
        else if ((faction == Faction.cyborg || faction == Faction.pacifier) && !actualStats.HasDebuffOfType(StatusEffectType.distracted)) { return true; }
        return false;
    }

    public override void OnHack(GameEntity entity)
    {
        // Only non-clients apply the 5-second Distracted effect from the hacker; the host also
        // broadcasts the success.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
            actualStatics.AddNewStatusEffect(new SE_Distracted(this, entity, 5f), false);

        if (entity != null)
        {
            entity.SayLine("entity_hacking_attempt_succeeded");
        }

        DisableHackingEffect();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.WorldSync.HackingProcess(entity, this, HackingState.succeeded);
    }

    #region Static Spawn Functions
    /// <summary>
    /// Resolves the profile name (empty meaning null) and passes the normalized floor position and
    /// offset to the full overload; a level of -1 means the current content level.
    /// </summary>
    public static Entity Spawn(GameObject prefab, string aiProfile, Room room, Vector2 NormalizedFloorPosition, Vector2 Offset, int overrideLevel = -1)
    {
        if (overrideLevel == -1)
            overrideLevel = Singleton<SettingsManager>.instance.GetContentLevel();

        return Spawn(prefab, string.IsNullOrEmpty(aiProfile) ? null : MonoSingleton<EntityAIProfileManager>.instance.GetProfile(aiProfile), room, false, false, null, NormalizedFloorPosition.x, NormalizedFloorPosition.y, Offset.x, Offset.y, false, overrideLevel);
    }

    public static Entity Spawn(GameObject prefab, EntityAIProfile aiProfile, Room room, bool spawnFromCeiling = false, bool overrideAI = false,
        System.Predicate<Loot> weaponCondition = null, float FloorPositionX = -1, float FloorPositionY = -1, float xOffset = 0, float yOffset = 0, bool SpawnOffCamera = false, int overrideLevel = -1, string overrideWeapon = null)
    {
        float width;
        float floorOffset;
        float xPos;
        float yPos;

        width = room.boundaries.width;
        // A random height above the floor is drawn only when no Y floor position is given, and it
        // survives only when an X position alone is given.
        floorOffset = FloorPositionY < 0 ? Random.Range(0.1f, room.floorBoundaries.height - 0.13f) : 0;

        xPos = MonoSingleton<LandingPartyHandler>.instance.leader != null ? MonoSingleton<LandingPartyHandler>.instance.leader.transform.position.x : 0;
        yPos = 0;

        // The x picked here survives only when just a Y floor position is given, and this y only
        // when just an X is given; with neither, both come from a random floor point.
        bool right = xPos < room.boundaries.x + width;
        xPos = room.boundaries.x + (right ? Random.Range(width / 2, width - 2 * room.thicknessOfWalls) : Random.Range(0, width / 2));
        yPos = spawnFromCeiling ? room.boundaries.y + room.boundaries.height - 2 * room.thicknessOfWalls : room.FloorHeight(xPos, room.boundaries.y + floorOffset) + floorOffset;

        if (FloorPositionX >= 0 || FloorPositionY >= 0)
        {
            Vector3 FloorPoint = room.GetFloorPosition(new Vector2(FloorPositionX, FloorPositionY));
            // Each given coordinate replaces only its own axis, shifted by its offset; a given Y
            // also recomputes floorOffset as the height above the floor there.
            if (FloorPositionX >= 0)
            {
                xPos = FloorPoint.x + xOffset;
            }

            if (FloorPositionY >= 0)
            {
                yPos = FloorPoint.y + yOffset;
                floorOffset = yPos - room.FloorHeight(xPos, yPos);
            }
        }
        else
        {
            Vector3 pos = room.GetRandomPositionOnFloor();
            xPos = pos.x;
            yPos = pos.y;
            floorOffset = yPos - room.FloorHeight(xPos, yPos);
        }

        if (SpawnOffCamera)
        {
            // Off-camera spawning applies only in multiplayer: x moves 0.2 beyond the screen's
            // left or right edge at random, and y is kept.
            if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
            {
                Vector3 minBounds = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, Camera.main.nearClipPlane));
                Vector3 maxBounds = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, Camera.main.nearClipPlane));

                if (Utils.FlipCoin(0.5f))
                    xPos = minBounds.x - 0.2f;
                else
                    xPos = maxBounds.x + 0.2f;
            }
        }


        // z comes from the prefab so the clone keeps the prefab's depth.
        Vector3 position = new Vector3(xPos, yPos, prefab.transform.position.z);

        if (overrideLevel == -1)
            overrideLevel = Singleton<SettingsManager>.instance.GetContentLevel();

        // Passes ushort.MaxValue as the entity ID, the same default the third overload declares.
        Entity newEntity = Spawn(prefab, aiProfile, room, position, floorOffset, overrideAI, weaponCondition, ushort.MaxValue, overrideLevel, overrideWeapon);

        // Ceiling spawns are enabled here regardless of the map startup check in the third
        // overload.
        if (spawnFromCeiling)
        {
            newEntity.disabled = false;
        }

        return newEntity;
    }

    /// <summary>
    /// Instantiates the prefab and runs the full setup; returns null when the clone is null or has
    /// no GameEntity.
    /// </summary>
    public static Entity Spawn(GameObject prefab, EntityAIProfile aiProfile, Room room, Vector3 position,
        float floorOffset = 0.0f, bool overrideAI = false, System.Predicate<Loot> weaponCondition = null, ushort entityID = ushort.MaxValue, int overrideLevel = -1, string overrideWeapon = null)
    {
        GameObject clone;

        clone = Instantiate(prefab, position, Quaternion.identity);

        if (clone != null)
        {
            GameEntity entity = clone.GetComponent<GameEntity>();

            if (entity != null)
            {
                float myWidth = entity.collisionEntity.entityCollider.size.x;

                // Clamps x so the collider stays inside the room, between boundaries.x plus half
                // its width and the right edge minus wall thickness and half its width. With x 0,
                // width 20, walls 1 and collider width 2, x lands in [1, 18].
                if (position.x < room.boundaries.x + 0.5f * myWidth)
                {
                    position.x = room.boundaries.x + 0.5f * myWidth;
                    entity.transform.position = position;
                }
                else if (position.x > room.boundaries.x + room.boundaries.width - room.thicknessOfWalls - 0.5f * myWidth)
                {
                    position.x = room.boundaries.x + room.boundaries.width - room.thicknessOfWalls - 0.5f * myWidth;
                    entity.transform.position = position;
                }

                int entityLevel = overrideLevel >= 0 ? overrideLevel : Singleton<SettingsManager>.instance.GetContentLevel();

                // Sync registration and stat setup run before weapons and abilities: stats are
                // loaded by the ModelInfo's model name, leveled, scaled, then turned into actual
                // stats.
                SyncManager.instance.AddSyncObject(entity, entityID);
                entity.SetStats(MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(entity.GetComponent<ModelInfo>().modelName));
                entity.stats.level = entityLevel;
                entity.ScaleStats();
                entity.CreateActualStats();

                Enemy enemy = entity as Enemy;

                if (enemy != null)
                    enemy.spawnRoom = room;

                if (entity.weaponGripPoint == null)
                    entity.weaponGripPoint = entity.gameObject;

                // Weapon precedence: an override weapon name first, then a null stats weapon name
                // (random from the loot table), then a non-empty name; an empty name gives fists.
                if (overrideWeapon != null)
                {
                    InventoryItem itemData = Singleton<InventoryManager>.instance.CreateRandomFromModel(overrideWeapon, entity.stats.level, new QualityTable(ItemQuality.uncommon));
                    if (itemData != null && itemData.type == InventoryItem.Type.weapon)
                    {
                        Weapon setWeapon0 = entity.AddWeapon((InventoryWeaponItem)itemData);
                        entity.SetCurrentWeapon(setWeapon0);
                    }
                }
                else if (entity.stats.weaponName == null)
                {
					// A caller's condition is used as given; only without one is the default
					// built, where the loot named UGDG-1200 passes on a 3-in-100 roll.
					if (weaponCondition == null)
					{
						weaponCondition = x => x.type == LootType.weapon && x.canBeEquipped && x.minILvl <= entityLevel && (x.lootName != "UGDG-1200" || (x.lootName == "UGDG-1200" && UnityEngine.Random.Range(0,100) < 3));

						// A restriction replaces the default with melee only, ranged only, or
						// ranged one-handed.
						if (enemy != null && enemy.weaponRestriction != WeaponRestriction.none)
						{
							switch (enemy.weaponRestriction)
							{
								case WeaponRestriction.melee:
									weaponCondition = x => x.type == LootType.weapon  && x.canBeEquipped && x.minILvl <= entityLevel && (x as WeaponItem).isMelee;
									break;
								case WeaponRestriction.ranged:
									weaponCondition = x => x.type == LootType.weapon && x.canBeEquipped && x.minILvl <= entityLevel && !(x as WeaponItem).isMelee && (x.lootName != "UGDG-1200" || (x.lootName == "UGDG-1200" && UnityEngine.Random.Range(0,100) < 3));
									break;
								case WeaponRestriction.rangedOneHanded:
									weaponCondition = x => x.type == LootType.weapon && x.canBeEquipped && x.minILvl <= entityLevel && !(x as WeaponItem).isMelee && !(x as WeaponItem).isTwoHanded;
									break;
							}
						}
					}

                    Loot baseItem = null;
					// Only Enemy instances draw from their loot table; the condition is set just
					// for this draw and cleared afterwards, so the shared table is left
					// unfiltered.
					if (enemy != null)
					{
						LootTable table = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable(enemy.weaponLootTable);
						table.SetItemCondition(weaponCondition);
						baseItem = table.GetRandomItem();
						table.SetItemCondition(null);
					}


                    // With no match, the fist template is used and an error is logged; a non-Enemy
                    // entity always ends up here.
                    if (baseItem == null)
                    {
                        baseItem = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate("Fist Melee Attack");
                        Debug.LogError("Unable to find a valid weapon for enemy type '" + entity.stats.entityModelName + "'!");
                    }

                    // A null or non-weapon result falls back to InventoryWeaponItem.empty.
                    InventoryWeaponItem itemData = Singleton<InventoryManager>.instance.CreateRandomFromModel(baseItem.lootName, entityLevel, new QualityTable(ItemQuality.uncommon)) as InventoryWeaponItem
						?? InventoryWeaponItem.empty;
                    Weapon weapon = entity.AddWeapon(itemData);
                    entity.SetCurrentWeapon(weapon);
                }
                else if (entity.stats.weaponName.Length > 0)
                {
                    InventoryItem itemData = Singleton<InventoryManager>.instance.CreateRandomFromModel(entity.stats.weaponName, entity.stats.level, new QualityTable(ItemQuality.uncommon));
                    if (itemData != null && itemData.type == InventoryItem.Type.weapon)
                    {
                        Weapon setWeapon = entity.AddWeapon((InventoryWeaponItem)itemData);
                        entity.SetCurrentWeapon(setWeapon);
                    }
                }
                else
                {
                    // An empty weapon name equips a Fists item built from the fist template; if
                    // the template is missing, null is passed to AddWeapon.
                    InventoryWeaponItem weaponItem = null;
                    var meleeItem = MonoSingletonMultiScene<LootHandler>.instance.GetItemTemplate("Fist Melee Attack");
                    if (meleeItem != null)
                    {
                        weaponItem = new InventoryWeaponItem("Fists", (WeaponItem)meleeItem, entity.stats.level);
                        weaponItem.CalculateActualStats();
                    }

                    Weapon weapon = entity.AddWeapon(weaponItem);
                    entity.SetCurrentWeapon(weapon);
                }

                // Armor, helmet and tool always start empty.
                entity.SetArmor(InventoryArmorItem.empty);
                entity.SetHelmet(InventoryHelmetItem.empty);
                entity.SetTool(InventoryToolItem.empty);

                // Slope rooms schedule the floor position update for later rather than doing it
                // now.
                if (room.type == RoomType.slopeRoom)
                {
                    entity.UpdateFloorPositionSometimeInTheFuture(room);
                }

                if (entity.collisionEntity != null)
                {
                    entity.collisionEntity.ForceUpdate();
                }
                
                // The room is forced only when the entity has not picked one up itself.
                if (entity.currentRoom == null)
                    entity.ForceRoomUpdate(room);

                // Abilities and actions become tool usages; a null returned by Create is skipped.
                if (entity.stats.abilities != null && entity.stats.abilities.Length > 0)
                {
                    foreach (System.Type ability in entity.stats.abilities)
                    {
                        EnemyAbilityHandler setAbility = EnemyAbilityHandler.Create(ability, entity);
                        if (setAbility != null)
                        {
                            entity.AddToolUsage(setAbility);
                        }
                    }
                }

                if (entity.stats.actions.Length > 0)
                {
                    foreach (System.Type action in entity.stats.actions)
                    {
                        EntityActionHandler setAction = EntityActionHandler.Create(action, entity);
                        if (setAction != null)
                        {
                            entity.AddToolUsage(setAction);
                        }
                    }
                }

                // Path-blocking entities get a fixed 0.05 floor offset; others use the offset
                // computed by the caller.
                entity.floorOffset = entity.blocksPath ? 0.05f : floorOffset;
                entity.targetFloorOffset = entity.floorOffset;

                // Unless overrideAI is set, a non-empty profile name in the stats replaces the
                // passed profile; a null profile falls back to the manager's default AI.
                if (!overrideAI)
                {
                    if (entity.stats.aiProfile != null && entity.stats.aiProfile.Length > 0)
                        aiProfile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(entity.stats.aiProfile);
                }

                entity.ai.SetProfile(aiProfile ?? MonoSingleton<EntityAIProfileManager>.instance.defaultAI);

                entity.ai.SetState(EntityAI.State.idle);

                RandomSpriteContainer rsc = clone.GetComponent<RandomSpriteContainer>();
                if (rsc != null)
                {
                    rsc.SetRandomSprite();
                }
                // A mount spawns a rider at its own level and mounts it when one is returned.
                MountableEntity mount = entity.GetComponent<MountableEntity>();
                if (mount != null)
                {
                    //only works for enemies, since entity creation must be synced
                    Enemy rider = mount.SpawnRider(entity.stats.level);
                    if (rider != null)
                    {
                        mount.Mount(rider);
                    }
                }

                // The entity is enabled here only once the GameMap has finished startup; before
                // that its disabled state is left unchanged.
                if (MonoSingleton<IMap>.instance != null && ((GameMap)MonoSingleton<IMap>.instance).finishedStartup)
                {
                    entity.disabled = false;               
                }
            }

            return entity;
        }

        return null;
    }
	#endregion
}
