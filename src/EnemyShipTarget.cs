/*
 * Drives one hostile ship on the galaxy grid. It wanders to free neighbouring cells until a
 * claimed planet lies within its stronghold's influence range, then asks a Seeker for a path to
 * that planet, steps along the path's waypoints and finally attacks. UpdateTarget is the clock:
 * every enemyActionFrequency seconds it either carries out a prepared attack or moves to the
 * precomputed next cell, and outside the meta-game scene it picks the following cell half a second
 * after each move. Path requests complete in a callback, so pathBeingGenerated blocks moves and
 * new choices until OnFinishedPathGeneration clears it. UpdateTarget does nothing on a network
 * client.
 */
using UnityEngine;
using System;
using Pathfinding;

public class EnemyShipTarget : MapTarget
{
    public delegate void DelegateMove(int x, int y);
    public delegate void DelegateOnAttack();
    public delegate void DelegateOnPreparingToAttack();
    public delegate void DelegateOnRemove();

    public event DelegateOnRemove OnRemove;
    public event DelegateOnAttack OnAttack;    
    public event DelegateOnPreparingToAttack OnPreparingToAttack;
    public event DelegateMove OnMove;
    

    private float lastEnemyActionUpdate;
    /// <summary>
    /// Seconds between actions; with 8, a ship acts at most once per eight seconds of accumulated
    /// frame time.
    /// </summary>
    private float enemyActionFrequency = 8.0f;
    private int targetNextX;
    private int targetNextY;
    private int targetOffence;
    private GameObject seekerContainer;
    private Seeker pathSeeker;
    private Path curPath;
    /// <summary>
    /// Index into curPath.vectorPath of the waypoint last taken; the next step reads index
    /// curPathWaypoint + 1.
    /// </summary>
    private int curPathWaypoint;
    private bool targetDecided;
    private bool pathGenerated;
    private bool pathBeingGenerated;
    private bool simulateMove;
    private float simulationStarted;    
    private MapTarget pathTarget;
    /// <summary>
    /// When true and the player's ship is close, UpdateTarget keeps this ship from acting.
    /// </summary>
    public bool inspected;
    private int parentStrongholdID = -1;
    private StrongholdTarget parentStronghold;
    /// <summary>
    /// Set once the ship is beside its target near the end of the path, so that the following
    /// action attacks instead of moving.
    /// </summary>
    private bool attackNextUpdate;

    public int nextX { get { return targetNextX; } }
    public int nextY { get { return targetNextY; } }
    public int offence { get { return targetOffence; } }
    public MapTarget attackTarget { get { return pathTarget; } }
    /// <summary>
    /// Seconds left until the next action, never negative: with a frequency of 8 and 5.5 elapsed it
    /// reports 2.5, and once more than 8 have elapsed it reports 0.
    /// </summary>
    public float timeTillAction { get { return enemyActionFrequency - lastEnemyActionUpdate > 0 ? enemyActionFrequency - lastEnemyActionUpdate : 0; } }
    public StrongholdTarget stronghold { get { return parentStronghold; } }
    public int strongholdID { get { return parentStrongholdID; } }
    public bool preparingToAttack { get { return attackNextUpdate; } }

    /// <summary>
    /// Each ship owns a new GameObject carrying its own Seeker, so path requests from different
    /// ships don't share a component. Offence starts at 1, 2 or 3 because the upper bound of the
    /// integer Random.Range is exclusive.
    /// </summary>
    public EnemyShipTarget(int icon, int x, int y) : base(icon, x, y)
    {
        seekerContainer = new GameObject();
        pathSeeker = seekerContainer.AddComponent<Seeker>();
        targetNextX = x;        
        targetNextY = y;
        targetOffence = UnityEngine.Random.Range(1, 4);
    }

    public void SetMilitaryOffence(int militaryOffence)
    {
        targetOffence = militaryOffence;
    }

