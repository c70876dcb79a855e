/*
 * Collects the render queue values of this object's renderers, and of the first child UIWidget's
 * draw call, into renderQueueNumbers. Renderers, including inactive children, are gathered once in
 * Start; the list is rebuilt every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class DisplayRenderQueue : MonoBehaviour {
	List<Renderer> allRenderers;
	public List<int> renderQueueNumbers = new List<int>();
	
	void Start () {
		allRenderers = gameObject.GetComponentsInChidrenEvenInactiveOnes<Renderer>();

	}

	void Update () {
		renderQueueNumbers.Clear();

		if(allRenderers != null) {
			foreach (var renderer in allRenderers)
			{
				renderQueueNumbers.Add(renderer.sharedMaterial.renderQueue);
			}
		}
		
		var widget = gameObject.GetComponentInChidrenEvenInactiveOne<UIWidget>();
		
		if(widget != null && widget.drawCall != null) {
			renderQueueNumbers.Add(widget.drawCall.renderQueue);
		}
	}

}
