using UnityEngine;
using System.Collections.Generic;
using Extensions;

/// <summary>
/// Pools objects for better performance management.
/// </summary>
public class PoolManager : MonoSingleton<PoolManager>
{
    #region Variable Inits

    // stores the amount of things to spawn pools for
    public List<PooledObjectData> pooledObjectData = new List<PooledObjectData>(); // all pooled objects are created by this list
    public enum PooledObjectTypes
    {
        none,
        aggroEffect,
        dropletLabel,
        moneyLabel,
        dropletCritLabel
    }

    // pool containers
    public Dictionary<PooledObjectTypes, List<GameObject>> poolDictionary = new Dictionary<PooledObjectTypes, List<GameObject>>();
    public Dictionary<string, List<GameObject>> unTypedPoolDictionary = new Dictionary<string, List<GameObject>>();

    private static Dictionary<string, int> particleStrings;

    public PoolManager()
    {
    }
    #endregion

    #region Pool Initializing

    /// <summary>
    /// Builds every configured pool once at startup so later requests reuse inactive instances
    /// instead of instantiating. An entry whose type is none goes into the untyped pool keyed by
    /// prefab name. Any other entry goes into the typed pool keyed by its enum value. The first
    /// entry for a given key wins, and later duplicates are skipped.
    /// </summary>
    void Start()
    {
        // let's setup all of the objects to save ourselves from initializing / instantiating stuffs later on
        foreach (var pooledObject in pooledObjectData)
        {
            if (pooledObject.objectType == PooledObjectTypes.none)
            {
                // Passes false so this entry is not appended again to pooledObjectData while that
                // list is being enumerated, which would throw.
                if (!unTypedPoolDictionary.ContainsKey(pooledObject.prefab.name))
                    AddPrefabToPooling(pooledObject.prefab, false);
                continue;

            }
            // Duplicate types are ignored, so only the first entry's prefab and start size are
            // used for a typed pool.
            if (!poolDictionary.ContainsKey(pooledObject.objectType))
            {
                List<GameObject> pool = new List<GameObject>();

                // if this prefab is used, and pool count has not been met, then let's add it
                for (int i = 0; i < pooledObject.startPoolSize; i++)
                {
                    // Instances are parented under this manager through NGUITools.AddChild, so
                    // they share its hierarchy and layer.
                    GameObject prefabInst = (GameObject)NGUITools.AddChild(gameObject, pooledObject.prefab);
                    // The name is set to the prefab name because the untyped reset looks up pool
                    // data by the instance's name.
                    prefabInst.name = pooledObject.prefab.name;
                    prefabInst.tag = "PooledObject";
                    // Inactive means free: the pool scans treat any object that is not active in
                    // the hierarchy as available.
                    prefabInst.SetActive(false);
                    pool.Add(prefabInst);
                }

                // Add our instantiated pool for this thing to the pool dictionary
                poolDictionary.Add(pooledObject.objectType, pool);
            }
        }
    }

    /// <summary>
    /// Returns the pooled object data holder given a specific type.
    /// </summary>
    /// <returns>The object data.</returns>
    /// <param name="objectType">Object type.</param>
    private PooledObjectData GetObjectData(PooledObjectTypes objectType)
    {
        // Linear search returning the first match; null when no entry has this type.
        foreach (var objData in pooledObjectData)
        {
            if (objData.objectType == objectType)
                return objData;
        }
        return null;
    }

    void Update()
    {

    }

    /// <summary>
    /// Gets the object data.
    /// </summary>
    /// <returns>The object data.</returns>
    /// <param name="prefabName">Prefab name.</param>
    private PooledObjectData GetObjectData(string prefabName)
    {
        // Matches on prefab name, so two prefabs with the same name share one data entry, and the
        // first one listed wins.
        foreach (var objData in pooledObjectData)
        {
            if (objData.prefab.name == prefabName)
                return objData;
        }
        return null;
    }

    /// <summary>
    /// Adds the prefab to pooling.
    /// </summary>
    /// <param name="prefab">Prefab.</param>
    private void AddPrefabToPooling(GameObject prefab, bool addToPooledDataList = true)
    {
        // Pools created on demand always start with one instance and may grow without limit.
        PooledObjectData newPooledData = new PooledObjectData();
        newPooledData.canGrow = true;
        newPooledData.startPoolSize = 1;
        newPooledData.prefab = prefab;
        newPooledData.objectType = PooledObjectTypes.none;
        if (addToPooledDataList == true)
            pooledObjectData.Add(newPooledData);

        // Adds to unTypedPoolDictionary with Add, so callers must check the key first or a
        // duplicate name throws.
        CreateInitialPool(newPooledData);
    }

