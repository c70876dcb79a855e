using UnityEngine;

public class CreditsLink : MonoBehaviour
{
	public string URL;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	/// <summary>
	/// Meant as a UI click target. URL is handed to Application.OpenURL unchanged.
	/// </summary>
	public void OnLinkClicked()
	{
		Application.OpenURL(URL);
	}
}
