/*
 * Drives an entity's Animator through a flags mask of the animations its model supports, so each
 * trigger or bool is set only when the matching flag is present. Most triggers first clear special
 * states and snap every layer to idle, unless forceIdleState is off. It also holds named movement
 * curves, normalized in Awake and looked up by name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Named set of vertical, horizontal and rotation curves; Normalize rescales each curve to span 0
/// to 1 in both time and value.
/// </summary>
[System.Serializable]
public class EntityMovementCurve {
	public string name = "movement";
	/// <summary>
	/// By default, the vertical and rotation curves peak at 1 at half time and end at 0, and the
	/// horizontal curve ramps from 0 to 1.
	/// </summary>
	public AnimationCurve verticalMovement = new AnimationCurve (new Keyframe [] {new Keyframe (0f, 0f, 0f, 1f), new Keyframe (0.5f, 1f, 1f, 0f), new Keyframe (1f, 0f, 0f, 1f)});
	public AnimationCurve horizontalMovement = new AnimationCurve (new Keyframe [] {new Keyframe (0f, 0f, 0f, 1f), new Keyframe (1f, 1f, 1f, 0f)});
	public AnimationCurve rotationMovement = new AnimationCurve (new Keyframe [] {new Keyframe (0f, 0f, 0f, 1f), new Keyframe (0.5f, 1f, 1f, 0f), new Keyframe (1f, 0f, 0f, 1f)});
	public bool animateRotation;
	public float rotationTarget;
	
	public void Normalize () {
		NormalizeCurve (verticalMovement);
		NormalizeCurve (horizontalMovement);
		NormalizeCurve (rotationMovement);
	}
	
	/// <summary>
	/// Finds the lowest and highest key value and time, then remaps every key from that range onto
	/// 0 to 1 through Utils.RemapValue.
	/// </summary>
	private void NormalizeCurve (AnimationCurve curve) {
		float minValue = int.MaxValue,
			  maxValue = int.MinValue,
			  minTime = int.MaxValue,
			  maxTime = int.MinValue;
		
		foreach (var key in curve.keys) {
			if (key.value < minValue)
				minValue = key.value;
			if (key.value > maxValue)
				maxValue = key.value;
			
			if (key.time < minTime)
				minTime = key.time;
			if (key.time > maxTime)
				maxTime = key.time;
		}
		
		Keyframe[] keys = curve.keys;
		for (int i = 0; i < keys.Length; i++) {
			// AnimationCurve.keys returns a copy, so the edited copy is assigned back to the
			// curve afterwards.
			keys [i].value = Utils.RemapValue (keys [i].value, minValue, maxValue, 0f, 1f);
			keys [i].time = Utils.RemapValue (keys [i].time, minTime, maxTime, 0f, 1f);
		}
		curve.keys = keys;
	}
}

public class EntityAnimationController : MonoBehaviour {
	
	public Animator entityAnimator;
	[SerializeField, EnumFlagsAttribute] public EntityAnimation animations;
	public bool forceIdleState = true;
	private bool animatorActive = true;
	/// <summary>
	/// Setting this also enables or disables the Animator component itself.
	/// </summary>
	public bool isActive {
		get {
			return animatorActive;
		}set {
			animatorActive = value;
			entityAnimator.enabled = value;
		}
	}
	
	public EntityMovementCurve[] movementCurves;
	private Dictionary<string, EntityMovementCurve> movementCurveMap;
	
	private GameEntity parentEntity;

	private void Awake () {
		movementCurveMap = new Dictionary<string, EntityMovementCurve> ();
		foreach (var curve in movementCurves) {
			// Empty names are skipped, and for a duplicate name only the first curve is normalized
			// and kept.
			if (curve.name.Length > 0 && !movementCurveMap.ContainsKey (curve.name)) {
				curve.Normalize ();
				movementCurveMap.Add (curve.name, curve);
			}
		}
		
		parentEntity = GetComponent<GameEntity> ();
	}
	
	public bool SupportsAnimation (EntityAnimation anim) {
		// False whenever the animator is inactive, even if the flag is set.
		return isActive && (animations & anim) != 0;
	}
	
	public void ToggleWalkAnimation (bool walking) {
		if ((animations & EntityAnimation.walk) == 0)
			return;
		
		// For forward-only movers that have a backwards walk, 'walk 2' is used when facing and
		// walking directions differ. Starting sets only the chosen bool, while stopping clears
		// both.
		if ((animations & EntityAnimation.walkBackwards) != 0 && parentEntity.onlyMoveForward) {
			// If the walk flag has to be switched off, switch them both off
			if (!walking) {
				entityAnimator.SetBool ("walk", false);
				entityAnimator.SetBool ("walk 2", false);
			}else {
				
				// Otherwise switch the appropriate flag on
				if (parentEntity.shouldBeFacingLeft != parentEntity.shouldBeWalkingLeft)
					entityAnimator.SetBool ("walk 2", true);
				else
					entityAnimator.SetBool ("walk", true);
			}
		}else
			entityAnimator.SetBool ("walk", walking);
	}
	
	public void ToggleBackwardsWalkAnimation (bool walking) {
		if ((animations & EntityAnimation.walkBackwards) != 0)
			entityAnimator.SetBool ("walk 2", walking);
		else if ((animations & EntityAnimation.walk) != 0)
			entityAnimator.SetBool ("walk", walking);
	}

	public void TriggerDeath () {
		if ((animations & EntityAnimation.death) != 0) {
			ForceIdleState ();
			entityAnimator.SetTrigger ("death");
		}
	}
	
	public void TriggerAttack () {
		if ((animations & EntityAnimation.attack) != 0)
			entityAnimator.SetTrigger ("attack");
	}
	
	public void TriggerSpecialAttack () {
		if ((animations & EntityAnimation.specialAttack) != 0) {
			ForceIdleState ();
			entityAnimator.SetTrigger ("special attack");
		}
	}
	
	public void TriggerSpecialAction (int action) {
		// Special action flags start at bit 10, so action 8 checks flag 1 << 18 and fires the
		// trigger 'special action 8'.
		EntityAnimation anim = (EntityAnimation)(1 << (10 + action));
		if ((animations & anim) != 0) {
			ForceIdleState ();
			entityAnimator.SetTrigger ("special action " + action);
		}
	}
	
	public void SetSpecialState (int state, bool enabled) {
		// Special state flags start at bit 20, so state 1 checks 1 << 21. The idle reset runs
		// first, so enabling a state clears the other special states before this bool is set.
		EntityAnimation anim = (EntityAnimation)(1 << (20 + state));
		if ((animations & anim) != 0) {
			ForceIdleState ();
			entityAnimator.SetBool ("special state " + state, enabled);
		}
	}
	
	/// <summary>
	/// Clears each supported special state bool and cross-fades all layers to idle with zero
	/// duration; skipped when forceIdleState is false unless reallyForce is passed.
	/// </summary>
	public void ForceIdleState (bool reallyForce = false) {
		if (forceIdleState || reallyForce) {
			if ((animations & EntityAnimation.specialState1) != 0)
				entityAnimator.SetBool ("special state 1", false);
			if ((animations & EntityAnimation.specialState2) != 0)
				entityAnimator.SetBool ("special state 2", false);
			if ((animations & EntityAnimation.specialState3) != 0)
				entityAnimator.SetBool ("special state 3", false);
			ForceState ("idle");
		}
	}
	
	public void ForceState (string stateName) {
		for (int i = 0; i < entityAnimator.layerCount; i++)
			entityAnimator.CrossFade (stateName, 0f, i);
	}
	
	public bool IsIdling () {
		return !isActive || entityAnimator.GetCurrentAnimatorStateInfo (0).IsName ("idle");
	}

	public EntityMovementCurve GetMovementCurve (string name) {
		// Unknown names log a warning and return null, so callers must handle null.
		if (movementCurveMap.ContainsKey (name))
			return movementCurveMap [name];
		Debug.LogWarning ("Could not find movement curve '" + name + "'");
		return null;
	}
}
