/*
 * At generation this spawns a single NPC in the event room at the configured position and offsets.
 * The type "crewmember" selects the NPC character prefab; any other type is looked up as a model,
 * and a missing model aborts quietly. A successfully spawned NPC is recorded through the parent's
 * spawned-enemy list. When an identifier is set, the NPC also gets that eventID and is added to
 * the event's named entities.
 */
using UnityEngine;

public class Action_SpawnNPC : Action_EnemySpawnParent
{
	private string npcType;

	private string npcIdentifier;

	private string aiProfile;

	private string npcName;

	private float positionX;

	private float positionY;

	private bool disableEntity;

	private float offsetX;

	private float offsetY;

	public Action_SpawnNPC(string type, string identifier, string AIProfile, string name, float posX, float posY, float offsetX = 0f, float offsetY = 0f, bool disable = false, bool ignoreWhenCompleted = true)
	{
		npcType = type;
		npcIdentifier = identifier;
		aiProfile = AIProfile;
		npcName = name;
		positionX = posX;
		positionY = posY;
		this.offsetX = offsetX;
		this.offsetY = offsetY;
		disableEntity = disable;
		this.ignoreWhenCompleted = ignoreWhenCompleted;
	}

	public override void Generate()
	{
		if (!WillHappen())
		{
			return;
		}
		float x = positionX;
		float y = positionY;
		GameObject model = null;
		if (npcType == "crewmember")
		{
			model = EntityModelManager.instance.npcCharacterPrefab;
		}
		else
		{
			model = EntityModelManager.instance.GetModel(npcType);
		}
		if (model == null)
		{
			return;
		}
		EntityAIProfile profile = MonoSingleton<EntityAIProfileManager>.instance.GetProfile(aiProfile);
		GameEntity gameEntity = GameEntity.SpawnNPC(model, profile, randomEvent.eventRoom, npcName, x, y, offsetX, offsetY);
		if (gameEntity != null)
		{
			AddSpawnedEnemy(gameEntity);
			if (!string.IsNullOrEmpty(npcIdentifier))
			{
				gameEntity.eventID = npcIdentifier;
				randomEvent.namedEntities.Add(npcIdentifier, gameEntity);
			}
			if (disableEntity)
			{
				// Deactivation comes after registration, so the entity still carries its eventID
				// and named-entity entry while inactive.
				gameEntity.ActuallyDeactivate();
			}
		}
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_SpawnNPC action_SpawnNPC = new Action_SpawnNPC(npcType, npcIdentifier, aiProfile, npcName, positionX, positionY, offsetX, offsetY, disableEntity, ignoreWhenCompleted);
		action_SpawnNPC.CloneFrom(this, myEvent);
		return action_SpawnNPC;
	}
}
