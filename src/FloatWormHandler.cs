using UnityEngine;

/// <summary>
/// Sways tail segments sideways and then pulls each one back to within limit of the segment before
/// it.
/// </summary>
public class FloatWormHandler : MonoBehaviour {
	public GameObject[] tail; // list of objects that should follow up this one
	private Vector3[] tailElemOrigPos; // array of the original position of all tail elements
	private float curTime; // variable to calculate sinusoidal functions
	public float cycleLength = 1f;
	public float amplitude = 0.1f; // height of the wave
	public float waveLength = 1f; // factor of wavelength, how close are the waves.
	public float limit = 0.08f; // max. distance between the elements of the tail
	
	// Use this for initialization
	void Start () {
		if (tail.Length == 0)
			Debug.LogError("Worm has no tail!");
		
		tailElemOrigPos = new Vector3[tail.Length];
		
		for(int i = 0; i < tail.Length; i++){
			tailElemOrigPos[i] = tail[i].transform.localPosition;
		}
		curTime = 0;
	}
	
	// Update is called once per frame
	void Update () {
		// Unscaled by cycleLength; time feeds the cosine directly.
		curTime += Time.deltaTime;
		
		for(int i = 0; i < tail.Length; i++){
			// The factor min(1.5 i + 1, n) / n grows along the tail and caps at 1. 1 / tail.Length
			// is integer division, so it is 0 for tails longer than one.
			tail[i].transform.localPosition = tailElemOrigPos[i] +
				new Vector3(
						// amplitude that tail elems get further away from root, which is 1
						// /tail.length is a factor for compression of the wave
						// * amplitude the actual amplitude
						// sin: sinusoidal function which is the actual wave
						// time * speed + position factor * wavelength offset to previous element
						// position factor is the position in the tail array + 1
						// to normalize it to 1 as the first tail element, divided by tail.length!
		    			Mathf.Min(i + 1 + i * 0.5f, tail.Length) / tail.Length * amplitude * Mathf.Cos(curTime + waveLength * i + 1 / tail.Length)
						,0f
						,0f
				);
			
			Vector3 delta;
			
			// root of tail
			if( i == 0 )
				delta =  tail[i].transform.position - transform.position;
			else
				delta =  tail[i].transform.position - tail[i-1].transform.position;
			
			float distance = delta.magnitude;
			
			if( distance > limit ){ // element too far away
				// Clamps the distance to exactly limit while keeping the direction.
				delta = delta / distance;
				delta *= limit;
				
				if( i == 0 )
					tail[i].transform.position = transform.position + delta;
				else
					tail[i].transform.position = tail[i-1].transform.position + delta;
			}
			
			delta.Normalize();
			
			// The angle is mirrored when the root is turned past 90 degrees on y, so the tail
			// keeps following its facing.
			tail[i].transform.localRotation = (transform.eulerAngles.y < 90 ?  Quaternion.Euler(0,0, 270 - Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg)
  			    : Quaternion.Euler(0,0, 270 + Mathf.Atan2(delta.x, delta.y) * Mathf.Rad2Deg));
		}
	}
}
