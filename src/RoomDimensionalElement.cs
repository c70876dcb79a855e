/*
 * Gives a sprite-sized element a world rectangle, computed once from sizeDefiningObject's sprite.
 */
using UnityEngine;

public class RoomDimensionalElement : MonoBehaviour
{
	
	public SpriteRenderer sizeDefiningObject;

	protected SpriteDimensions boundaries;
	protected Rect absoluteRect;
	private bool dimensionsCalculated = false;


	public SpriteDimensions dimensions
	{
		get { return boundaries; }
	}

	public Rect rect
	{
		get { return absoluteRect; }
	}

	public void CalculateDimensions()
	{
		// Without a renderer the flag stays false so a later call can still compute; after success
		// calls return at once.
		if (sizeDefiningObject == null || dimensionsCalculated)
		{
			return;
		}

		boundaries = new SpriteDimensions(sizeDefiningObject.sprite);
		// Sprites centered at x 0 get a rect centered on the transform; others use the transform
		// as the lower-left corner.
		if (sizeDefiningObject.sprite.bounds.center.x == 0)
		{
			absoluteRect = new Rect(transform.position.x - (boundaries.width / 2.0f), transform.position.y - (boundaries.height / 2.0f), boundaries.width, boundaries.height);
		}
		else
		{
			absoluteRect = new Rect(transform.position.x, transform.position.y, boundaries.width, boundaries.height);
		}
		dimensionsCalculated = true;
	}

	protected virtual void Awake()
	{
		CalculateDimensions();
	}


	protected virtual void Start()
	{

	}

	protected virtual void Update()
	{

	}
}
