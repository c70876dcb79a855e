/*
 * Hides its own GameObject as soon as it starts.
 */
using System;
using UnityEngine;

public class Console : MonoBehaviour
{
	private void Start()
	{
		base.gameObject.SetActive(false);
	}
}
