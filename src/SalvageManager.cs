/*
 * Runs the salvage screen shown after an enemy ship on the map has been claimed. Start opens it,
 * and the salvage button rolls loot from the salvage table into unidentified items.
 * ProgressSalvaging then fills a progress bar over about twelve seconds, adding matter and
 * revealing item names at random points. Leaving after salvaging plays a timed sequence that
 * removes the ship; leaving without salvaging just fades the UI blocker out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;

public class SalvageManager: MonoBehaviour {

  bool isSalvaging;
  bool shipRemoving;

  public GameObject salvageRoot;

  public GameObject salvageButton;
  public UILabel itemsListLabel;
  public UIProgressBar progressBar;
  public UILabel progressBarLabel;
  public TweenAlpha alphaTweener; // for progress bar text
  public UILabel exitLabel;
  public GameObject exitButton;

  public GameObject uiBlocker;

  public GameObject salvageShipBox;
  public UIPlayTween blockerAlphaTweener;
  public TweenAlpha blockerAlpha;


  /// <summary>
  /// Parallel lists: each name is shown once the bar reaches its paired threshold, and both entries
  /// are removed together.
  /// </summary>
  List<string> itemNames;
  List<float> itemSpawnTimes;

  bool salvaged;

  static SalvageManager myInstance;

  public bool salvagingActive { get {
      return isSalvaging;
    } }

  public bool shipBeingRemoved { get {
      return shipRemoving;
    } }

  public static SalvageManager instance { get {
      return myInstance;
    } }

  /// <summary>
  /// The first instance is kept; later ones leave the static reference unchanged.
  /// </summary>
  void Awake() {
    if (myInstance == null) {
      myInstance = this;
    }
  }

  /// <summary>
  /// The waits stage the removal: after 1.3 s the particles, after 1.15 s more the shake and ship
  /// removal, and after 0.35 s more the UI closes. shipRemoving stays true for the whole 2.8 s.
  /// </summary>
  IEnumerator RemoveShipAfterAWhile() {
    shipRemoving = true;
    NGUITools.SetActive(uiBlocker, true);
    yield return new WaitForSeconds(1.3f);
    GalaxyMap.instance.InstantiateShipDestructionParticles();
    yield return new WaitForSeconds(1.15f);
    //Shake camera
    MouseCameraPan.instance.ShakeCamera(0.075f, 0.5f);
    ((EnemyShipTarget)Singleton<MapManager>.instance.map).RemoveShip();
    yield return new WaitForSeconds(0.35f);
    shipRemoving = false;
    NGUITools.SetActive(uiBlocker, false);
    NGUITools.SetActive(salvageRoot, false);

  }

  public void OnKeepExploringButtonPressed() {
    if (salvaged) {
      StartCoroutine(RemoveShipAfterAWhile());
    } else {
      // The blocker fade is played in reverse below, and this waits out its duration before hiding
      // the UI.
      StartCoroutine(DeactivateBlockerLater());
    }
    NGUITools.SetActive(salvageShipBox, false);
    isSalvaging = false;
    blockerAlphaTweener.Play(false);
  }

  IEnumerator DeactivateBlockerLater() {
    yield return new WaitForSeconds(blockerAlpha.duration);
    NGUITools.SetActive(uiBlocker, false);
    NGUITools.SetActive(salvageRoot, false);
  }


  public void OnSalvageButtonPressed() {
    NGUITools.SetActive(salvageButton, false);
    NGUITools.SetActive(exitButton, false);
    // Loot tables are parsed at level 100 before the salvage table is rolled, and each item is
    // created at level 100 with its drop's quality.
    MonoSingletonMultiScene<LootTableHandler>.instance.ParseLootTables(
      level: 100);
      var drops = MonoSingletonMultiScene<LootTableHandler>.instance.GetRandomLoot("salvage_table",
      new int[][] {
      new int[] { 100 }
      }
      , 0, -1, null);
    itemsListLabel.text = string.Format("[ccffffff]{0} ", Language.GetTranslationByOriginal("Salvaged items:"));
    itemNames = new List<string>();
    itemSpawnTimes = new List<float>();

    foreach (DroppedLootContainer item in drops[0]) {
      InventoryItem invItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(item.template.lootName, 100, item.quality,
        true, true, true, true);
      // Each line starts with a color tag built from the item's quality color divided by 255,
      // followed by the unidentified name.
      itemNames.Add("\n[" + (ItemQualityColors.Colors[(int)invItem.actualQuality] / 255f).ToHex() + "]" + invItem.unidentifiedName);
      itemSpawnTimes.Add(Random.Range(0f, 1f));

      // Salvaged items are unidentified
      Singleton<InventoryManager>.instance.AddToUnidentifiedItems(invItem);
    }
    NGUITools.SetActive(progressBar.gameObject, true);
    progressBar.value = 0;
    StartCoroutine(ProgressSalvaging());
  }

  IEnumerator ProgressSalvaging() {
    float matterGenerated = 0;
    do {
      // Each frame adds deltaTime/12, so the bar fills in about 12 seconds. Matter grows in step,
      // reaching danger level × 15 for a full bar, e.g. 60 kg at danger 4.
      progressBar.value += Time.deltaTime / 12f;
      MonoSingletonMultiScene<GameManager>.instance.ship.AddMatter(
        Time.deltaTime / 12f * Singleton<MapManager>.instance.map.mapGenerationInitialDangerLevel * 15f);

      matterGenerated += Time.deltaTime / 12f * Singleton<MapManager>.instance.map.mapGenerationInitialDangerLevel * 15f;
      if (progressBar.value > 1) {
        progressBar.value = 1;
      }

      // The i-- after removal keeps the loop from skipping the entry that shifts into slot i.
      for (int i = 0; i < itemNames.Count; i++) {
        if (itemSpawnTimes[i] <= progressBar.value) {
          itemSpawnTimes.RemoveAt(i);
          itemsListLabel.text += itemNames[i];
          itemNames.RemoveAt(i);
          i--;
        }
      }
      yield return null;
    } while (progressBar.value < 1f);
    // The total shown is the matter actually added, printed with one decimal.
    string line = string.Format(Language.GetTranslationByOriginal("{0} kg matter"), matterGenerated.ToString("N1"));
    itemsListLabel.text += "\n[ffffffff]+" + line;
    progressBarLabel.text = Language.GetTranslationByOriginal("Complete");
    alphaTweener.value = 1;
    alphaTweener.enabled = false;
    NGUITools.SetActive(exitButton, true);
    exitLabel.text = Language.GetTranslationByOriginal("Exit");
    // Tells OnKeepExploringButtonPressed to remove the ship on exit.
    salvaged = true;
  }

  // Use this for initialization
  void Start() {
    isSalvaging = false;

    // The screen opens only when the current map target is a claimed enemy ship; the cast requires
    // map to be a MapTarget.
    if (Singleton<MapManager>.instance.map != null &&
        ((MapTarget)Singleton<MapManager>.instance.map).targetType == MapTargetType.enemyShip &&
        Singleton<MapManager>.instance.map.claimed) {
      isSalvaging = true;
      salvaged = false;

      NGUITools.SetActive(salvageRoot, true);
      NGUITools.SetActive(salvageShipBox, true);
      NGUITools.SetActive(uiBlocker, true);
      blockerAlphaTweener.Play(true);
    }
  }

  // Update is called once per frame
  void Update() {

  }
}
