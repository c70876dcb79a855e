/*
 * A clickable marker that follows a ship room or a defence hardpoint on screen in the ship
 * builder. ShipBuilder creates it and calls SetRoom or SetHardpoint, which fix a world position,
 * and each LateUpdate maps that point through the main camera into the UI camera. NGUI hover and
 * tooltip events spin the button and show help text that depends on whether the player owns
 * matching items. Installed hardpoints are shown faded.
 */
using Extensions;
using UnityEngine;

public class ShipBuilderButton : MonoBehaviour
{
	/// <summary>
	/// NGUI colour tags placed in front of tooltip text.
	/// </summary>
	const string blue = "[0090DA]";
	const string green = "[56C25B]";
	const string orange = "[FF7300]";
	const string white = "[FFFFFF]";
	const string mouseButton = "[22FF22]";

	#region components
	public UI2DSprite buttonSprite;
	public UIButton button;
	public TweenRotation tweener;
	#endregion components
	#region privates
	Camera uiCamera;

	MainShipRoom shipRoom;
	MainShipRoomDefenceHardpoint defenceHardpoint;

	bool hasStuffInstalled;
	#endregion privates
	#region statics
	Vector3 buttonWorldPos = Vector3.zero;
	#endregion statics

	#region accessor
	public MainShipRoom room {
		get { return shipRoom; }
	}

	public MainShipRoomDefenceHardpoint hardpoint {
		get { return defenceHardpoint; }
	}

	public bool stuffInstalled {
		get { return hasStuffInstalled; }
	}
	#endregion accessor

	void Start() {
		uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		tweener.syncFactor = false;
	}

	void LateUpdate() {
		// Projects the world point to the screen with the main camera and back into the UI
		// camera's world, so the button stays over its room while the view moves; LateUpdate runs
		// after Update.
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(buttonWorldPos);
		transform.position = uiCamera.ScreenToWorldPoint(screenPoint);
	}

	public void PlaySoundOnClick() {
		// Plays only when the right mouse button is released this frame.
		if (Input.GetMouseButtonUp(1)) {
			AudioHandler.instance.PlayUISound(MetagameSound.gearButton);
		}
	}

	public void SetRoom(MainShipRoom room) {
		shipRoom = room;
		Rect bounds = room.boundaries;
		// Inset 0.2 units from the left edge and from y + height; bounds x 10, y 5, height 8 give
		// (10.2, 12.8).
		buttonWorldPos = new Vector3(bounds.x + 0.2f, bounds.y + bounds.height - 0.2f);
	}

	public void SetHardpoint(MainShipRoomDefenceHardpoint hardpoint) {
		defenceHardpoint = hardpoint;
		buttonWorldPos = new Vector3(defenceHardpoint.transform.position.x, defenceHardpoint.transform.position.y);
		ToggleHasStuffInstalled(hardpoint.hasInstalledItem);

		// Hardpoint buttons are drawn at half size.
		transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
	}

	public void ToggleHasStuffInstalled(bool installed) {
		// hasStuffInstalled starts false, so an initial false call changes nothing and the button
		// keeps its default alpha.
		if(installed == hasStuffInstalled) { return; }

		Color tempColor;
		float alpha = installed ? 0.47058824f : 1.0f;
		tempColor = button.defaultColor;
		tempColor.a = alpha;

		button.defaultColor = tempColor;
		buttonSprite.color = button.defaultColor;
		
		hasStuffInstalled = installed;
	}

	private void OnTooltip(bool show) {
		SimpleTooltip tip = ShipBuilder.instance.tooltip;
		if(show) {
			// A set hardpoint marks a hardpoint button; otherwise this is a room button.
			if(defenceHardpoint != null) {
				if(ShipBuilder.instance.HasDefenceItems(defenceHardpoint.itemType)) {
					tip.Show(buttonSprite, mouseButton + Language.GetTranslationByOriginal("RIGHT CLICK") + white + " - " + Language.GetTranslationByOriginal("Install a defence object on this hardpoint."), true);
				} else {
					tip.Show(buttonSprite, white + string.Format("{0}\n\n{1}",
																 Language.GetTranslationByOriginal("You don't have any installable defence items!"),
																 Language.GetTranslationByOriginal("Visit the nearest market station to find out if they have any defence items for sale.")), true);
				}
			} else {
				if(ShipBuilder.instance.HasShipModules()) {
					tip.Show(buttonSprite, mouseButton + Language.GetTranslationByOriginal("RIGHT CLICK") + white + " - " + 
						string.Format("{0}\n\n{1}", Language.GetTranslationByOriginal("Install a new ship module."),
												   Language.GetTranslationByOriginal("Installing a new ship module will remove the current module.")), true);
				} else {
					tip.Show(buttonSprite, white + string.Format("{0}\n\n{1}",
																 Language.GetTranslationByOriginal("You don't have any installable ship modules!"),
																 Language.GetTranslationByOriginal("Visit the nearest market station to find out if they have any ship modules for sale.")), true);
				}
			}
		} else {
			tip.Hide();
		}
	}

	private void OnHover(bool hover) {
		if(hover) {
			tweener.enabled = true;
			tweener.PlayForward();
			tweener.ResetToBeginning();
		} else {
			tweener.enabled = true;
			tweener.PlayReverse();
			tweener.ResetToBeginning();
		}
	}
}
