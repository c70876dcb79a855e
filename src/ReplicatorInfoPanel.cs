using UnityEngine;

public class ReplicatorInfoPanel : MonoBehaviour {
	public TweenPosition tweenPosition;
	public UIPlayTween tweenPlayer1;
	public UIPlayTween tweenPlayer2;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Hovering always forwards to the screen, but the stat tween only plays forward while the stat
	/// view is shown.
	/// </summary>
	void OnHover (bool hover)
	{
		ReplicatorScreen.instance.HoverInfoPanel(hover);
		
		if(hover && ReplicatorScreen.instance.statViewEnabled){
			tweenPlayer1.Play(true);		
		}
		else tweenPlayer1.Play(false);
	}
}
