/*
 * Drives one pooled overhead UI bar for a GameEntity. InitHandler binds the entity and sets the
 * bar's look for friendly, hostile, elite and multiplayer cases. While the entity has health or is
 * incapacitated, Update redraws health, the damage flash, reload blocks, use progress and the
 * incapacitation timer each frame; otherwise it passes the handler to
 * BarManager.instance.InactivatePooledHandler. LateUpdate pins the bar above the entity on screen.
 * Callers feed progress through SetReloadProgress and SetUseProgress and toggle indicators through
 * SetHovered and SetSelected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BarHandler : MonoBehaviour, IComparable
{
	public GameObject moraleBarGO;

	public GameObject[] moraleBlockGOs;

	public GameObject reloadBarGO;

	public GameObject[] reloadBlockGOs;

	public GameObject reloadBlockHolder;

	public UIPlayTween[] reloadBlockGlowTweeners;

	public GameObject useBarBGGO;

	public GameObject useBarGlowPanelGO;

	public GameObject useBarGO;

	public UIPanel useBarCutPanel;

	public GameObject useGlowGO;

	public UIPanel hpBarCutPanel;

	public UIPanel hpFlashPanel;

	public UISprite flashSprite;

	public GameObject hostileHPBar;

	public GameObject friendlyHPBar;

	public UISprite FriendlyHPBarSprite;

	public Color friendlyHpBarColor;

	public Color friendlyHpBarColor2;

	public Color hostileHpBarColor;

	public Color hostileHpBarColor2;

	public Color invincibleHpBarColor;

	public Color invincibleHpBarColor2;

	public TweenColor FriendlyLowHPTweener;

	public UISprite multiplayerMarker;

	public UISprite myMultiplayerMarker;

	/// <summary>
	/// Only x and z keep these defaults: InitHandler overwrites y from the entity's height, and
	/// LateUpdate adds the whole offset before projecting.
	/// </summary>
	public Vector3 offset = new Vector3(0f, 0.36f, -5f);

	public GameObject MouseHoverIndicator;

	public GameObject CharacterSelectionIndicator;

	public GameObject MinibossMarker;

	public GameObject DeathTimer;

	public UILabel DeathTimerLabel;

	public UISprite HPBarBackground;

	public UISprite HPBarBackgroundElite;

	public UISprite ActionIcon;

	public UISprite ActionIconBackground;

	/// <summary>
	/// Pixel width between the HP cut panel's anchors, measured in Start; it is the full length the
	/// flash panel is sized against.
	/// </summary>
	private int hpDelta;

	private int useDelta;

	private float previousHealth;

	private float flashStartTime;

	/// <summary>
	/// Fraction of the bar per second the flash drains, chosen so it covers its gap in
	/// flashConsumeTime.
	/// </summary>
	private float flashConsumeSpeed;

	private float reloadProgress;

	private float useProgress;

	private int depth;

	private List<UIPanel> panels = new List<UIPanel>();

	private List<UIWidget> widgets = new List<UIWidget>();

	private GameEntity parentEntity;

	private PanicBar panicBarInstance;

	private bool selected;

	private bool hovered;

	private bool isFriendly;

	private float currentSpeed;

	private bool shouldShowWhenInvincible = true;

	/// <summary>
	/// Flash state: where the flash is heading, where it started and where it is now;
	/// flashTargetMet is false only while a flash is draining.
	/// </summary>
	private float flashTargetProgress = 1f;

	private float lastProgress = 1f;

	private float currentFlashProgress = 1f;

	private float flashConsumeTime = 0.5f;

	private bool flashTargetMet = true;

	/// <summary>
	/// Highest reload block index that has glowed; -1 lets block 0 glow on the first reload frame.
	/// </summary>
	private int lastIndGlowed = -1;

	public GameEntity parent
	{
		get
		{
			return parentEntity;
		}
	}

	public PanicBar panicBar
	{
		get
		{
			return panicBarInstance;
		}
	}

	public bool isHovered
	{
		get
		{
			return hovered;
		}
	}

	public bool showWhenInvincible
	{
		get
		{
			return shouldShowWhenInvincible;
		}
		set
		{
			shouldShowWhenInvincible = value;
		}
	}

	/// <summary>
	/// Higher y sorts first, and on equal y higher x sorts first; e.g. a bar at y 5 comes before
	/// one at y 2, whatever their x.
	/// </summary>
	public int CompareTo(object obj)
	{
		BarHandler barHandler = obj as BarHandler;
		if (barHandler.transform.localPosition.y < transform.localPosition.y)
		{
			return -1;
		}
		if (barHandler.transform.localPosition.y > transform.localPosition.y)
		{
			return 1;
		}
		if (barHandler.transform.localPosition.x < transform.localPosition.x)
		{
			return -1;
		}
		if (barHandler.transform.localPosition.x > transform.localPosition.x)
		{
			return 1;
		}
		return 0;
	}

	public void InactivateMoraleBar()
	{
		NGUITools.SetActive(moraleBarGO, false);
	}

	public void ActivateMoraleBar()
	{
		NGUITools.SetActive(moraleBarGO, true);
	}

	/// <summary>
	/// index must be within moraleBlockGOs.
	/// </summary>
	public void ActivateMoraleBlock(int index)
	{
		NGUITools.SetActive(moraleBlockGOs[index], true);
	}

	public void InActivateMoraleBlock(int index)
	{
		NGUITools.SetActive(moraleBlockGOs[index], false);
	}

	/// <summary>
	/// Shows the reload bar in place of the use bar with every block and glow cleared, so
	/// ProcessReload lights them from scratch.
	/// </summary>
	public void ActivateReloadBar()
	{
		NGUITools.SetActive(reloadBarGO, true);
		NGUITools.SetActive(reloadBlockHolder, true);
		NGUITools.SetActive(useBarGO, false);
		NGUITools.SetActive(useBarGlowPanelGO, false);
		foreach (GameObject target in reloadBlockGOs)
		{
			NGUITools.SetActive(target, false);
		}
		foreach (UIPlayTween tween in reloadBlockGlowTweeners)
		{
			NGUITools.SetActive(tween.gameObject, false);
		}
		lastIndGlowed = -1;
	}

	/// <summary>
	/// Zeroing reloadProgress keeps ProcessReload from turning the bar back on next frame.
	/// </summary>
	public void InactivateReloadBar()
	{
		reloadProgress = 0f;
		NGUITools.SetActive(reloadBarGO, false);
		NGUITools.SetActive(reloadBlockHolder, false);
	}

	public void ActivateUseBar()
	{
		NGUITools.SetActive(useBarGO, true);
		NGUITools.SetActive(useBarGlowPanelGO, true);
		NGUITools.SetActive(useBarBGGO, true);
	}

	public void InactivateUseBar()
	{
		// Zeroing useProgress keeps ProcessUse from turning the bar back on next frame.
		useProgress = 0f;
		NGUITools.SetActive(useBarGO, false);
		NGUITools.SetActive(useBarGlowPanelGO, false);
		NGUITools.SetActive(useBarBGGO, false);
	}

	public void ActivateFlash()
	{
		NGUITools.SetActive(hpFlashPanel.gameObject, true);
	}

	public void InactivateFlash()
	{
		NGUITools.SetActive(hpFlashPanel.gameObject, false);
	}

	/// <summary>
	/// Waits one frame at a time until actualStatics exists, then seeds previousHealth so
	/// ProcessHealth measures loss from the entity's real health.
	/// </summary>
	private IEnumerator L0l()
	{
		while (parentEntity.actualStatics == null)
		{
			yield return null;
		}
		previousHealth = parentEntity.actualStatics.health;
	}

	/// <summary>
	/// Handlers are pooled, so every per-entity value and flash field is reset here before the bar
	/// is bound to its new entity.
	/// </summary>
	public void InitHandler(GameEntity newParent)
	{
		parentEntity = newParent;
		if (parentEntity.actualStatics != null)
		{
			previousHealth = parentEntity.actualStatics.health;
		}
		else
		{
			StartCoroutine(L0l());
		}
		flashTargetProgress = 1f;
		lastProgress = 1f;
		currentFlashProgress = 1f;
		flashStartTime = 0f;
		flashConsumeTime = 0.5f;
		flashConsumeSpeed = 0f;
		flashTargetMet = true;
		reloadProgress = 0f;
		useProgress = 0f;
		GetComponent<UIPanel>().alpha = 1f;
		SetNewDepth(0);
		// Sets the bar 0.18 units above the entity's height.
		offset.y = newParent.entityHeight + 0.18f;
		if (parentEntity.IsBountyTarget)
		{
			MinibossMarker.SetActive(true);
		}
		else
		{
			MinibossMarker.SetActive(false);
		}
		// Both branches show friendlyHPBar and hide hostileHPBar; friendly and hostile bars differ
		// by the colours ProcessHealth picks from isFriendly and by background.
		if (!parentEntity.IsFriendlyTowardsPlayer())
		{
			isFriendly = false;
			NGUITools.SetActive(hostileHPBar, false);
			NGUITools.SetActive(friendlyHPBar, true);
			NGUITools.SetActive(multiplayerMarker.gameObject, false);
			NGUITools.SetActive(myMultiplayerMarker.gameObject, false);
			// An elite enemy, or an enemy with any modifier, gets the elite background.
			if (parentEntity is Enemy && (((Enemy)parentEntity).enemyQuality == EnemyQuality.elite || ((Enemy)parentEntity).modifiers.Count > 0))
			{
				NGUITools.SetActive(HPBarBackground.gameObject, false);
				NGUITools.SetActive(HPBarBackgroundElite.gameObject, true);
			}
			else
			{
				NGUITools.SetActive(HPBarBackground.gameObject, true);
				NGUITools.SetActive(HPBarBackgroundElite.gameObject, false);
			}
			MouseHoverIndicator.GetComponent<UISprite>().spriteName = "KOLMIO";
		}
		else
		{
			isFriendly = true;
			NGUITools.SetActive(hostileHPBar, false);
			NGUITools.SetActive(friendlyHPBar, true);
			NGUITools.SetActive(HPBarBackground.gameObject, true);
			NGUITools.SetActive(HPBarBackgroundElite.gameObject, false);
			Character character = parent as Character;
			// Ownership markers appear only for non-NPC Characters during a multiplayer session.
			if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || character == null || character.isNPC)
			{
				NGUITools.SetActive(multiplayerMarker.gameObject, false);
				NGUITools.SetActive(myMultiplayerMarker.gameObject, false);
			}
			else
			{
				// A crew member with no owner counts as the local player's. Characters of a remote
				// player get a team-coloured marker and a half-transparent panel.
				NetPlayer netPlayer = character.crewMember.owner ?? MonoSingletonMultiScene<NetworkManager>.instance.peer.localPlayer;
				if (netPlayer != null)
				{
					if (!netPlayer.local)
					{
						NGUITools.SetActive(multiplayerMarker.gameObject, true);
						NGUITools.SetActive(myMultiplayerMarker.gameObject, false);
						multiplayerMarker.color = netPlayer.teamColor;
						GetComponent<UIPanel>().alpha = 0.5f;
					}
					else
					{
						NGUITools.SetActive(multiplayerMarker.gameObject, false);
						NGUITools.SetActive(myMultiplayerMarker.gameObject, true);
						GetComponent<UIPanel>().alpha = 1f;
					}
				}
			}
			MouseHoverIndicator.GetComponent<UISprite>().spriteName = "KOLMIO";
		}
		InactivateMoraleBar();
		InactivateReloadBar();
		InactivateFlash();
	}

	/// <summary>
	/// Colours follow the new stance on the next ProcessHealth; alpha goes back to 1, dropping any
	/// multiplayer dimming.
	/// </summary>
	public void OnStanceChange()
	{
		isFriendly = parentEntity.IsFriendlyTowardsPlayer();
		GetComponent<UIPanel>().alpha = 1f;
	}

	public void CleanHandler()
	{
		InactivateUseBar();
		InactivateMoraleBar();
		InactivateReloadBar();
		InactivateFlash();
	}

	private void Start()
	{
		// Full bar lengths in pixels from each cut panel's anchors; e.g. anchors at 10 and 110
		// give 100.
		hpDelta = hpBarCutPanel.rightAnchor.absolute - hpBarCutPanel.leftAnchor.absolute;
		useDelta = useBarCutPanel.rightAnchor.absolute - useBarCutPanel.leftAnchor.absolute;
		// SetNewDepth only shifts the panels collected here.
		CreatePanelsWidgetsList(base.gameObject);
		MonoSingleton<CombatUI>.instance.OnScreenshotModeToggle += OnScreenshotModeToggle;
		SetHovered(false);
	}

	private void OnDestroy()
	{
		if (panicBarInstance != null)
		{
			UnityEngine.Object.Destroy(panicBarInstance.gameObject);
		}
	}

	/// <summary>
	/// Walks the hierarchy depth first, collecting each UIPanel and UIWidget, including those on
	/// the starting object.
	/// </summary>
	private void CreatePanelsWidgetsList(GameObject go)
	{
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null)
		{
			panels.Add(panel);
		}
		UIWidget widget = go.GetComponent<UIWidget>();
		if (widget != null)
		{
			widgets.Add(widget);
		}
		for (int i = 0; i < go.transform.childCount; i++)
		{
			CreatePanelsWidgetsList(go.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Moves every collected panel by the same step, so their order inside the bar is kept; e.g.
	/// going from depth 2 to 5 adds 3 to each panel. Passing the current depth does nothing.
	/// </summary>
	public void SetNewDepth(int newDepth)
	{
		if (depth == newDepth)
		{
			return;
		}
		foreach (UIPanel panel in panels)
		{
			panel.SetDepthWithoutSorting(panel.depth + (newDepth - depth));
		}
		depth = newDepth;
	}

	/// <summary>
	/// Sets the fill to health over total max health, hides the bar at full health when the setting
	/// says so, picks a colour by threshold and starts a flash on a loss.
	/// </summary>
	private void ProcessHealth()
	{
		float healthLoss = previousHealth - parent.actualStatics.health;
		float currentProg = parent.actualStatics.health / parent.actualStatics.TotalMaxHealth(false);
		friendlyHPBar.GetComponent<UISprite>().fillAmount = currentProg;

		// FullHealth is true only for Characters, so other entities' bars stay shown here.
		if (FullHealth && !Singleton<SettingsManager>.instance.ShowCrewHealthBarsWhenFull)
		{
			HPBarBackground.gameObject.SetActive(false);
			friendlyHPBar.gameObject.SetActive(false);
			flashSprite.gameObject.SetActive(false);
			MouseHoverIndicator.SetActive(false);
			CharacterSelectionIndicator.SetActive(false);
		}
		else
		{
			HPBarBackground.gameObject.SetActive(true);
			friendlyHPBar.gameObject.SetActive(true);
			if (!LandingPartyControlUI.instance.dragging && parentEntity is Character && ((Character)parentEntity).selected && !CharacterSelectionIndicator.activeInHierarchy)
			{
				CharacterSelectionIndicator.SetActive(true);
			}
		}
		// The caution band runs from LowHPWarningLimit to halfway between it and full; e.g. a
		// limit of 0.3 gives 0.65, so a fill of 0.5 takes the second colour and a fill above 0.65
		// the base colour.
		float warningLimit = Singleton<SettingsManager>.instance.LowHPWarningLimit + (1f - Singleton<SettingsManager>.instance.LowHPWarningLimit) / 2f;
		if (currentProg < warningLimit && currentProg >= Singleton<SettingsManager>.instance.LowHPWarningLimit)
		{
			if (parentEntity.invincible && shouldShowWhenInvincible)
			{
				FriendlyHPBarSprite.color = invincibleHpBarColor2;
			}
			else if (isFriendly)
			{
				FriendlyHPBarSprite.color = friendlyHpBarColor2;
				FriendlyLowHPTweener.enabled = false;
			}
			else
			{
				FriendlyHPBarSprite.color = hostileHpBarColor2;
			}
		}
		else if (currentProg < Singleton<SettingsManager>.instance.LowHPWarningLimit)
		{
			// Below the limit the colour is left unchanged and only friendly bars start the
			// low-health tween.
			if (isFriendly)
			{
				FriendlyLowHPTweener.enabled = true;
			}
		}
		else
		{
			if (parentEntity.invincible && shouldShowWhenInvincible)
			{
				FriendlyHPBarSprite.color = invincibleHpBarColor;
			}
			else if (isFriendly)
			{
				FriendlyHPBarSprite.color = friendlyHpBarColor;
			}
			else
			{
				FriendlyHPBarSprite.color = hostileHpBarColor;
			}
			FriendlyLowHPTweener.enabled = false;
		}
		// A drop of more than 1/hpDelta health (0.01 for a 100-pixel bar) starts a flash; e.g.
		// going from 1.0 to 0.6 gives 0.4 / 0.5 = 0.8 of the bar per second.
		if (healthLoss > 1f / (float)hpDelta)
		{
			flashStartTime = Time.time;
			float diff = currentFlashProgress - currentProg;
			flashConsumeSpeed = diff / flashConsumeTime;
			SetFlashTargetProgress(currentProg);
		}
		// The flash sprite's fill eases toward the current fraction with a 0.4 s smoothing time;
		// currentSpeed carries its velocity across frames.
		flashSprite.fillAmount = Mathf.SmoothDamp(flashSprite.fillAmount, currentProg, ref currentSpeed, 0.4f);
		previousHealth = parent.actualStatics.health;
	}

	/// <summary>
	/// If the last flash had finished, the new one starts from the old target and the flash panel
	/// is shown; otherwise it keeps draining from where it is toward the new target.
	/// </summary>
	private void SetFlashTargetProgress(float progress)
	{
		if (flashTargetMet)
		{
			lastProgress = flashTargetProgress;
			currentFlashProgress = lastProgress;
			ActivateFlash();
		}
		flashTargetProgress = progress;
		flashTargetMet = false;
	}

	/// <summary>
	/// For the first 0.1 s after a hit the flash only tints from white to yellow; after that it
	/// drains and, once it passes the target, snaps to it, is marked met and is hidden.
	/// </summary>
	private void ProcessFlash()
	{
		if (Time.time - flashStartTime < 0.1f)
		{
			flashSprite.color = Color.Lerp(Color.white, Color.yellow, (Time.time - flashStartTime) / 0.1f);
		}
		else
		{
			flashSprite.color = Color.yellow;
			if (currentFlashProgress > flashTargetProgress)
			{
				currentFlashProgress -= flashConsumeSpeed * Time.deltaTime;
			}
			if (currentFlashProgress < flashTargetProgress)
			{
				currentFlashProgress = flashTargetProgress;
				flashTargetMet = true;
				InactivateFlash();
			}
			else
			{
				// Lerp(1, 0, 1 - p) equals p, so the right edge sits p of hpDelta past the left
				// anchor; e.g. left 0, width 100 and p 0.6 give 60.
				hpFlashPanel.rightAnchor.absolute = (int)((float)hpBarCutPanel.leftAnchor.absolute + (float)hpDelta * Mathf.Lerp(1f, 0f, 1f - currentFlashProgress));
			}
		}
	}

    public void SetReloadProgress(float progress)
    {
        reloadProgress = progress;
    }

    private void ProcessReload()
	{
        if (reloadProgress > 0f)
		{
			if (!reloadBarGO.activeInHierarchy)
			{
				ActivateReloadBar();
			}
			// Multiplying by length - 0.5 makes the last block light only near full; e.g. 5 blocks
			// at 0.5 give (int)2.25 = 2, lighting blocks 0 to 2, and 1.0 gives 4. The clamp holds
			// progress above 1 to the last block.
			int blocksToShow = (int)(reloadProgress * ((float)reloadBlockGOs.Length - 0.5f));
			if (blocksToShow > reloadBlockGOs.Length - 1)
			{
				blocksToShow = reloadBlockGOs.Length - 1;
			}
			for (int i = 0; i < reloadBlockGOs.Length; i++)
			{
				if (i <= blocksToShow)
				{
					if (!reloadBlockGOs[i].activeInHierarchy)
					{
						NGUITools.SetActive(reloadBlockGOs[i], true);
					}
				}
				else if (reloadBlockGOs[i].activeInHierarchy)
				{
					NGUITools.SetActive(reloadBlockGOs[i], false);
				}
			}
			// A glow plays only when the highest lit index rises; when it falls the mark just
			// drops, so the next rise glows again.
			if (blocksToShow > lastIndGlowed)
			{
				reloadBlockGlowTweeners[blocksToShow].Play(true);
				lastIndGlowed = blocksToShow;
			}
			else
			{
				lastIndGlowed = blocksToShow;
			}
		}
	}

	public void SetUseProgress(float progress)
	{
		useProgress = progress;
	}

	private void ProcessUse()
	{
		if (useProgress > 0f)
		{
			if (!useBarGO.activeInHierarchy)
			{
				ActivateUseBar();
			}
			// e.g. left anchor 10, useDelta 200 and progress 0.25 give 60. Anchors are refreshed
			// only when the edge moves, and the glow follows 30 px right of it.
			int offSet = useBarCutPanel.leftAnchor.absolute + (int)((float)useDelta * useProgress);
			if (offSet != useBarCutPanel.rightAnchor.absolute)
			{
				useBarCutPanel.rightAnchor.absolute = offSet;
				useBarCutPanel.UpdateAnchors();
				useBarCutPanel.SetDirty();
				useGlowGO.transform.localPosition = new Vector3((float)useBarCutPanel.rightAnchor.absolute + 30f, useGlowGO.transform.localPosition.y, useGlowGO.transform.localPosition.z);
			}
		}
	}

	/// <summary>
	/// True only for a Character at exactly its total max health; a null parent or any other entity
	/// gives false.
	/// </summary>
	public bool FullHealth
	{
		get
		{
			if (parent != null && parent is Character)
			{
				return parent.actualStatics.health / parent.actualStatics.TotalMaxHealth(false) == 1f;
			}
			return false;
		}
	}

	private void ProcessActionIcon()
	{
		if (Singleton<SettingsManager>.instance.ShowTaskIcons)
		{
		}
		ActionIconBackground.gameObject.SetActive(false);
	}

	/// <summary>
	/// A parent with no actualStatics yet pauses the bar. A null parent, or one at zero health that
	/// is not incapacitated, hands the handler back to BarManager.
	/// </summary>
	private void Update()
	{
		if (parentEntity != null && parentEntity.actualStatics == null)
		{
			return;
		}
		if (parentEntity != null && (parentEntity.actualStatics.health > 0f || parentEntity.incapacitated))
		{
			ProcessActionIcon();
			ProcessHealth();
			// The flash runs only between a hit and the moment it reaches its target.
			if (!flashTargetMet)
			{
				ProcessFlash();
			}
			ProcessReload();
			ProcessUse();
			if (parentEntity.incapacitated)
			{
				if (!DeathTimer.activeInHierarchy)
				{
					DeathTimer.SetActive(true);
				}
				// Whole seconds rounded up; e.g. 2.1 remaining shows 3.
				DeathTimerLabel.text = Mathf.CeilToInt(parentEntity.RemainingIncapacitationBeforeDeath).ToString();
			}
			else if (DeathTimer.activeInHierarchy)
			{
				DeathTimer.SetActive(false);
			}
		}
		else
		{
			BarManager.instance.InactivatePooledHandler(this);
		}
	}

	/// <summary>
	/// Projects the entity's position plus offset to the screen with the main camera, then back
	/// into UI world space with the camera drawing this layer, keeping the bar's own z.
	/// </summary>
	private void LateUpdate()
	{
		if (parentEntity != null && parentEntity.actualStatics != null && (parentEntity.actualStatics.health > 0f || parentEntity.incapacitated))
		{
			Vector3 position = Camera.main.WorldToScreenPoint(parentEntity.transform.position + offset);
			Camera cam = NGUITools.FindCameraForLayer(base.gameObject.layer);
			Vector3 worldPoint = cam.ScreenToWorldPoint(position);
			base.transform.position = new Vector3(worldPoint.x, worldPoint.y, base.transform.position.z);
			Debug.DrawLine(base.transform.position, base.transform.position + new Vector3(1f, 1f, 0f), Color.blue);
		}
	}

	/// <summary>
	/// A repeated value is ignored. At full health with full-health bars switched off, the hover
	/// indicator stays hidden.
	/// </summary>
	public void SetHovered(bool hover)
	{
		if (hovered == hover)
		{
			return;
		}
		hovered = hover;
		if (hovered)
		{
			if (FullHealth && !Singleton<SettingsManager>.instance.ShowCrewHealthBarsWhenFull)
			{
				MouseHoverIndicator.SetActive(false);
			}
			else if (!MouseHoverIndicator.activeInHierarchy)
			{
				MouseHoverIndicator.SetActive(true);
			}
		}
		else if (MouseHoverIndicator.activeInHierarchy)
		{
			MouseHoverIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// A repeated value is ignored.
	/// </summary>
	public void SetSelected(bool select)
	{
		if (selected == select)
		{
			return;
		}
		selected = select;
		if (selected)
		{
			if (FullHealth && !Singleton<SettingsManager>.instance.ShowCrewHealthBarsWhenFull)
			{
				CharacterSelectionIndicator.SetActive(false);
			}
			if (!CharacterSelectionIndicator.activeInHierarchy)
			{
				CharacterSelectionIndicator.SetActive(true);
			}
		}
		else if (CharacterSelectionIndicator.activeInHierarchy)
		{
			CharacterSelectionIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Screenshot mode hides the bar; when it ends, the bar comes back only if BarManager still
	/// reports one active for the parent.
	/// </summary>
	private void OnScreenshotModeToggle(bool enabled)
	{
		if (enabled)
		{
			base.gameObject.SetActive(false);
		}
		else if (parent != null && BarManager.instance.IsBarActiveFor(parent))
		{
			base.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// OnDestroy destroys this panic bar's object along with the handler.
	/// </summary>
	public void SetPanicBar(PanicBar bar)
	{
		panicBarInstance = bar;
	}
}
