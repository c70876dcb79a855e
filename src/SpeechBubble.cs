/*
 * Holds references to the speech bubble's widgets, and SetDepth layers them upward from one base
 * depth.
 */
using UnityEngine;

public class SpeechBubble : MonoBehaviour 
{
	public UILabel textAreaLabel;
	public UISprite bubbleBackground;
	public UIWidget confirmWidget;
	public UIButton confirmButton;
	public UIWidget okButtonWidget;
	public UISprite okButtonBackground;
	public UISprite okButtonOKText;

	public UIPlayTween tweenPlayer;
	public TweenAlpha tweenAlpha;
    public TimedDestroy timedDestroy;
    
    void Start () 
	{
		
	}
	
	void Update () 
	{
		
	}

    /// <summary>
    /// Each part sits one depth above the one before, so it draws on top: a base of 10 gives
    /// background 10, text 11, OK background 12 and OK text 13.
    /// </summary>
    public void SetDepth(int backgroundDepth)
    {
		bubbleBackground.depth = backgroundDepth;
		textAreaLabel.depth = backgroundDepth + 1;
		okButtonBackground.depth = backgroundDepth + 2;
		okButtonOKText.depth = backgroundDepth + 3;
	}
}
