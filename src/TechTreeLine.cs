/*
 * Draws a line across a UITexture by giving a shader-driven material its start, end, colour and
 * width on every frame, in edit mode as well. On the first Update it creates a material from a
 * named hidden shader, copies in the texture's existing material properties and assigns the new
 * material to the texture. Each later frame writes the line values and copies them into the draw
 * call's dynamic material, which is what gets rendered.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TechTreeLine : MonoBehaviour
{
    public enum CoordinateModes
    {
        LocalUV,
        WorldSpace
    }
	private Material dynamicMaterial;
    public CoordinateModes Mode = CoordinateModes.LocalUV;

    public Vector2 LineStartPos = new Vector2(0,0);
    public Vector2 LineEndPos = new Vector2(1, 1);
    public Color LineColor;
	[HideInInspector]
	public Color HiddenColor = new Color(0, 0, 0, 0);
    public float LineWidth = 0.1f;
	public bool DrawLine = true;

	void Start()
	{
	}

	public void Update()
	{
		var tex = this.GetComponent<UITexture>();
		if (tex == null) return;

		if (dynamicMaterial == null)
		{
            // First frame, copy properties from the material in question.
            dynamicMaterial = new Material(Shader.Find("Hidden/PixelMarines/TechTreeLineShader 1"));

            if (tex.material != null)
            {
                dynamicMaterial.CopyPropertiesFromMaterial(tex.material);
            }
			tex.material = dynamicMaterial;

		}

        // Hiding swaps in HiddenColor, which is fully transparent by default, instead of skipping
        // the draw.
        dynamicMaterial.SetColor("_LineColor", DrawLine ? LineColor : HiddenColor);

        Vector3 startPos, endPos;
        if (Mode == CoordinateModes.LocalUV)
        {
            // LocalUV maps 0..1 across world corners 0 and 2; for example, corners at x 100 and
            // 300 with LineStartPos.x 0.25 give x 150.
            startPos = new Vector2(tex.worldCorners[0].x + (tex.worldCorners[2].x - tex.worldCorners[0].x) * LineStartPos.x, tex.worldCorners[0].y + (tex.worldCorners[2].y - tex.worldCorners[0].y) * LineStartPos.y);
            endPos = new Vector2(tex.worldCorners[0].x + (tex.worldCorners[2].x - tex.worldCorners[0].x) * LineEndPos.x, tex.worldCorners[0].y + (tex.worldCorners[2].y - tex.worldCorners[0].y) * LineEndPos.y);
        } else
        {
            startPos = LineStartPos;
            endPos = LineEndPos;
        }

        dynamicMaterial.SetVector("_LineStart", startPos);
        dynamicMaterial.SetVector("_LineEnd", endPos);
		dynamicMaterial.SetFloat("_LineWidth", LineWidth);

        // Until a draw call exists, the values stay on dynamicMaterial and are copied on a later
        // frame.
        if (tex.drawCall == null)
            return;
        tex.drawCall.dynamicMaterial.CopyPropertiesFromMaterial(dynamicMaterial);

	}

	/// <summary>
	/// The material was created by this component, so it is destroyed with it.
	/// </summary>
	public void OnDestroy()
	{
		Destroy(dynamicMaterial);
		dynamicMaterial = null;
	}
}
