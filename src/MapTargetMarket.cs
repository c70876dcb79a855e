/*
 * Keeps a location's stock: a regular and a black-market item list, a roster of hireable crew and
 * a list of buyable ships, each entry tagged with a byte index for lookup. GenerateItems,
 * GenerateHireableCharacters and GenerateShips fill these randomly and raise the matching
 * generated and new-available flags, while the Add and Set…Generated methods insert entries with
 * given indices and mark them generated without rolling. BuyItem, HireCharacter and BuyShip take
 * entries out, and RemoveItems empties the stock and resets the counters to zero. A restock timer,
 * set from outside through marketTimer, is compared with restockTime to tell when stock is stale.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class MapTargetMarket
{
    /// <summary>
    /// Threshold for marketRestockTimer; past it stockInvalidated turns true and timeRemaining goes
    /// negative.
    /// </summary>
    private const float restockTime = 1800f;
    private const int hireableCharacterCount = 5;

    /// <summary>
    /// One list per Type value, indexed by (int)Type, so slot 0 is the regular market and slot 1
    /// the black market.
    /// </summary>
    private List<InventoryItem>[] marketItems;
    /// <summary>
    /// The count from the last GenerateItems or SetItemsGenerated call, not the number of items
    /// held; GenerateItems returns early unless asked for more than this.
    /// </summary>
    private int numItemsPerType;
    private bool itemsGenerated;
    private float marketRestockTimer;
    private List<CrewMember> hireableDudes;
    private bool dudesGenerated;
    private int numHireableDudes;
    /// <summary>
    /// Next index handed to an item; as a byte it wraps from 255 back to 0 in the default unchecked
    /// context, after which SetItemIndex replaces the older table entry with that index.
    /// </summary>
    private byte marketIndex;
    private byte hireDudeIndex;
    /// <summary>
    /// Index lookup across both item lists; BuyItem and RemoveItems leave it untouched, so entries
    /// stay until the same index is reused.
    /// </summary>
    private Dictionary<byte, InventoryItem> marketItemTable;
    private Dictionary<byte, CrewMember> hireableDudeTable;
    public int NumReplicatedItemsSold;
    private List<ShipData> buyableShips;
    private Dictionary<byte, ShipData> buyableShipMap;
    private bool shipsGenerated;

    public MapTargetMarket( )
    {
        numItemsPerType = 0;
        numHireableDudes = 0;
        marketItemTable = new Dictionary<byte, InventoryItem>( );
        hireableDudeTable = new Dictionary<byte, CrewMember>( );

        marketItems = new List<InventoryItem>[(int)Type.numTypes];
        for ( int i = 0; i < (int)Type.numTypes; ++i )
        {
            marketItems[i] = new List<InventoryItem>( );
        }

        hireableDudes = new List<CrewMember>( );
        buyableShips = new List<ShipData>( );
        buyableShipMap = new Dictionary<byte, ShipData>( );
    }

    public int numItems{get{return numItemsPerType;}}
    public bool generated{get{return itemsGenerated;}}
    public float marketTimer{get{return marketRestockTimer;} set{marketRestockTimer = value;}}
    /// <summary>
    /// With the timer at 600 this gives 1200; it goes negative past 1800.
    /// </summary>
    public float timeRemaining{get{return restockTime - marketRestockTimer;}}
    /// <summary>
    /// Strictly greater, so a timer of exactly 1800 still counts as valid stock.
    /// </summary>
    public bool stockInvalidated {get{return (marketRestockTimer > restockTime);}}

    public List<CrewMember> hireableCharacters{get{return hireableDudes;}}
    public bool crewMembersGenerated{get{return dudesGenerated;}}
    public int numHireableCharacters{get{return numHireableDudes;}}

    public enum Type
    {
        market = 0,
        blackMarket,
        numTypes,
    }

    public bool newItemsAvailable{get;set;}
    public bool newDudesAvailable{get;set;}
    public bool newShipsAvailable{get;set;}
    /// <summary>
    /// Hands back the stored list, not a copy, so changes made through it alter the stock.
    /// </summary>
    public List<InventoryItem> GetItemList(Type market)
    {
        return marketItems[(int)market];
    }

    /// <summary>
    /// For each market, count sets how many weapon, armor, helmet and tool rolls are made;
    /// consumables, packs, ship parts and ship weapons use fixed or random counts. New items are
    /// appended to what the lists already hold, and a call is skipped unless count exceeds the
    /// previous one, which RemoveItems resets to zero.
    /// </summary>
    public void GenerateItems(int count, int level)
    {
        if (count <= numItemsPerType)
            return;

        const int itemLevelTolerance = 1;
        // A window one level either side, clamped to 1..100: level 10 gives 9 to 11, level 1 gives
        // 1 to 2.
        int minItemLevel = Mathf.Max( 1, level - itemLevelTolerance );
        int maxItemLevel = Mathf.Min( 100, level + itemLevelTolerance), itemLevel = 0;

        InventoryItem generatedItem;
       
        // Captures maxItemLevel, so equipment needing more than the top of the window is filtered
        // out on top of each per-roll check.
        System.Predicate<Loot> canBeEquipped = delegate(Loot x)
        {
            return ( x.canBeEquipped && x.minILvl <= maxItemLevel );
        };

        LootTable marketWeapons = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("market_weapons");
        LootTable marketArmors = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("market_armors");
        LootTable marketHelmets = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("market_helmets");
        LootTable marketTools = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("market_tools");
        LootTable marketConsumables = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("market_consumables");
        LootTable marketShipParts = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("ship_modules");
        LootTable marketShipWeapons = MonoSingletonMultiScene<LootTableHandler>.instance.GetLootTable("ship_defence_items");
       
        // These tables come from a shared handler, so the conditions stay on them until reset to
        // null after the black-market loop.
        marketWeapons.SetItemCondition( canBeEquipped );
        marketArmors.SetItemCondition( canBeEquipped );
        marketHelmets.SetItemCondition( canBeEquipped );
        marketTools.SetItemCondition( canBeEquipped );

        marketShipParts.SetItemCondition( delegate(Loot x) { return x.minILvl <= maxItemLevel; } );
        marketShipWeapons.SetItemCondition( delegate(Loot x) { return x.minILvl <= maxItemLevel; } );

        for( int i = 0 ; i < count; ++i )
        {
             // Unity's integer Random.Range excludes the maximum, so for level 10 the roll is 9 or
             // 10, never 11.
             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             // The anonymous method captures the itemLevel variable itself, so its filter reads
             // the level rolled just above.
             Loot marketWeaponTemplate = marketWeapons.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketWeaponTemplate != null )
             {
                CreateMarketItemFromTemplate( marketWeaponTemplate, itemLevel );
             }

             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketArmorTemplate = marketArmors.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketArmorTemplate != null )
             {
                 CreateMarketItemFromTemplate( marketArmorTemplate, itemLevel );
             }

             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketHelmetTemplate = marketHelmets.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketHelmetTemplate != null )
             {
                 CreateMarketItemFromTemplate( marketHelmetTemplate, itemLevel );
             }

             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketToolTemplate = marketTools.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketToolTemplate != null )
             {
                 CreateMarketItemFromTemplate( marketToolTemplate, itemLevel );
             }
        }

        //-- Item Consumables
        const int numItemConsumables = 5;
        for( int i = 0 ; i < numItemConsumables; ++i )
        {
            itemLevel = Random.Range(minItemLevel,maxItemLevel);
            Loot marketConsumableTemplate = marketConsumables.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
            if ( marketConsumableTemplate != null )
            {
                CreateMarketItemFromTemplate( marketConsumableTemplate, itemLevel );
            }
        }

        //-- Fuel packs and matter packs...
        int numFuelOrMatterPacks = Random.Range(0,2) + Random.Range(0,2);

        // Each Random.Range(0,2) is 0 or 1, so the sum gives 0 to 2 packs, with 1 about half the
        // time.
        for( int i = 0 ; i < numFuelOrMatterPacks; ++i )
        {
            itemLevel = Random.Range(minItemLevel,maxItemLevel);
            // These packs come straight from the inventory manager rather than a loot template, so
            // they are indexed and added to the regular market here by hand.
            generatedItem = Singleton<InventoryManager>.instance.CreateRandom( InventoryItem.Type.misc, itemLevel,
                                                    delegate(Loot x) { return x.minILvl <= itemLevel && ((MiscItem)x).miscType == MiscItemType.fuelPacket; },
                                                    null,null, false, true, true, true);
            if ( generatedItem != null )
            {
                SetItemIndex( generatedItem );
                marketItems[0].Add( generatedItem );
            }
        }

        numFuelOrMatterPacks = Random.Range(0,2) + Random.Range(0,2);
        for( int i = 0 ; i < numFuelOrMatterPacks; ++i )
        {
            itemLevel = Random.Range(minItemLevel,maxItemLevel);
            generatedItem = Singleton<InventoryManager>.instance.CreateRandom( InventoryItem.Type.misc, itemLevel,
                                                    delegate(Loot x) { return x.minILvl <= itemLevel && ((MiscItem)x).miscType == MiscItemType.matterPacket; },
                                                    null,null, false, true, true, true);
            if ( generatedItem != null )
            {
                SetItemIndex( generatedItem );
                marketItems[0].Add( generatedItem );
            }
        }


        //-- Ship parts
        int numShipParts = 3;
        // Module types already stocked; the filter below skips them so a recorded type is not
        // rolled again.
        List<MainShipRoomType> modulesGenerated = new List<MainShipRoomType>();
        for( int i = 0 ; i < numShipParts; ++i )
        {
             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketShipPart = marketShipParts.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel && ((MiscItem)x).miscType == MiscItemType.shipModule && !modulesGenerated.Contains(((ShipModuleMiscItem)x).moduleType); } );
             if ( marketShipPart != null )
             {
                 InventoryShipModuleMiscItem shipModule = CreateMarketItemFromTemplate( marketShipPart, itemLevel ) as InventoryShipModuleMiscItem;
                 if ( shipModule != null )
                    modulesGenerated.Add((((ShipModuleMiscItem)shipModule.stats).moduleType));
             }
        }

        //-- Ship defensive weapons
        int numWeapons = Random.Range(0,2) + Random.Range(0,2);
        for( int i = 0 ; i < numWeapons; ++i )
        {
            itemLevel = Random.Range(minItemLevel,maxItemLevel);
            Loot marketShipWeapon = marketShipWeapons.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel && ((MiscItem)x).miscType == MiscItemType.shipDefence; } );
            if ( marketShipWeapon != null )
            {
                 CreateMarketItemFromTemplate( marketShipWeapon, itemLevel );
            }
        }
 


        //-- Black Market
        for( int i = 0 ; i < count; ++i )
        {
             // Same four categories and count as the regular market, but through
             // CreateBlackMarketItemFromTemplate, which rerolls for quality and files items under
             // the black market.
             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketWeaponTemplate = marketWeapons.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketWeaponTemplate != null )
             {
                CreateBlackMarketItemFromTemplate( marketWeaponTemplate, itemLevel );
             }

             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketArmorTemplate = marketArmors.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketArmorTemplate != null )
             {
                 CreateBlackMarketItemFromTemplate( marketArmorTemplate, itemLevel );
             }

             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketHelmetTemplate = marketHelmets.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketHelmetTemplate != null )
             {
                 CreateBlackMarketItemFromTemplate( marketHelmetTemplate, itemLevel );
             }

             itemLevel = Random.Range(minItemLevel,maxItemLevel);
             Loot marketToolTemplate = marketTools.GetRandomItem( delegate(Loot x) { return x.minILvl <= itemLevel; } );
             if ( marketToolTemplate != null )
             {
                 CreateBlackMarketItemFromTemplate( marketToolTemplate, itemLevel );
             }
        }

        //-- Clear the item conditions
        marketWeapons.SetItemCondition( null );
        marketArmors.SetItemCondition( null );
        marketHelmets.SetItemCondition( null );
        marketTools.SetItemCondition( null );
        marketConsumables.SetItemCondition( null );

        // Recording count is what makes a repeat call with the same count return early.
        numItemsPerType = count;
        itemsGenerated = true;
        newItemsAvailable = true;
    }

    /// <summary>
    /// Rolls from the template's loot name at the given level on the market quality table, then
    /// indexes the item and adds it to the regular market; on null nothing is added.
    /// </summary>
    InventoryItem CreateMarketItemFromTemplate( Loot template, int level )
    {
        InventoryItem generatedItem = Singleton<InventoryManager>.instance.CreateRandomFromModel( template.lootName, level, QualityTable.market, true, true, true, true);
        if ( generatedItem != null )
        {
            SetItemIndex(generatedItem);
            marketItems[(int)Type.market].Add(generatedItem);
        }
        return generatedItem;
    }

    InventoryItem CreateBlackMarketItemFromTemplate( Loot template, int level )
    {
        // The improved table is used when the answer to question index 2 equals 3.
        QualityTable tableToUse = MonoSingletonMultiScene<StartGameDialogData>.instance.questions[2].answer == 3 ? QualityTable.improvedBlackMarket : QualityTable.blackMarket;
        InventoryItem generatedItem = null;
        int attempts = 0;

        // Rerolls until the quality reaches uncommon, giving up after 1000 tries; the last roll is
        // then kept even if below uncommon, and the error is only logged.
        do
        {
            generatedItem = Singleton<InventoryManager>.instance.CreateRandomFromModel( template.lootName, level, tableToUse , true, true, true, true );
            attempts++;
        } while ( generatedItem.actualQuality < ItemQuality.uncommon && attempts < 1000 );
        
        if ( attempts >= 1000 )
        {
            Debug.LogError("BLACK MARKET COULD NOT GENERATE ITEM!");
        }
        
        if ( generatedItem != null )
        {
            SetItemIndex(generatedItem);
            marketItems[(int)Type.blackMarket].Add(generatedItem);
        }
        return generatedItem;
    }

    /// <summary>
    /// Post-increment gives the first item index 0, then 1, and so on; an older entry under the
    /// same index is removed first so Dictionary.Add does not throw.
    /// </summary>
    void SetItemIndex(InventoryItem item)
    {
        item.marketIndex = marketIndex++;
        if ( marketItemTable.ContainsKey( item.marketIndex ) )
        {
            marketItemTable.Remove(item.marketIndex);
        }
        marketItemTable.Add( item.marketIndex, item );
    }

    void SetDudeIndex(CrewMember member)
    {
        member.marketIndex = hireDudeIndex++;
        if ( hireableDudeTable.ContainsKey(member.marketIndex) )
        {
            hireableDudeTable.Remove(member.marketIndex);
        }
        hireableDudeTable.Add( member.marketIndex, member );
    }

    /// <summary>
    /// Resets both counters and all generated flags, but leaves both lookup tables, the
    /// new-available flags and the restock timer as they are.
    /// </summary>
    public void RemoveItems()
    {
        for(int i = 0 ; i < (int)Type.numTypes; ++i)
        {
            marketItems[i].Clear();
        }

        marketIndex = 0;
        hireDudeIndex = 0;
        numItemsPerType = 0;
        itemsGenerated = false;
        hireableDudes.Clear();
        numHireableDudes = 0;
        dudesGenerated = false;
        buyableShipMap.Clear();
        buyableShips.Clear();
        shipsGenerated = false;
    }

    /// <summary>
    /// Takes the item out of its list only; GetItem can still find it by index.
    /// </summary>
    public void BuyItem(InventoryItem item, Type market)
    {
        if ( marketItems[(int)market].Contains(item) )
            marketItems[(int)market].Remove(item);
    }

    /// <summary>
    /// The default 255 means no index given, so the next counter value is used; an explicit index
    /// does not move the counter. After AddItem(a, market, 0) on a fresh market, the next
    /// SetItemIndex also hands out 0 and replaces a in the table.
    /// </summary>
    public void AddItem(InventoryItem item, Type type, byte index = 255 )
    {
        marketItems[(int)type].Add(item);
        if ( index != 255 )
        {
            item.marketIndex = index;
        }
        else
        {
            item.marketIndex = marketIndex++;
        }

        if ( marketItemTable.ContainsKey(item.marketIndex) )
        {
            marketItemTable.Remove(item.marketIndex);
        }
        marketItemTable.Add(item.marketIndex, item);

    }

    public InventoryItem GetItem(byte marketIndex)
    {
        if ( marketItemTable.ContainsKey(marketIndex) )
            return (marketItemTable[marketIndex]);

        return (null);
    }

    public CrewMember GetHireableMember(byte hireIndex)
    {
        if ( hireableDudeTable.ContainsKey(hireIndex) )
            return (hireableDudeTable[hireIndex]);

        return (null);

    }

    /// <summary>
    /// Marks items generated without rolling, so a later GenerateItems with a count up to numItems
    /// does nothing.
    /// </summary>
    public void SetItemsGenerated( int numItems )
    {
        numItemsPerType = numItems;
        itemsGenerated = true;
    }

    /// <summary>
    /// Creates hireableCharacterCount crew at the given level and indexes each; does nothing once
    /// crew are marked generated or the recorded count already reaches that number.
    /// </summary>
    public void GenerateHireableCharacters( int level )
    {
        int numDudesToGenerate = hireableCharacterCount;
        if ( numDudesToGenerate <= numHireableDudes )
            return;

        if ( dudesGenerated )
            return;

        for(int i = 0 ; i < numDudesToGenerate; ++i )
        {
            CrewMember dude = (CrewMember)Singleton<CrewManager>.instance.CreateRandom(level, false);
            hireableDudes.Add( dude );
            SetDudeIndex(dude);
        }
        numHireableDudes = numDudesToGenerate;
        dudesGenerated = true;
        newDudesAvailable = true;
        
    }

    /// <summary>
    /// Removes from the roster only; numHireableDudes is unchanged, so GenerateHireableCharacters
    /// will not refill before RemoveItems.
    /// </summary>
    public void HireCharacter(CrewMember character)
    {
        if ( hireableDudes.Contains(character) )
            hireableDudes.Remove(character);
    }

    /// <summary>
    /// Index rules match AddItem; the count and generated flag are left for
    /// SetHireableCharactersGenerated.
    /// </summary>
    public void AddHireableCharacter(CrewMember character, byte index = 255 )
    {
        hireableDudes.Add( character );
        if ( index != 255 )
        {
            character.marketIndex = index;
        }
        else
        {
            character.marketIndex = hireDudeIndex++;
        }

        if ( hireableDudeTable.ContainsKey(character.marketIndex) )
        {
            hireableDudeTable.Remove(character.marketIndex);
        }
        hireableDudeTable.Add( character.marketIndex, character );
    }

    public void SetHireableCharactersGenerated()
    {
        // Records the fixed count regardless of how many characters were added.
        numHireableDudes = hireableCharacterCount;
        dudesGenerated = true;
    }
    //======================
    // Ships 
    //======================
    public List<ShipData> ships{get{return buyableShips;}}
    public bool shipListGenerated{get{return shipsGenerated;}}
    /// <summary>
    /// Rolls eight ships from random templates. The list and map are replaced by new objects, so a
    /// list fetched earlier through ships no longer changes.
    /// </summary>
    public void GenerateShips()
    {
        if (shipsGenerated == true )
            return;

        const int MAX_SHIP_COUNT = 8;


        List<ShipTemplateData> template = MonoSingletonMultiScene<ShipLayoutManager>.instance.GetShipTemplates();
        buyableShips = new List<ShipData>();
        buyableShipMap = new Dictionary<byte, ShipData>();
        for(byte i = 0; i < MAX_SHIP_COUNT; ++i)
        {
            ShipTemplateData templateToUse = template.GetRandom();
            // A template above the current crew level is rejected and i-- repeats the slot; at i =
            // 0 the byte wraps to 255 and ++ brings it back to 0.
            if ( Singleton<CrewManager>.instance.GetCrewLevel() >= templateToUse.minimumCrewLevel )
            {
                ShipData ship = new ShipData(templateToUse, Utils.GetRandomShipName());
                // With no index given, AddShip uses the current count, so the ships get indices 0
                // to 7 in order.
                AddShip( ship );
            }
            else i--;
        }

        SetShipsGenerated();
        newShipsAvailable = true;
    }


    /// <summary>
    /// Unknown indices are ignored; remaining ships keep their indices.
    /// </summary>
    public void BuyShip(byte index)
    {

        if ( buyableShipMap.ContainsKey(index) )
        {
            buyableShips.Remove(buyableShipMap[index]);
            buyableShipMap.Remove(index);
        }
    }

    /// <summary>
    /// With the default 255 the index is the current ship count; Dictionary.Add throws an
    /// ArgumentException if that index is already in the map.
    /// </summary>
    public void AddShip(ShipData ship, byte index = 255)
    {
        ship.marketIndex = (index == 255) ? (byte)buyableShips.Count : index;
        buyableShipMap.Add(ship.marketIndex, ship);
        buyableShips.Add(ship);
    }

    public void SetShipsGenerated(){shipsGenerated = true;}
    public ShipData GetShip(byte marketIndex)
    {
        if ( buyableShipMap.ContainsKey(marketIndex) )
            return buyableShipMap[marketIndex];

        return null;
    }
}
