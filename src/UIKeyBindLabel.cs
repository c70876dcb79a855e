/*
 * Shows one input action's name and its bound key, upper-cased, and keeps the key text current by
 * listening to the input manager's binding-change event from Start until OnDestroy. Clicking hands
 * the action to the options menu to rebind.
 */
using System;
using UnityEngine;

public class UIKeyBindLabel : MonoBehaviour
{
	public UIButton bindButton;

	public UILabel actionname;

	public UILabel buttonName;

	public InputAction action;

	private void Start()
	{
		this.Refresh();
		Singleton<InputManager>.instance.OnBindingChange += new InputManager.OnBindingChangeCB(this.OnBindingChange);
	}

	public void Refresh()
	{
		this.actionname.text = Singleton<InputManager>.instance.GetActionName(this.action);
		this.buttonName.text = Singleton<InputManager>.instance.GetButtonName(Singleton<InputManager>.instance.GetKeyBind(this.action)).ToUpper();
	}

	private void OnDestroy()
	{
		Singleton<InputManager>.instance.OnBindingChange -= new InputManager.OnBindingChangeCB(this.OnBindingChange);
	}

	public void OnClickBind()
	{
		MainMenuOptionsHandler.instance.StartBind(this.action);
	}

	/// <summary>
	/// Runs for every rebinding, but only updates when the changed action is this label's, and it
	/// uses the new button value passed in.
	/// </summary>
	private void OnBindingChange(InputAction bindAction, int button)
	{
		if (bindAction == this.action)
		{
			this.buttonName.text = Singleton<InputManager>.instance.GetButtonName(button).ToUpper();
		}
	}
}
