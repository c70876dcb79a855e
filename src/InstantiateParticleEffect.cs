/*
 * Spawns particle effect prefabs from this object on start, on enable or on request. One
 * previousEffect time is shared by every spawn path, so the interval throttle applies across
 * different prefabs too.
 */
using UnityEngine;

public class InstantiateParticleEffect : MonoBehaviour {

	public bool instantiateOnEnable;
	[Tooltip("If not checked, effect can be fired by creating an event in an animation.")]
	public bool instantiateOnStart=true;
	public bool instantiateOnce;
	public bool addAsChild;
	public GameObject effect;
	public GameObject[] effectPrefabs;
	public Transform[] effectPositions;
	public float[] effectIntervals;
	public float effectInterval;

	private float previousEffect=float.NegativeInfinity;

	[Tooltip("If null, will instantiate on transform position/rotation.")]
	public Transform effectLocation;

	void Start(){
		if (instantiateOnStart){
			PlayEffect();
		}
	}

	void OnEnable(){
		if (instantiateOnEnable){
			PlayEffect();
		}
	}

	private void PlayEffect(){
		ActuallyInstantiate(effect,effectLocation!=null?effectLocation.gameObject:null,effectInterval);
		if (instantiateOnce){
			// This disables the whole GameObject, so a later OnEnable with instantiateOnEnable set
			// plays the effect again.
			gameObject.SetActive(false);                      
		}
	}

	/// <summary>
	/// Indexes effectPrefabs, and an index past its length is ignored. effectPositions must be at
	/// least as long as effectPrefabs. A missing effectIntervals entry falls back to
	/// effectInterval.
	/// </summary>
	private void PlayEffectPrefab(int prefab){
		if (prefab<effectPrefabs.Length){
			ActuallyInstantiate(effectPrefabs[prefab],effectPositions[prefab].gameObject,effectIntervals.Length<=prefab?effectInterval:effectIntervals[prefab]);
		}
	}

	private void ActuallyInstantiate(GameObject prefab, GameObject spawnposition, float interval){
		if (prefab==null){
			return;
		}
		float time=Time.time;
		// previousEffect starts at negative infinity, so the first spawn is never blocked by the
		// interval.
		if (time-previousEffect<interval){ return; }

		if (spawnposition!=null){
			GameObject go=Instantiate(prefab,spawnposition.transform.position,spawnposition.transform.rotation) as GameObject;
			if (addAsChild){
				// Parenting and then zeroing the local pose keeps the same spot, and the effect
				// then follows the spawn point.
				go.transform.parent=spawnposition.transform;
				go.transform.localPosition=Vector3.zero;
				go.transform.localRotation=Quaternion.identity;
			}
		}else{
			Instantiate(prefab,transform.position,transform.rotation);
		}
		previousEffect=time;
	}
}
