using UnityEngine;

/// <summary>
/// Shows this object's dialogue as a chat bubble or a dialog box and, on the host, forwards each
/// shown line to clients through the attached RoomEventElement.
/// </summary>
public class TalkingObject : MonoBehaviour
{
	public Transform talkPosition;
	public string objectName;
	public Transform cameraPosition;
	public Vector3 avatarCameraOffset;
	private RoomEventElement eventElement;
	private MessageDisplay.MessageBubble mostRecentChatBubble;		// Keep track of the most recent chat bubble from this object

	// A dialogue class determines what lines this character can possibly recite
	public DialogueClass dialogueClass = DialogueClass.common;
	
	// A default color that this character will tend to use
	public Color textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	
	// A "significant multiplier" for this character's voice, roughly maybe between -2 and 2
	public float speechPitch = -1.8f;
	
	// A value that can override the default camera top-down level of this character's avatar
	public float avatarCameraSizeOverride = -1.0f;

	public MessageDisplay.MessageBubble mostRecentBubble { get { return mostRecentChatBubble; } }

	void Awake()
	{
		// Needed for sync: HostSend addresses this object by its RoomEventElement, so a missing
		// component only logs here and breaks later when the host sends a line.
		eventElement = GetComponent<RoomEventElement>();
		if (eventElement == null)
		{
			Debug.LogError("TalkingObject requires a RoomEventElement component for multiplayer sync");
		}
	}
	
	/// <summary>
	/// On a client only calls with isSynced set get through; every other caller is dropped so that
	/// clients show lines the host picked rather than rolling their own.
	/// </summary>
	public void SayLine(string line, bool confirmationRequired = false, bool isSynced = false)
	{
		if (NetworkManager.instance.isClient && !isSynced)
		{
			// Ignore calls to non-synced SayLine in client mode.
			return;
		}
		
		Color textColorShouldBe = new Color(1.0f, 0.3764706f, 0f, 1.0f);
		DialogueLine lineVariables; // wasteful but whatever
		// The line argument is a key looked up for this dialogueClass; an empty result means
		// nothing is shown and nothing is sent to clients.
		var actualLine = DialogueManager.instance.GetLine(dialogueClass, line, out textColorShouldBe, out lineVariables);
		if (!string.IsNullOrEmpty(actualLine))
		{
			// Pulling the talk point 6 units toward the camera on z before projecting; all
			// speakers in this program use the same offset, so bubbles line up.
			Vector3 actualSpeechPosition = Camera.main.WorldToScreenPoint(talkPosition.position - new Vector3(0,0,6.0f));
	
			mostRecentChatBubble = MessageDisplay.instance.AddBubble(actualLine,
										talkPosition,
										actualSpeechPosition,
										 0.05f,
										  0.0f,
										  textColor,
										  false,
										  2.5f,
										  false);
		
			// Notify clients (only host will do this)
			if (NetworkManager.instance.isHost)
			{
				// The resolved text is sent rather than the key, so clients skip the lookup and
				// show exactly the host's line.
				HostSend.GameState.ObjectSayLine(eventElement, actualLine, confirmationRequired);
			}
		}
	}
	
	// Called on clients to show a line that was chosen by the host
	public void SayLineSynced(string line, bool confirmationRequired=false)
	{
		// Only clients handle synced lines; the isHost check further down can never pass after
		// this return.
		if (!NetworkManager.instance.isClient)
		{
			return;
		}
		
		if (!string.IsNullOrEmpty(line)) 
		{
			if (confirmationRequired)
			{
				// A line that needs confirmation goes to the modal dialog box, and closing it
				// tells ConversationManager the conversation may move on.
				DialogBox.instance.DisplayMessage(line, objectName, this);
				DialogBox.instance.closeWindowCallback = new System.Action(ConversationManager.instance.OnReadyToProceed);
				ConversationManager.instance.RegisterConfirmableBubble(null);
			}
			else
			{
				Vector3 talkPosition = Camera.main.WorldToScreenPoint(this.talkPosition.position - new Vector3(0, 0, 6.0f));
				mostRecentChatBubble = MessageDisplay.instance.AddBubble(line,
																		 this.talkPosition,
																		 talkPosition,
																		 0.05f,
																		 0.0f,
																		 textColor,
																		 false,
																		 2.5f,
																		 confirmationRequired);
			}
			if (NetworkManager.instance.isHost)
			{
				HostSend.GameState.ObjectSayLine(eventElement, line, confirmationRequired);
			}
		}
    }
	
	/// <summary>
	/// Shows a conversation node's text; unlike SayLine there is no client check and no dialogue
	/// table lookup.
	/// </summary>
	public void Say(ConversationNode node, System.Action hideCallback = null, bool confirmationRequired = false)
	{
		// actualValue wins when set, otherwise the raw value is used.
		string line = node.actualValue ?? node.value;

		if (!string.IsNullOrEmpty(line))
		{
			if (node.formatting)
			{
				line = line.Replace ("%name%", objectName);
				// This cast assumes the current map is a GameMap; any other IMap throws here when
				// a node has formatting set.
				line = line.Replace ("%map%", ((GameMap)MonoSingleton<IMap>.instance).mapTarget.targetName);
			}
			
			if (confirmationRequired)
			{
				DialogBox.instance.DisplayMessage(line, objectName, this);
				if (hideCallback != null)
				{
					// The callback is only replaced when one is given, so a null hideCallback
					// leaves whatever close callback the dialog box already held.
					DialogBox.instance.closeWindowCallback = hideCallback;
				}
			}
			else
			{
				Vector3 actualSpeechPosition = Camera.main.WorldToScreenPoint(talkPosition.position - new Vector3(0,0,6.0f));
				mostRecentChatBubble = MessageDisplay.instance.AddBubble(  line,
																			talkPosition,
																			actualSpeechPosition,
																			0.05f,
																			0.0f,
																			textColor,
																			false, /* bosSpeech */
																			1.5f, /* lifetime */
																			confirmationRequired ); /* shouldBeProgressedPast */
				if (hideCallback != null)
				{
					// Runs the caller's callback when the bubble goes away, so a conversation
					// moves on once the line has faded.
					mostRecentChatBubble.OnBubbleDestroy += hideCallback;
				}
			}
			
			// Notify clients (only host will do this)
			if (NetworkManager.instance.isHost)
			{
				HostSend.GameState.ObjectSayLine(eventElement, line, confirmationRequired);
			}
		}
	}
}
