/*
 * ModelManager that exposes the last instance to run Awake as a static singleton and holds loot
 * and grenade prefabs.
 */
using UnityEngine;

public class WeaponModelManager : ModelManager
{
	private static WeaponModelManager myInstance;
	public static WeaponModelManager instance {
		get { return myInstance; }
	}

	public GameObject weaponLootPrefab;
	public GameObject spinningLootPrefab;
	public GameObject grenadePrefab;

	protected override void Awake ()
	{
		base.Awake ();

		myInstance = this;
	}

}
