/*
 * Toggle flips one static flag shared by every instance, then shows or hides this instance's
 * Objects to match.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIHelper : MonoBehaviour {
	public List<GameObject> Objects = new List<GameObject>();
	public static bool Enabled = true;

	public void Toggle()
	{
		Enabled = !Enabled;

		foreach(GameObject go in Objects)
		{
			go.SetActive(Enabled);
		}
	}
}
