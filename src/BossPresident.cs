/*
 * A boss that adds three extra tool actions when it starts. Gaining the gravity or heal cast sets
 * the matching flag, triggers special animation 1 or 2, and enlarges the boss through a scale
 * tween.
 */
using UnityEngine;

public class BossPresident : Boss
{
    public TweenScale scaleTwener;

    private bool hasGainedGravityCast;
    private bool hasGainedHealCast;

    public bool gainedGravityCast
    {
        get { return hasGainedGravityCast; }
    }

    public bool gainedHealCast
    {
        get { return hasGainedHealCast; }
    }

    protected override void Start()
    {
        base.Start();

        toolUsageList.Add(new EntityAction_GainGravityCast(this));
        toolUsageList.Add(new EntityAction_GainHealCast(this));
        toolUsageList.Add(new EntityAction_RipShirt(this));
    }

    public void SetGainedGravityCast()
    {
        hasGainedGravityCast = true;

        if (entityAnimator != null)
        {
            entityAnimator.TriggerSpecialAction(1);
        }

        GrowInSize();
    }

    public void SetGainedHealCast()
    {
        hasGainedHealCast = true;

        if (entityAnimator != null)
        {
            entityAnimator.TriggerSpecialAction(2);
        }

        GrowInSize();
    }

    /// <summary>
    /// Grows from the current scale, so repeated gains compound: after both casts, x and y are 1.3
    /// * 1.3 = 1.69 times the start, while z stays unchanged.
    /// </summary>
    public void GrowInSize()
    {
        Vector3 scale = transform.localScale;

        scaleTwener.from = scale;
        scale.x *= 1.3f;
        scale.y *= 1.3f;
        scaleTwener.to = scale;

        scaleTwener.ResetToBeginning();
        scaleTwener.PlayForward();
    }



}
