/*
 * Plays the NGUI recoil and swing tweens for a weapon. FireTweener drives a position tween toward
 * a target and MeleeTweener a rotation tween. OverrideMeleeTweener swaps in custom swing angles
 * that stay in force for all later MeleeTweener calls.
 */
using UnityEngine;

public class WeaponFireTweenHandler : MonoBehaviour
{
	public UIPlayTween tweenPlayer;
	public TweenPosition positionTweener1;
	public TweenRotation rotationTweener;

	private Vector3 weaponTweenlessPosition = Vector3.zero;

	private Vector3 weaponTweenlessRotation = Vector3.zero;

	private bool meleeOverride = false;
	private Vector3 meleeOverrideFrom;
	private Vector3 meleeOverrideTo;
	
	public void FireTweener(GameEntity parent, GameObject target,  Weapon wep)
	{
		// When no position tween is assigned, the first call only looks it up and plays nothing.
		if(positionTweener1 == null)
		{
			positionTweener1 = GetComponent<TweenPosition>();
			return;
		}

		// An idle tween means the weapon is at rest, so its position is saved. A running one is
		// reset and the weapon is snapped back to that saved rest, so overlapping shots don't
		// drift.
		if(!positionTweener1.enabled)
			weaponTweenlessPosition = transform.localPosition;
		else
		{
			positionTweener1.ResetToBeginning();
			transform.localPosition = weaponTweenlessPosition;
		}

		positionTweener1.from = Vector3.zero;
		positionTweener1.to = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y, target.transform.localPosition.z) + (Quaternion.Euler(new Vector3(target.transform.localEulerAngles.x,  target.transform.localEulerAngles.y, target.transform.localEulerAngles.z)) * new Vector3(-0.03f, 0, 0));

		// Capped at the reciprocal of the weapon's fire rate.
		positionTweener1.duration = Mathf.Min(parent.isNPC ? 0.5f : 0.25f, 1 / wep.actualStats.actualFireRate);

		tweenPlayer.tweenTarget =target;
		positionTweener1.ResetToBeginning();
		tweenPlayer.Play(true);
	}
	
	public void MeleeTweener(GameObject target, Weapon wep)
	{
		rotationTweener.ResetToBeginning();
		rotationTweener.duration = Mathf.Min(wep.actualStats.baseStats.isMelee ? 0.4f : 0.25f, 1 / wep.actualStats.actualFireRate);

		transform.eulerAngles = weaponTweenlessRotation;

		if(meleeOverride)
		{
			rotationTweener.from = meleeOverrideFrom;
			rotationTweener.to = meleeOverrideTo;
		}

		tweenPlayer.tweenTarget = target;
		tweenPlayer.Play(true);
	}

	public void OverrideMeleeTweener(Vector3 from, Vector3 to)
	{
		meleeOverride = true;
		meleeOverrideFrom = from;
		meleeOverrideTo = to;
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
