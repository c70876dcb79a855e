/*
 * Fires the configured animator trigger each time the control on this object is used.
 */
using UnityEngine;

public class RoomControlAnimation : MonoBehaviour 
{
	public Animator animator;
	public string triggerName;

	private void OnUseRoomControl(RoomControlEventArgs args)
	{
		if (animator != null && !string.IsNullOrEmpty(triggerName))
		{
			animator.SetTrigger(triggerName);
		}
	}
}
