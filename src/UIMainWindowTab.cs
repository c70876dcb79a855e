/*
 * Extends a tooltip button into a main-window tab whose toggled state swaps its normal sprite and
 * whose active state restyles the text label, switches button scaling and can spawn a particle
 * effect.
 */
using UnityEngine;

public class UIMainWindowTab : UIToolTipButton
{
    #region variables
    private bool isToggled;
    public string nonToggledSprite;
    public string toggledSprite;

    public UILabel ButtonTextLabel;
    /// <summary>
    /// When set, the label never gets a shadow effect, active or not.
    /// </summary>
    public bool haxForShipButton;

    private Color buttonTextLabelOriginalColor = Color.white;
    #endregion

    #region mbfunc

    protected override void OnInit()
    {
        base.OnInit();
        if (ButtonTextLabel != null)
        {
            buttonTextLabelOriginalColor = ButtonTextLabel.color;
        }

    }

    #endregion

    #region novenoberå
    public bool toggled
    {
        get
        {
            return isToggled;
        }
        set
        {
            isToggled = value;
            // Only the normal sprite is swapped; other button sprites are left as they are.
            if (value)
            {
                normalSprite = toggledSprite;
            }
            else
            {
                normalSprite = nonToggledSprite;
            }
        }
    }

    public override bool isActive
    {
        get { return buttonIsActive; }
        set
        {
            // The earlier value is kept so the particle effect fires only on an inactive-to-active
            // change.
            bool wasActive = buttonIsActive;

            if (value)
            {
                buttonIsActive = value;
            }

            UIButtonScale buttonScale = GetComponent<UIButtonScale>();
            if (buttonScale != null)
            {
                buttonScale.enabled = value;
            }

            buttonIsActive = value;

            if (ButtonTextLabel != null)
            {
                // Active labels take the active colour and, unless the ship-button flag is set, a
                // shadow; inactive ones take a fixed colour and no effect.
                ButtonTextLabel.color = value ? activeColour : new Color(7f, 76f, 111f, 177f) / 255f;
                if (!haxForShipButton)
                {
                    ButtonTextLabel.effectStyle = value ? UILabel.Effect.Shadow : UILabel.Effect.None;
                }
                else
                {
                    ButtonTextLabel.effectStyle = UILabel.Effect.None;
                }
            }

            if (value && !wasActive && shouldExplodeOnActivation)
            {//if the tab is now active and wasn't before, let explode
                MetaGameHandler.instance.SpawnParticleEffect(MetaGameHandler.instance.marketFlashParticleEffectPrefab, transform);
            }

            enabled = false;
            enabled = true; //force update normal colour
        }
    }

    /// <summary>
    /// Defaults to true; clearing it stops the activation particle effect.
    /// </summary>
    private bool shouldExplodeOnActivation = true;
    public bool explodeOnActivation
    {
        get
        {
            return shouldExplodeOnActivation;
        }
        set
        {
            shouldExplodeOnActivation = value;
        }
    }

    /// <summary>
    /// Both overrides only forward to the base button.
    /// </summary>
    protected override void OnClick()
    {
        base.OnClick();
    }

    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
    }
    #endregion
}
