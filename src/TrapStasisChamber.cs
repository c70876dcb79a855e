/*
 * On the host or offline, the first trigger plays the stasis sound, gives the entity a 5-second
 * stasis effect credited to the owner or else to the entity itself, and destroys the trap.
 */
using UnityEngine;

public class TrapStasisChamber : Trap
{
	public override void Trigger (GameEntity entity, bool isSynced = false)
	{
		if(NetworkManager.instance.isClient && !isSynced)
			return;

		if(isTriggered)
			return;

		AudioHandler.instance.PlaySoundFromGO(entity.gameObject, CombatSound.stasisField);
		entity.actualStatics.AddNewStatusEffect(new SE_StasisFieldEffect(entity, ownerEntity ?? entity, 5f), false);

		DestroySelf();
		isTriggered = true;
	}

	public static float GetDuration (int level, ItemQuality quality)
	{
		return 5f;
	}
}
