/*
 * Simulates a claimed planet. Once per second, population follows a Gompertz curve over the time
 * since claiming and feeds military growth, which is capped at 20 units. Trade range grows with
 * population, and trade amount accumulates from overlapping claimed planets; passing multiples of
 * the maximum population unlocks market tiers. Enemy attacks lower military and can unclaim the
 * planet, and events tell listeners about population, trade range and military changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlanetTarget : MapTarget
{
    public delegate void DelegatePopulationChange();
    public delegate void DelegateTradeRangeChange();
    public delegate void DelegateMilitaryChange();

    public event DelegatePopulationChange OnPopulationChange;
    public event DelegateTradeRangeChange OnTradeRangeChange;
    public event DelegateMilitaryChange OnMilitaryChange;

    private const int maxMilitary = 20;
    private float populationTickTime = 1f;
    private float timeSinceLastPopulationTick;
    private float timeSinceClaimed;
    private int planetSize = 70;
    private float targetTradeRange;
    private float targetTradeAmount;
    private float maxPopulation = 6E6f;
    public List<MapTarget> tradeTargets;
    private float militaryProgress;
    private int targetMilitary;
    private bool targetRegularMarketAvailable;
    private bool targetCrewHireAvailable;
    private bool targetBlackMarketAvailable;

    protected MapTargetMarket targetMarket;
    private bool targetWillAttack;

    public int size { get { return planetSize; } }
    public float timeClaimed { get { return timeSinceClaimed; } }
    public float tradeRange { get { return targetTradeRange; } }
    public float tradeAmount { get { return targetTradeAmount; } }
    public float maximumPopulation { get { return maxPopulation; } }
    public float militaryProg { get { return militaryProgress; } }
    public int military { get { return targetMilitary; } }

    public bool regularMarketAvailable { get { return targetTradeAmount > maxPopulation * 3; } }
    public bool crewHireAvailable { get { return targetTradeAmount > maxPopulation * 6; } }
    public bool blackMarketAvailable { get { return targetTradeAmount > maxPopulation * 9; } }
    public MapTargetMarket market { get { return targetMarket; } }
    public bool willAttack { get { return targetWillAttack; } }

    public PlanetTarget(int icon, int x, int y) : base(icon, x, y)
    {
        tradeTargets = new List<MapTarget>();
        targetMarket = new MapTargetMarket();
        // Icon 0 gives size 22, icon 3 gives 46.
        planetSize = 22 + icon * 8;
    }   

    /// <summary>
    /// Gompertz curve k·e^(−a·e^(−b·t)): at t=0 it gives about 61 people, it reaches half of
    /// 6,000,000 near t≈936 seconds, and it then approaches the maximum.
    /// </summary>
    private float PopulationFuction(float t)
    {
        float k =  maxPopulation;
        float a = 11.5f;
        float b = 0.003f;
        return k * Mathf.Exp(-a * Mathf.Exp(-b*t));
    }

    private float MilitaryFunction(float p)
    {
        
        // Product of the base-2.13 and base-4 logarithms of population; at one million this is
        // about 18.3 × 9.97 ≈ 182 per tick, so a military unit takes about 14 ticks.
        return Mathf.Log(p, 2.13f) * Mathf.Log(p,4);
    }

    private void UpdateMilitaryProgress()
    {
        militaryProgress += MilitaryFunction(population);
        // Every 2500 of accumulated progress yields one unit; at the cap of 20 the count stays put
        // and no event fires.
        if (militaryProgress > 2500)
        {
            militaryProgress = 0;
            targetMilitary++;
            if (targetMilitary > maxMilitary)
            {
                targetMilitary = maxMilitary;
            }
            else if (OnMilitaryChange != null)
            {
                OnMilitaryChange();
            }            
        }
    }

    private void UpdateTradeRange()
    {
        // Half a node plus one node per 515,000 people, so 6,000,000 people give about 12.15
        // nodes.
        targetTradeRange = GalaxyMap.mapNodeSize / 2.0f + GalaxyMap.mapNodeSize * population / 515000;
        if(OnTradeRangeChange != null)
        {
            OnTradeRangeChange();
        }
    }

    private void UpdateTradeAmount()
    {
        if(GalaxyMap.instance == null)
        {
            return;
        }
        // Partners are other claimed planets whose half trade ranges together exceed the distance
        // between the two planets in local coordinates.
        tradeTargets.Clear();
        foreach (GalaxyMapItemController gmCont in GalaxyMap.instance.planetObjects)
        {
            if (gmCont.target != this && gmCont.target.targetType == MapTargetType.planet && gmCont.target.claimed)
            {
                if(tradeRange / 2.0f + ((PlanetTarget)gmCont.target).tradeRange / 2.0f > Vector2.Distance(GalaxyMap.instance.GridToLocalCoords(new Vector2(x, y)), GalaxyMap.instance.GridToLocalCoords(new Vector2(gmCont.target.x, gmCont.target.y))))
                {
                    tradeTargets.Add(gmCont.target);
                }                
            }
        }

        // Each partner adds the smaller population of the pair, in thousands, and the sum is
        // capped at this planet's own population in thousands. With 2,000,000 people and partners
        // of 1,000,000 and 3,000,000, the sum is 3,000, capped to 2,000, which adds 2,000,000.
        float maxTradeAmount  = population / 1000.0f ;
        
        float tradeTargetSum = 0;
        foreach(MapTarget target in tradeTargets)
        {
            MapTarget partner = target.population < population ? target : this;            
            tradeTargetSum += partner.population / 1000f;            
        }

        if(tradeTargetSum > maxTradeAmount)
        {
            tradeTargetSum = maxTradeAmount;
        }

        // The amount grows on every call, so over time it can reach the tiers at 3, 6 and 9 times
        // the maximum population, which are 18, 36 and 54 million for the default.
        targetTradeAmount += tradeTargetSum*1000;

        // The flags make ChangeMarketLevel fire at most once per tier: when the tier is first
        // reached, and only if this planet is inspected at that moment.
        if (regularMarketAvailable && !targetRegularMarketAvailable)
        {
            targetRegularMarketAvailable = true;
            if (GalaxyMap.instance.inspected == this)
            {
                GalaxyMap.instance.ChangeMarketLevel(1);
            }
        }
        if(crewHireAvailable && !targetCrewHireAvailable)
        {
            targetCrewHireAvailable = true;
            if (GalaxyMap.instance.inspected == this)
            {
                GalaxyMap.instance.ChangeMarketLevel(2);
            }
        }
        if(blackMarketAvailable && !targetBlackMarketAvailable)
        {
            targetBlackMarketAvailable = true;
            if (GalaxyMap.instance.inspected == this)
            {
                GalaxyMap.instance.ChangeMarketLevel(3);
            }
        }
    }

    public override void UpdateTarget()
    {
        float deltaT = Time.deltaTime;
        timeSinceLastPopulationTick += deltaT;

        // An unclaimed planet only advances its tick timer.
        if (claimed)
        {
            timeSinceClaimed += deltaT;            
            targetMarket.marketTimer += deltaT;
            if (timeSinceLastPopulationTick > populationTickTime)
            {
                timeSinceLastPopulationTick = 0;
                // Population is recomputed from the time since claiming, not incremented.
                targetPopulation = 0 + (int)PopulationFuction(timeSinceClaimed);
                if (OnPopulationChange != null)
                {
                    OnPopulationChange();
                }                
                UpdateMilitaryProgress();
            }                  
        }
    }

    /// <summary>
    /// Overwrites the simulation state directly, without firing any events.
    /// </summary>
    public void SetPlanetData(float maxPop, float trade, float militProg, int milit, float timeClaimed, float completion)
    {
        maxPopulation = maxPop;
        targetTradeAmount = trade;
        militaryProgress = militProg;
        targetMilitary = milit;
        timeSinceClaimed = timeClaimed;
        completionPercentage = completion;
    }  

    /// <summary>
    /// Military is clamped and the planet unclaimed only when military would go negative: military
    /// 2 hit by offence 3 ends at 0 and unclaimed, while offence 2 leaves 0 and keeps the claim.
    /// The event fires in both cases.
    /// </summary>
    public void DecreaseMilitaryDefence(int amount)
    {            
        targetMilitary -= amount;
        if(targetMilitary < 0)
        {
            targetMilitary = 0;
            UnClaimThis();
        }
        if (OnMilitaryChange != null)
        {
            OnMilitaryChange();
        }
    }

    

}