    private void CreateInitialPool(PooledObjectData objectData)
    {
        List<GameObject> pool = new List<GameObject>();

        // if this prefab is used, and pool count has not been met, then let's add it
        for (int i = 0; i < objectData.startPoolSize; i++)
        {
            GameObject prefabInst = (GameObject)NGUITools.AddChild(gameObject, objectData.prefab);
            prefabInst.name = objectData.prefab.name;
            prefabInst.tag = "PooledObject";
            prefabInst.SetActive(false);
            pool.Add(prefabInst);
        }

        // Add our instantiated pool for this thing to the pool dictionary
        unTypedPoolDictionary.Add(objectData.prefab.name, pool);
        // currentPoolSize tracks the list count and is refreshed here and each time the pool
        // grows.
        objectData.currentPoolSize = pool.Count;
    }

    #endregion

    #region PoolingObjects

    /// <summary>
    /// Gets the untyped pooled object where only the prefab is needed.
    /// </summary>
    /// <returns>The pooled object.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="usePooling">If set to <c>true</c> use pooling.</param>
    public GameObject GetPooledObject(GameObject prefab, bool usePooling = true, bool disableParticles = false)
    {
        // If this prefab is not in our dictionary yet, then add it
        if (!unTypedPoolDictionary.ContainsKey(prefab.name))
            AddPrefabToPooling(prefab);

        // Lookup is by name, so it finds the data entry added by AddPrefabToPooling just above.
        PooledObjectData objectData = GetObjectData(prefab.name);

        // Without pooling, a fresh unparented instance is returned; it never joins a pool and is
        // not reset.
        if (usePooling == false)
        {
            if (objectData != null && objectData.prefab != null)
                return Instantiate(objectData.prefab) as GameObject;
            return null;
        }
        List<GameObject> objectPool = unTypedPoolDictionary[prefab.name];
        // Returns the first inactive instance, already reset to the prefab's state.
        GameObject availableObject = GetAvailableObjectFromPool(objectPool, disableParticles);
        if (availableObject != null)
            return availableObject;

        // We didn't find an available object, so we either return null or grow the pool by 1
        if (objectData.canGrow)
            return IncreasePool(objectData);

        return null;
    }

    /// <summary>
    /// Gets the pooled object given a name.  Returns null if no pool exists for that name.
    /// </summary>
    /// <returns>The pooled object.</returns>
    /// <param name="prefabName">Prefab name.</param>
    /// <param name="usePooling">If set to <c>true</c> use pooling.</param>
    public GameObject GetPooledObject(string prefabName, bool usePooling = true, bool disableParticles = false)
    {
        // Unlike the prefab overload, this one cannot create a pool, because only a name is known,
        // so an unknown name gives null.
        if (!unTypedPoolDictionary.ContainsKey(prefabName))
            return null;

        PooledObjectData objectData = GetObjectData(prefabName);
        // Without pooling, a fresh unparented instance is returned; it never joins a pool and is
        // not reset.
        if (usePooling == false)
        {
            if (objectData != null && objectData.prefab != null)
                return Instantiate(objectData.prefab) as GameObject;
            return null;
        }
        List<GameObject> objectPool = unTypedPoolDictionary[prefabName];
        GameObject availableObject = GetAvailableObjectFromPool(objectPool, disableParticles);
        if (availableObject != null)
            return availableObject;

        // We didn't find an available object, so we either return null or grow the pool by 1
        if (objectData.canGrow)
            return IncreasePool(objectData);

        return null;
    }

    /// <summary>
    /// Returns an available object from the pool.
    /// </summary>
    /// <returns>The available object from pool.</returns>
    /// <param name="objectPool">Object pool.</param>
    private GameObject GetAvailableObjectFromPool(List<GameObject> objectPool, PooledObjectTypes objectType)
    {
        // go through pool and find an available object
        foreach (var pooledObject in objectPool)
        {
            // The caller must deactivate an object to hand it back. Objects that are still active
            // are never returned twice.
            if (pooledObject.activeInHierarchy == false)
            {
                // Reset happens before returning, so the caller receives an object in prefab state
                // but still inactive.
                ResetPooledObject(pooledObject, objectType);
                return pooledObject;
            }
        }
        return null;
    }

