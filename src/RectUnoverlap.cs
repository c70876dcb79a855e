using UnityEngine;
using System.Collections.Generic;
public class RectUnoverlap : MonoBehaviour 
{
	List<ItemTag> rectums;
	bool keyPressed;
	float timeElapsedPressed;
	Vector3 centerOfRects;
	
	List<ItemTag> overlappingRectums;
	public GameObject itemNameTagPrefab;
		
	void Start()
	{
		rectums = new List<ItemTag>();
		overlappingRectums = new List<ItemTag>();
		
		// The list was just created empty, so this loop body never runs here.
		foreach(ItemTag rectum in rectums)
		{
			rectum.goInstance.transform.localPosition = new Vector3(Random.Range(-Screen.width/2f,Screen.width/2f), Random.Range(-Screen.height,Screen.height),0);
			
		}
	}
		
	//so that we can change arrangement without invalidating icons that are out of the way.
	//in other words, caching centers is dangerous if the rects change their positions.
	void RecalculateGeometricCenter()
	{
		//find leftmost, rightmost, top, and bottom
		float l = rectums[0].collisionRect.x;
		float r = rectums[0].collisionRect.x + rectums[0].collisionRect.width;
		float t = rectums[0].collisionRect.y;
		float b = rectums[0].collisionRect.y + rectums[0].collisionRect.height;
		foreach(ItemTag rectum in rectums)
		{
			if(rectum.collisionRect.x < l)
			{
				l = rectum.collisionRect.x;
			}		
			if(rectum.collisionRect.x + rectum.collisionRect.width > r)
			{
				r = rectum.collisionRect.x + rectum.collisionRect.width;
			}
			// The lowest y is kept in t and the highest edge in b, so t and b here mean min and
			// max y, whatever the on-screen direction.
			if(rectum.collisionRect.y < t)
			{
				t = rectum.collisionRect.y;
			}
			if(rectum.collisionRect.y + rectum.collisionRect.height > b)
			{
				b = rectum.collisionRect.y + rectum.collisionRect.height;
			}
				
		}
		//find center of the bounding box.
		
		centerOfRects = new Vector3((l + r)/2, (t + b)/2,0);
	}
	
	void Update()
	{
		//Unoverlap NGUI Icons
		//Scatter rects to start with
		foreach(ItemTag rectum in rectums)
		{
			// Each tag is placed only once, the first frame it is seen, within an eighth of the
			// screen around the origin.
			if(rectum.hasStarted == false)
			{		
				rectum.goInstance.transform.localPosition = new Vector3(Random.Range(-Screen.width/8f,Screen.width/8f), Random.Range(-Screen.height/8f,Screen.height/8f),0);
				rectum.hasStarted = true;
				
				//rect the size of the icon
				var s = rectum.goInstance.GetComponentInChildren<UISprite>();
				float rectX = rectum.goInstance.transform.localPosition.x - s.width/2f;
				float rectY = rectum.goInstance.transform.localPosition.y - s.height/2f;
				float rectWidth = s.width;
				float rectHeight = s.height;
				rectum.rect = new Rect(rectX, rectY,rectWidth,rectHeight);
				
				// Recentred from the rect so the icon's position and the rect's centre match.
				rectum.goInstance.transform.localPosition = new Vector3(rectX + rectWidth/2, rectY + rectHeight/2,0);
				//the collision rect is slightly larger, because we want SOME dead space between icons.
				rectum.collisionRect = new Rect(rectX-0.05f, rectY - 0.05f, rectWidth+ 0.1f, rectHeight + 0.1f);
			}
		}	
		
	}
}
