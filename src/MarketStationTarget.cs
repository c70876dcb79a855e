/*
 * Represents a trading station whose services follow from its ID and a ship-market flag. Its level
 * is the ID modulo 3, and together with the flag the level decides whether crew hire, a black
 * market and a shipyard are offered. Stock is generated the first time the station is inspected.
 * While the station is inspected and the market reports its stock invalidated, all stock is
 * regenerated, and a host sends the new stock to clients. Network clients skip generation.
 */
using UnityEngine;

public class MarketStationTarget : MapTarget
{
    private bool isShipMarket;
    private int targetMarketLevel;

    protected MapTargetMarket targetMarket;

    public bool shipMarket { get { return isShipMarket; } }

    public MarketStationTarget(int icon, int x, int y) : base(icon, x, y)
    {
        targetMarket = new MapTargetMarket();
        // The level is 0, 1 or 2; ID 7 gives 1, which allows a black market but not a shipyard.
        targetMarketLevel = targetID % 3;
    }    

    public override void SetID(int id)
    {
        base.SetID(id);
        // Recomputed so the level follows the newly set ID.
        targetMarketLevel = targetID % 3;
    }

    

    public int marketLevel { get { return targetMarketLevel; } }

    public bool regularMarketAvailable { get { return true; } }
    public bool crewHireAvailable { get { return !isShipMarket; } }
    public bool blackMarketAvailable { get { return isShipMarket || marketLevel > 0; } }
    public bool shipyardAvailable { get { return !isShipMarket && marketLevel > 1; } }

    public MapTargetMarket market { get { return targetMarket; } }

    public override void OnInspected()
    {
        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        RefreshMapTargetLevel();
        // Each part is generated only once, and later inspections reuse it.
        if (!targetMarket.generated)
        {
            targetMarket.GenerateItems(GetItemCount(), targetDangerLevel);
        }
        if (crewHireAvailable && !targetMarket.crewMembersGenerated)
        {
            targetMarket.GenerateHireableCharacters(targetDangerLevel);
        }
        if(shipyardAvailable && !targetMarket.shipListGenerated)
        {
            targetMarket.GenerateShips();
        }
    }

    public override void UpdateTarget()
    {
        targetMarket.marketTimer += Time.deltaTime;        
        if (isInspected && targetMarket.stockInvalidated && !MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            RefreshStock();
        }
    }

    /// <summary>
    /// 10 items plus 5 for each achieved host tech, so 10 to 25.
    /// </summary>
    private int GetItemCount()
    {
        int itemCount = 10;
        if (TechTree.host.intergalTradNegos.achieved)
        {
            itemCount += 5;
        }
        if (TechTree.host.galTradOrg.achieved)
        {
            itemCount += 5;
        }
        if (TechTree.host.penetratingTraBa.achieved)
        {
            itemCount += 5;
        }
        return itemCount;
    }

    private void RefreshStock()
    {
        // Unlike OnInspected, this resets the timer, then discards and regenerates every available
        // part whether or not it was generated before.
        targetMarket.marketTimer = 0;     
        targetMarket.RemoveItems();        
        RefreshMapTargetLevel();
        targetMarket.GenerateItems(GetItemCount(), targetDangerLevel);
        if (crewHireAvailable)
        {
            targetMarket.GenerateHireableCharacters(targetDangerLevel);
        }
        if (shipyardAvailable)
        {
            targetMarket.GenerateShips();
        }
        if (MarketScreen.instance != null)
        {
            MarketScreen.instance.oldBMItemsRevealed = false;
        }
        if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
        {
            HostSend.GameState.RefreshMarketStock(this);
        }
    }

    public void ForceRefreshMarket()
    {
        // Pushes the market timer far beyond any normal elapsed time.
        targetMarket.marketTimer = 10000000f;        
    }

    public void SetAsShipMarket()
    {
        isShipMarket = true;
    }
    
    
}
