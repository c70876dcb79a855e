/*
 * On the host or offline, Start spawns an empty_dummy sub-entity owned by the trap's owner at the
 * trap's position and attaches the tauntoBotLoop sound; destroying the trap deactivates the dummy.
 */
using UnityEngine;

public class TrapTauntBot : Trap
{
	GameEntity dummy;

	protected override void Start ()
	{
		base.Start();

		// Clients return before the sound is attached, as does a missing model.
		if(NetworkManager.instance.isClient)
			return;

		GameObject model = EntityModelManager.instance.GetModel("empty_dummy");

		if(model == null)
			return;
		
		Vector3 pos = myTransform.position;
		
		//create and position it
		dummy = SubEntity.SpawnSubEntity(model, room, pos, ownerEntity, true, false, true) as GameEntity;
		
		if(dummy != null)
			dummy.SetPosition(pos);

		AudioHandler.instance.AttachSoundToGameObject(CombatSound.tauntoBotLoop, gameObject, -1f);
	}

	public override void DestroySelf(bool isSynced = false)
	{
		base.DestroySelf(isSynced);

		if(dummy != null)
			dummy.Deactivate();
	}
}
