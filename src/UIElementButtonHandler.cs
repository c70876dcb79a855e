/*
 * Every LateUpdate, shows or hides the player list and chat buttons. Both appear only in
 * multiplayer and outside screenshot mode. The player list button also needs the player list panel
 * hidden, and the chat button needs the chat window in its FadeMessages view.
 */
using UnityEngine;

public class UIElementButtonHandler : MonoBehaviour {
#region Variables
	public GameObject playerlistButtonObject;
	public GameObject chatButtonObject;
#endregion

	private void LateUpdate () {
		if(GameManager.instance == null || playerlistButtonObject == null || chatButtonObject == null) {
			// The handler removes itself once the game manager or either button is gone.
			Destroy(gameObject);
			return;
		}
		
		bool playerlistVisibility = !UIPlayerListPanel.instance.visible && NetworkManager.instance.isInMultiplayer && (CombatUI.instance == null || CombatUI.instance.screenshotMode == false);
		// SetActive is called only when the wanted visibility differs from the current one.
		if(playerlistButtonObject.activeInHierarchy != playerlistVisibility) {
			NGUITools.SetActive(playerlistButtonObject, playerlistVisibility);
		}
		
		bool chatVisibility = ChatWindow.instance.ViewState == ChatWindow.ViewStates.FadeMessages && NetworkManager.instance.isInMultiplayer && (CombatUI.instance == null || CombatUI.instance.screenshotMode == false);
		if(chatButtonObject.activeInHierarchy != chatVisibility) {
			NGUITools.SetActive(chatButtonObject, chatVisibility);
		}
	}
}
