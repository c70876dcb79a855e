/*
 * Holds a loot template, an item level and an optional quality table together; all three are set
 * once in the constructor and then only read through properties.
 */
using UnityEngine;

public class DroppedLootContainer {
    private Loot lootTemplate;
    private QualityTable qualityTable;
    private int lootLevel = 1;

    public DroppedLootContainer(Loot loot, int lootLevel, QualityTable quality = null) {
        lootTemplate = loot;
        qualityTable = quality;
        this.lootLevel = lootLevel;
    }

    public int lootLvl { get { return lootLevel; } }
    public Loot template { get { return lootTemplate; } }
    public QualityTable quality { get { return qualityTable; } }
}
