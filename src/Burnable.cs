/*
 * Drives a burn shader over time. Setmaterial and SetUV must come before StartBurning, which
 * pushes the burn duration and texture coordinates and records the start time. Update then feeds
 * the elapsed seconds each frame until burnTime has passed, and then disables the component.
 */
using UnityEngine;

public class Burnable : MonoBehaviour
{
    public float        burnTime = 2.0f;

    private Vector4     uv = new Vector4();
    private Material    material;
    private float       burningStarted;

    private void Start()
    {
    
    }

    private void Update()
    {
        // Without a material, Update returns early and the component stays enabled.
        if (material == null) return;

        float burnTimeElapsed = Time.time - burningStarted;

        // Once disabled, Update stops running until StartBurning enables the component again.
        if (burnTimeElapsed > burnTime)
        {
            enabled = false;
            return;
        }

        material.SetFloat("_BurnTimeElapsed", burnTimeElapsed);
    }

    public void SetUV(float u1, float v1, float u2, float v2)
    {
        uv = new Vector4(u1, v1, u2, v2);
    }

    public void Setmaterial(Material m)
    {
        material = m;
    }
    
    public void StartBurning()
    {
		if(material != null)
		{
	        material.SetFloat("_BurnTime", burnTime);
	        material.SetVector("_TexCoords", uv);
	        material.SetFloat("_BurnTimeElapsed", 0.0f);
		}

        enabled = true;
        burningStarted = Time.time;
    }
}
