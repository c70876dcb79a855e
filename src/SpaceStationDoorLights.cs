/*
 * A door light holds two child objects, a green one and a red one, and shows exactly one of them
 * at a time. Their world positions are cached once, by Start or by the first SetGreenLightActive
 * call, whichever comes first. While lightStatic is true, LateUpdate pins each active light back
 * to its cached position after movement elsewhere in the frame.
 */
using UnityEngine;


public class SpaceStationDoorLights : MonoBehaviour
{
	private GameObject greenLight;
	private GameObject redLight;
	public bool lightStatic = true;
	private Vector3 greenLightLocalPos;
	private Vector3 redLightLocalPos;
	private bool initialized;
    
	private void Start()
	{
		this.InitializeDoorLight();
	}

	/// <summary>
	/// Runs only once, because of the initialized flag. The cached values are world positions taken
	/// from transform.position.
	/// </summary>
	public void InitializeDoorLight()
	{
		if (!this.initialized)
		{
			this.greenLight = base.transform.FindChild("doorLightGreen").gameObject;
			this.redLight = base.transform.FindChild("doorLightRed").gameObject;
			this.greenLightLocalPos = this.greenLight.transform.position;
			this.redLightLocalPos = this.redLight.transform.position;
			this.initialized = true;
		}
	}

	/// <summary>
	/// Calls the initializer first, so the method works even if it is invoked before Start.
	/// </summary>
	public void SetGreenLightActive(bool active)
	{
		this.InitializeDoorLight();
		if (active)
		{
			if (this.greenLight != null)
			{
				this.greenLight.SetActive(true);
			}
			if (this.redLight != null)
			{
				this.redLight.SetActive(false);
			}
		}
		else
		{
			if (this.greenLight != null)
			{
				this.greenLight.SetActive(false);
			}
			if (this.redLight != null)
			{
				this.redLight.SetActive(true);
			}
		}
	}

	private void LateUpdate()
	{
		if (this.lightStatic)
		{
			if (this.greenLight != null && this.greenLight.activeSelf)
			{
				this.greenLight.transform.position = this.greenLightLocalPos;
			}
			if (this.redLight != null && this.redLight.activeSelf)
			{
				this.redLight.transform.position = this.redLightLocalPos;
			}
		}
	}
}