    /// <summary>
    /// Commits the move to the map and to posX/posY. While a path is being generated the move is
    /// dropped entirely, although the caller has already reset the action timer. In the meta-game
    /// scene OnMove listeners are told; elsewhere simulateMove starts the half-second delay after
    /// which UpdateTarget calls ChooseNextLocation.
    /// </summary>
    private void MoveToLocation(int newX, int newY)
    {
        if (this.pathBeingGenerated)
        {
            return;
        }
        if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame)
        {
            if(OnMove != null)
            {
                OnMove(newX, newY);
            }            
        }
        else
        {
            this.simulateMove = true;
            simulationStarted = Time.time;
        }
        GalaxyMap.instance.MoveShipOnMap(this.posX, this.posY, newX, newY);
        this.posX = newX;
        this.posY = newY;
    }

    /// <summary>
    /// Tries up to 50 random neighbour offsets, each -1, 0 or 1 per axis, skipping the zero offset
    /// and occupied cells; the first free cell becomes the next location. If the loop runs out, the
    /// ship stays where it is.
    /// </summary>
    public void ChooseNextRandomLocation()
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
                    this.targetNextX = x + nextXDif;
                    this.targetNextY = y + nextYDif;
                    break;
                }                                
            }
        } while (tries < 50);
        if(tries >= 50)
        {
            targetNextX = x;
            targetNextY = y;
        }        
    }

    /// <summary>
    /// Picks the following cell: at random while no target or path exists, otherwise the next path
    /// waypoint converted to grid coordinates and rounded. A blocked waypoint drops both target and
    /// path, so a new one is chosen on a later action. At the final waypoint the next coordinates
    /// are left as they are.
    /// </summary>
    public void ChooseNextLocation()
    {
        if (pathBeingGenerated)
        {
            return;
        }
        if (!this.targetDecided || !pathGenerated)
        {
            ChooseNextRandomLocation();
        }
        else
        {
            if (curPathWaypoint < curPath.vectorPath.Count - 1)
            {
                Vector3 curTarget = curPath.vectorPath[curPathWaypoint + 1];
                Vector2 target = GalaxyMap.instance.PathToGridCoords(curTarget);
                if (!GalaxyMap.instance.LocationOccupied((int)Math.Round(target.x), (int)Math.Round(target.y)))
                {
                    this.targetNextX = (int)Math.Round(target.x);
                    this.targetNextY = (int)Math.Round(target.y);
                    curPathWaypoint++;
                }
                else
                {
                    ChooseNextRandomLocation();
                    this.pathGenerated = false;
                    this.targetDecided = false;
                }
            }
        }
    }

    /// <summary>
    /// Once the target planet is no longer claimed, the ship unsubscribes and forgets its target
    /// and path.
    /// </summary>
    private void OnClaimedStateChange(MapTarget target, bool claimed)
    {        
        if (!pathTarget.claimed)
        {
            pathTarget.OnClaimedChange -= new DelegateClaimedChange(OnClaimedStateChange);
            targetDecided = false;
            pathGenerated = false;
        }
    }

    /// <summary>
    /// Scans the planets and keeps the last claimed one closer than the stronghold's influence
    /// range, then requests a path to it in path coordinates. pathBeingGenerated is set before
    /// StartPath, so moves wait for the callback.
    /// </summary>
    private void ChooseNewPathTarget()
    {
        foreach (MapTarget target in Singleton<MapManager>.instance.galaxy.planets)
        {
            if (target.claimed && Vector2.Distance(new Vector2(x, y), new Vector2(target.x, target.y)) < parentStronghold.influenceRange)
            {
                this.pathTarget = target;
                pathTarget.OnClaimedChange += new DelegateClaimedChange(OnClaimedStateChange);
                this.targetDecided = true;                
            }
        }        
        if (targetDecided)
        {
            pathGenerated = false;
            pathBeingGenerated = true;
            this.pathSeeker.StartPath(GalaxyMap.instance.GridToPathCoords(new Vector2(x, y)), GalaxyMap.instance.GridToPathCoords(new Vector2(pathTarget.x, pathTarget.y)), new OnPathDelegate(OnFinishedPathGeneration));
        }        
    }

    private void OnFinishedPathGeneration(Path p)
    {
        // On error the target is dropped so a new target and path are chosen.
        if (!p.error)
        {
            // A successful path restarts waypoint counting at index 0, the start of the path.
            curPath = p;
            curPathWaypoint = 0;
            this.pathGenerated = true;
            this.pathBeingGenerated = false;            
        }
        else
        {
            if (pathTarget != null)
            {
                pathTarget.OnClaimedChange -= new DelegateClaimedChange(OnClaimedStateChange);
            }
            this.pathGenerated = false;
            this.targetDecided = false;
            this.pathBeingGenerated = false;
        }
    }

    /// <summary>
    /// Raises OnRemove so the stronghold lowers its ship count, reduces the target's military by
    /// this ship's offence and marks the ship for removal. The cast needs the target to be a
    /// PlanetTarget.
    /// </summary>
    public void AttackPlanet()
    {
        if(OnRemove != null)
        {
            OnRemove();
        }        
        ((PlanetTarget)this.pathTarget).DecreaseMilitaryDefence(this.offence);        
        toBeRemoved = true;
    }

    public void RemoveShip()
    {
        if (OnRemove != null)
        {
            OnRemove();
        }
        toBeRemoved = true;
    }

    

    public override void UpdateTarget()
    {
        if(MonoSingletonMultiScene<NetworkManager>.instance.isClient)
        {
            return;
        }
        
        this.lastEnemyActionUpdate += Time.deltaTime;
        // While the player inspects this ship from within 1.48 of their map position, shifted by
        // 0.5 on each axis, the ship freezes. The timer keeps growing, so it acts on the first
        // update after the player moves away.
        if (inspected && Vector2.Distance(new Vector2(this.x, this.y), new Vector2(MonoSingletonMultiScene<GameManager>.instance.ship.mapX - 0.5f, MonoSingletonMultiScene<GameManager>.instance.ship.mapY - 0.5f)) < 1.48f)
        {
            return;
        }
        if (lastEnemyActionUpdate > enemyActionFrequency)
        {
            lastEnemyActionUpdate = 0;
            
            if (this.attackNextUpdate)
            {
                // In the meta-game scene, when an OnAttack listener exists, the attack is handed
                // to that listener; otherwise it is resolved here at once.
                if (MonoSingletonMultiScene<GameManager>.instance.scene == GameManager.Scene.metaGame && OnAttack != null)
                {
                    OnAttack();
                }
                else
                {
                    AttackPlanet();
                }                
            }
            else
            {
                MoveToLocation(this.nextX, this.nextY);

                if (!targetDecided)
                {
                    ChooseNewPathTarget();
                }
            }

            if (targetDecided)
            {
                // The ship prepares to attack once at most one waypoint is left and it is within
                // 1.45 cells of the target. That distance covers straight neighbours (1) and
                // diagonal ones (about 1.41) but not a cell two away.
                if (curPath != null && curPathWaypoint >= curPath.vectorPath.Count - 2 && Vector2.Distance(new Vector2(x, y), new Vector2(pathTarget.x, pathTarget.y)) < 1.45f)
                {
                    this.attackNextUpdate = true;
                    if(OnPreparingToAttack != null)
                        OnPreparingToAttack();
                }
            }
        }

        // Runs on every frame, not only on action ticks, so the next cell is chosen half a second
        // after a simulated move.
        if (this.simulateMove && Time.time - this.simulationStarted > 0.5f)
        {
            simulateMove = false;
            ChooseNextLocation();            
        }
    }

    public void SetStronghold(StrongholdTarget stronghold)
    {
        parentStronghold = stronghold;
    }

    public void SetStrongholdID(StrongholdTarget stronghold)
    {
        parentStronghold = stronghold;
    }

    public override void ClaimThis()
    {
        base.ClaimThis();
    }

    
}
