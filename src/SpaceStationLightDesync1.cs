/*
 * Staggers lights: each instance's Start shifts a shared offset by 0.0425, wrapping past 4.08, so
 * lights fire the Light trigger at different phases of a 4.08-second cycle.
 */
using UnityEngine;

public class SpaceStationLightDesync1 : RoomLol
{
	private static float desyncAmount = 4.08f;

	public Animator animator;

	private float currentTime;

	public SpaceStationLightDesync1()
	{
	}

	private void Start()
	{
		SpaceStationLightDesync1.desyncAmount += 0.0425f;
		if (SpaceStationLightDesync1.desyncAmount > 4.08f)
		{
			SpaceStationLightDesync1.desyncAmount = 0f;
		}
		this.currentTime = SpaceStationLightDesync1.desyncAmount;
	}

	private void Update()
	{
		if (this.parentRoom.visible)
		{
			// The trigger fires only when the timer is exactly 0, which happens at start or right
			// after it wraps.
			if (this.currentTime == 0f)
			{
				this.animator.SetTrigger("Light");
				this.currentTime += Time.deltaTime;
			}
			else
			{
				this.currentTime += Time.deltaTime;
				if (this.currentTime > 4.08f)
				{
					this.currentTime = 0f;
				}
			}
		}
	}
}
