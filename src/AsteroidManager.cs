/*
 * Keeps a pool of asteroid objects drifting leftwards across the main-ship map's camera
 * boundaries. Update does nothing until InitGame reports the game initialized and the map type is
 * mainShip. On the first frame after that, it scatters a batch of asteroids over the whole area.
 * After that it emits new ones at the right edge at random and recycles any that have passed the
 * left edge. Asteroids move between the inactive and active lists and are instantiated only while
 * fewer than maxAsteroids exist. Start must run before Update, since it creates the lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class AsteroidManager : MonoBehaviour
{
    private List<AsteroidController> inactiveAsteroidPool;
    private List<AsteroidController> activeAsteroidPool;
    private List<AsteroidController> toBeInactivatedList;
    /// <summary>
    /// Counts every asteroid ever instantiated, which caps pool growth at maxAsteroids and gives
    /// each instance its own depth offset.
    /// </summary>
    private int curGeneratedAsteroids;
    public GameObject asteroidPrefab;
    public Sprite[] asteroidSprites;
    public float maxAsteroidsPerUnit;
    /// <summary>
    /// Derived once from the boundary area: a 40 by 20 area with maxAsteroidsPerUnit 0.05 gives 40.
    /// </summary>
    private int maxAsteroids;
    public float asteroidEmitRate;
    public float minVelocity;
    public float maxVelocity;
    public float minRotationSpeed;
    public float maxRotationSpeed;
    private bool started;

    private void AddNewAsteroidController()
    {
        // Each new instance gets z = 10 + n × 0.001, so the fifth one (n = 4) sits at 10.004 and
        // no two share a depth.
        GameObject asteroidObject = (GameObject)Instantiate(this.asteroidPrefab, new Vector3(0f, 0f, 10f + (float)this.curGeneratedAsteroids * 0.001f), Quaternion.identity);
        this.inactiveAsteroidPool.Add(asteroidObject.GetComponent<AsteroidController>());
        this.curGeneratedAsteroids++;
    }

    private void ActivateAsteroid(bool startUp = false)
    {
        // A new instance is made only when none is free and the cap is not reached; at the cap
        // with none free, the call does nothing.
        if (this.inactiveAsteroidPool.Count == 0 && this.curGeneratedAsteroids < this.maxAsteroids)
        {
            this.AddNewAsteroidController();
        }
        if (this.inactiveAsteroidPool.Count > 0)
        {
            // The boundaries vector packs min x, min y, max x and max y into x, y, z and w.
            Vector3 boundsMin = new Vector3(LandingPartyCamera.instance.boundaries.x, LandingPartyCamera.instance.boundaries.y, 0f);
            Vector3 boundsMax = new Vector3(LandingPartyCamera.instance.boundaries.z, LandingPartyCamera.instance.boundaries.w, 0f);
            AsteroidController asteroidController = this.inactiveAsteroidPool[0];
            this.inactiveAsteroidPool.RemoveAt(0);
            this.activeAsteroidPool.Add(asteroidController);
            asteroidController.asteroidRenderer.enabled = true;
            asteroidController.asteroidRenderer.sprite = this.asteroidSprites[UnityEngine.Random.Range(0, this.asteroidSprites.Length)];
            // Startup asteroids are scattered over the whole area plus a 10-unit margin; later
            // ones enter just beyond the right edge at a random height.
            if (startUp)
            {
                asteroidController.transform.position = new Vector3(Random.Range(boundsMin.x - 10f, boundsMax.x + 10f), Random.Range(boundsMin.y - 10f, boundsMax.y + 10f), asteroidController.transform.position.z);
            }
            else
            {
                asteroidController.transform.position = new Vector3(boundsMax.x + 10f, Random.Range(boundsMin.y - 10f, boundsMax.y + 10f), asteroidController.transform.position.z);
            }
            asteroidController.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(-180f, 180f));
            asteroidController.rigidbody.angularVelocity = new Vector3(0f, 0f, Random.Range(this.minRotationSpeed, this.maxRotationSpeed));
            // Range(-min, -max) gives a leftward speed between the two limits; min 1 and max 3
            // gives −1 to −3.
            asteroidController.rigidbody.velocity = new Vector3(Random.Range(-this.minVelocity, -this.maxVelocity), 0f, 0f);
        }
    }

    private void InactivateAsteroidController(AsteroidController controller)
    {
        this.activeAsteroidPool.Remove(controller);
        controller.asteroidRenderer.enabled = false;
        this.inactiveAsteroidPool.Add(controller);
    }

    // Use this for initialization
    void Start()
    {
        this.toBeInactivatedList = new List<AsteroidController>();
        this.activeAsteroidPool = new List<AsteroidController>();
        this.inactiveAsteroidPool = new List<AsteroidController>();
    }

    // Update is called once per frame
    void Update()
    {
        if (MonoSingleton<InitGame>.instance == null || Singleton<MapManager>.instance == null || !MonoSingleton<InitGame>.instance.gameInitialized || Singleton<MapManager>.instance.map.mapType != MapType.mainShip)
        {
            return;
        }
        if (!this.started)
        {
            Vector3 boundsMin = new Vector3(LandingPartyCamera.instance.boundaries.x, LandingPartyCamera.instance.boundaries.y, 0f);
            Vector3 boundsMax = new Vector3(LandingPartyCamera.instance.boundaries.z, LandingPartyCamera.instance.boundaries.w, 0f);
            this.maxAsteroids = (int)((boundsMax.x - boundsMin.x) * (boundsMax.y - boundsMin.y) * this.maxAsteroidsPerUnit);
            for (int i = 0; i < this.maxAsteroids; i++)
            {
                this.ActivateAsteroid(true);
            }
            this.started = true;
        }
        this.toBeInactivatedList.Clear();
        // The chance per frame is deltaTime / asteroidEmitRate: 0.02 / 2 = 1%, so about one
        // asteroid every 2 seconds while the ratio stays below 1.
        if (UnityEngine.Random.Range(0f, 1f) < Time.deltaTime / this.asteroidEmitRate)
        {
            this.ActivateAsteroid(false);
        }
        // Leavers are collected first and moved afterwards, because removing from
        // activeAsteroidPool while enumerating it would throw.
        using (List<AsteroidController>.Enumerator enumerator = this.activeAsteroidPool.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                AsteroidController asteroid = enumerator.Current;
                // The exit line is 10 units left of the boundary, matching the margin used on the
                // spawn side.
                if (asteroid.transform.position.x < LandingPartyCamera.instance.boundaries.x - 10f)
                {
                    this.toBeInactivatedList.Add(asteroid);
                }
            }
        }
        using (List<AsteroidController>.Enumerator enumerator = this.toBeInactivatedList.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                AsteroidController asteroid = enumerator.Current;
                this.InactivateAsteroidController(asteroid);
            }
        }
    }
}
