/*
 * Splits the map's x range into fixed-width zones and enables or disables registered components
 * according to whether their zone overlaps the padded camera view. Components are filed under a
 * zone by their x position when added, and destroyable ones unregister through their onDestroy
 * event. Each Process call re-tests every zone against the camera.
 */
using System.Collections.Generic;
using UnityEngine;


public class ToggleableObjectHandler
{


	public const float ZoneWidth = 1.0f;
	public const float CamPadding = 2f;


	#region Properties

	float mapMinX;
	float mapMaxX;
	Zone[] zones;

	#endregion


	public ToggleableObjectHandler(Vector4 mapBoundaries)
	{
		mapMinX = mapBoundaries.x;
		mapMaxX = mapBoundaries.z;

		// Interior zones plus one catch-all on each side and one extra. With min 0 and max 10 this
		// gives 13 zones, and zone 11 spans 10 to 10 so x equal to mapMaxX has a slot.
		zones = new Zone[(int)((mapMaxX - mapMinX) / ZoneWidth) + 3];

		for(int i = 0, imax = zones.Length; i < imax; i ++)
		{
			if(i == 0)
			{
				zones[i] = new Zone(i, -1000, mapMinX);
			}
			else if(i == imax - 1)
			{
				zones[i] = new Zone(i, mapMaxX, 1000);
			}
			else
			{
				float start = mapMinX + (i - 1) * ZoneWidth;
				zones[i] = new Zone(i, start, Mathf.Min(start + ZoneWidth, mapMaxX));
			}
		}
	}


	Zone GetZone(float x)
	{
		if(x < mapMinX)
		{
			return zones[0];
		}
		else if(x > mapMaxX)
		{
			return zones[zones.Length - 1];
		}

		// For x in range, for example 3.7 with min 0, the index is 3 + 1 = 4.
		return zones[(int)((x - mapMinX) / ZoneWidth) + 1];
	}



	public void AddObject(MonoBehaviour component)
	{
		float x = component.transform.position.x;
		Zone zone = GetZone(x);
		zone.objects.Add(component);

		DestroyableMonoBehaviour c = component as DestroyableMonoBehaviour;
		if(c != null)
		{
			c.onDestroy += RemoveObject;
		}
	}

	public void RemoveObject(MonoBehaviour component)
	{
		// Uses the current position, so the object is only found if it is still in the zone it was
		// filed under.
		float x = component.transform.position.x;
		Zone zone = GetZone(x);
		
		if(zone.objects.Contains(component))
		{
			zone.objects.Remove(component);	
		}
	}

	public void Process()
	{
		Vector3[] corners = NGUITools.GetWorldCorners(Camera.main);
		float xmin = corners[0].x - CamPadding;
		float xmax = corners[2].x + CamPadding;

		for(int i = 0, imax = zones.Length; i < imax; i ++)
		{
			zones[i].ProcessVisibility(xmin, xmax);
		}
	}

	class Zone
	{
		public float minX;
		public float maxX;
		public int id;
		public List<MonoBehaviour> objects;

		bool isVisible;

		public Zone(int index, float xMin, float xMax)
		{
			objects = new List<MonoBehaviour>();
			id = index;
			minX = xMin;
			maxX = xMax;
			isVisible = true;
		}


		public void ProcessVisibility(float cMinX, float cMaxX)
		{
			// Inclusive overlap test, so a zone touching the camera edge counts as visible.
			bool isvis = !(minX > cMaxX || maxX < cMinX);

			// Objects are only switched when the zone's visibility changes.
			if(isvis != isVisible)
			{
				isVisible = isvis;

				bool cleanup = false;
				foreach(MonoBehaviour mb in objects)
				{
					if(mb != null)
					{
						mb.enabled = isVisible;
					}
					else
					{
						cleanup = true;
					}
				}

				if(cleanup)
				{
					// Destroyed Unity objects compare equal to null. They are removed after the
					// loop because the list cannot change during foreach.
					objects.RemoveAll(x => x == null);
				}
			}
		}
	}
}
