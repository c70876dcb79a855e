/*
 * Swaps an object's renderers to an outline layer and material, then restores them. Start collects
 * sprite and mesh renderers from this object. RefreshRenderers collects them again from
 * parentEntity when that is set. Collection stores each renderer's layer and material,
 * ChangePropertiesForRenderers applies the outline values, and ResetPropertiesForRenderers puts
 * the stored values back. Once any override renderer is added, the override list replaces the
 * hierarchy search.
 */
using UnityEngine;
using System.Collections.Generic;

public class Outline : MonoBehaviour {

    public Color color;

    private List<Renderer> renderers;
	private List<Renderer> overrideRenderers;

    private Dictionary<Renderer, int> layers;
    private Dictionary<Renderer, Material> materials;

	public GameEntity parentEntity;

    void FindAllRenderers(GameObject obj)
    {
		// Override renderers record the layer of the object being searched, not the layer of their
		// own object.
		if(overrideRenderers!=null){
			foreach(Renderer r in overrideRenderers){
				renderers.Add(r);
				layers[r] = obj.layer;
				materials[r] = r.material;
			}
			return;
		}

		// The tag skips only this object's renderers, and its children are still searched.
		if(obj.tag!="IgnoreOutline")
		{
			Renderer[] rends = obj.GetComponents<Renderer>();
	        foreach (Renderer rend in rends)
	        {
	            if (rend != null)
	            {
	                if (rend is SpriteRenderer || rend is MeshRenderer)
	                {
	                    renderers.Add(rend as Renderer);
	                    layers[rend as Renderer] = obj.layer;
	                    materials[rend as Renderer] = rend.material;
	                }
	            }
	        }
		}

        int nChildren = obj.transform.childCount;
        for (int i = 0; i < nChildren; i++)
        {
            FindAllRenderers(obj.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Awake must already have created the collections this method clears.
    /// </summary>
    public void RefreshRenderers()
    {
        renderers.Clear();
        layers.Clear();
        materials.Clear();
		if(parentEntity!=null){
			FindAllRenderers(parentEntity.gameObject);
		}else{
	        FindAllRenderers(this.gameObject);
		}
    }

    public void ChangePropertiesForRenderers(int layer, Material mat)
    {
        foreach (var rend in renderers)
        {
            if (rend == null)
                continue;
            rend.gameObject.layer = layer;
            if (rend is MeshRenderer)
            {
                if (rend.material == null)
                {
                    continue;
                }
                // The shared mat takes each mesh renderer's texture before it is assigned, so
                // sprite renderers keep whatever texture mat last received.
                mat.mainTexture = rend.material.mainTexture;
            }
            rend.material = mat;
        }
    }

    public void ResetPropertiesForRenderers()
    {
        foreach (var rend in renderers)
        {
            if (rend == null)
                continue;
            // Every collected renderer has entries in both dictionaries, so this lookup matches
            // the list filled by FindAllRenderers.
            rend.gameObject.layer = layers[rend];
            rend.material = materials[rend];
        }
    }

    // Use this for initialization
    void Awake()
    {
        renderers = new List<Renderer>();
        layers = new Dictionary<Renderer, int>();
        materials = new Dictionary<Renderer, Material>();
    }

	void Start () {
		FindAllRenderers(this.gameObject);
	}
	public void AddOverrideRenderer(Renderer r){
		if(overrideRenderers==null){
			overrideRenderers=new List<Renderer>();
		}
		overrideRenderers.Add(r);
	}
}
