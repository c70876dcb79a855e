using UnityEngine;

/// <summary>
/// Particle effect that curves across the screen towards a target point, then stops emitting and is
/// destroyed.
/// </summary>
public class ParticleMover : MonoBehaviour {
	
	public Vector2 TargetScreenPos;
	public float startSpeed;
	public float angleDifferenceFactor;
	
	private bool targetPositionAssigned = false;
	public Camera renderCamera;
	private float speed = 1.0f;
	public float startTurnSpeed = 0.01f;
	private float turnSpeed = 1.0f;
	
	public float turnSpeedIncrease = 0.1f;
	public float speedIncrease = 0.01f;
	public float disableParticlesDelay = 1;
	public float destroyAfterSeconds = 2;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void FixedUpdate() {
		if(targetPositionAssigned) {
			
			// The depth is dropped, so the distance check is done in screen pixels.
			Vector2 localSpaceTargetPos = renderCamera.WorldToScreenPoint(transform.position);
			
			// if we are near the target position
			if(Vector3.Distance(localSpaceTargetPos, TargetScreenPos) < 10) {
				targetPositionAssigned = false;
				
				// delay disablind the particles so they can finish thier last bit of life
				Utils.ExecuteAfter( () => {
					ParticleSystem[] children = GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem part in children)
					{
						part.enableEmission = false;
					}
				}, disableParticlesDelay);
				// destroyAfterSeconds should be longer than disableParticlesDelay, or the object
				// is gone before emission is turned off.
				Destroy(gameObject, destroyAfterSeconds);
			} else {
				// turn towards that position
				Vector2 relative = TargetScreenPos - localSpaceTargetPos;
				
				// calculate the angle
				float _newAngle = Mathf.Atan2(relative.y, relative.x) * Mathf.Rad2Deg;
				
				// transform.rotation.x and y are quaternion parts, not angles in degrees.
				Quaternion toRotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, _newAngle);
				
				// how far did we have to move
				var angle = Vector2.Angle(transform.rotation.eulerAngles, toRotation.eulerAngles);
				
				transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, turnSpeed);
				
				transform.position += transform.right * speed;
				
				// Turning speeds up every step, and faster still when the angle left to turn is
				// large, so the path tightens until it reaches the target.
				turnSpeed += turnSpeedIncrease + angle * angleDifferenceFactor;

				speed += speedIncrease;

			}
			
		}
	}
	
	private void SendFlying() {
		speed = startSpeed;
		turnSpeed = startTurnSpeed;
		// Starts at a random heading, so each particle arcs in along its own path.
		transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, UnityEngine.Random.Range(0f, 360f));
	}
	
	public void SetTarget(Vector2 screenSpaceTargetPos) {
		TargetScreenPos = screenSpaceTargetPos;
		targetPositionAssigned = true;
		SendFlying();
	}
}
