/*
 * Keeps a button on screen under a Character and lets the player trigger that character's tool.
 * Each frame Update shows or hides the button from character, conversation and tool state, and
 * swaps the icon when the tool mode changes. LateUpdate pins the button to the character's
 * projected screen position. While the button is hovered or moving back, LateUpdate instead keeps
 * a line drawn between button and character. When hover ends, the line hides and a coroutine
 * slides the button back. A press flashes the button, then either toggles a tool target at the
 * character or hands the tool to LandingPartyControlUI.
 */
using System.Collections;
using UnityEngine;

public class QuickToolUseButton : MonoBehaviour
{
	public UIButton button;

	public GameObject buttonGO;

	public UISprite icon;

	public LineRenderer line;

	public Color lineColour;

	/// <summary>
	/// World-space offset added to the character position before projecting it to the screen.
	/// </summary>
	public Vector3 offset = new Vector3(0f, -0.07f, -5f);

	public TweenAlpha flashTweener;

	public UISprite flashSprite;

	private bool isVisible = true;

	private Character character;

	private ToolUsageHandler tool;

	/// <summary>
	/// Last seen tool mode. A change swaps the icon.
	/// </summary>
	private byte toolMode;

	private Transform myTransform;

	private Transform charTransform;

	private bool isHovered;

	/// <summary>
	/// Previous frame's hover state, used to detect the frame a hover ends.
	/// </summary>
	private bool wasHovered;

	private bool isLerping;

	private void Start()
	{
		this.myTransform = base.transform;
		this.button.GetComponent<UIEventForwarder>().OnHoverEvent += this.OnHoverButton;
		this.line.SetColors(this.lineColour, this.lineColour);
		// Stays hidden until ShouldBeVisible first passes.
		this.ToggleVisible(false);
	}

	private void Update()
	{
		bool shouldBeVisible = this.ShouldBeVisible();
		if (!this.isVisible && shouldBeVisible)
		{
			this.ToggleVisible(true);
		}
		else if (this.isVisible && !shouldBeVisible)
		{
			this.ToggleVisible(false);
		}
		if (this.isVisible && this.toolMode != this.tool.mode)
		{
			this.toolMode = this.tool.mode;
			this.icon.spriteName = this.tool.skillBarIcon;
		}
		// Hover ended since the last frame, so the line hides and the button slides back.
		if (!this.isHovered && this.wasHovered)
		{
			this.isHovered = false;
			this.ToggleLineVisible(false);
			base.StartCoroutine(this.LerpBackToPosition());
		}
		this.wasHovered = this.isHovered;
	}

	private void OnEnable()
	{
		this.OnFlashFinish();
	}

	private void LateUpdate()
	{
		if (this.charTransform == null || !this.isVisible)
		{
			return;
		}
		Vector3 charPosition = this.charTransform.position;
		// localPosition is treated as a pixel offset from the screen centre. Values are cut to
		// integers to keep whole pixels.
		Vector3 screenCentre = new Vector3((float)Screen.width / 2f, (float)Screen.height / 2f, 0f);
		if (!this.isHovered && !this.isLerping)
		{
			Vector3 screenOffset = Camera.main.WorldToScreenPoint(charPosition + this.offset) - screenCentre;
			this.myTransform.localPosition = new Vector3((float)((int)screenOffset.x), (float)((int)screenOffset.y), (float)((int)screenOffset.z));
		}
		else
		{
			// The line runs from button to character and back at a fixed z of -5.
			Vector3 charPoint = new Vector3(charPosition.x, charPosition.y, -5f);
			Vector3 buttonPoint = Camera.main.ScreenToWorldPoint(this.myTransform.localPosition + screenCentre);
			buttonPoint.z = -5f;
			this.line.SetPosition(0, buttonPoint);
			this.line.SetPosition(1, charPoint);
			this.line.SetPosition(2, buttonPoint);
		}
	}

