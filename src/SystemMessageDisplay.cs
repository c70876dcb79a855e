/*
 * A singleton that shows short system notices. An enum message is turned into localized text, with
 * the player's name where needed, and shown as a label with alpha and scale tweens and a sound.
 * Every notice is also echoed to the chat window in red markup with no sender. onlyInChatbox skips
 * the label and the sound, and OnFadeOut deactivates the label again.
 */
using UnityEngine;

public class SystemMessageDisplay : MonoSingletonMultiScene<SystemMessageDisplay>
{
	public enum Message
	{
		PlayerIsReady,
		PlayerIsNotReady,
		AllPlayersNotReady,
		NotEnoughInventorySpaceForTrade,
		PlayerWasKicked,
		HostSelectedMapTarget,
		LostConnectionToSteam
	}
	
	public UILabel messageLabel;
	public TweenAlpha alphaTweener;
	public TweenScale scaleTweener;

	// Use this for initialization
	public void Start () 
	{
		NGUITools.SetActive(messageLabel.gameObject, false);
	}

	public void ShowMessage( NetPlayer player, Message type, bool onlyInChatbox = false )
	{
		// Null means there is nothing to show, which happens only for HostSelectedMapTarget when
		// no map location is inspected.
		string actualMessage = GetSystemMessageString( player, type );
		if( actualMessage != null )
			ShowMessage( actualMessage, onlyInChatbox );	
	}
	
	public void ShowMessage( string actualMessage, bool onlyInChatbox = false)
	{
		if (!onlyInChatbox) {
			NGUITools.SetActive (messageLabel.gameObject, true);
			messageLabel.enabled = true;
			messageLabel.text = actualMessage;
			// The tweens are reset before being enabled, so a new message restarts the fade and
			// scale even while a previous one is still playing.
			alphaTweener.ResetToBeginning ();
			alphaTweener.enabled = true;
			scaleTweener.ResetToBeginning ();
			scaleTweener.enabled = true;
			AudioHandler.instance.PlayUISound(MetagameSound.notification3_more_errorish);
		}
		MonoSingletonMultiScene<ChatWindow>.instance.AddChatMessage(null, "[ff0000]" + actualMessage + "[-]");
	}

	public void OnFadeOut()
	{
		NGUITools.SetActive(messageLabel.gameObject, false);	
	}
	
	/// <summary>
	/// player must be non-null for the three messages that read player.name; the others ignore it.
	/// The map target text is not passed through translation, and default covers values outside the
	/// enum.
	/// </summary>
	private string GetSystemMessageString( NetPlayer player, Message type )
	{
		switch( type )
		{
		case Message.PlayerIsReady:
			return string.Format(Language.GetTranslationByOriginal("Player {0} is now ready"), player.name);
		case Message.PlayerIsNotReady:
			return string.Format(Language.GetTranslationByOriginal("Player {0} is no longer ready"), player.name);
		case Message.AllPlayersNotReady:
			return Language.GetTranslationByOriginal("Host wants to start, not all players are ready!");
		case Message.NotEnoughInventorySpaceForTrade:
			return Language.GetTranslationByOriginal("There's not enough inventory space to complete the trade!");
		case Message.PlayerWasKicked:
			return string.Format(Language.GetTranslationByOriginal("Player {0} was kicked by the host"), player.name);
		case Message.HostSelectedMapTarget:
			if (Singleton<MapManager>.instance.inspected != null)
				return string.Format("Host has selected a new map location, {0}", Singleton<MapManager>.instance.inspected.targetName);
			return null;
		case Message.LostConnectionToSteam:
			return	Language.GetTranslationByOriginal("Lost connection to Steam servers");	
		default:
			return Language.GetTranslationByOriginal("This is a system message");
		}	
	}
}
