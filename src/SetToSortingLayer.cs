/*
 * Assigns the named sorting layer to the renderer of every ParticleSystem under this object,
 * inactive children included, on Start and whenever Reset runs.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class SetToSortingLayer : MonoBehaviour
{
	public string sortingLayer = "Foreground";
	
	void Start()
	{
		SetSortingLayer();
	}
	
	void SetSortingLayer()
	{
		List<ParticleSystem> l = this.gameObject.GetComponentsInChidrenEvenInactiveOnes<ParticleSystem>();
		
		if (l != null && l.Count > 0)
		{
			foreach (ParticleSystem p in l)
			{
				if (p != null)
				{
					p.renderer.sortingLayerName = sortingLayer;
				}
			}
		}
	}
	
	public void Reset()
	{
		SetSortingLayer();
	}
}
