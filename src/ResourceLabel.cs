/*
 * Shows one ship resource or the research points in a label every frame. Optionally the shown
 * number rolls smoothly toward the new value. While the value is low the label can turn red and a
 * scale tween runs. For fuel, a particle effect plays while the ship is moving. Nothing updates
 * until a GameManager with a ship exists and the object is active. Each frame first moves the
 * displayed value, then reads the new target, so the label trails the source by one frame.
 */
using UnityEngine;


public class ResourceLabel : MonoBehaviour
{
    public enum ResourceTypes
    {
        Credits,
        Fuel,
        Matter,
        ResearchPoints,
    }

    public ResourceTypes ResourceType;
    public UILabel label;
    public bool RollToNewValue;
    /// <summary>
    /// The value currently shown; it moves toward targetValue.
    /// </summary>
    private float currentValue;
    /// <summary>
    /// The latest value read from the ship or research manager.
    /// </summary>
    private float targetValue;
    public bool RedWhenLow;
    /// <summary>
    /// Velocity state that SmoothDamp carries from frame to frame.
    /// </summary>
    private float changeSpeed;

    public ParticleSystem resourceSpendEffect;

    private Color labelOriginalColor;

    // Use this for initialization
    void Start()
    {
        // Kept so the label can return to its own color once the resource is no longer low.
        labelOriginalColor = label.color;
    }

    // Update is called once per frame
    void Update()
    {
        if (MonoSingletonMultiScene<GameManager>.instance == null || MonoSingletonMultiScene<GameManager>.instance.ship == null)
        {
            return;
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        bool redText = false;

        // Eases the shown value over about 0.3 seconds and snaps once it is within 1 unit. Going
        // from 0 to 100, it glides, then jumps exactly onto 100.
        if (RollToNewValue && Mathf.Abs(currentValue - targetValue) > 1)
        {
            currentValue = Mathf.SmoothDamp(currentValue, targetValue, ref changeSpeed, 0.3f);
        }
        else
        {
            currentValue = targetValue;
        }

        switch (ResourceType)
        {
            case ResourceTypes.Fuel:
                targetValue = MonoSingletonMultiScene<GameManager>.instance.ship.fuel;

                if (MonoSingletonMultiScene<GameManager>.instance.ship.lowFuel)
                {
                    redText = true;
                }

                if (MonoSingletonMultiScene<GameManager>.instance.ship.shipStationary)
                {
                    if (resourceSpendEffect != null)
                    {
                        // Turns emission off without stopping the system, so it can resume without
                        // a restart once the ship moves.
                        resourceSpendEffect.enableEmission = false;
                    }
                }
                else
                {
                    if (resourceSpendEffect != null)
                    {
                        if (!resourceSpendEffect.isPlaying)
                        {
                            resourceSpendEffect.Play();
                        }

                        resourceSpendEffect.enableEmission = true;
                    }
                }

                // Flooring to one decimal keeps the fuel shown from rounding up: 12.37 displays as
                // 12.3, where plain N1 would give 12.4.
                label.text = (Mathf.Floor(currentValue * 10) / 10f).ToString("N1");
                break;
            case ResourceTypes.Matter:
                targetValue = MonoSingletonMultiScene<GameManager>.instance.ship.matter;

                if (MonoSingletonMultiScene<GameManager>.instance.ship.lowMatter)
                {
                    redText = true;
                }

                label.text = currentValue.ToString("N1") + " KG";
                break;
            case ResourceTypes.Credits:
                targetValue = MonoSingletonMultiScene<GameManager>.instance.ship.credits;

                // Fuel and matter use the ship's own low flags. Credits count as low below 50 and
                // research points below 100.
                if (MonoSingletonMultiScene<GameManager>.instance.ship.credits < 50)
                {
                    redText = true;
                }

                label.text = "$" + currentValue.ToString("N0");
                break;
            case ResourceTypes.ResearchPoints:
                targetValue = Singleton<ResearchManager>.instance.researchPoints;

                if (Singleton<ResearchManager>.instance.researchPoints < 100)
                {
                    redText = true;
                }

                label.text = currentValue.ToString("N0");
                break;
        }

        // Without RedWhenLow the label's color and tween are never touched.
        if (RedWhenLow)
        {
            if (redText)
            {
                label.color = Color.red;
                if (label.GetComponent<TweenScale>() != null)
                {
                    label.GetComponent<TweenScale>().enabled = true;
                }
            }
            else
            {
                label.color = labelOriginalColor;
                if (label.GetComponent<TweenScale>() != null)
                {
                    // Rewinds the tween before disabling it, so the label settles back at its
                    // starting scale.
                    label.GetComponent<TweenScale>().ResetToBeginning();
                    label.GetComponent<TweenScale>().enabled = false;
                }
            }
        }
    }
}
