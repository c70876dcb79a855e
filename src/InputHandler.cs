/*
 * Receives NGUI events that hit no widget and raises OnMouseClick for those clicks.
 */
using UnityEngine;

public class InputHandler : MonoSingleton<InputHandler>
{
    public delegate void OnMouseClickCB();
    public event OnMouseClickCB OnMouseClick;



	// Use this for initialization
	void Start ()
    {
        UICamera.fallThrough = gameObject;
	}



    public void OnClick()
    {
        if (OnMouseClick != null)
        {
            OnMouseClick();
        }
    }



    public void OnHover (bool over)
    {
    }
}
