using UnityEngine;

public class EventInteractableIndicator : MonoBehaviour
{
	
	/// <summary>
	/// Used to reference the parent unit;
	/// </summary>
	[System.NonSerialized]
	public GameEntity gent;
	public SpriteRenderer graphic;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// With no entity assigned, the graphic stays hidden. Otherwise it mirrors
		// IsEventInteractable every frame.
		if(gent != null)
		{
			graphic.enabled = gent.IsEventInteractable;
		}
		else
		{
			graphic.enabled = false;
		}
	}
}
