/*
 * Stores prefab arrays for background layers, ending props and roof props, and returns a random
 * element from one of them; the int Random.Range excludes its upper bound, so the index runs 0 to
 * Length-1.
 */
using UnityEngine;

public class BackgroundElementContainer : MonoBehaviour
{
	public GameObject[] BG_Floor_Layer;
	public GameObject[] nearLayer;
	public GameObject[] middleLayer;
	public GameObject[] farLayer;
	
	public GameObject[] endingProps;
	
	public GameObject[] roofBiomeProps;
	
	public GameObject GetRandomBGFloor()
	{
		return BG_Floor_Layer[Random.Range(0, BG_Floor_Layer.Length)];
	}
	
	public GameObject GetRandomNear()
	{
		return nearLayer[Random.Range(0, nearLayer.Length)];
	}

	public GameObject GetRandomMiddle()
	{
		return middleLayer[Random.Range(0, middleLayer.Length)];
	}
	
	public GameObject GetRandomFar()
	{
		return farLayer[Random.Range(0, farLayer.Length)];
	}
	
	public GameObject GetRandomRoofProp()
	{
		// Unlike the other getters, an unassigned or empty roof array gives null.
		if(roofBiomeProps != null && roofBiomeProps.Length > 0)
		{
			return roofBiomeProps[Random.Range(0, roofBiomeProps.Length)];
		}
		
		return null;
	}
}
