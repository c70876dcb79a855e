/*
 * Shows uppercase speech bubbles from a wall speaker whose visibility follows its Animator.
 * Setting Visible fires the open or close trigger. Reading Visible is true only while base layer 0
 * is in the "opened" state.
 */
using UnityEngine;
using System.Collections;

public class WallSpeaker : RoomEventElement {
	private Animator animator;
	
	public bool Visible
	{
		get
		{
			if (animator == null)
				return false;
			
			if (animator.GetCurrentAnimatorStateInfo(0).IsName("opened"))
			{
				return true;
			}
			
			return false;
		}
		
		set
		{
			if (animator != null)
			{
				if (value == true)
				{
					animator.SetTrigger("open");
				}
				else
				{
					animator.SetTrigger("close");
				}
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		animator = GetComponent<Animator>();
	}
	
	public void SayLineActual(string line)
	{
		StartCoroutine(SayCoroutine(line));
	}
	
	public IEnumerator SayCoroutine(string line)
	{
		if (!Visible)
		{
			Visible = true;
		}
		
		// This waits frame by frame until the open animation has reached "opened", so the bubble
		// appears only after the speaker is shown.
		while (!Visible)
			yield return null;
		
		Color textColorShouldBe = new Color(1.0f, 0.3764706f, 0f, 1.0f);
		
		if (!string.IsNullOrEmpty(line))
		{
			// Convert from world space to camera space
			Vector3 talkPos = Camera.main.WorldToScreenPoint(transform.position - new Vector3(0,0,6.0f));
			
			MessageDisplay.instance.AddBubble(
				line.ToUpper(),
				transform,
				talkPos,
				0.05f,
				0.4f,
				textColorShouldBe,
				false,
				2.5f,
				false
			);
		} 
	}
}
