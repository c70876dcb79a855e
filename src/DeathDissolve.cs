/*
 * Makes a model's sprites dissolve away using generated noise materials. The materials are cached
 * statically by model name and then by renderer object name, so instances of one model share them.
 * Start or ForceStartInitialization runs the InitializeDissolveEffect coroutine. It waits until
 * the static numModelsInitializing counter is zero and the map has finished startup. It then
 * builds one grid of noise samples and, for each renderer, a noise texture and a material,
 * spreading the work over several frames. StartDissolve runs once and queues Dissolve, which waits
 * for initialization, swaps in the cached materials, raises dissolveAmount to 1 and then raises
 * OnDissolveFinish. CleanUp destroys the whole cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeathDissolve : MonoBehaviour
{
    public List<ParticleSystem> dissolveParticleSystems = new List<ParticleSystem>();

    public float dissolveAmount = 0f;
    private float prevDissolveAmount;
    
    private Material dissolveMaterial;
    private Texture2D noiseTexture;
    public ParticleSystem dissolveComponentTemplate;
    public List<SpriteRenderer> dissolveRenderers;

    // For caching materials between instances using the same sprites
    private static Dictionary<string, Dictionary<string, Material>> materials;

    private bool initialized = false;
    private string modelName       = string.Empty;
    /// <summary>
    /// A value of 1 also means "not measured yet": the measuring block below runs only while
    /// maxScale still equals 1.
    /// </summary>
    private float maxScale         = 1f;
    
    private bool hasStartedDissolving;
    private float[,] sampleArray;

    private bool currentlyInitializing;
    public bool dissolveInProgress;

    /// <summary>
    /// Shared by all instances: the coroutine waits while it is above zero and raises it while
    /// building, so only one model builds at a time.
    /// </summary>
    public static int numModelsInitializing = 1;

    public event System.Action OnDissolveFinish;

    private void CreateCachesForModel(string modelName)
    {
        if (materials == null)
            materials = new Dictionary<string, Dictionary<string, Material>>();
        if (!materials.ContainsKey(modelName))
            materials.Add(modelName, new Dictionary<string, Material>());
    }

    // Use this for initialization
    private void Start()
    {
        // This guard stops Start from launching a second coroutine after ForceStartInitialization
        // already started one.
        if (!initialized && !currentlyInitializing)
        {
            ModelInfo info = GetComponent<ModelInfo>();
            modelName = info != null ? info.modelName : gameObject.name;
            CreateCachesForModel(modelName);
            // The coroutine is started by name so that StopCoroutine("InitializeDissolveEffect")
            // can stop it.
            StartCoroutine("InitializeDissolveEffect");
        }
    }

    private IEnumerator InitializeDissolveEffect()
    {
        if (initialized)
            yield break;

        // Wait for any possibly existing other initialization.
        // If that gets it done, we have nothing to do here.
        while (DeathDissolve.numModelsInitializing > 0)
            yield return null;

        // Taking the gate and setting currentlyInitializing together lets ForceStopInitialization
        // know that this instance must release it.
        DeathDissolve.numModelsInitializing ++;
        currentlyInitializing = true;

        Noise perlinNoise = null;

        // The cast requires the IMap singleton to be a GameMap.
        while (((GameMap)MonoSingleton<IMap>.instance).finishedStartup == false)
        {
            yield return null;
        }

        yield return null;
        foreach (SpriteRenderer rend in dissolveRenderers)
        {
            if (rend == null)
                continue;

            // Renderers whose objects share a name end up sharing one cached material.
            string compName = rend.gameObject.name;

            // Maybe stuff was destroyed? Let's just quit if we can't do anything anymore.
            if (materials == null || materials.ContainsKey(modelName) == false)
            {
                DeathDissolve.numModelsInitializing--;
                yield break;
            }
            
            // This material hasn't been created yet, create it!
            if (materials[modelName].ContainsKey(compName))
                continue;

            dissolveMaterial = new Material(Shader.Find("PixelMarines/DissolveSprite"));
            
            // Only generate one noise texture 
            if (perlinNoise == null)
            {
                perlinNoise = new Noise();
                perlinNoise.addChannel(new Channel("Color", Algorithm.Simplex3d, 10.5f, NoiseStyle.Linear, 0f, 1f, Edge.Smooth)
                    .setFractal(3, 0.5f, 0.025f));
                yield return null;
            }

            // Find the max size if we don't already have it
            if (maxScale == 1f)
            {
                foreach (SpriteRenderer rend2 in dissolveRenderers)
                {
                    if (rend2 == null)
                        continue;

                    // This is the largest side in pixels of any sprite on the model.
                    maxScale = Mathf.Max(Mathf.Max(rend2.sprite.rect.width, rend2.sprite.rect.height), maxScale);
                }

                // The +1 keeps fractional sizes in range: maxScale 31.5 makes the loops run to 125
                // while the array has 128 cells per side.
                sampleArray = new float[((int)maxScale + 1) * 4, ((int)maxScale + 1) * 4];

                // Let's generate a noise texture actually fitting this component
                float timeStarted = Time.realtimeSinceStartup;
                for (int x = 0; x < maxScale * 4; x ++)
                {
                    for (int y = 0; y < maxScale * 4; y ++)
                    {
                        // Samples a flat slice (x, 0, y) of the 3D simplex noise.
                        Vector3 testVect     = new Vector3(x, 0f, y);
                        float sample         = perlinNoise.getNoise(testVect, "Color");
                        sampleArray[x, y]    = sample;

                        // Rapidly creating a group procedural perlin noise texture stalls the main thread.
                        // We therefore distribute the actual spawning of the textures over time.
                        if (Time.realtimeSinceStartup - timeStarted > 0.003f)
                        {
                            yield return null;
                            timeStarted = Time.realtimeSinceStartup;
                        }
                    }
                }

                yield return null;
            }
            
            float scale          = Mathf.Max(rend.sprite.rect.width, rend.sprite.rect.height);
            // The texture is four times the sprite's larger side, so a 32-pixel sprite gets
            // 128×128; this always fits the sample grid, since scale ≤ maxScale.
            int width            = (int)scale * 4;
            int height           = (int)scale * 4;
            noiseTexture         = new Texture2D(width, height, TextureFormat.ARGB32, false);

            // Let's generate a noise texture actually fitting this component
            float timeStarted2 = Time.realtimeSinceStartup;
            for (int x = 0; x < width; x ++)
            {
                for (int y = 0; y < height; y ++)
                {
                    float sample = sampleArray[x, y];
                    noiseTexture.SetPixel(x, y, new Color(sample, sample, sample, 1.0f));
                    
                    // Rapidly creating a group procedural perlin noise texture stalls the main thread.
                    // We therefore distribute the actual spawning of the textures over time.
                    if (Time.realtimeSinceStartup - timeStarted2 > 0.003f)
                    {
                        yield return null;
                        timeStarted2 = Time.realtimeSinceStartup;
                    }
                }
            }
            // Repeat wrapping lets the texture scale set below tile it across the sprite.
            noiseTexture.wrapMode  = TextureWrapMode.Repeat;
            noiseTexture.Apply();

            // Calculate clusterSize
            float p                = 0.25f * (1f /(scale / 3f)) * (1f / scale / 3f) + Mathf.Pow(0.65f, scale / (10f + scale / 17f));
            scale                 = 10f * p;
            
            // Assign it to the material
            dissolveMaterial.SetTextureScale("_DissTex", new Vector2(scale, scale));
            dissolveMaterial.SetTexture("_DissTex", noiseTexture);

            // Put it in the cache, unless a clean-up dropped the cache meanwhile
            if (materials != null && materials.ContainsKey(modelName))
                materials[modelName].Add(compName, dissolveMaterial);
            yield return null;
        }
        
        // Syncing here means Dissolve's change check starts from the current amount.
        prevDissolveAmount = dissolveAmount;

        DeathDissolve.numModelsInitializing --;
        initialized = true;
        currentlyInitializing = false;
    }

    public void ForceStopInitialization()
    {
        // The gate is released only while this instance holds it, so repeated calls cannot lower
        // the counter twice.
        if (currentlyInitializing)
        {
            StopCoroutine("InitializeDissolveEffect");
            DeathDissolve.numModelsInitializing --;
            currentlyInitializing = false;
        }
    }

    public void ForceStartInitialization()
    {
        if (initialized == false && currentlyInitializing == false)
        {
            if (materials == null)
                materials = new Dictionary<string, Dictionary<string, Material>>();
            ModelInfo info = GetComponent<ModelInfo>();
            modelName = info != null ? info.modelName : gameObject.name;
            // CreateCachesForModel itself also skips existing keys.
            if (!materials.ContainsKey(modelName))
                CreateCachesForModel(modelName);

            StartCoroutine("InitializeDissolveEffect");
        }
    }

    private IEnumerator Dissolve()
    {
        while (initialized == false)
            yield return null;

        dissolveInProgress = true;
        foreach (ParticleSystem ps in dissolveParticleSystems)
            ps.Play();

        // Apply dissolve materials to sprites
        if (materials.ContainsKey(modelName))
        {
            // Every non-null renderer's object name must already be a key in this model's cache.
            foreach (SpriteRenderer r in dissolveRenderers)
                if (r != null)
                    r.material = materials[modelName][r.gameObject.name];
        }

        do
        {
            // At 0.15 per second, a dissolve starting from 0 takes about 6.7 seconds.
            dissolveAmount += Time.deltaTime * 0.15f;

            if (dissolveAmount != prevDissolveAmount)
            {
                foreach (SpriteRenderer rend in dissolveRenderers)
                {
                    if (rend == null)
                        continue;

                    // The shader receives the inverted amount: 1 when the dissolve starts, falling
                    // to 0 or just below at the end.
                    rend.material.SetFloat("_DissAmount", 1f - dissolveAmount);
                }

                prevDissolveAmount = dissolveAmount;
            }
            
            yield return null;

        } while(dissolveAmount < 1f);

        if (OnDissolveFinish != null)
            OnDissolveFinish();

        dissolveInProgress = false;
    }

    private void ResetDissolve()
    {
        dissolveAmount = 0f;
        foreach (SpriteRenderer r in dissolveRenderers)
            r.material.SetFloat("_DissAmount", dissolveAmount);
    }

    private void Update()
    {
    }

    public void StartDissolve()
    {
        // This is a one-shot flag: later calls are ignored, even after the dissolve has finished.
        if (hasStartedDissolving)
            return;

        hasStartedDissolving = true;
        StartCoroutine(StartDissolveInFuture());
    }

    private IEnumerator StartDissolveInFuture()
    {
        // The dissolve is deferred while another one is running or while the object is inactive or
        // this component is disabled.
        while (dissolveInProgress || gameObject.activeInHierarchy == false || enabled == false)
            yield return null;
        
        StartCoroutine(Dissolve());
    }

    public void OnDestroy()
    {
        StopCoroutine("InitializeDissolveEffect");
        // Releases the gate if this instance still holds it, or every other model waits forever.
        ForceStopInitialization();
    }

    /// <summary>
    /// Destroys every cached material and its main texture, then drops the cache so that the next
    /// model builds new ones.
    /// </summary>
    public static void CleanUp()
    {
        // A map without dissolving models has built no materials since the last clean-up.
        if (materials == null)
            return;
        foreach (KeyValuePair<string, Dictionary<string, Material>> dict in materials)
        {
            foreach (KeyValuePair<string, Material> pair in dict.Value)
            {
                if (pair.Value != null)
                {
                    Destroy(pair.Value.mainTexture);
                    pair.Value.mainTexture = null;
                    Destroy(pair.Value);
                }
            }
        }
        // A null cache also makes any initialization still running quit at its next cache check.
        materials = null;
    }
}
