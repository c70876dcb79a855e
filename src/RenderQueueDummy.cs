/*
 * Gives a renderer its own copy of its material and keeps that copy's render queue in step with an
 * NGUI widget's draw call, so the renderer sorts among the UI. A positive overrideRenderQueue
 * takes precedence.
 */
using UnityEngine;

public class RenderQueueDummy : MonoBehaviour
{
	public UIWidget renderQueueDummyWidget;
    public Renderer renderer;
    private Material customMaterial;
    public int overrideRenderQueue;

	private void Start ()
	{
	}

	private void Update()
	{
        // The copy is made once, in the first frame a shared material exists. Changing its queue
        // then leaves other users of the shared material untouched.
        if (renderer != null && customMaterial == null && renderer.sharedMaterial != null)
        {
            customMaterial = new Material(renderer.sharedMaterial);
            renderer.material = customMaterial;
        }
    

		if (customMaterial != null)
		{
            if (renderQueueDummyWidget.drawCall != null)
            {
                customMaterial.renderQueue = renderQueueDummyWidget.drawCall.renderQueue;
            }
            // Applied after the widget's queue, so a positive override wins. Zero or negative
            // leaves the draw call's queue in place.
            if (overrideRenderQueue > 0)
            {
                customMaterial.renderQueue = overrideRenderQueue;
            }
		}
	}
}