    private GameObject GetAvailableObjectFromPool(List<GameObject> objectPool, bool disableParticles = false)
    {
        // go through pool and find an available object
        foreach (var pooledObject in objectPool)
        {
            // Same scan as the typed overload, but the reset is resolved by the object's name
            // rather than by enum.
            if (pooledObject.activeInHierarchy == false)
            {
                // Reset happens before returning, so the caller receives an object in prefab state
                // but still inactive.
                ResetPooledObject(pooledObject, disableParticles);
                return pooledObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the pooled object.
    /// </summary>
    /// <returns>The pooled object.</returns>
    /// <param name="objectType">Object type.</param>
    /// <param name="usePooling">If set to <c>true</c> use pooling.</param>
    public GameObject GetPooledObject(PooledObjectTypes objectType, bool usePooling = true)
    {
        // Typed pools exist only for types listed in pooledObjectData at Start. The dictionary
        // indexer throws for any other type.
        List<GameObject> objectPool = poolDictionary[objectType];
        GameObject availableObject = GetAvailableObjectFromPool(objectPool, objectType);

        if (availableObject != null)
            return availableObject;

        // Growth is consulted only after the scan finds no inactive instance.
        PooledObjectData objectData = GetObjectData(objectType);
        // We didn't find an available object, so we either return null or grow the pool by 1
        if (objectData.canGrow)
            return IncreasePool(objectData, objectType);

        return null;
    }

    /// <summary>
    /// Increases the pool.
    /// </summary>
    /// <returns>The pool.</returns>
    /// <param name="objectData">Object data.</param>
    /// <param name="objectPool">Object pool.</param>
    private GameObject IncreasePool(PooledObjectData objectData, List<GameObject> objectPool)
    {
        // Grows by exactly one instance per call. The new object is fresh from the prefab, so it
        // skips the reset.
        GameObject prefabInst = (GameObject)NGUITools.AddChild(gameObject, objectData.prefab);
        prefabInst.SetActive(false); // automatically deactivate when instantiating for good measures
        prefabInst.name = objectData.prefab.name;
        prefabInst.tag = "PooledObject";
        objectPool.Add(prefabInst);
        // currentPoolSize tracks the list count and is refreshed each time the pool grows.
        objectData.currentPoolSize = objectPool.Count;
        return prefabInst;
    }

    private GameObject IncreasePool(PooledObjectData objectData)
    {
        // Untyped pools are keyed by prefab name, matching CreateInitialPool.
        List<GameObject> objectPool = unTypedPoolDictionary[objectData.prefab.name];
        return IncreasePool(objectData, objectPool);
    }

    private GameObject IncreasePool(PooledObjectData objectData, PooledObjectTypes objectType)
    {
        // Typed pools are keyed by the enum value, matching Start.
        List<GameObject> objectPool = poolDictionary[objectType];
        return IncreasePool(objectData, objectPool);
    }

    /// <summary>
    /// Resets an object so returning it to its original state will be default once again
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="objectType">Object type.</param>
    public void ResetPooledObject(GameObject go, PooledObjectTypes objectType)
    {
        // Restores scale, timer and tweens from the prefab registered for this type. The rest of
        // the state is left as the last user left it.
        PooledObjectData objectData = GetObjectData(objectType);
        // update general scale info.  things like effects / labels have odd scales.
        go.transform.localScale = objectData.prefab.transform.localScale;

        // reset the timer to 0, so the object lives for a full lifetime again
        TimedDestroy timer = go.GetComponentInChidrenEvenInactiveOne<TimedDestroy>();
        // Without this reset the timer would carry over the elapsed time from the previous use.
        if (timer != null)
            timer.ResetPooledObject();

        // update certain tweens if we have them, otherwise disable them since they weren't used
        TweenScale tweenScale = go.GetComponentInChidrenEvenInactiveOne<TweenScale>();
        TweenPosition tweenPostion = go.GetComponentInChidrenEvenInactiveOne<TweenPosition>();
        TweenAlpha tweenAlpha = go.GetComponentInChidrenEvenInactiveOne<TweenAlpha>();

        // Each tween is rewound first. It then plays only if the prefab's copy is enabled, so
        // tweens a designer disabled stay idle.
        if (tweenScale != null)
        {
            TweenScale origTweenScale = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TweenScale>();
            tweenScale.ResetToBeginning();
            // This assumes the prefab also has the component whenever the instance does.
            if (origTweenScale.enabled == true)
                tweenScale.PlayForward();
            else
                tweenScale.enabled = false;

            // now set it back so that our to and from positions are the same as prefab
            tweenScale.from = origTweenScale.from;
            // The from and to values are copied back because users may retarget the tween while
            // the object is live.
            tweenScale.to = origTweenScale.to;
        }

        if (tweenPostion != null)
        {
            TweenPosition origTweenScale = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TweenPosition>();
            tweenPostion.ResetToBeginning();
            if (origTweenScale.enabled == true)
                tweenPostion.PlayForward();
            else
                tweenPostion.enabled = false;

            // now set it back so that our to and from positions are the same as prefab
            tweenPostion.from = origTweenScale.from;
            // The from and to values are copied back because users may retarget the tween while
            // the object is live.
            tweenPostion.to = origTweenScale.to;
        }

        if (tweenAlpha != null)
        {
            TweenAlpha origTweenAlpha = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TweenAlpha>();
            tweenAlpha.ResetToBeginning();
            if (origTweenAlpha.enabled == true)
                tweenAlpha.PlayForward();
            else
                tweenAlpha.enabled = false;

            // now set it back so that our to and from positions are the same as prefab
            tweenAlpha.from = origTweenAlpha.from;
            // The from and to values are copied back because users may retarget the tween while
            // the object is live.
            tweenAlpha.to = origTweenAlpha.to;
        }
    }

    /// <summary>
    /// Resets the pooled object.
    /// </summary>
    /// <param name="go">Go.</param>
    /// <param name="disableParticleEffects">If set to <c>true</c> disable particle effects.</param>
    public void ResetPooledObject(GameObject go, bool disableParticleEffects = false)
    {
        // Pool data is found through the instance's name, which is why every pooled instance is
        // renamed to its prefab name.
        PooledObjectData objectData = GetObjectData(go.name);
        // update general scale info.  things like effects / labels have odd scales.
        switch (objectData.prefab.name)
        {
            // Every prefab currently takes the default branch, so the switch is the place to add
            // per-prefab resets.
            default:
                go.transform.localScale = objectData.prefab.transform.localScale;

                // reset the timer to 0, so the object lives for a full lifetime again
                TimedDestroy timer = go.GetComponentInChidrenEvenInactiveOne<TimedDestroy>();
                if (timer != null)
                    timer.ResetPooledObject();

                // reset each sprite to visible since we might hide one on when removing from pool
                List<SpriteRenderer> spriteRenderers = go.GetComponentsInChidrenEvenInactiveOnes<SpriteRenderer>();
                if (spriteRenderers != null)
                {
                    var originalSprites = objectData.prefab.GetComponentsInChidrenEvenInactiveOnes<SpriteRenderer>();
                    // For Loop so that we just toggle enabled / disabled on our pooled object based on designer choices
                    for (int i = 0; i < spriteRenderers.Count; i++)
                    {
                        SpriteRenderer spriteRenderer = spriteRenderers[i];
                        // Instances and prefab components are paired by index. This relies on both
                        // hierarchies yielding them in the same order and count.
                        SpriteRenderer originalSpriteRenderer = originalSprites[i];

                        // Only the enabled flag is restored for sprite renderers.
                        spriteRenderer.enabled = originalSpriteRenderer.enabled;
                    }
                }

                // reset each light in case designer toggles them on an off
                List<Light> lights = go.GetComponentsInChidrenEvenInactiveOnes<Light>();
                if (lights != null)
                {
                    var originalLights = objectData.prefab.GetComponentsInChidrenEvenInactiveOnes<Light>();
                    // For Loop so that we just toggle enabled / disabled on our pooled object based on designer choices
                    for (int i = 0; i < lights.Count; i++)
                    {
                        Light light = lights[i];
                        Light originalLight = originalLights[i];

                        // Enabled state and intensity are restored together because effects may
                        // fade lights while running.
                        light.enabled = originalLight.enabled;
                        light.intensity = originalLight.intensity;
                    }
                }

                // reset each particle emitter in case designer toggles them on an off
                List<ParticleSystem> particles = go.GetComponentsInChidrenEvenInactiveOnes<ParticleSystem>();
                if (particles != null)
                {
                    var originalParticles = objectData.prefab.GetComponentsInChidrenEvenInactiveOnes<ParticleSystem>();
                    // For Loop so that we just toggle enabled / disabled on our pooled object based on designer choices
                    for (int i = 0; i < particles.Count; i++)
                    {
                        // With disableParticleEffects set, the systems are only paused and keep
                        // their old settings and particles.
                        if (!disableParticleEffects)
                        {
                            // These values are copied from the prefab because skill effects may
                            // change lifetime or emission at runtime.
                            particles[i].startLifetime = originalParticles[i].startLifetime;
                            particles[i].emissionRate = originalParticles[i].emissionRate;
                            particles[i].enableEmission = originalParticles[i].enableEmission;

                            // reset the particle system to 0 when spawning
                            particles[i].Clear(true);
                            particles[i].Simulate(0f, true, true);

                            // Playback starts again only if the prefab's system is playing, so it
                            // mirrors the designer's play state.
                            if (originalParticles[i].isPlaying)
                                particles[i].Play(true);
                        }
                        else
                        {
                            particles[i].Pause();
                        }
                    }
                }

                TrailRenderer trailRenderer = go.GetComponentInChidrenEvenInactiveOne<TrailRenderer>();
                if (trailRenderer != null)
                {
                    TrailRenderer originalTrailRenderer = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TrailRenderer>();
                    // reset color to prevent the trail from grabbing other color info.  This is important during skill FX
                    var color1 = originalTrailRenderer.sharedMaterial.GetColor("_TintColor");
                    var color2 = originalTrailRenderer.sharedMaterial.GetColor("_GlowColor");
                    trailRenderer.material.SetColor("_TintColor", color1);
                    trailRenderer.material.SetColor("_GlowColor", color2);

                    trailRenderer.enabled = originalTrailRenderer.enabled;
                }

                Projectile projectile = go.GetComponentInChidrenEvenInactiveOne<Projectile>();
                // The projectile clears its own state first. The speed and flight time are then
                // restored, since runtime code overwrites them.
                if (projectile != null)
                {
                    Projectile originalProjectile = objectData.prefab.GetComponentInChidrenEvenInactiveOne<Projectile>();
                    projectile.ResetPooledObject();
                    // fixes a  problem where projectiles were being incorrectly set to the targets speed
                    projectile.startSpeed = originalProjectile.startSpeed;
                    projectile.finalSpeed = originalProjectile.finalSpeed;
                    projectile.flightTime = originalProjectile.flightTime;
                }

                // set the layer since some layers are within the object, hidden
                go.layer = objectData.prefab.layer;

                // Reset any of the tweens this object has
                TweenScale tweenScale = go.GetComponentInChidrenEvenInactiveOne<TweenScale>();
                TweenPosition tweenPostion = go.GetComponentInChidrenEvenInactiveOne<TweenPosition>();
                TweenAlpha tweenAlpha = go.GetComponentInChidrenEvenInactiveOne<TweenAlpha>();

                // Here the tween always plays forward first and is then set to the prefab's
                // enabled state. A disabled tween therefore sits rewound and stays idle.
                if (tweenScale != null)
                {
                    TweenScale origTweenScale = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TweenScale>();
                    tweenScale.ResetToBeginning();
                    tweenScale.PlayForward();
                    tweenScale.enabled = origTweenScale.enabled;

                    // now set it back so that our to and from positions are the same as prefab
                    tweenScale.from = origTweenScale.from;
                    // The from and to values are copied back because users may retarget the tween
                    // while the object is live.
                    tweenScale.to = origTweenScale.to;
                }

                if (tweenPostion != null)
                {
                    TweenPosition origTweenScale = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TweenPosition>();
                    tweenPostion.ResetToBeginning();
                    tweenPostion.PlayForward();
                    tweenPostion.enabled = origTweenScale.enabled;

                    // now set it back so that our to and from positions are the same as prefab
                    tweenPostion.from = origTweenScale.from;
                    // The from and to values are copied back because users may retarget the tween
                    // while the object is live.
                    tweenPostion.to = origTweenScale.to;
                }

                if (tweenAlpha != null)
                {
                    TweenAlpha origTweenAlpha = objectData.prefab.GetComponentInChidrenEvenInactiveOne<TweenAlpha>();
                    tweenAlpha.ResetToBeginning();
                    tweenAlpha.PlayForward();
                    tweenAlpha.enabled = origTweenAlpha.enabled;

                    // now set it back so that our to and from positions are the same as prefab
                    tweenAlpha.from = origTweenAlpha.from;
                    // The from and to values are copied back because users may retarget the tween
                    // while the object is live.
                    tweenAlpha.to = origTweenAlpha.to;
                }
                break;
        }
    }
    #endregion
}

/// <summary>
/// Serializable so the manager's list can be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class PooledObjectData
{
    public GameObject prefab;                               // object to use in the pool
    public PoolManager.PooledObjectTypes objectType;        // is this a custom type?  We will write a custom script to manager these
    public int startPoolSize;                               // how many to start with in the pool?
    public bool canGrow;                                    // should this pool create new prefabs to adjust if pool runs out?
    public int currentPoolSize;                             // how big is the pool now

    public PooledObjectData()
    {
    }
}
