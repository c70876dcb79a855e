/*
 * Base component for room-wide environmental effects. Create instantiates the prefab registered
 * for the effect type and calls SetupEffect. Subclasses override SetupEffect and chain to it, so
 * parentRoom is set before ScaleParticleEmitterToRoomBounds reads it. Scaling multiplies the
 * emission rate by the interior area and sets the shape box size through a legacy Animation with
 * two one-shot clips. A coroutine disables those clips after the frame ends. Activate and
 * Deactivate only toggle the GameObject.
 */
using UnityEngine;
using System.Collections;

public class EnvironmentalEffect : MonoBehaviour
{
	protected string effectEventID;
	public GameObject effectPrefab;
	protected GameObject effectInstance;
	protected Room parentRoom;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public string eventID
	{
		get { return effectEventID; }
		set { effectEventID = value; }
	}

	public virtual void Activate()
	{
		gameObject.SetActive(true);
	}

	public virtual void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public virtual void SetupEffect(bool activeAtStart, Room parent) {  parentRoom = parent; }

	public static EnvironmentalEffect Create(EnvironmentalEffectType type, bool activeAtStart, Room parent)
	{
		// The enum value indexes the prefab array directly, so the array order has to follow
		// EnvironmentalEffectType.
		GameObject newEffectGO = Instantiate(MapPrefabManager.instance.environmentalEffects[(int)type], Vector3.zero, Quaternion.identity);
		EnvironmentalEffect newEffect = newEffectGO.GetComponent<EnvironmentalEffect>();
		newEffect.SetupEffect(activeAtStart, parent);
		return newEffect;
	}

	protected void ScaleParticleEmitterToRoomBounds(ParticleSystem p)
	{
		if (p != null)
		{
			// Wall thickness is subtracted once from each dimension of the room boundaries.
			float height = parentRoom.boundaries.height - parentRoom.thicknessOfWalls;
			float width = parentRoom.boundaries.width - parentRoom.thicknessOfWalls;

			//Fixes emission rate, needs to take into accound the difference between the default size and current
			p.emissionRate = (p.emissionRate * (width * height)) / 1.1466f;

			Animation emitterScaler = p.gameObject.AddComponent<Animation>();

			// Constant curves from time 0 to 1 hold the box at the interior width and height. Each
			// axis gets its own clip on its own layer, both with weight 0.5.
			AnimationCurve emissionBoundsXCurve = AnimationCurve.Linear(0, width, 1, width);
			AnimationClip AudioFadeIn = new AnimationClip();
			AudioFadeIn.SetCurve(string.Empty, typeof(ParticleSystem), "ShapeModule.boxX", emissionBoundsXCurve);

			AnimationCurve emissionBoundsYCurve = AnimationCurve.Linear(0, height, 1, height);
			AnimationClip AudioFadeIn2 = new AnimationClip();
			AudioFadeIn2.SetCurve(string.Empty, typeof(ParticleSystem), "ShapeModule.boxY", emissionBoundsYCurve);

			emitterScaler.AddClip(AudioFadeIn, "Resize");
			emitterScaler.AddClip(AudioFadeIn2, "Resize2");
			emitterScaler["Resize"].layer = 1;
			emitterScaler["Resize"].blendMode = AnimationBlendMode.Blend;
			emitterScaler["Resize"].wrapMode = WrapMode.Once;
			emitterScaler["Resize"].weight = 0.5f;
			emitterScaler["Resize"].enabled = true;

			emitterScaler["Resize2"].layer = 2;
			emitterScaler["Resize2"].blendMode = AnimationBlendMode.Blend;
			emitterScaler["Resize2"].wrapMode = WrapMode.Once;
			emitterScaler["Resize2"].weight = 0.5f;
			emitterScaler["Resize2"].enabled = true;

			// The coroutine runs on this component, not on the particle system's object.
			StartCoroutine(StopScalerAnimations(emitterScaler));
		}
	}

	IEnumerator StopScalerAnimations(Animation anim)
	{
		// Waiting until the end of the frame gives the clips one frame to be applied before the
		// clips and the Animation component are switched off.
		yield return new WaitForEndOfFrame();
		anim["Resize"].enabled = false;
		anim["Resize2"].enabled = false;
		anim.enabled = false;
		yield return null; 
	}
}
