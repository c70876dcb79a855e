/*
 * Runs a skill-bar button that groups PanicHelper objects for one entity, set through
 * SetCharacter, and uses them on that entity when pressed. The first helper added sets the icon
 * and tooltip, and Update shows that helper's stack count. A press uses the first helper that is
 * still usable. If none is usable afterwards, the button is invalidated at once; otherwise it
 * flashes. Invalidate greys and disables the button, and toBeRemoved turns true 0.3 unscaled
 * seconds after invalidation, while a coroutine fades the icon over that time unless Revalidate
 * clears the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanicButton : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances, so each button's index is unique and rises in Awake order.
	/// </summary>
	private static int buttonCounter;

	private const float FadeTime = 0.3f;

	public const float RemoveTime = 0.3f;

	public UIButton button;

	public UIWidget self;

	public UISprite icon;

	public UILabel stackLabel;

	public TweenAlpha flashTweener;

	public UISprite flashSprite;

	private List<PanicHelper> panicHelpers;

	private GameEntity character;

	private string tooltipText;

	private bool isInvalidated;

	private bool isTooltipVisible;

	/// <summary>
	/// Holds the unscaled time of the last Invalidate, or 0 after Invalidate(true) or Revalidate.
	/// </summary>
	private float invalidationTime;

	/// <summary>
	/// Last count shown on the label, so the label text is only rebuilt when the count changes.
	/// </summary>
	private int stackCount;

	private int buttonIndex;

	public List<PanicHelper> helpers
	{
		get
		{
			return this.panicHelpers;
		}
	}

	public bool invalidated
	{
		get
		{
			return this.isInvalidated;
		}
	}

	public bool toBeRemoved
	{
		get
		{
			// For example, invalidated at 10.0 this is true once unscaled time passes 10.3. With
			// invalidationTime 0 it is true as soon as the game has run 0.3 seconds.
			return this.invalidationTime + 0.3f < Time.unscaledTime;
		}
	}

	public int index
	{
		get
		{
			return this.buttonIndex;
		}
	}

	private void Awake()
	{
		this.buttonIndex = buttonCounter++;
		this.panicHelpers = new List<PanicHelper>();
		this.button.GetComponent<UIEventForwarder>().OnTooltipEvent += this.OnButtonTooltip;
	}

	private void OnDestroy()
	{
		if (this.isTooltipVisible)
		{
			SkillBar.instance.tooltip.Hide();
		}
	}

	private void OnEnable()
	{
		// Hides any leftover flash when the button is enabled again.
		this.OnFlashFinish();
	}

	private void Update()
	{
		// Only the first helper drives the label. While it is unusable, the label keeps its last
		// value.
		if (this.panicHelpers.Count > 0 && this.panicHelpers[0].IsStillUsableOn(this.character))
		{
			int stackCount = this.panicHelpers[0].GetStackCount(this.character);
			if (stackCount != this.stackCount)
			{
				// A count of zero hides the label instead of showing "0".
				bool showLabel = stackCount != 0;
				if (showLabel != this.stackLabel.enabled)
				{
					this.stackLabel.enabled = showLabel;
				}
				this.stackLabel.text = stackCount.ToString();
				this.stackCount = stackCount;
			}
		}
	}

	public bool HasUsableHelpers(GameEntity target)
	{
		// True when at least one helper is usable. TrueForAll returns true on an empty list, so an
		// empty button gives false.
		return !this.panicHelpers.TrueForAll((PanicHelper x) => !x.IsStillUsableOn(target));
	}

	public void AddHelper(PanicHelper helper)
	{
		// Only the first helper sets the icon and tooltip; later helpers are only appended. For
		// other helper types tooltipText stays as it was, null at first, and hovering then shows
		// nothing.
		if (this.panicHelpers.Count == 0)
		{
			this.icon.spriteName = helper.GetIconName();
			this.stackLabel.enabled = false;
			this.stackCount = 0;
			if (helper.type == PanicHelper.Type.ability)
			{
				CharacterAbilityHandler abil = ((PanicAbility)helper).abil;
				this.tooltipText = "[FF7300]" + abil.name.ToUpper() + "[FFFFFF]\n" + abil.description;
			}
			else if (helper.type == PanicHelper.Type.consumable)
			{
				InventoryConsumableMiscItem item = ((PanicConsumable)helper).item;
				this.tooltipText = "[22FF22]" + item.stats.lootName.ToUpper() + "[FFFFFF] - " + item.stats.description;
			}
		}
		this.panicHelpers.Add(helper);
	}

	public void SetCharacter(GameEntity dude)
	{
		this.character = dude;
	}

	public void Invalidate(bool destroyImmediately = false)
	{
		this.isInvalidated = true;
		if (destroyImmediately)
		{
			// Time 0 makes toBeRemoved true at once, and no fade coroutine is started.
			this.invalidationTime = 0f;
		}
		else
		{
			this.invalidationTime = Time.unscaledTime;
		}
		this.icon.color = Color.gray;
		this.button.enabled = false;
		if (!destroyImmediately)
		{
			base.StartCoroutine(this.FadeButtonSometimeinTheFuture());
		}
	}

	public void Revalidate()
	{
		// Clearing the flag also stops a running fade coroutine on its next frame.
		this.isInvalidated = false;
		this.invalidationTime = 0f;
		this.icon.color = Color.white;
		this.button.enabled = true;
	}

	public void Flash()
	{
		// The flash object must be activated first, because OnFlashFinish deactivates it.
		NGUITools.SetActive(this.flashTweener.gameObject, true);
		this.flashSprite.enabled = true;
		this.flashTweener.enabled = true;
		this.flashTweener.ResetToBeginning();
		this.flashTweener.PlayForward();
	}

	public void OnPressPanicButton()
	{
		bool used = false;
		if (this.panicHelpers.Count != 0)
		{
			PanicHelper panicHelper = null;
			// Helpers are tried in the order they were added.
			foreach (PanicHelper candidate in this.panicHelpers)
			{
				if (candidate.IsStillUsableOn(this.character))
				{
					panicHelper = candidate;
					break;
				}
			}
			if (panicHelper != null)
			{
				panicHelper.Use(this.character);
				used = true;
				TutorialManager.instance.hasUsedPanicBar = true;
				AudioHandler.instance.PlayUISound(MetagameSound.clickButton);
				// Once every helper is spent, the button skips the fade and is marked for removal
				// at once.
				if (!this.HasUsableHelpers(this.character))
				{
					this.Invalidate(true);
				}
				else
				{
					this.Flash();
				}
			}
			else
			{
				MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Panic button was used for entity " + this.character + ", but all the helpers are unusable!", Color.red, 15f, true);
			}
		}
		else
		{
			MonoSingleton<DebugDisplay>.instance.AddErrorMessage("Panic button was used for entity " + this.character + ", but the helper list is empty!", Color.red, 15f, true);
		}
	}

	private void OnButtonTooltip(bool show)
	{
		// A button without tooltip text ignores hover, and isTooltipVisible stays false.
		if (this.tooltipText == null)
		{
			return;
		}
		this.isTooltipVisible = show;
		if (show)
		{
			SkillBar.instance.tooltip.Show(this.self, this.tooltipText, false);
		}
		else
		{
			SkillBar.instance.tooltip.Hide();
		}
	}

	public void OnFlashFinish()
	{
		NGUITools.SetActive(this.flashTweener.gameObject, false);
	}

	private IEnumerator FadeButtonSometimeinTheFuture()
	{
		float fadeTime = 0f;
		do
		{
			if (!this.isInvalidated)
			{
				yield break;
			}
			fadeTime += Time.unscaledDeltaTime;
			// Alpha falls linearly. After 0.15 s it is 1 − 0.15/0.3 = 0.5, and at 0.3 s it is 0.
			this.icon.alpha = Mathf.Clamp01(1f - fadeTime / 0.3f);
			yield return null;
		}
		while (fadeTime < 0.3f);
		yield break;
	}
}
