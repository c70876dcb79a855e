/*
 * Tints and fades an entity's renderers and its weapons' renderers through material colour
 * properties. rendererTint keeps the tint colour in rgb and the cloak alpha in a.
 * ApplyTintOverTime starts a tint state machine that Update advances through ProcessTint; additive
 * tints write "_AdditiveColor" with their own alpha, and multiplicative tints write "_Color".
 * ApplyStealthEffect starts a 0.75 s alpha ramp between the min and max cloak alpha, which
 * ProcessCloakingEffect applies. While a tint sets cloakOverridden, the cloak ramp pauses.
 */
using UnityEngine;

public class TintableEntity : MonoBehaviour
{
	const float MaxAdditiveAlpha = 0.75f;

	public Renderer[] renderers;
	public GameEntity entity;
	Renderer overrideMainRenderer;

	Color rendererTint = Color.black;
	float tintAlpha = 1f;
	float minCloakAlpha = 0.05f;
	float maxCloakAlpha = 1f;
	bool useAdditiveTint = true;
	
	Color tintColor;
	float tintDuration;
	float tintStarted;
	TintState tintState;

	float cloakingStarted;
	bool isCloaking;
	bool isCloaked;
	bool cloakOverridden;

	public bool applyColourTints = true;
	
	public Renderer mainRenderer 
	{
		// Falls back to the first renderer, so renderers must not be empty when no override is
		// set.
		get { return overrideMainRenderer != null ? overrideMainRenderer : renderers[0]; }
	}
	
	public Renderer overrideRenderer
	{
		set { overrideMainRenderer = value; }

		get { return overrideMainRenderer; }
	}
		
	void Start()
	{
		if (entity != null && !entity.isNPC)
			minCloakAlpha = 0.2f;
	}

	void Update() 
	{
		if (tintState != TintState.idle)
			ProcessTint();
			
		if (isCloaking)
			ProcessCloakingEffect();
	}
		
	protected void SetRendererTint(Color tint) 
	{
		// Only rgb changes; the alpha owned by the cloak fade is kept.
		rendererTint = new Color(tint.r, tint.g, tint.b, rendererTint.a);

		if (useAdditiveTint)
			SetAdditiveTint();
		else
			SetMultiplicativeTint();
	}

	protected void SetRendererAlpha(float alpha) 
	{
		rendererTint = new Color(rendererTint.r, rendererTint.g, rendererTint.b, alpha);
		SetTint();
	}

	public void SetAlpha(float alpha)
	{
		SetRendererAlpha(alpha);
	}
	
	/// <summary>
	/// Resets "_Color" to white carrying the current alpha, multiplied by the entity's base tint on
	/// body renderers. Weapon renderers get plain white, and a visible player crew outline gets
	/// only its alpha updated.
	/// </summary>
	public void SetTint() 
	{
		Color resetTint = Color.white;
		resetTint.a = rendererTint.a;

		if (entity == null)
		{
			foreach (Renderer renderer in renderers)
				renderer.material.SetColor("_Color", resetTint);

			return;
		}

		foreach (Renderer renderer in renderers)
			renderer.material.SetColor("_Color", resetTint * entity.baseTint);

		// Set colours for the weapon renderers too
		foreach (Weapon weapon in entity.weapons)
		{
			if (weapon.weaponRenderers != null)
			{
				foreach (Renderer weaponRenderer in weapon.weaponRenderers)
					weaponRenderer.material.SetColor("_Color", resetTint);
			}
		}

		if (!entity.isNPC && entity.IsType(GameEntityType.crewMember))
		{
			Character character = (Character)entity;
			
			if (character.outlineRenderer != null && character.outlineObject != null && character.outlineObject.activeInHierarchy)
			{
				Color colour = character.outlineRenderer.material.GetColor("_TintColor");
				character.outlineRenderer.material.SetColor("_TintColor", new Color(colour.r, colour.g, colour.b, resetTint.a));
			}
		}
	}

	void SetAdditiveTint()
	{
		Color tint = rendererTint;
		tint.a = tintAlpha;

		foreach (Renderer renderer in renderers)
			renderer.material.SetColor("_AdditiveColor", tint);

		if (entity != null)
		{
			foreach (Weapon weapon in entity.weapons)
			{
				if (weapon.weaponRenderers != null)
				{
					foreach (Renderer weaponRenderer in weapon.weaponRenderers)
						weaponRenderer.material.SetColor("_AdditiveColor", tint);
				}
			}
		}
	}