	private IEnumerator LerpBackToPosition()
	{
		float time = 0f;
		// Lasts 0.15 s, made up to 0.05 s shorter for short moves. For example, a 50-pixel move
		// gives 0.15 − 0.05 × 0.5 = 0.125 s, and 100 pixels or more keeps 0.15 s.
		float lerpTime = 0.15f;
		Vector3 start = this.myTransform.localPosition;
		Vector3 screen = Camera.main.WorldToScreenPoint(this.charTransform.position + this.offset) - new Vector3((float)Screen.width / 2f, (float)Screen.height / 2f, 0f);
		Vector3 end = new Vector3((float)((int)screen.x), (float)((int)screen.y), (float)((int)screen.z));
		float magnitude = (end - start).magnitude;
		if (magnitude < 100f)
		{
			lerpTime -= 0.05f * Mathf.Clamp01(magnitude / 100f);
		}
		this.isLerping = true;
		do
		{
			if (this.isHovered || !this.isVisible)
			{
				this.isLerping = false;
				yield break;
			}
			time += Time.unscaledDeltaTime;
			// The target is recomputed each frame so the button follows a moving character. The
			// slide uses unscaled time and stops if hovered again or hidden.
			Vector3 screenPos = Camera.main.WorldToScreenPoint(this.charTransform.position + this.offset) - new Vector3((float)Screen.width / 2f, (float)Screen.height / 2f, 0f);
			Vector3 target = new Vector3((float)((int)screenPos.x), (float)((int)screenPos.y), (float)((int)screenPos.z));
			this.myTransform.localPosition = Vector3.Lerp(start, target, time / lerpTime);
			yield return null;
		}
		while (time < lerpTime);
		this.isLerping = false;
		yield break;
	}

	public void SetCharacter(Character dude)
	{
		this.character = dude;
		this.tool = dude.tool;
		this.charTransform = dude.transform;
		this.toolMode = this.tool.mode;
		this.icon.spriteName = this.tool.skillBarIcon;
	}

	private bool ShouldBeVisible()
	{
		// Visible only if the character exists and is not dead, incapacitated or disabled. There
		// must also be no active conversation, and the tool must not be cooling down, in use or
		// being targeted. Combat-only tools also need the character in combat, and CanBeUsed must
		// pass.
		return !(this.character == null) && !this.character.dead && !this.character.incapacitated && !this.character.disabled && (!(MonoSingleton<ConversationManager>.instance != null) || !MonoSingleton<ConversationManager>.instance.HasConversation) && !this.tool.IsInCooldown() && !this.tool.beingUsed && !LandingPartyControlUI.instance.targetingTool && (!this.tool.useInCombat || this.character.inCombat) && this.tool.CanBeUsed();
	}

	private void ToggleVisible(bool visible)
	{
		this.isVisible = visible;
		NGUITools.SetActive(this.buttonGO, visible);
		if (!visible)
		{
			// Hiding clears hover so the line does not stay drawn.
			this.isHovered = false;
			this.ToggleLineVisible(false);
		}
	}

	private void ToggleLineVisible(bool visible)
	{
		if (this.line.enabled == visible)
		{
			return;
		}
		this.line.enabled = visible;
	}

	public void Flash()
	{
		NGUITools.SetActive(this.flashTweener.gameObject, true);
		this.flashSprite.enabled = true;
		this.flashTweener.enabled = true;
		this.flashTweener.ResetToBeginning();
		this.flashTweener.PlayForward();
	}

	public void OnPressButton()
	{
		this.Flash();
		if (this.tool.staticTool || this.tool.type == ToolUsage.assault_frame)
		{
			// With no target, or while the tool is in use, a target is set at the character's own
			// position. Otherwise the target is cleared, so repeated presses toggle.
			if (!this.character.hasToolTarget || this.tool.beingUsed)
			{
				this.character.SetToolTarget(this.charTransform.position);
			}
			else
			{
				this.character.ResetToolTarget();
			}
		}
		else
		{
			LandingPartyControlUI.instance.SetActiveTool(this.tool, this.character);
		}
	}

	private void OnHoverButton(bool over)
	{
		if (!this.isVisible)
		{
			return;
		}
		// Only hover start is handled here. Update notices the end through wasHovered.
		this.isHovered = over;
		if (over)
		{
			this.isHovered = true;
			this.ToggleLineVisible(true);
		}
	}

	public void OnFlashFinish()
	{
		NGUITools.SetActive(this.flashTweener.gameObject, false);
	}
}
