/*
 * Singleton window that starts hidden and is shown or hidden by toggling its own GameObject.
 */
using UnityEngine;

public class RandomWindow : MonoBehaviour {

	public static RandomWindow instance;

	public UILabel windowLabel;

	void Awake() {
		instance = this;
	}

	void Start () {
		Hide();
	}

	void Update () {
	
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
