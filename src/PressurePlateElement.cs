using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plate counts as pressed while any grounded entity's position lies within ±plateWidth
/// horizontally and up to plateHeight above the plate's origin.
/// </summary>
public class PressurePlateElement : RoomEventElement
{
	
	public float plateWidth = 0.1f;
	public float plateHeight = 0.06f;
	
	private bool platePressed = false;

	public Animator animator;

	/// <summary>
	/// Static registry shared across all plates, keyed by elementID. Two pressed plates with the
	/// same ID would throw on Add.
	/// </summary>
	public static Dictionary<string, PressurePlateElement> pressedPlates;
	
	public bool pressed
	{
		get
		{
			return platePressed;
		}
	}
	
	private void ProcessPressed()
	{
		bool wasPressed = platePressed;
		platePressed = false;
		foreach (Entity ent in parentRoom.entities)
		{
			//Check to see if their center is within the boundaries of the plate.  Not super fancy.
			if (!ent.inAir)
			{
				if (ent.transform.position.x < this.transform.position.x + plateWidth)
				{
					if (ent.transform.position.x > this.transform.position.x - plateWidth)
					{
						if (ent.transform.position.y < this.transform.position.y + plateHeight)
						{
							if (ent.transform.position.y > this.transform.position.y)
							{
								platePressed = true;
								break;
							}
						}
					}
				}
			}
		}
		//if we changed state, update the animator and the pressed plate registry
		if (wasPressed != pressed)
		{
			animator.SetBool("Pressed", pressed);
			if (pressed)
			{
				pressedPlates.Add(elementID, this);
			}
			else
			{
				pressedPlates.Remove(elementID);
			}
		}
		
	}

	protected override void Awake()
	{
		base.Awake();
		if (pressedPlates == null)
		{
			pressedPlates = new Dictionary<string, PressurePlateElement>();
		}

	}
	
	// Update is called once per frame
	protected override void Update ()
	{
		// With no entities the check is skipped, so a plate stays pressed after the room empties.
		if (parentRoom.entities.Count > 0)
		{
			ProcessPressed();
		}
	}
}
