/*
 * Charges the ship for the event's reward item and drops that item as physical loot beside a
 * chosen entity. Trigger does nothing unless a reward item has been set on the event. The price is
 * cast to an int before RemoveCredits, so a fractional part is dropped. GetTargetPosition picks
 * where the item lands, and InstantiateRewardItem spawns the loot prefab there, registers it with
 * the loot handler and tags it with the event room.
 */
using System;
using UnityEngine;

public class Action_BuyRewardItem : EventCinematicAction
{
	protected string entityID;

	public Action_BuyRewardItem(string dropEntityID)
	{
		entityID = dropEntityID;
	}

	public override void Trigger()
	{
		if (!(randomEvent.rewardItem == null))
		{
			MonoSingletonMultiScene<GameManager>.instance.ship.RemoveCredits((int)randomEvent.rewardItem.ActualPrice());
			InstantiateRewardItem(randomEvent.rewardItem, GetTargetPosition());
		}
	}

	protected Vector3 GetTargetPosition()
	{
		Entity entity = MonoSingleton<LandingPartyHandler>.instance.leader;
		// With "random" but no event entities, control falls through to the final branch and looks
		// up "random" as an event ID. Any null result is replaced by the leader at the return.
		if (entityID == "random" && randomEvent.entities.Count != 0)
		{
			entity = randomEvent.entities[UnityEngine.Random.Range(0, randomEvent.entities.Count)];
		}
		else if (entityID == "leader")
		{
			entity = MonoSingleton<LandingPartyHandler>.instance.leader;
		}
		else
		{
			entity = randomEvent.GetEntityByEventID(entityID);
		}
		return (entity ?? MonoSingleton<LandingPartyHandler>.instance.leader).transform.position;
	}

	public override EventAction Clone(RandomEvent myEvent)
	{
		Action_BuyRewardItem action_BuyRewardItem = new Action_BuyRewardItem(entityID);
		action_BuyRewardItem.CloneFrom(this, myEvent);
		return action_BuyRewardItem;
	}

	protected void InstantiateRewardItem(InventoryItem item, Vector3 position)
	{
		// The X and Y rotations are each 0 or 180 with even odds, and Z is any angle from 0 to
		// 360, so the item can land flipped and spun.
		Quaternion rotation = Quaternion.Euler(new Vector3((float)((UnityEngine.Random.Range(0, 2) != 1) ? 0 : 180), (float)((UnityEngine.Random.Range(0, 2) != 1) ? 0 : 180), UnityEngine.Random.Range(0f, 360f)));
		Vector3 offset = new Vector3(UnityEngine.Random.Range(-0.01f, 0.01f), UnityEngine.Random.Range(0.1f, 0.5f), 0f);
		// The entity's depth is discarded, so the loot always spawns at z = -1.
		position.z = -1f;
		GameObject lootObject = (GameObject)UnityEngine.Object.Instantiate(WeaponModelManager.instance.weaponLootPrefab, position + offset, rotation);
		LootItem lootItem = lootObject.GetComponent<LootItem>();
		lootItem.CreateItem(item);
		MonoSingletonMultiScene<LootHandler>.instance.lootableItems.Add(lootItem);
		// The loot is thrown sideways by -1 to 1 and upward by 0.2 to 1.13.
		lootObject.rigidbody.velocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(0.2f, 1.13f), 0f);
		if (lootObject.GetComponent<DontGoThroughThings>() != null)
		{
			lootObject.GetComponent<DontGoThroughThings>().ForceUpdate();
		}
		lootItem.SetSpawnRoom(randomEvent.eventRoom);
		AudioHandler.instance.PlaySoundFromPosition(position, CombatSound.lootdrop_general);
	}
}
