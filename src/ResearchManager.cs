/*
 * Tracks research on inventory items. Each item gets an ItemResearch holding its cost, progress
 * and speeds, linked back through item.research and kept in researchMap and ongoingResearches.
 * Process runs at most once a second: research on alien items earns research points as it
 * advances, while other research spends points and stalls when none are left. Bonuses are then
 * added on top of the earnings, and events report point and progress changes. A research that
 * reaches its cost goes through ResearchCompleted, which identifies the item and files it
 * according to the current scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Per-item research state; ResearchManager writes the internal fields directly during its ticks.
/// </summary>
public class ItemResearch {
  internal InventoryItem item;

  /// <summary>
  /// The speed StartResearch restores. researchSpeed is the speed currently set, and
  /// activeResearchSpeed is what the last tick actually applied.
  /// </summary>
  internal int maxResearchSpeed;

  internal bool isArtifact;

  internal int researchSpeed;
  internal int activeResearchSpeed;
  internal int researchStatus;
  internal int researchCost;

  internal ItemResearch(InventoryItem invItem) {
    item = invItem;
    maxResearchSpeed = 0;

    researchSpeed = 0;
    activeResearchSpeed = 0;
    researchStatus = 0;
    researchCost = 100;

    // Alien items get a speed of 2 plus a level and quality term that is also scaled by 1 +
    // level/30, a fixed 25 in the tutorial, and a cost taken from their baseResearchPoints.
    if (item.type == InventoryItem.Type.misc && ((InventoryMiscItem)item).stats.miscType == MiscItemType.alienItem) {
      InventoryAlienMiscItem aItem = (InventoryAlienMiscItem)item;
      maxResearchSpeed = 2 + (int)((((int)(invItem.itemLevel)) + (((int)(invItem.quality)) + 1)) / 2f * 0.666f * (TechTree.local.novelConseptuFrame.achieved ? 2 : 1) * (TechTree.local.spacTimFollowRadar.achieved ? 1.25f : 1f) * (1f + aItem.itemLevel / 30f));
      if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy) {
        maxResearchSpeed = 25;
      }
      researchCost = (int)(((AlienMiscItem)aItem.stats).baseResearchPoints * (TechTree.local.novelConseptuFrame.achieved ? 1.05f : 1f));
      isArtifact = true;
    } else {
      // Integer division applies inside the cost: level 10 with actualQuality 2 gives (10 + 3/2) ×
      // 9 = (10 + 1) × 9 = 99. The speed for the same item is (10 + 3) / 2 × 0.666 = 4.33,
      // truncated to 4, or 8 (8.66) with novelConseptuFrame.
      researchCost = (int)(((int)(invItem.itemLevel) + ((int)(invItem.actualQuality) + 1) / 2) * 9f);
      maxResearchSpeed = (int)((((int)(invItem.itemLevel)) + (((int)(invItem.actualQuality)) + 1)) / 2f * 0.666f * (TechTree.local.novelConseptuFrame.achieved ? 2 : 1) * (TechTree.local.spacTimFollowRadar.achieved ? 1.25f : 1f));
    }
  }

  /// <summary>
  /// Restores a saved research. Only alien items get a maxResearchSpeed here (quality + 1); for
  /// other items it stays 0, and StartResearch then falls back to 5.
  /// </summary>
  internal ItemResearch(InventoryItem invItem, int speed, int status, int cost) {
    item = invItem;

    activeResearchSpeed = 0;
    researchSpeed = speed;
    researchStatus = status;
    researchCost = cost;

    if (item.type == InventoryItem.Type.misc && ((InventoryMiscItem)item).stats.miscType == MiscItemType.alienItem) {
      InventoryAlienMiscItem aItem = (InventoryAlienMiscItem)item;
      maxResearchSpeed = (int)aItem.quality + 1;
      isArtifact = true;
    }
  }

  public int speed { get {
      return researchSpeed;
    } }

  public int activeSpeed { get {
      return activeResearchSpeed;
    } }

  public int status { get {
      return researchStatus;
    } }

  public int cost { get {
      return researchCost;
    } }

  public float progress { get {
      // Fraction done, e.g. a status of 45 against a cost of 99 is about 0.45.
      return ((float)researchStatus) / ((float)researchCost);
    } }

  public bool completed { get {
      return (researchStatus >= researchCost);
    } }
}

public class ResearchManager: Singleton<ResearchManager> {

  public delegate void OnItemResearchCompletedCB(InventoryItem item);
  public delegate void OnItemResearchProgressCB(InventoryItem item, float progress);
  public delegate void OnResearchPointChangeCB(int oldPoints, int newPoints);

  public event OnResearchPointChangeCB OnResearchPointChange;
  public event OnItemResearchProgressCB OnItemResearchProgress;
  public event OnItemResearchCompletedCB OnItemResearchCompleted;


  int researchPointCount;

  /// <summary>
  /// Net points spent in the current tick. It is positive when item research consumed points and
  /// negative when artifact research and bonuses produced them; researchPointsPerCycle negates it.
  /// </summary>
  int pointUsedThisCycle;

  Dictionary<InventoryItem, ItemResearch> researchMap;
  List<ItemResearch> ongoingResearches;
  /// <summary>
  /// Researches added while Process is iterating wait here and join ongoingResearches after the
  /// loop.
  /// </summary>
  List<ItemResearch> newResearches;
  bool isProcessing;

  float nextUpdateCycle; // every second

  bool itemResearchPaused;
  bool artifactResearchPaused;

  public ResearchManager() {
    // When isInstance is false the constructor returns early and leaves the collections null for
    // that object.
    if (!isInstance) {
      // return since we dont want to wake existing instance.
      return;
    }

    researchMap = new Dictionary<InventoryItem, ItemResearch>();
    ongoingResearches = new List<ItemResearch>();
    newResearches = new List<ItemResearch>();
  }

  public int researchPoints { get {
      return researchPointCount;
    } }

  public int researchPointsPerCycle { get {
      return -pointUsedThisCycle;
    } }

  public bool itemsPaused {
    get {
      return itemResearchPaused;
    } set {
      itemResearchPaused = value;
    }
  }

  public bool artifactsPaused {
    get {
      return artifactResearchPaused;
    } set {
      artifactResearchPaused = value;
    }
  }

  /// <summary>
  /// Listeners receive the old and new totals before the value changes.
  /// </summary>
  public void SetResearchPoints(int count) {
    if (OnResearchPointChange != null) {
      OnResearchPointChange(researchPointCount, count);
    }
    researchPointCount = count;
  }

  public void AddResearchPoints(int amount) {
    if (amount == 0) {
      return;
    }

    int researchPointsPrevious = researchPointCount;
    researchPointCount += amount;
    if (OnResearchPointChange != null) {
      OnResearchPointChange(researchPointsPrevious, researchPointCount);
    }
  }

  public void RemoveResearchPoints(int amount) {
    if (amount == 0) {
      return;
    }

    int researchPointsPrevious = researchPointCount;
    // There is no lower bound, so the total can go negative.
    researchPointCount -= amount;

    if (OnResearchPointChange != null) {
      OnResearchPointChange(researchPointsPrevious, researchPointCount);
    }
  }


  /* Hz execute cycle */
  public void Process() {
    float current = Time.time;

    // Returns until the time set by the last tick that had work has passed.
    if (current < nextUpdateCycle) {
      return;
    }

    int researchPriorChange = researchPointsPerCycle;

    // With nothing to research, the per-cycle figure drops to 0 and nextUpdateCycle stays
    // unchanged, so this check repeats on every call.
    if (ongoingResearches.Count == 0) {
      pointUsedThisCycle = 0;

      if (researchPointsPerCycle != researchPriorChange) {
        OnResearchPointsGainedChange(researchPriorChange, researchPointsPerCycle);
      }
      return;
    }

    pointUsedThisCycle = 0;
    nextUpdateCycle = current + 1; // hz

    int researchPointsPrevious = researchPointCount;


    int gainedResearchPoints = 0;
    int researchTickedItems = 0;


    float researchSpeedMultiplier = 1.0f;

    // sciTechSoc is applied twice, giving 1/0.75 × 2 ≈ 2.67. With impQuantCoher as well the
    // multiplier is about 13.3, so a speed of 4 becomes (int)53.3 = 53 points per tick.
    if (TechTree.local.sciTechSoc.achieved) {
      researchSpeedMultiplier /= 0.75f;
    }

    if (TechTree.local.sciTechSoc.achieved) {
      researchSpeedMultiplier *= 2f;
    }
    if (TechTree.local.impQuantCoher.achieved) {
      researchSpeedMultiplier *= 5f;
    }


    // While this is true, AddNewResearch and AddExistingResearch buffer into newResearches.
    isProcessing = true;

    foreach (ItemResearch research in ongoingResearches) {
      int researchSpeed = (int)(researchSpeedMultiplier * research.speed);
      research.activeResearchSpeed = 0; // reset active speed

      // Completed and paused researches are skipped, but their activeResearchSpeed has already
      // been reset above.
      if (research.completed || research.speed == 0) {
        continue;
      }

      researchTickedItems++;

      // The step is the smaller of the remaining cost and the scaled speed, so the status never
      // passes the cost.
      int pointRemaining = research.cost - research.status;

      if (pointRemaining > researchSpeed) {
        pointRemaining = researchSpeed;
      }

      // Artifact research earns its step as points. Other research pays for its step and is cut to
      // the points available: a 53-point step with 20 points left advances only 20 and leaves 0.
      if (research.isArtifact) {
        gainedResearchPoints += pointRemaining;
        researchPointCount += pointRemaining;
        pointUsedThisCycle -= pointRemaining;
      } else {
        if (researchPointCount < pointRemaining) {
          pointRemaining = researchPointCount;
        }

        researchPointCount -= pointRemaining;
        pointUsedThisCycle += pointRemaining;
      }

      research.researchStatus += pointRemaining;

      research.activeResearchSpeed = pointRemaining;

      if (research.completed) {
        // Completion is reported instead of a final progress event.
        ResearchCompleted(research);
      } else if (OnItemResearchProgress != null) {
        OnItemResearchProgress(research.item, research.progress);
      }
    }

    isProcessing = false;
    // add the new researches after this cycle, so we dont try modify the list we're iterating over
    if (newResearches.Count != 0) {
      foreach (ItemResearch newRes in newResearches) {
        ongoingResearches.Add(newRes);
      }
      newResearches.Clear();
    }

    if (gainedResearchPoints > 0) {
      int originalPointAmount = researchPointCount;

      // techs affecting from amount we gain each hsec
      int pointGainPerHSec = Mathf.RoundToInt(0.01f * gainedResearchPoints);

      // Bonuses apply only to points earned this tick. The base unit is 1% of the earnings,
      // rounded: 260 earned gives 3, so quantAnneal (with at least three researches ticked) adds
      // 15 and quasiEmpiricism adds (int)1.5 = 1.
      if(researchTickedItems >= 3 && TechTree.local.quantAnneal.achieved) {
        researchPointCount += 5 * pointGainPerHSec;
        pointUsedThisCycle -= 5 * pointGainPerHSec;
      }

      if(TechTree.local.quasiEmpiricism.achieved) {
        researchPointCount += (int)(0.5f * pointGainPerHSec);
        pointUsedThisCycle -= (int)(0.5f * pointGainPerHSec);
      }


      // The 6% bonus and the science lab's 10% each apply to the earnings plus the extras granted
      // so far, so they compound. Continuing the example, 6% of 276 rounds to 17, then 10% of 293
      // rounds to 29.
      if (MonoSingletonMultiScene<StartGameDialogData>.instance.questions[2].answer == 0) {
        int extraGained = researchPointCount - originalPointAmount;
        researchPointCount += Mathf.RoundToInt((gainedResearchPoints + extraGained) * 0.06f);
        pointUsedThisCycle -= Mathf.RoundToInt((gainedResearchPoints + extraGained) * 0.06f);
      }

      // improve research speed if we have a science lab
      if (MonoSingletonMultiScene<GameManager>.instance.ship.playerShip.HasModuleOfType(MainShipRoomType.scienceLab)) {
        
        int extraGained = researchPointCount - originalPointAmount;
        researchPointCount += Mathf.RoundToInt((gainedResearchPoints + extraGained) * 0.10f);
        pointUsedThisCycle -= Mathf.RoundToInt((gainedResearchPoints + extraGained) * 0.10f);
      }

    }

    // Raised on every tick that reaches this point, even when the total did not change.
    if (OnResearchPointChange != null) {
      OnResearchPointChange(researchPointsPrevious, researchPointCount);
    }

    if (researchPointsPerCycle != researchPriorChange) {
      OnResearchPointsGainedChange(researchPriorChange, researchPointsPerCycle);
    }

  }

  void ResearchCompleted(ItemResearch research) {
    // Zeroing the speed first means Process skips this research even when the item turns out to be
    // null.
    research.researchSpeed = 0; // clear research speed

    InventoryItem completeItem = research.item;
    if (completeItem == null) {
      Debug.LogError("Omg item was null!");
      return;
    }

    // The item is identified before any rewards, events or inventory moves.
    completeItem.unidentified = false;
    if (MonoSingletonMultiScene<GameManager>.instance.currentlyInTutorialGalaxy && completeItem.name == "Alien Warp Capacitor") {
      TutorialManager.instance.hasIdentifiedCapacitor = true;
    }

    // if it's not a miscitem and it's fake, remove its fakeness.
    if (completeItem.type != InventoryItem.Type.misc) {
      if (completeItem.fake) {
        completeItem.ApplyFakeness();
      }
    }

    // fuel on research
    if (completeItem is InventoryAlienMiscItem && TechTree.local.quantParallComp.achieved) {
      MonoSingletonMultiScene<GameManager>.instance.ship.AddFuel(0.3f);
    }

    // research cause gel to spawn
    if(completeItem is InventoryAlienMiscItem && TechTree.local.inspirMedRes.achieved) {
      // Range(0, 100) with ints returns 0–99, so this is a 12% chance.
      if(UnityEngine.Random.Range(0, 100) < 12) {
        InventoryItem gel = Singleton<InventoryManager>.instance.CreateRandomFromModel("Hyper Wound Gel",
          Singleton<CrewManager>.instance.GetCrewLevel(), null, true, true, true, true);
        Singleton<InventoryManager>.instance.AddToInventory(gel);
      }
    }


    // In the meta game, listeners handle the result; in combat the item is filed here directly;
    // other scenes get neither.
    if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame) {
      if (OnItemResearchCompleted != null) {
        OnItemResearchCompleted(research.item);
      }
    } else if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.combatMode) {
      // automatically move from archive to inventory, or auto-disintegrate artifacts from inventory
      if (completeItem.artifact) {
        // Artifacts leave their container, go to the archive and pay out their disintegration
        // matter.
        completeItem.RemoveFromContainer();

        Singleton<InventoryManager>.instance.AddToArchive(completeItem);

        // give matter, don't give the artifact matter as that would be spawning it again
        MonoSingletonMultiScene<GameManager>.instance.ship.AddMatter(completeItem.MatterReceivedFromDisintegration());
      } else {
        // Non-artifacts go to the inventory only when ship storage has room.
        if (!Singleton<InventoryManager>.instance.IsShipStorageFull) {
          Singleton<InventoryManager>.instance.AddToInventory(completeItem);
        }
      }

      // update inventory if it's up.
      if (InGameInventoryHandler.instance.itemGrid.gameObject.activeInHierarchy) {
        InGameInventoryHandler.instance.itemGrid.Display();
      }
    }

  }

  // this is meant for when unindentifiedItems gets modified after shootings etc.
  public void AddNewResearch(InventoryItem item) {
    // create implicit completion we can manage
    ItemResearch research = new ItemResearch(item);
    item.research = research; // link research

    // Dictionary.Add throws ArgumentException if the item already has a research entry.
    researchMap.Add(item, research);

    // just buffer new items to the list if processing
    if (isProcessing) {
      newResearches.Add(research);
    } else {
      ongoingResearches.Add(research);
    }

    // StartResearch then sets the new research to its maximum speed.
    StartResearch(item);
  }

  // for use when loading
  public void AddExistingResearch(InventoryItem item, int speed, int status, int cost) {
    // Saved researches are registered without StartResearch, so they keep the loaded speed.
    ItemResearch research = new ItemResearch(item, speed, status, cost);
    item.research = research; // link research speed
    researchMap.Add(item, research);

    if (isProcessing) {
      newResearches.Add(research);
    } else {
      ongoingResearches.Add(research);
    }
  }

  public void CleanupOldResearches() {
    foreach (ItemResearch research in ongoingResearches) {
      // Unlinks finished researches and non-artifact ones that never made progress, then drops the
      // same set from the list.
      if ((research.status == 0 && !research.item.artifact) || research.completed) {
        if (researchMap.ContainsKey(research.item)) {
          researchMap.Remove(research.item);
        }
        research.item.research = null;
      }
    }

    ongoingResearches.RemoveAll(x => { return (x.status == 0 && !x.item.artifact) || x.completed; });
  }



  // Sets to maximum research speed.
  public int StartResearch(InventoryItem item) {
    // Returns the speed that was set, or 0 when the item has no research or it is already done.
    if (!researchMap.ContainsKey(item)) {
      return 0;
    }

    ItemResearch research = researchMap[item];
    if (research.completed) {
      return 0;
    }

    // add to active researches
    if (!ongoingResearches.Contains(research)) {
      ongoingResearches.Add(research);
    }

    research.researchSpeed = research.maxResearchSpeed;
    if (research.maxResearchSpeed == 0) {
      research.researchSpeed = 5;
    }

    return research.researchSpeed;
  }

  public int IncreaseResearchSpeed(InventoryItem item) {
    if (!researchMap.ContainsKey(item)) {
      return 0;
    }

    ItemResearch research = researchMap[item];
    if (research.completed) {
      return 0;
    }

    // There is no upper cap; the incremented speed is returned.
    return research.researchSpeed += 1;
  }

  public int DecreaseResearchSpeed(InventoryItem item) {
    if (!researchMap.ContainsKey(item)) {
      return 0;
    }

    ItemResearch research = researchMap[item];
    // Stops at 0 and returns 0 without changing anything.
    if (research.completed || research.researchSpeed == 0) {
      return 0;
    }

    return research.researchSpeed -= 1;
  }

  public int SetResearchSpeed(InventoryItem item, int speed) {
    if (!researchMap.ContainsKey(item)) {
      return 0;
    }

    ItemResearch research = researchMap[item];
    if (research.completed) {
      return 0;
    }

    // Takes the value as given, with no clamp to maxResearchSpeed.
    research.researchSpeed = speed;
    return research.researchSpeed;
  }


  /* Pauses research on an item  */
  public void PauseResearch(InventoryItem item) {
    if (!researchMap.ContainsKey(item)) {
      return;
    }

    ItemResearch research = researchMap[item];
    // Pausing means a speed of 0, which Process skips; StartResearch resumes at maximum speed.
    research.researchSpeed = 0;
  }

  void OnResearchPointsGainedChange(int previousCycle, int currentCycle) {
    if (previousCycle == currentCycle) {
      return;
    }

    if (currentCycle < 0) {
      currentCycle = 0;
    }
  }

}
