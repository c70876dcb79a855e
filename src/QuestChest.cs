/*
 * Drives a quest reward chest that holds four loot containers. Awake marks each container as
 * async. Start lets the local player use them only until a chest has been opened, and reports each
 * use to QuestRewardHandler. SetRewardType plays the spawn animation for the chosen reward, either
 * instantly or animated with teleport sounds. ForceContainerOpen waits for a container to become
 * active and opens it. On destroy, the chest detaches itself from an elevator platform if it sits
 * in an elevator shaft.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestChest : MonoBehaviour
{
    public RoomLootContainer matterContainer;
    public RoomLootContainer fuelContainer;
    public RoomLootContainer companyContainer;
    public RoomLootContainer strangerContainer;

    public Animator animator;

    private void Awake()
    {
        matterContainer.MarkAsAsyncContainer();
        fuelContainer.MarkAsAsyncContainer();
        companyContainer.MarkAsAsyncContainer();
        strangerContainer.MarkAsAsyncContainer();
    }
    private void Start()
    {
        // One shared delegate, evaluated on each use, so all four containers lock as soon as the
        // handler records that the local player opened a chest.
        var localPlayerCanInteract = new System.Func<bool>(() => !MonoSingleton<QuestRewardHandler>.instance.localPlayerOpenedChest);
        matterContainer.roomControl.CanBeUsedByLocal = localPlayerCanInteract;
        fuelContainer.roomControl.CanBeUsedByLocal = localPlayerCanInteract;
        companyContainer.roomControl.CanBeUsedByLocal = localPlayerCanInteract;
        strangerContainer.roomControl.CanBeUsedByLocal = localPlayerCanInteract;

        matterContainer.roomControl.OnRoomControlUsed += MonoSingleton<QuestRewardHandler>.instance.OnRewardContainerOpened;
        fuelContainer.roomControl.OnRoomControlUsed += MonoSingleton<QuestRewardHandler>.instance.OnRewardContainerOpened;
        companyContainer.roomControl.OnRoomControlUsed += MonoSingleton<QuestRewardHandler>.instance.OnRewardContainerOpened;
        strangerContainer.roomControl.OnRoomControlUsed += MonoSingleton<QuestRewardHandler>.instance.OnRewardContainerOpened;
    }

    private void OnDestroy()
    {
        // Nothing is detached when no map instance is available.
        if (MonoSingleton<IMap>.instance == null)
            return;
        var room = MonoSingleton<IMap>.instance.GetRoom(transform.position);
        if (room != null && room.IsElevator())
        {
            var elevator = room as ElevatorShaft;

            elevator.elevatorPlatform.RemoveStaticObjectFromPlatform(gameObject);
        }
    }

    public void SetRewardType(QuestRewardType type, QuestGiverType questGiver, bool setImmediately)
    {
        // These two types spawn no crate.
        if (type == QuestRewardType.notSelected || type == QuestRewardType.unavailable)
            return;

        // Immediate mode jumps the animator to the spawned state with no sound; otherwise it plays
        // the spawn animation and the teleport sounds.
        if (setImmediately)
        {
            switch (type)
            {
                case QuestRewardType.fuel:
                    animator.SetTrigger("FuelCrateSpawned");
                    break;
                case QuestRewardType.matter:
                    animator.SetTrigger("MatterCrateSpawned");
                    break;
                case QuestRewardType.loot:
                    // Only a primordialAgent giver yields the stranger crate; every other giver
                    // yields the company crate.
                    animator.SetTrigger(questGiver == QuestGiverType.primordialAgent ? "StrangerCrateSpawned" : "CompanyCrateSpawned");
                    break;
            }
        }
        else
        {
            switch (type)
            {
                case QuestRewardType.fuel:
                    animator.SetTrigger("SpawnFuelCrate");
                    break;
                case QuestRewardType.matter:
                    animator.SetTrigger("SpawnMatterCrate");
                    break;
                case QuestRewardType.loot:
                    animator.SetTrigger(questGiver == QuestGiverType.primordialAgent ? "SpawnStrangerCrate" : "SpawnCompanyCrate");
                    break;
            }
            StartCoroutine(PlayTeleportSounds());
        }
    }

    private IEnumerator PlayTeleportSounds()
    {
        // The two sounds start 0.2 s and 1.1 s after the spawn trigger.
        yield return new WaitForSeconds(0.2f);

        AudioHandler.instance.PlaySoundFromGO(this.gameObject, CombatSound.transportLong);

        yield return new WaitForSeconds(0.9f);

        AudioHandler.instance.PlaySoundFromGO(this.gameObject, CombatSound.transportLong);

        yield break;
    }

    public void ForceContainerOpen()
    {
        StartCoroutine(ForceContainerOpenSometimeInTheFuture());
    }

    /// <summary>
    /// Checks every frame, in the order matter, fuel, company, stranger, and opens the first active
    /// container. The loop only ends once one is active, or when the coroutine is stopped with the
    /// object.
    /// </summary>
    private IEnumerator ForceContainerOpenSometimeInTheFuture()
    {
        while (true)
        {
            if (matterContainer.gameObject.activeInHierarchy)
            {
                matterContainer.SetAsOpened();
                break;
            }
            if (fuelContainer.gameObject.activeInHierarchy)
            {
                fuelContainer.SetAsOpened();
                break;
            }
            if (companyContainer.gameObject.activeInHierarchy)
            {
                companyContainer.SetAsOpened();
                break;
            }
            if (strangerContainer.gameObject.activeInHierarchy)
            {
                strangerContainer.SetAsOpened();
                break;
            }
            yield return null;
        }
    }
}
