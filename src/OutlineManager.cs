/*
 * Renders the current outline target into an offscreen texture, exposed as outlineRawData, using a
 * second camera that copies the main camera but draws only the "Galaxymap/Outlines" layer. Each
 * OnPreCull resizes the texture to the screen if needed and drops a target whose entity is dead,
 * cloaked or in a dark room. It then moves the target's renderers to that layer with
 * outlineMaterial, renders, and restores them. outlineColor gives transparent black when there is
 * no target.
 */
using UnityEngine;

public class OutlineManager : MonoSingleton<OutlineManager> {

	public Camera mainCamera;
	public Camera outlineCamera;
	public Material outlineMaterial;
	public float lineThickness = 1f;
	public float alphaCutoff;

	private RenderTexture renderTexture;
	private Outline curOutlineTarget;

	public RenderTexture outlineRawData
	{
		get
		{
			return renderTexture;
		}
	}
	
	public Outline outlineTarget
	{
		get
		{
			return curOutlineTarget;
		}	
	}
	
	public Color outlineColor
	{
		get
		{
			if (curOutlineTarget == null)
				return new Color (0f, 0f, 0f, 0f);
			return curOutlineTarget.color;
		}
	}

	public void SetCurrentOutlineTarget(Outline outline)
	{
		curOutlineTarget = outline;
	}

	void Start () {
		if (outlineCamera == null)
		{
			GameObject g = new GameObject("Outline Camera");
			g.transform.parent = mainCamera.transform;
			outlineCamera = g.AddComponent<Camera>();
		}
		// The texture matches the main camera's pixel size and has a 16-bit depth buffer.
		renderTexture = new RenderTexture((int)mainCamera.pixelWidth, (int)mainCamera.pixelHeight, 16, RenderTextureFormat.Default);
		UpdateOutlineCameraProperties();
	}

	void OnPreCull()
	{	
		// Rebuilds the texture when the screen size changes. The old texture is destroyed
		// here.
		if ((renderTexture.width != mainCamera.pixelWidth) ||
		    (renderTexture.height != mainCamera.pixelHeight))
		{
			RenderTexture oldTexture = renderTexture;
			renderTexture = new RenderTexture((int)mainCamera.pixelWidth, (int)mainCamera.pixelHeight, 16, RenderTextureFormat.Default);
			outlineCamera.targetTexture = renderTexture;
			Destroy (oldTexture);
		}
		UpdateOutlineCameraProperties();
		if (outlineTarget != null)
		{
			if (outlineTarget.parentEntity != null)
			{
				if (outlineTarget.parentEntity.dead || outlineTarget.parentEntity.cloaked || outlineTarget.parentEntity.currentRoom.IsDark)
				{
					curOutlineTarget = null;
					return;
				}
			}else if (outlineTarget.gameObject == null)
			{
				curOutlineTarget = null;
				return;
			}
		}
		if (curOutlineTarget != null)
		{
			int layerForOutlines = LayerMask.NameToLayer("Galaxymap/Outlines");
			outlineMaterial.SetFloat("_AlphaCutoff", alphaCutoff);
			// Renderers are switched only around this one Render call and are reset right after
			// it.
			curOutlineTarget.ChangePropertiesForRenderers(layerForOutlines, outlineMaterial);
			outlineCamera.Render();
			curOutlineTarget.ResetPropertiesForRenderers();
		}

	}


	private void UpdateOutlineCameraProperties()
	{
		// CopyFrom overwrites every camera setting, so the background, clear flags, mask, rect,
		// path and target texture are set after it.
		outlineCamera.CopyFrom(mainCamera);
		outlineCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
		outlineCamera.clearFlags = CameraClearFlags.SolidColor;
		outlineCamera.cullingMask = LayerMask.GetMask(new string[] { "Galaxymap/Outlines" });
		outlineCamera.enabled = true;
		outlineCamera.rect = new Rect(0f, 0f, 1f, 1f);
		outlineCamera.renderingPath = RenderingPath.Forward;
		outlineCamera.targetTexture = renderTexture;
	}

	/// <summary>
	/// The outline camera's GameObject is destroyed here even when the camera was assigned rather
	/// than created in Start.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy ();
		Destroy (renderTexture);
		renderTexture = null;
		Destroy (outlineCamera.gameObject);
		outlineCamera = null;
	}
}
