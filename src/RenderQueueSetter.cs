using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

/// <summary>
/// Runs in edit mode as well, so designers see the draw order change in the scene view without
/// entering play mode.
/// </summary>
[ExecuteInEditMode]
public class RenderQueueSetter : MonoBehaviour
{
	/// <summary>
	/// Added to the starting render queue; with the default start of 3000, an offset of 2 gives
	/// queue 3002, drawn after the panel's own widgets at 3000.
	/// </summary>
	[Range(-1, 10)]
	public int renderQueueOffset;
	public bool UseParentPanelDepth = true;
	// Strangely, I saw somewhere 3000 is the base value for UIPanels, so it makes sense that's the base value here too,
	// When the value was 2000, I saw that some gizmos were rendered behind walls, so we made it 3000.
	// If you `start the game without this script, by default, ParticleEmitter has `renderQueue == 2000`

	private int renderQueueStaringPoint = 3000; // DONT CHANGE THIS. this is related to UIPanel (AKA GroupOrder) and UI RenderQueue. looks like 3000 is the magic number
	
	private int oldDepth;
	private int oldPanelDepth;
	private UIPanel parentPanel;

	private List<ParticleSystem> particleSystems;
	
	/// <summary>
	/// One instanced material per particle system, or null if its renderer had none; these
	/// instances are destroyed in OnDestroy.
	/// </summary>
	private Dictionary<ParticleSystem, Material> particleSystemCustomMaterials = new Dictionary<ParticleSystem, Material>();
	
	void Start ()
	{
		// using a coroutine, cause sometimes we instantiate a gameObject in the same frame and add this script to it
		// then directly set particleSystem's render queue via GetComponent
		// for some strange reason setting particleSystemsRenderer[0].material at this time cause a material with renderqueue==0 to be created
		// to fix that, coroutine helps to wait 1 frame before doing anything
		StartCoroutine(UpdateRenderQueue());
	}
	
	/// <summary>
	/// Called again whenever the offset or the parent panel's starting queue changes, so each step
	/// must be repeatable without creating a second material per system.
	/// </summary>
	public IEnumerator UpdateRenderQueue()
	{
		if (particleSystems == null)
		{
			// Collected once and cached, so particle systems added as children later are never
			// picked up.
			particleSystems = gameObject.GetComponentsInChidrenEvenInactiveOnes<ParticleSystem>();
		}
		
		if (UseParentPanelDepth)
		{
			if (parentPanel == null)
			{
				parentPanel = NGUITools.FindInParents<UIPanel>(transform);
			}
			if (parentPanel != null)
			{
				// Follows the enclosing panel; with no panel found, the last value used stays in
				// place, starting from 3000.
				renderQueueStaringPoint = parentPanel.startingRenderQueue;
			}
		}
		
		// wait one frame before touching the materials
		yield return null;
		
        foreach (var particleSystem in particleSystems)
        {
			if (!particleSystemCustomMaterials.ContainsKey(particleSystem))
			{
				// this is the first time
				
				Renderer rend = particleSystem.GetComponent<Renderer>();
				if (rend.sharedMaterial != null)
				{
					Material customMaterial = new Material(rend.sharedMaterial);
					
					// Copying rather than editing the shared material keeps other objects that use
					// the same asset at their own queue.
					customMaterial.renderQueue = renderQueueStaringPoint + renderQueueOffset;
					
					rend.material = customMaterial;		// (*IMPORTANT). use "material", not "sharedMaterial". to make changes to all particles in a particleSystem
					
					// Note: setting particleSystem.material will cause the particle system to use a material with queue -1 if this script is not placed as first sibling
					
					particleSystemCustomMaterials.Add(particleSystem, customMaterial);
				}
				else
				{
					// A null entry marks a system already seen, so the next pass retries it in
					// case a material has been assigned since.
					particleSystemCustomMaterials.Add(particleSystem, null); // ParticleSystem does not contain any material at all!
				}
			}
			else
			{
				// not the first time, because particleSystemCustomMaterial's ParticleSystem existed before
				
				// some times by default the existed material is null
				if (particleSystemCustomMaterials[particleSystem] == null)
				{
					Renderer rend = particleSystem.GetComponent<Renderer>();
					if (rend.sharedMaterial != null)
					{
						Material customMaterial = new Material(rend.sharedMaterial);
						
						customMaterial.renderQueue = renderQueueStaringPoint + renderQueueOffset;
						
						rend.material = customMaterial;		// (*IMPORTANT). use "material", not "sharedMaterial". to make changes to all particles in a particleSystem
						
						// Note: setting particleSystem.material will cause the particle system to use a material with queue -1 if this script is not placed as first sibling
						
						particleSystemCustomMaterials[particleSystem] = customMaterial;
					}
				}
				else
				{
					// Later passes only move the queue on the existing copy, which avoids leaking
					// a new material on every change.
					particleSystemCustomMaterials[particleSystem].renderQueue = renderQueueStaringPoint + renderQueueOffset;
				}
			}
        }
	}
	
	/// <summary>
	/// Polls every frame, so an offset changed in the inspector or a panel depth change takes
	/// effect without any explicit call.
	/// </summary>
	public void Update()
	{
		#region Texts do not need this, they take material offset in UIPanel update
		
		// acceptable performance loss to let designers change render queue at run time, easily
		if (oldDepth != renderQueueOffset)
		{
			oldDepth = renderQueueOffset;
			// Each change starts a separate coroutine; several running together write the same
			// queue value, so the order in which they finish does not matter.
			StartCoroutine(UpdateRenderQueue());
		}
		
		// because we are not using UIPanel but the UIPanel we're sitting in. so when parent UIPanel's startingRenderQueue is changed
		// we need to call UpdateRenderQueue() again
		if (UseParentPanelDepth && (parentPanel != null) && (parentPanel.startingRenderQueue != oldPanelDepth))
		{
			oldPanelDepth = parentPanel.startingRenderQueue;
			StartCoroutine(UpdateRenderQueue());
		}
		
		#endregion
	}
	
	void OnDestroy()
	{
		#region Distroy the instantiated materials
		// Only the copies made here are destroyed; the renderers' original shared materials are
		// left alone.
		foreach (var particleSystem in particleSystems)
        {
			if (particleSystemCustomMaterials.ContainsKey(particleSystem) && particleSystemCustomMaterials[particleSystem] != null)
			{
				Destroy(particleSystemCustomMaterials[particleSystem]);
				particleSystemCustomMaterials[particleSystem] = null;
			}
        }
		#endregion
	}
}