	void SetMultiplicativeTint()
	{
		Color tint = rendererTint;
		tint.a = tintAlpha;

		foreach (Renderer renderer in renderers)
			renderer.material.SetColor("_Color", tint);

		// Set colours for the weapon renderers too
		if (entity != null)
		{
			foreach (Weapon weapon in entity.weapons)
			{
				if (weapon.weaponRenderers != null)
				{
					foreach (Renderer weaponRenderer in weapon.weaponRenderers)
						weaponRenderer.material.SetColor("_Color", tint);
				}
			}
		}
	}

	public Color GetCurrentTintColor()
	{
		// Returns the "_Color" of the first non-null renderer, or white if there is none.
		foreach (Renderer renderer in renderers)
		{
			if (renderer != null)
				return renderer.material.GetColor("_Color");
		}
             
		return Color.white;
	}
	
	public void ApplyTintOverTime(Color color, float duration, bool immediately = false, float saturation = 1f, bool overrideCloak = false, bool additiveTint = true) 
	{
		if (!applyColourTints)
			return;
			
		// The saturation factor scales every channel of the colour, alpha included.
		tintColor = saturation * color;
		tintState = immediately ? TintState.immediate : TintState.increasing;
		tintStarted = Time.time;
		// For a 1 s non-immediate tint, half goes to ramping in (0–0.5 s) and half to fading out
		// (0.5–1 s). An immediate tint shows at full strength at once, then fades over the whole
		// second.
		tintDuration = duration * (immediately ? 1f : 0.5f);
		cloakOverridden = overrideCloak;
		useAdditiveTint = additiveTint;
		tintAlpha = 1f;
		
		if (immediately)
			SetRendererTint(color);
	}
	
	public void ApplyStealthEffect(bool activate, bool effect = true) 
	{
		cloakingStarted = Time.time;
		isCloaking = true;
		isCloaked = activate;
	}
	
	void ProcessTint() 
	{
		float time;
		Color tint;
		Color originalColour = useAdditiveTint ? Color.black : Color.white;

		// The decreasing phase starts one tintDuration after tintStarted, so its progress is
		// measured from that point.
		if (tintState == TintState.decreasing)
			time = Mathf.Clamp01((Time.time - tintStarted - tintDuration) / tintDuration);
		else
			time = Mathf.Clamp01((Time.time - tintStarted) / tintDuration);

		switch (tintState) 
		{
			case TintState.increasing:
				if (useAdditiveTint) 
				{
					tint = Color.Lerp(Color.black, tintColor, time);
					// An additive tint peaks at 0.75 alpha, not 1.
					tintAlpha = MaxAdditiveAlpha * time;
				} 
				else 
				{
					tint = Color.Lerp(Color.white, tintColor, time);
					tintAlpha = 1f;
				}

				SetRendererTint(tint);
				
				if (time >= 1) 
				{
					tintState = TintState.decreasing;
					cloakOverridden = false;
				}
				break;

			case TintState.decreasing:
			case TintState.immediate:
				if (useAdditiveTint) 
					tintAlpha = MaxAdditiveAlpha * (1 - time);
				else
					tintAlpha = 1f;

				if (time >= 1) 
				{
					// When the fade ends, the neutral colour is restored (black for additive,
					// white for multiplicative) and the tint mode goes back to additive.
					SetRendererTint(originalColour);
					tintState = TintState.idle;
					cloakOverridden = false;
					useAdditiveTint = true;
				} 
				else 
				{
					tint = Color.Lerp(tintColor, originalColour, time);
					SetRendererTint(tint);
				}
				break;
		}
	}

	/// <summary>
	/// The phases of a tint: idle, fading in, fading out, or shown at once and then fading out.
	/// </summary>
	enum TintState
	{
		idle,
		increasing,
		decreasing,
		immediate
	}
		
	void ProcessCloakingEffect() 
	{
		float time = (Time.time - cloakingStarted) / 0.75f;
		float maximum = maxCloakAlpha;
		
		if (!cloakOverridden) 
		{
			// When an entity is set, its cloaked flag decides the direction of the fade, and the
			// flag from ApplyStealthEffect is ignored.
			bool stealthActive = entity != null ? entity.cloaked : isCloaked;
			
			if (stealthActive)
				SetRendererAlpha(maximum - (maximum - minCloakAlpha) * time);
			else 
				SetRendererAlpha(minCloakAlpha + (maximum - minCloakAlpha) * time);
			
			// While a tint overrides the cloak, isCloaking stays set and nothing changes.
			// Afterwards the ramp resumes, still timed from cloakingStarted.
			if (time > 1) 
				isCloaking = false;
		}
	}
	
	public void SetMinCloakAlpha(float alpha)
	{
		minCloakAlpha = alpha;
	}
	
	public void SetMaxCloakAlpha(float alpha)
	{
		maxCloakAlpha = alpha;	
	}
}
