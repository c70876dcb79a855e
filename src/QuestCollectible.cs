/*
 * Tracks a map quest's collectible progress, per item type and per environment sample.
 * QuestItemHandler belongs to one RandomEvent and reads quest data from the current GameMap's
 * MapTargetQuest. GenerateCollectibles builds one QuestCollectible per required item type,
 * restores saved progress and creates the outstanding quest items. AssignCollectibles then hands
 * those items to enemies as extra loot, spawning enemies when too few exist. Pickup handlers
 * follow network roles: an unsynced call on a client only sends a request and returns. The host
 * applies the change and broadcasts it, and synced calls also remove the world object.
 * GenerateCollectibles must run before AssignCollectibles and before OnItemCollected(byte),
 * because it creates the item array and lists.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class QuestCollectible
{
	/// <summary>
	/// GenerateCollectibles passes null here.
	/// </summary>
	public EventQuest.Collectible template;
	
	/// <summary>
	/// Items created for this type that are still in the world. Each is handed to a different enemy
	/// by AssignCollectibles and removed from the list on pickup.
	/// </summary>
	public List<InventoryQuestMiscItem> items;

    /// <summary>
    /// Filled from the quest amount by a byte cast that keeps only the low 8 bits, so 300 becomes
    /// 44.
    /// </summary>
    public byte count;

    public byte collected;

    /// <summary>
    /// Model name used both to create items and to match environment samples by their ItemName.
    /// </summary>
    public string itemName;

    public QuestCollectible(EventQuest.Collectible collectible, string itemName)
	{
        template = collectible;
		count = 0;
		collected = 0;
		items = new List<InventoryQuestMiscItem>();
        this.itemName = itemName;
	}
}

/// <summary>
/// One slot per required environment sample. GenerateCollectibles creates each slot with a null
/// name and a running index.
/// </summary>
public class QuestEnvironmentSample
{
    public int index;
    public string name;
    public bool collected;

    public QuestEnvironmentSample(string name, int index)
    {
        this.name = name;
        this.index = index;
    }
}

public class QuestItemHandler
{
	private RandomEvent randomEvent;
	/// <summary>
	/// Indexed by the itemIndex given in MarkAsQuestCollectible. A slot is set to null on pickup,
	/// so a repeated network index is ignored.
	/// </summary>
	private InventoryQuestMiscItem[] items;
	/// <summary>
	/// The list position equals an item's itemTypeIndex, which OnItemCollected uses for lookups.
	/// </summary>
	private List<QuestCollectible> collectibleList;

    public GameEntity bountyTarget;

    /// <summary>
    /// Keys 0..n-1 are added with null values by GenerateCollectibles for sample quests.
    /// </summary>
    public Dictionary<int, EnvironmentSample> environmentSamples = new Dictionary<int, EnvironmentSample>();
    public List<QuestEnvironmentSample> environmentSampleList = new List<QuestEnvironmentSample>();
    private int environmentSampleCount = 0;

    public QuestItemHandler(RandomEvent parentEvent)
	{
		randomEvent = parentEvent;
		collectibleList = new List<QuestCollectible>();
	}

	public List<QuestCollectible> collectibles
	{
		get { return collectibleList; }
	}

    /// <summary>
    /// The target must be non-null; it is flagged and the objective text is refreshed right away.
    /// </summary>
    public void SetBountyTarget(GameEntity target)
    {
        bountyTarget = target;
        target.IsBountyTarget = true;
        UpdateBountyQuestObjectiveText();
    }

    /// <summary>
    /// The translation is looked up on the unformatted "Kill {0}" before the name is inserted. A
    /// dead target's line is struck through, for example "* [s]Kill X[/s]".
    /// </summary>
    private void UpdateBountyQuestObjectiveText()
    {
        MapTargetQuest quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
        string objective = string.Format(Language.GetTranslationByOriginal("Kill {0}"), bountyTarget.name);
        string objectiveText = quest.questDescription + "\n\n";
        if (bountyTarget.dead)
        {
            objectiveText += string.Format("* [s]{0}[/s]", objective);
        }
        else
        {
            objectiveText += string.Format("* {0}", objective);
        }
        MessageDisplay.instance.ShowQuestObjective(quest, objectiveText);
    }

    public void OnBountyTargetKilled()
    {
        UpdateBountyQuestObjectiveText();
    }

    /// <summary>
    /// Links the first map collectible that is still unlinked and whose PrefabName equals the
    /// sample's name, in both directions. An already-collected sample is disabled at once;
    /// otherwise a minimap marker is created only if the room has been visited. With no match, the
    /// sample stays unlinked.
    /// </summary>
    public void OnEnvironmentSampleInstantiated(EnvironmentSample es, Room roomWhereInstantiated)
    {
        MapTargetQuest data = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

        int i = 0;
        foreach (MapTargetQuest.MapTargetCollectible collectible in data.RealCollectibles)
        {
            if (collectible.instantiatedSample == null && collectible.PrefabName == es.SampleName)
            {
                collectible.instantiatedSample = es;
                es.sampleData = collectible;

                if (collectible.Collected)
                    es.Disable();
                else if (roomWhereInstantiated.visited)
                    CombatMiniMap.instance.CreateMarker(es.gameObject, Color.white, CombatMiniMapMarker.MarkerType.environmentSample);

                break;
            }
            i++;
        }
    }

    /// <summary>
    /// Sample quests check the map-level Collected flags; other quests compare collected against
    /// count for each type. With nothing to check, the result is true.
    /// </summary>
    public bool HaveAllItemsBeenCollected()
	{
        MapTargetQuest data = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

        if (randomEvent.quest.mapQuestType == MapQuestType.collectSamples)
        {
            foreach (MapTargetQuest.MapTargetCollectible collectible in data.RealCollectibles)
            {
                if (!collectible.Collected)
                    return false;
            }
        }
        else
        {
            foreach (QuestCollectible collectible in collectibleList)
            {
                if (collectible.collected < collectible.count)
                    return false;
            }
        }
        
		return true;
	}

	/// <summary>
	/// A line is struck through only when collected equals count exactly. The counter puts a blank
	/// line between entries but none after the last, so 1/3 and 2/2 give "* A (1/3)", a blank line,
	/// then "* [s]B (2/2)[/s]".
	/// </summary>
	public void UpdateObjectiveText()
	{
        MapTargetQuest data = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

        var text = data.questDescription + "\n\n";

        var totalCollectibles = collectibleList.Count;
		foreach (var collectible in collectibleList)
		{
			var completed = collectible.collected == collectible.count;
			text += "* " + (completed ? "[s]" : string.Empty) + collectible.itemName + " (" + collectible.collected +
			        "/" + collectible.count + ")" + (completed ? "[/s]" : string.Empty) +
			        (--totalCollectibles <= 0 ? string.Empty : "\n\n");
		}

        if (randomEvent.quest.isRandomized) // use the level's quest box when it's a randomized quest
            MessageDisplay.instance.ShowQuestObjective(data, text);
        else
            MessageDisplay.instance.ShowQuestObjective(randomEvent, text);
    }

	/// <summary>
	/// Network entry point: indices out of range or already cleared are ignored, and the pickup is
	/// treated as synced.
	/// </summary>
	public void OnItemCollected(byte itemIndex)
	{
		if (itemIndex >= items.Length || items[itemIndex] == null)
			return;

		OnItemCollected(items[itemIndex], true);
	}

    /// <summary>
    /// Network entry point for samples: the index is into RealCollectibles, and bad indices are
    /// ignored.
    /// </summary>
    public void OnEnvironmentSampleCollected(byte itemIndex)
    {
        MapTargetQuest data = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

        if (itemIndex >= data.RealCollectibles.Count || data.RealCollectibles[itemIndex] == null)
            return;

        OnEnvironmentSampleCollected(data.RealCollectibles[itemIndex].instantiatedSample, true);
    }

    /// <summary>
    /// Sound, pickup effect and cursor reset run on every call; only synced calls disable the
    /// sample object.
    /// </summary>
    public void OnEnvironmentSampleCollected(EnvironmentSample sample, bool isSynced = false)
    {
        AudioHandler.instance.PlaySoundFromGO(sample.gameObject, CombatSound.environmentalQuestItem);
        UnityEngine.Object.Instantiate(MonoSingleton<EffectContainer>.instance.envSamplePickupEffectPrefab, sample.transform.position, Quaternion.identity);
        MonoSingleton<CombatUI>.instance.OnCursorLeave(sample.gameObject);

        if (isSynced)
            sample.Disable();

        // On a client, a local pickup changes no state here; the change arrives later as a synced
        // call.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced)
        {
            ClientSend.WorldSync.PickUpEnvironmentSample(sample.sampleData);
            return;
        }
        

        MapTargetQuest data = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

        // Marks the matching map collectible, then increments every QuestCollectible whose
        // itemName equals that collectible's ItemName.
        foreach (MapTargetQuest.MapTargetCollectible collectible in data.RealCollectibles)
        {
            if (collectible.instantiatedSample == sample)
            {
                collectible.Collected = true;

                foreach (QuestCollectible col in collectibleList)
                {
                    if (collectible.ItemName == col.itemName)
                        col.collected++;
                }
            }
        }

        UpdateObjectiveText();

        // The host broadcasts only after applying the change locally.
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.WorldSync.PickUpEnvironmentSample(sample.sampleData);
    }

    /// <summary>
    /// The item must still be in its type's list; otherwise the call logs and stops without
    /// counting. A valid pickup increments collected, removes the item, refreshes the text and
    /// clears its array slot. The loot object is destroyed here only for synced calls.
    /// </summary>
    public void OnItemCollected(InventoryQuestMiscItem item, bool isSynced = false)
	{
        Debug.Log(string.Format("Picked up quest item {0}", item.name));
        if (item.loot != null)
            MonoSingleton<CombatUI>.instance.OnCursorLeave(item.loot.gameObject);

        if (isSynced && item.loot != null)
            item.loot.CreateEffectAndDestroyItem();

        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient && !isSynced)
        {
            ClientSend.WorldSync.PickUpQuestItem(item);
            return;
        }
        
		if (!collectibleList[item.itemTypeIndex].items.Contains(item))
		{
            Debug.Log("Item was not found on the list!");
			return;
		}

		collectibleList[item.itemTypeIndex].collected++;

        Debug.Log(string.Format("Number of collected items of itemTypeIndex {0} is now {1}", item.itemTypeIndex, collectibleList[item.itemTypeIndex].collected));

        if (collectibleList[item.itemTypeIndex].items.Contains(item))
        {
            Debug.Log("Removing item from list");
            collectibleList[item.itemTypeIndex].items.Remove(item);
        }

        UpdateObjectiveText();
		items[item.itemIndex] = null;

        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
            HostSend.WorldSync.PickUpQuestItem(item);
    }

	/// <summary>
	/// Makes one QuestCollectible per entry of the quest's Collectibles, with the key as item name
	/// and the value as amount. index sums the counts to size the item array. Saved collectedItems
	/// values are applied in order, so the nth value goes to the nth type. Sample quests get one
	/// sample slot per required sample, numbered across types: counts 2 and 3 give slots 0 to 4.
	/// </summary>
	public void GenerateCollectibles()
	{
        Debug.Log("GenerateCollectibles()");

		var index = 0;

        int collectedItemIndex = 0;

        var collectibles = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;

        int envSampleIndex = 0;
		foreach (var collectible in collectibles.Collectibles)
		{
			var questCollectible = new QuestCollectible(null, collectible.Key);
			questCollectible.count = (byte)collectible.Value;
            Debug.Log(string.Format("Collectible {0} - amount {1}", collectible.Key, collectible.Value));
			collectibleList.Add(questCollectible);
			index += questCollectible.count;

			if (collectibles != null && collectibles.collectedItems != null && collectedItemIndex < collectibles.collectedItems.Length)
				questCollectible.collected = collectibles.collectedItems[collectedItemIndex++];

            if (collectibles.data.quest.mapQuestType == MapQuestType.collectSamples)
            {
                for (int i = 0; i < questCollectible.count; i++)
                {
                    environmentSamples.Add(envSampleIndex, null);
                    environmentSampleList.Add(new QuestEnvironmentSample(null, envSampleIndex));

                    envSampleIndex++;
                }
            }
        }

		// Sized for the full count, but only outstanding items are created. With count 5 and 2
		// already collected, 3 items fill the first slots and the rest stay null.
		items = new InventoryQuestMiscItem[index];

		byte itemIndex = 0;
		byte collectibleIndex = 0;
		
        if (collectibles.data.quest.mapQuestType != MapQuestType.collectSamples)
        {
            foreach (var collectible in collectibleList)
            {
                // Restored progress reduces how many items are made; if collected exceeds count,
                // none are made.
                int count = collectible.count - collectible.collected;

                int counter = 0;

                for (var i = 0; i < count; i++)
                {
                    // A result that is not an InventoryQuestMiscItem is skipped, so fewer items
                    // than required can exist; the log below shows both numbers.
                    var actualItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(collectible.itemName, randomEvent.eventLevel) as InventoryQuestMiscItem;

                    if (actualItem != null)
                    {
                        counter++;
                        collectible.items.Add(actualItem);
                        items[itemIndex] = actualItem;
                        // itemIndex advances only on success, keeping indices dense.
                        // collectibleIndex advances for every type, even when no item was made, so
                        // it always equals the type's list position.
                        actualItem.MarkAsQuestCollectible(itemIndex++, collectibleIndex, this);
                    }
                }

                Debug.Log(string.Format("items required: {0} - items created: {1}", count, counter));
                collectibleIndex++;
            }
        }

        UpdateObjectiveText();
    }

	/// <summary>
	/// Works only on an OutsideMap. For each type with outstanding items, valid enemy types come
	/// from MapQuestManager, limited to the quest's enemy group when the quest is randomized. Types
	/// with no valid enemy types are skipped and keep their items unassigned.
	/// </summary>
	public void AssignCollectibles()
	{
		var map = MonoSingleton<IMap>.instance as OutsideMap;
        var quest = ((GameMap)MonoSingleton<IMap>.instance).mapTarget.quest;
        if (map == null)
		{
			Debug.LogError("Unable to determine map type for map " + MonoSingleton<IMap>.instance + " - can't create collectibles!");
			return;
		}

		var zoneType = map.zoneType;
		var bunkerType = map.bunkerType;

        Debug.Log("Number of different types of collectibles: " + collectibleList.Count);

        foreach (var collectible in collectibleList)
        {
            var enemiesRequired = collectible.items.Count;

            Debug.Log(string.Format("enemies required for collectibles: {0}", enemiesRequired));

            if (enemiesRequired == 0)
                continue;

            var enemyTypes = MonoSingletonMultiScene<MapQuestManager>.instance.GetValidEnemyTypesForQuestItem(collectible.itemName, zoneType, bunkerType, quest.data.quest.isRandomized? quest.enemyGroup : null);

            if (enemyTypes.Count == 0)
            {
                Debug.LogError("Could not find valid enemy types for collectable quest item '" + collectible.itemName + "'!");
                continue;
            }

            var entities = ((GameMap)map).FindEntitiesMatchingTypes(enemyTypes, true, true);

            int itemIndex = 0;

            Debug.Log(string.Format("Found {0} potential enemy to get drops", entities.Count));

            // A chosen enemy is removed from the pool, so no enemy carries two items of the same
            // type. With 3 items and 2 enemies, each enemy gets one and 1 item is left for spawned
            // enemies.
            while (entities.Count != 0 && enemiesRequired > 0)
            {
                var randomPos = Random.Range(0, entities.Count);
                var entity = entities[randomPos];

                Debug.Log(string.Format("{0}: Adding additional loot item for item index {1}", entity, itemIndex + 1));
                entity.AddAdditionalLootItem(collectible.items[itemIndex++]);

                entities.RemoveAt(randomPos);
                enemiesRequired--;
            }

            // Spawned enemies take the remaining items in order. If fewer spawn than needed, the
            // leftover items stay unassigned.
            if (enemiesRequired != 0)
            {
                Debug.Log(string.Format("Not enough enemies for all loot items, need to spawn an additional {0} enemies.", enemiesRequired));
                var enemies = SpawnAdditionalEnemies(enemiesRequired, enemyTypes);

                Debug.Log(string.Format("Spawned {0} additional enemies.", enemies.Count));
                
                foreach (var enemy in enemies)
                {
                    if (itemIndex >= collectible.items.Count)
                        break;

                    Debug.Log(string.Format("{0}: Adding additional loot item for item index {1}", enemy, itemIndex + 1));
                    enemy.AddAdditionalLootItem(collectible.items[itemIndex++]);
                }
            }
        }
    }
	
	/// <summary>
	/// Tries count times, each time with a randomly chosen enemy type. The do-while runs up to 21
	/// lookups and discards models whose stats include the stealth ability. A type with no usable
	/// model is skipped, so the result can be shorter than count.
	/// </summary>
	private List<GameEntity> SpawnAdditionalEnemies(int count, List<string> enemyTypes)
	{
		var returnList = new List<GameEntity>();
		if (enemyTypes.Count > 0)
		{
			for (var i = 0; i < count; i++)
			{
				var enemyType = enemyTypes[Random.Range(0, enemyTypes.Count)];
				GameObject entityToSpawn = null;

				//Try for a few times here, as some of the variants might have no valid model...
                int tries = 20;
				do
				{
                    if (EntityModelManager.instance.IsModelGroup(enemyType))
					{
						entityToSpawn = EntityModelManager.instance.GetRandomModel(enemyType, randomEvent.eventLevel);
                    }
					else
					{
						entityToSpawn = EntityModelManager.instance.GetModel(enemyType);
                    }

					var stats = entityToSpawn == null ? null : MonoSingletonMultiScene<EnemyStatHandler>.instance.GetEntityStats(entityToSpawn.GetComponent<ModelInfo>().modelName);
					if (stats != null && stats.abilities.Contains(typeof(EnemyAbility_Stealth)))
					{
						entityToSpawn = null;
					}
                } while (entityToSpawn == null && tries-- > 0);

				if (entityToSpawn != null)
				{
					var potentialSpawnRooms = ((GameMap)MonoSingleton<IMap>.instance).GetPotentialSpawnRoomsForEnemyType(enemyType);
                    // Prefers a random room valid for the enemy type and falls back to
                    // GetRandomRoom with a warning.
                    Room roomToSpawn = potentialSpawnRooms.Count > 0 ? potentialSpawnRooms.GetRandom() : MonoSingleton<IMap>.instance.GetRandomRoom(MonoSingleton<IMap>.instance.startRoom);
                    if (potentialSpawnRooms.Count == 0)
					{
						Debug.LogWarning("Could not find a valid spawn room for additional quest item enemy, spawning to any room...");
					}
					var ent = Enemy.Spawn(entityToSpawn, MonoSingleton<EntityAIProfileManager>.instance.GetProfile("enemy_default"), roomToSpawn) as GameEntity;
					var enemy = ent as Enemy;

                    Debug.Log(string.Format("Spawned {0}", enemy.stats.entityName));


                    if (enemy != null)
						enemy.spawnRoom = roomToSpawn;
					// The new entity is also registered with the spawn room's random event.
					roomToSpawn.randomEvent.entities.Add(ent);
					returnList.Add(ent);
				}
			}
		}

		return returnList;
	}
}
