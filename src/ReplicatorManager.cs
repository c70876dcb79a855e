/*
 * Replicates an inventory item as a timed process. StartReplicationProcess rolls a failure chance
 * from the item's quality, packet type, tech-tree unlocks and replication multiplier. It then
 * either clones the item and applies unlocked technology upgrades, or returns null; either way it
 * records the template and the start and end times and starts a looping materialize sound. Process
 * must be ticked each frame: once the 2.5-second window passes it raises
 * OnReplicationProcessFinish with the template and the replica (null on failure), clears the state
 * and stops the sound. A processEnds of 0 marks the idle state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ReplicatorManager: Singleton<ReplicatorManager> {

  InventoryItem templateItem;
  /// <summary>
  /// Null while a failed replication is running, and passed as the replicate argument of the finish
  /// event.
  /// </summary>
  InventoryItem replicatedItem;

  /// <summary>
  /// Time.time stamps of the current run; Process resets both to 0 when it finishes the run.
  /// </summary>
  float processStarted;
  float processEnds;

  /// <summary>
  /// The first handle belongs to the replication process and the second only to the public Member
  /// methods, so neither overwrites the other.
  /// </summary>
  FMOD.Studio.EventInstance materializingSoundInstance;
  FMOD.Studio.EventInstance materializingSoundInstance2;


  public delegate void OnReplicationProcessFinishCB(InventoryItem template, InventoryItem replicate);
  public event OnReplicationProcessFinishCB OnReplicationProcessFinish;

  public InventoryItem ItemBeingReplicated { get {
      return templateItem;
    } }

  public float replicationProgress { get {
      // Goes from 0 at the start to 1 at processEnds, and keeps growing past 1 until Process
      // resets processStarted.
      return (Time.time - processStarted) / GetReplicationProcessTime();
    } }

  public float replicationStarted { get {
      return processStarted;
    } }

  public float replicationEnds { get {
      return processEnds;
    } }

  public bool processRunning { get {
      return (processEnds != 0);
    } }

  public float GetReplicaMatterCost(InventoryItem item) {
    bool isSpecial = false;
    if (item is InventoryMatterPacketMiscItem || item is InventoryFuelPacketMiscItem) {
      isSpecial = true;
    }
    // Matter and fuel packets always cost their full MatterToReplicate amount; any other item
    // costs 80% of it once general_IV is achieved, e.g. 50 becomes 40.
    if (isSpecial) {
      return item.MatterToReplicate(isFuelOrMatterItem: isSpecial);
    } else {
      return (TechTree.local.general_IV.achieved ? 0.8f : 1f) * item.MatterToReplicate(isFuelOrMatterItem: isSpecial);
    }
  }

  // 0 = lowest failurechance, 1 = highest
  public float GetReplicaFailureRate(InventoryItem item) {
    // Quest items in the tutorial galaxy never fail.
    if (item is InventoryQuestMiscItem && MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
      return 0;
    }

    float rate = 0;

    // increase failure change with quality
    switch (item.actualQuality) {
    case ItemQuality.poor:
      rate = 0;
      break;
    case ItemQuality.common:
      rate = 0.1f;
      break;
    case ItemQuality.uncommon:
      rate = 0.3f;
      break;
    case ItemQuality.exceptional:
      rate = 0.5f;
      break;
    case ItemQuality.rare:
      rate = 0.7f;
      break;
    case ItemQuality.epic:
      rate = 0.9f;
      break;
    case ItemQuality.artifact:
      // On its own a rate of 1.8 exceeds every roll from Random.Range(0, 1).
      rate = 1.8f;
      break;
    default:
      rate = 1.0f;
      break;
    }

    // fuel/matter packets have a fixed failure rate
    if (item is InventoryMatterPacketMiscItem || item is InventoryFuelPacketMiscItem) {
      rate = 0.2f;
    }

    // lower failure rate by technology
    if (TechTree.local.multCrysGrowCham.achieved) {
      // The reductions stack: multCrysGrowCham scales by 0.8, then general_IV by a further 0.9,
      // except that artifacts are set straight to 0.9. A rare item goes 0.7 → 0.56 → 0.504; an
      // artifact goes 1.8 → 1.44 → 0.9.
      rate *= 0.8f;
      if (item.actualQuality == ItemQuality.artifact && TechTree.local.general_IV.achieved) {
        rate = 0.9f;
      } else if (TechTree.local.general_IV.achieved) {
        rate *= 0.9f;
      }
    }

    // apply the item's replication chance multiplier
    rate = 1f - (1f - rate) * (1f+item.actualReplicationChanceMult);

    // The success chance (1 - rate) has been scaled by 1 + actualReplicationChanceMult: with rate
    // 0.504 and a multiplier of 0.5 this gives 1 - 0.496 × 1.5 = 0.256. A success chance above 1
    // gives a negative rate, which no roll falls under.
    return rate;
  }

  /// <summary>
  /// Each call overwrites the stored handle, so StopMaterializingSound has to run before the next
  /// start.
  /// </summary>
  void StartMaterializingSound() {
    AudioHandler.instance.PlayUISound(MetagameSound.downer4);
    materializingSoundInstance = FMOD_StudioSystem.instance.GetEvent(
      MetagameSoundContainer.instance.soundAssets[(int)MetagameSound.materialize]);
    AudioHandler.instance.SetEvent3DAttributes(materializingSoundInstance, AudioHandler.instance.transform.position);
    materializingSoundInstance.start();
  }

  void StopMaterializingSound() {
    // ALLOWFADEOUT lets the loop fade out, and release frees the instance once it stops.
    materializingSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    materializingSoundInstance.release(); // free up the sound instance
    AudioHandler.instance.PlayUISound(MetagameSound.downer3);
  }

  public void StartMaterializingSoundMember() {
    AudioHandler.instance.PlayUISound(MetagameSound.downer4);
    materializingSoundInstance2 = FMOD_StudioSystem.instance.GetEvent(
      MetagameSoundContainer.instance.soundAssets[(int)MetagameSound.materialize]);
    AudioHandler.instance.SetEvent3DAttributes(materializingSoundInstance2, AudioHandler.instance.transform.position);
    materializingSoundInstance2.start();
  }

  public void StopMaterializingSoundMember() {
    AudioHandler.instance.PlayUISound(MetagameSound.downer3);
    materializingSoundInstance2.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    materializingSoundInstance2.release();
  }

  float GetReplicationProcessTime() {
    // Fixed run length in seconds, used for both processEnds and replicationProgress.
    return 2.5f;
  }

  /// <summary>
  /// Polls each frame until the failed run's end time, then deducts the item's MatterToReplicate
  /// amount from the ship.
  /// </summary>
  IEnumerator RemoveMatterLater(float processEnd, InventoryItem item) {
    while (Time.time < processEnd) {
      yield return null;
    }
    bool isSpecial = false;
    if (item is InventoryMatterPacketMiscItem || item is InventoryFuelPacketMiscItem) {
      isSpecial = true;
    }
    MonoSingletonMultiScene<GameManager>.instance.ship.RemoveMatter(item.MatterToReplicate(isFuelOrMatterItem: isSpecial));
  }

  public InventoryItem StartReplicationProcess(InventoryItem item) {

    // replicating failed?
    float rndChance = Random.Range(0f, 1f);
    // A failure can only happen outside the tutorial galaxy and when exactly one copy is being
    // made. The roll fails when it lands below the failure rate, so a rate of 0.256 fails about a
    // quarter of the time.
    if (!MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && ReplicatorScreen.instance.copiesToReplicate == 1 && rndChance < GetReplicaFailureRate(item)) {
      // just start process, remove matter later and return null;
      templateItem = item;
      replicatedItem = null;

      processStarted = Time.time;
      processEnds = processStarted + GetReplicationProcessTime();
      // The coroutine runs on the GameManager and takes the matter only when the failed run ends.
      MonoSingletonMultiScene<GameManager>.instance.StartCoroutine(RemoveMatterLater(processEnds, item));

      StartMaterializingSound();

      return null;
    }

    InventoryItem replica = null;
    replica = item.Clone();
    replica.replicated = true;

    ApplyTechnologicalAchievements(replica);


    templateItem = item;
    replicatedItem = replica;

    processStarted = Time.time;
    processEnds = processStarted + GetReplicationProcessTime();

    StartMaterializingSound();

    return replica;
  }

  /// <summary>
  /// Makes an upgraded clone immediately, with no timer, failure roll, sound or matter cost, and
  /// without setting the replicated flag.
  /// </summary>
  public InventoryItem Copy(InventoryItem item) {
    InventoryItem copy = item.Clone();
    ApplyTechnologicalAchievements(copy);
    return copy;
  }

  /// <summary>
  /// Each unlocked technology activates its effect and recalculates stats at once, so later
  /// activations build on the updated stats. The casts rely on the type field matching the concrete
  /// class, and magMonopoly applies only to items whose baseName is Railgun or Sub-railgun.
  /// </summary>
  void ApplyTechnologicalAchievements(InventoryItem replica) {
    // weapon technology bonuses
    if (replica.type == InventoryItem.Type.weapon) {
      InventoryWeaponItem weapon = (InventoryWeaponItem)replica;
      if(TechTree.local.superAcidFluids.achieved) {
        weapon.ActivateSuperAcidFluids();
        weapon.CalculateActualStats();
      }
      if(TechTree.local.nanoMat.achieved) {
        weapon.ActivateNanoMaterials();
        weapon.CalculateActualStats();
      }
      if(TechTree.local.magMonopoly.achieved) {
        if(replica.baseName == "Railgun" || replica.baseName == "Sub-railgun") {
          weapon.ActivateMagneticMonopoly();
          weapon.CalculateActualStats();
        }
      }
    }

    if (TechTree.local.reflectiteAlloys.achieved && replica.type == InventoryItem.Type.armour) {
      InventoryArmorItem armor = (InventoryArmorItem)replica;
      armor.ActivateReflectiteAlloys();
      armor.CalculateActualStats();
    }
    if(TechTree.local.resilienOptLatt.achieved) {
      switch(replica.type) {
      case InventoryItem.Type.armour:
        InventoryArmorItem armor = (InventoryArmorItem)replica;
        armor.ActivateResilienceOptimizedLattices();
        armor.CalculateActualStats();
        break;
      case InventoryItem.Type.helmet:
        InventoryHelmetItem helmet = (InventoryHelmetItem)replica;
        helmet.ActivateResilienceOptimizedLattices();
        helmet.CalculateActualStats();
        break;
      }
    }
  }

  // Ticking
  public void Process() {
    // Returns at once while idle; the end is detected on the first tick after processEnds.
    if (processEnds == 0) {
      return;
    }

    if (Time.time > processEnds) {
      // The event fires before the state is cleared, so listeners can still read
      // ItemBeingReplicated.
      if (OnReplicationProcessFinish != null) {
        OnReplicationProcessFinish.Invoke(templateItem, replicatedItem);
      }

      processStarted = 0;
      processEnds = 0;

      templateItem = null;
      replicatedItem = null;

      StopMaterializingSound();
    }
  }

  public bool IsProcessing { get {
      // Compares the clock with processEnds directly, so it turns false as soon as the time
      // passes, before Process resets the state.
      if (Time.time > processEnds) {
        return false;
      }
      return true;
    } }
}
