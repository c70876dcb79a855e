/*
 * Spawns enemy ships around a stronghold. Every two seconds, except on network clients, it checks
 * for a claimed planet inside its influence range of 10. If one exists and fewer than three ships
 * belong to it, it spawns one on a free neighbouring cell. AddShip links each ship back, and the
 * ship's OnRemove lowers the count again.
 */
using UnityEngine;

public class StrongholdTarget : MapTarget
{
    private float lastStrongholdActionUpdate;
    private float strongholdActionFrequency = 2f;
    private int shipCount;
    private int shipMaxCount = 3;
    private float targetInfluenceRange = 10.0f;
    public float influenceRange { get { return targetInfluenceRange; } }

    public StrongholdTarget(int icon, int x, int y) : base(icon, x, y)
    {
        
    }

    public void DecreaseShipCount()
    {
        shipCount--;
    }

    public override void UpdateTarget()
    {        
        if (MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }

        this.lastStrongholdActionUpdate += Time.deltaTime;
        if (lastStrongholdActionUpdate > strongholdActionFrequency)
        {
            lastStrongholdActionUpdate = 0;

            bool inInflRange = false;
            foreach (PlanetTarget target in Singleton<MapManager>.instance.galaxy.planets)
            {
                if (target.claimed && Vector2.Distance(new Vector2(x, y), new Vector2(target.x, target.y)) < influenceRange)
                {
                    inInflRange = true;
                }
            }

            if(inInflRange && shipCount < shipMaxCount)
            {
                int tries = 0;
                do
                {
                    tries++;
                    int nextXDif = UnityEngine.Random.Range(-1, 2);
                    int nextYDif = UnityEngine.Random.Range(-1, 2);
                    if (nextXDif == 0 && nextYDif == 0)
                    {

                    }
                    else
                    {
                        if (!GalaxyMap.instance.LocationOccupied(x + nextXDif, y + nextYDif))
                        {
                            // The ship type is a random integer from 1 to 14. Up to 50 neighbour
                            // offsets are tried, and nothing spawns if none is free.
                            GalaxyMap.instance.SpawnEnemyShipToLocation(x + nextXDif, y + nextYDif, (EnemyShipTypes)Random.Range(1, 15), this);
                            break;
                        }
                    }
                } while (tries < 50);
                               
            }

            
            
        }
    }

    public void AddShip(EnemyShipTarget ship)
    {
        // Attacking and removal both raise OnRemove, so this subscription keeps shipCount in step
        // with the ships still alive.
        ship.OnRemove += new EnemyShipTarget.DelegateOnRemove(DecreaseShipCount);
        ship.SetStronghold(this);
        shipCount++;
    }


}
