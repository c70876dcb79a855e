/*
 * Loads every dialogue text file under Data/Dialogue into conversation trees at start-up, then
 * runs one conversation at a time. Parsing has three passes per file: raw passages are collected
 * by name, passages that nothing links to are taken as roots, and each root is turned recursively
 * into a ConversationNode tree. At run time StartConversation calls ProceedToNextNode, which shows
 * option labels, has an entity or object speak a line, jumps, or ends. Speech and label callbacks
 * set continueConversation, and Update advances on the next frame. In multiplayer, option picks
 * and readiness to continue are host-counted votes with a 10-second timer, and the results go out
 * through HostSend.GameState.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Extensions;
using UnityEngine;

public class ConversationManager : MonoSingleton<ConversationManager>
{
	/// <summary>
	/// Vertical gap added after each option label's height when the labels are stacked in
	/// ProceedToNextNode.
	/// </summary>
	private const int labelMargin = 25;

	public const int ConfirmableBubbleTimeout = 10;

	public const int DialogueOptionTimeout = 10;

	/// <summary>
	/// Intermediate form of one passage from a dialogue file. It holds the last text line, an
	/// optional single jump target, its option links and its bracketed header tags.
	/// startsConversation begins true and is cleared once any other passage links here, so the
	/// nodes still marked are the conversation roots.
	/// </summary>
	private class RawNode
	{
		/// <summary>
		/// One "[[text|link]]" line. value is the display text, actualValue is the part after '#',
		/// RemoveAfterUsed comes from a %once% marker and dontShowAsLine from an %action% marker.
		/// </summary>
		public class Option
		{
			public string value;

			public string actualValue;

			public string link;

			public bool RemoveAfterUsed;

			public bool dontShowAsLine;

			public Option(string _value, string _actualValue, string _link, bool RemoveAfterUsed, bool dontShowAsLine)
			{
				value = _value;
				actualValue = _actualValue;
				link = _link;
				this.RemoveAfterUsed = RemoveAfterUsed;
				this.dontShowAsLine = dontShowAsLine;
			}
		}

		public string name;

		public string value;

		public string jumpTarget;

		public List<Option> options;

		public List<string> tags;

		public bool startsConversation;

		public RawNode(string _name)
		{
			name = _name;
			options = new List<Option>();
			tags = new List<string>();
			startsConversation = true;
		}

		public void SetLinked()
		{
			startsConversation = false;
		}
	}

	/// <summary>
	/// Receives the outcome string, which is the value of the node the conversation finished on. It
	/// is null when a jump names an unknown conversation.
	/// </summary>
	public delegate void OnConversationEndCB(string trigger);

	public GameObject VoteTimerObject;

	public GameObject conversationLabelPrefab;

	public UIRoot uiRoot;

	public UILabel voteLabel;

	public GameObject conversationLabelParent;

	private List<UIConversationLabel> conversationLabels;

	/// <summary>
	/// Number of pooled labels showing the current options, and also the next free index into
	/// conversationLabels. HideAllLabels resets it to 0.
	/// </summary>
	private int activeLabels;

	private Dictionary<string, Conversation> conversations;

	private Conversation currentConversation;

	private ConversationNode currentConvNode;

	private GameEntity ownerEntity;

	private TalkingObject ownerObject;

	/// <summary>
	/// Set by Proceed and by buying an item. Update clears it and calls ProceedToNextNode, so the
	/// advance runs on the next frame rather than inside a bubble or label callback.
	/// </summary>
	private bool continueConversation;

	private OnConversationEndCB EndHandler;

	private RandomEvent parentEvent;

	/// <summary>
	/// Passed to Say for every line. It also decides whether the host advances directly or first
	/// gathers ready votes.
	/// </summary>
	private bool requiresConfirmation;

	private bool voteInProgress;

	private float votingEnds;

	/// <summary>
	/// The option index each player voted for in the current vote. SelectDialogueOptionByVote
	/// clears it.
	/// </summary>
	private Dictionary<NetPlayer, int> voteOptions;

	private bool confirmableBubbleVisible;

	/// <summary>
	/// True only when the host's proceed timer ran out. In that case the ready handlers keep the
	/// bubble and its subscribers, so Proceed can force-confirm it afterwards.
	/// </summary>
	private bool confirmableButtonWasNotPressed;

	private MessageDisplay.MessageBubble confirmableBubble;

	/// <summary>
	/// Time.time at which the host auto-proceeds past a confirmable line.
	/// </summary>
	private float autoProceedIn;

	private List<NetPlayer> playersReadyToProceed;

	/// <summary>
	/// Clients that missed a deadline in voteIgnoreSlow mode. Their votes are dropped, and the
	/// everyone-voted and everyone-ready checks skip them. Entries are only ever added in this
	/// class.
	/// </summary>
	private List<NetPlayer> playersWithoutVotingRights;

	private bool conversationLocksControls;

	/// <summary>
	/// Outcomes recorded per event when a conversation finishes. HasConversationEndedWithOutcome
	/// reads and optionally consumes them.
	/// </summary>
	private Dictionary<RandomEvent, List<string>> endedConversations;

	/// <summary>
	/// Mode in force for the node being shown. It is copied from dialogueModeForNextNode at the
	/// start of each ProceedToNextNode, so a mode change never alters a vote already under way.
	/// </summary>
	private MultiplayerDialogueMode currentDialogueMode;

	private MultiplayerDialogueMode dialogueModeForNextNode;

	private bool hasLostVotingRights;

    public OnConversationEndCB OnConversationEnd;

	public bool HasConversation => currentConversation != null;

	public bool HasConversationOptions => activeLabels > 0;

	public bool confirmationRequired => requiresConfirmation;

	private ConversationNode currentNode
	{
		get
		{
			return currentConvNode;
		}
		set
		{
			currentConvNode = value;
		}
	}

	public ConversationNode curNode => currentNode;

	public MultiplayerDialogueMode dialogueMode => currentDialogueMode;

	/// <summary>
	/// Host or single player can always vote. In vote mode a client can vote even after its rights
	/// were revoked. In hostDecides a client never can. In any other mode a client can only until
	/// SetLostVotingRights is called.
	/// </summary>
	private bool isAllowedToVote
	{
		get
		{
			if (!NetworkManager.instance.isClient)
			{
				return true;
			}
			if (currentDialogueMode == MultiplayerDialogueMode.vote)
			{
				return true;
			}
			if (!hasLostVotingRights && currentDialogueMode != MultiplayerDialogueMode.hostDecides)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Outside a conversation bubbles are always clickable.
	/// </summary>
	public bool isAllowedToClickBubbles
	{
		get
		{
			if (currentConversation != null)
			{
				return isAllowedToVote;
			}
			return true;
		}
	}

	/// <summary>
	/// Only the host or single player reads the dialogue mode from settings. A client keeps the
	/// enum default until SetMultiplayerDialogueMode is called.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		conversations = new Dictionary<string, Conversation>();
		conversationLabels = new List<UIConversationLabel>();
		endedConversations = new Dictionary<RandomEvent, List<string>>();
		if (!NetworkManager.instance.isClient)
		{
			currentDialogueMode = SettingsManager.instance.dialogueMode;
			dialogueModeForNextNode = SettingsManager.instance.dialogueMode;
		}
	}

	private void Start()
	{
		// Each file gets its own node dictionary, so passage names only need to be unique within
		// one file. If two files define the same conversation name, ParseConversations keeps
		// whichever was parsed first.
		string[] filesInFolder = GameDataManager.instance.GetFilesInFolder("Data/Dialogue/", ".txt");
		for (int i = 0; i < filesInFolder.Length; i++)
		{
			Dictionary<string, RawNode> nodes = new Dictionary<string, RawNode>();
			// A local list of root RawNodes; it hides the conversations field inside this loop.
			List<RawNode> conversations = new List<RawNode>();
			ParseConversationFile(filesInFolder[i], nodes);
			FindConversations(nodes, conversations);
			ParseConversations(conversations, nodes);
		}
		// Builds a pool of up to 10 hidden option labels. Only prefab instances that carry a
		// UIConversationLabel join the pool.
		for (int j = 0; j < 10; j++)
		{
			GameObject labelObject = NGUITools.AddChild(conversationLabelParent, conversationLabelPrefab);
			UIConversationLabel label = labelObject.GetComponent<UIConversationLabel>();
			if (label != null)
			{
				conversationLabels.Add(label);
				labelObject.SetActive(value: false);
			}
		}
		conversationLabelParent.GetComponent<UIGrid>().Reposition();
		voteOptions = new Dictionary<NetPlayer, int>();
		playersReadyToProceed = new List<NetPlayer>();
		playersWithoutVotingRights = new List<NetPlayer>();
		VoteTimerObject.SetActive(value: false);
	}

	private void Update()
	{
		if (continueConversation)
		{
			continueConversation = false;
			ProceedToNextNode();
		}
		if (voteInProgress)
		{
			// Example: 7.4 seconds left shows "0:07" and fills the timer to 0.74. Negative time
			// shows "0:00" with an empty fill.
			float timeLeft = votingEnds - Time.time;
			float timerFill = timeLeft / 10f;
			voteLabel.text = "0:" + ((int)Mathf.Max(0f, timeLeft)).ToString("D2");
			VoteTimerObject.GetComponent<UISprite>().fillAmount = Mathf.Clamp01(timerFill);
			// Only the host acts on an expired timer; clients just display it.
			if (NetworkManager.instance.isHost && timeLeft <= 0f)
			{
				RevokeVotingRightsFromSlowPlayersIfNecessary();
				CountVotes();
			}
		}
		else if (confirmableBubbleVisible)
		{
			float timeLeft = autoProceedIn - Time.time;
			float timerFill = timeLeft / 10f;
			voteLabel.text = "0:" + ((int)Mathf.Max(0f, timeLeft)).ToString("D2");
			VoteTimerObject.GetComponent<UISprite>().fillAmount = Mathf.Clamp01(timerFill);
			if (NetworkManager.instance.isHost && timeLeft <= 0f)
			{
				RevokeVotingRightsFromSlowPlayersIfNecessary();
				// Marks the proceed as a timeout, so OnLineReadyToProceed leaves the bubble for
				// Proceed to force-confirm.
				confirmableButtonWasNotPressed = true;
				OnLineReadyToProceed();
			}
		}
	}

	/// <summary>
	/// Reads a Twine-like format: ":: Name [tags]" starts a passage, "[[Target]]" sets its jump,
	/// "[[text|Target]]" adds an option, and any other non-empty line is its text. The resource
	/// path is the file name cut at its first '.'.
	/// </summary>
	private void ParseConversationFile(string fileName, Dictionary<string, RawNode> nodes)
	{
		TextAsset textAsset = Resources.Load<TextAsset>(fileName.Split('.')[0]);
		StreamReader streamReader = new StreamReader(new MemoryStream(textAsset.bytes));
		RawNode rawNode = null;
		string line;
		while ((line = streamReader.ReadLine()) != null)
		{
			if (line.Length == 0)
			{
				continue;
			}
			if (line.StartsWith(":: "))
			{
				// Splits into at most three parts, so parts[2] keeps everything after the name.
				// Example: ":: Start [market entity:guard]" gives the name "Start" and the tags
				// "market" and "entity:guard".
				string[] parts = line.Split(new char[1] { ' ' }, 3);
				if (parts.Length <= 1)
				{
					continue;
				}
				string nodeName = parts[1];
				rawNode = new RawNode(nodeName);
				// The log fires just before Dictionary.Add throws on the repeated name.
				if (nodes.ContainsKey(nodeName))
				{
					UnityEngine.Debug.Log("OMG!");
				}
				nodes.Add(nodeName, rawNode);
				if (parts.Length <= 2)
				{
					continue;
				}
				string[] tags = parts[2].Split(new char[3] { '[', ']', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				foreach (string tag in tags)
				{
					rawNode.tags.Add(tag);
				}
			}
			else if (!line.StartsWith("[["))
			{
				// Each text line replaces the previous one, so only a passage's last text line
				// survives.
				rawNode.value = line;
			}
			else
			{
				// Example: "[[Ask%once%#Tell me|Info]]" splits into "Ask%once%#Tell me" and
				// "Info". A single part such as "[[Next]]" is a jump, and a later jump line
				// overwrites an earlier one.
				string[] linkParts = line.Split(new string[3] { "[[", "]]", "|" }, System.StringSplitOptions.RemoveEmptyEntries);
				if (linkParts.Length == 1)
				{
					rawNode.jumpTarget = linkParts[0];
					continue;
				}
				// The flags are read from the whole first part before the '#' split, so a marker
				// on either side of '#' counts.
				bool removeAfterUsed = linkParts[0].Contains("%once%");
				bool isAction = linkParts[0].Contains("%action%");
				string optionText = linkParts[0];
				string actualValue = null;
				string link = linkParts[1];
				if (optionText.Contains("#"))
				{
					string[] textParts = optionText.Split('#');
					optionText = textParts[0];
					if (textParts.Length > 1)
					{
						actualValue = textParts[1];
					}
				}
				// The markers are removed after splitting. The example above ends with the text
				// "Ask", the actual value "Tell me" and RemoveAfterUsed set.
				if (removeAfterUsed)
				{
					if (!string.IsNullOrEmpty(optionText))
					{
						optionText = optionText.Replace("%once%", string.Empty);
					}
					if (!string.IsNullOrEmpty(actualValue))
					{
						actualValue = actualValue.Replace("%once%", string.Empty);
					}
				}
				if (isAction)
				{
					if (!string.IsNullOrEmpty(optionText))
					{
						optionText = optionText.Replace("%action%", string.Empty);
					}
					if (!string.IsNullOrEmpty(actualValue))
					{
						actualValue = actualValue.Replace("%action%", string.Empty);
					}
				}
				rawNode.options.Add(new RawNode.Option(optionText, actualValue, link, removeAfterUsed, isAction));
			}
		}
	}

	/// <summary>
	/// The first pass clears startsConversation on every passage named by a jump target or option
	/// link; names not in the file are ignored. The second pass collects the passages still marked
	/// as roots.
	/// </summary>
	private void FindConversations(Dictionary<string, RawNode> nodes, List<RawNode> conversations)
	{
		foreach (KeyValuePair<string, RawNode> node in nodes)
		{
			RawNode rawNode = node.Value;
			if (!string.IsNullOrEmpty(rawNode.jumpTarget))
			{
				RawNode targetNode = (nodes.ContainsKey(rawNode.jumpTarget) ? nodes[rawNode.jumpTarget] : null);
				if (targetNode != null)
				{
					targetNode.SetLinked();
				}
			}
			if (rawNode.options.Count == 0)
			{
				continue;
			}
			foreach (RawNode.Option option in rawNode.options)
			{
				if (!string.IsNullOrEmpty(option.link))
				{
					RawNode linkedNode = (nodes.ContainsKey(option.link) ? nodes[option.link] : null);
					if (linkedNode != null)
					{
						linkedNode.SetLinked();
					}
				}
			}
		}
		foreach (KeyValuePair<string, RawNode> node in nodes)
		{
			RawNode rawNode = node.Value;
			if (rawNode.startsConversation)
			{
				conversations.Add(rawNode);
			}
		}
	}

	/// <summary>
	/// Wraps each root in an empty node named after it. Every root tag containing ':' becomes a
	/// trigger, with the text before the first colon as key and the text after it as value; this
	/// includes entity: and object: tags.
	/// </summary>
	private void ParseConversations(List<RawNode> conversationList, Dictionary<string, RawNode> nodes)
	{
		foreach (RawNode conversation in conversationList)
		{
			// Skips roots with no name and names already registered from an earlier file.
			if (conversation.name == null || conversation.name.Length == 0 || conversations.ContainsKey(conversation.name))
			{
				continue;
			}
			ConversationNode rootNode = new ConversationNode(conversation.name, null, null, null, ConversationNode.Type.empty, ConversationNode.Target.owner);
			Conversation newConversation = new Conversation(conversation.name, rootNode);
			conversations.Add(conversation.name, newConversation);
			foreach (string tag in conversation.tags)
			{
				if (tag.Contains(":"))
				{
					string[] keyValue = tag.Split(':');
					newConversation.AddTrigger(keyValue[0], keyValue[1]);
				}
			}
			ConversationNode child = ParseConversationNode(newConversation, conversation, nodes);
			rootNode.AddChild(child);
		}
	}

	/// <summary>
	/// Recursively turns a passage and everything it links to into ConversationNodes. AddNode runs
	/// before the children are built, and each link first tries conversation.FindNode. That lets an
	/// already-added node be shared rather than rebuilt.
	/// </summary>
	private ConversationNode ParseConversationNode(Conversation conversation, RawNode root, Dictionary<string, RawNode> nodes, ConversationNode.Type nodeType = ConversationNode.Type.line)
	{
		ConversationNode.Type type = nodeType;
		bool isMarket = false;
		bool isAction = false;
		bool spokenByPlayer = false;
		bool spokenByRandomMember = false;
		bool spokenByEntity = false;
		bool spokenByObject = false;
		string talkingEntityID = null;
		List<string> globalTriggers = new List<string>();
		foreach (string tag in root.tags)
		{
			if (tag == "market")
			{
				isMarket = true;
				continue;
			}
			if (tag == "player")
			{
				spokenByPlayer = true;
				continue;
			}
			if (tag == "player_random")
			{
				spokenByRandomMember = true;
				continue;
			}
			if (tag.StartsWith("entity:"))
			{
				spokenByEntity = true;
				// "entity:" and "object:" are both 7 characters long, so Remove(0, 7) leaves just
				// the ID; "globaltrigger:" is 14.
				talkingEntityID = tag.Remove(0, 7);
				continue;
			}
			if (tag.StartsWith("object:"))
			{
				spokenByObject = true;
				talkingEntityID = tag.Remove(0, 7);
				continue;
			}
			if (tag.StartsWith("globaltrigger:"))
			{
				string trigger = tag.Remove(0, 14);
				if (!string.IsNullOrEmpty(trigger))
				{
					globalTriggers.Add(trigger);
				}
				continue;
			}
		}
		// A passage with no options and no jump ends the conversation. A passage with only a jump
		// stays a line and gets the jump target as its single child below.
		if (root.options.Count == 0 && root.jumpTarget == null)
		{
			type = ConversationNode.Type.end;
		}
		ConversationNode.Target target = ConversationNode.Target.owner;
		// Speaker priority: the player tag beats player_random, which beats entity, which beats
		// object. Otherwise the conversation owner speaks.
		if (type == ConversationNode.Type.option || type == ConversationNode.Type.sell || spokenByPlayer)
		{
			target = ConversationNode.Target.player;
		}
		else if (spokenByRandomMember)
		{
			target = ConversationNode.Target.playerRandom;
		}
		else if (spokenByEntity)
		{
			target = ConversationNode.Target.eventEntity;
		}
		else if (spokenByObject)
		{
			target = ConversationNode.Target.eventObject;
		}
		ConversationNode actualNode = new ConversationNode(root.name, root.value, null, talkingEntityID, type, target);
		globalTriggers.ForEach(delegate(string s)
		{
			actualNode.AddGlobalTrigger(s);
		});
		conversation.AddNode(actualNode);
		// Each option becomes a player-targeted option node whose single child is the answer
		// passage. In a market passage, an option whose text is a valid loot item name becomes a
		// sell node instead.
		if (root.options.Count != 0)
		{
			foreach (RawNode.Option option in root.options)
			{
				ConversationNode.Type optionType = ConversationNode.Type.option;
				if (isMarket && MonoSingletonMultiScene<LootHandler>.instance.IsValidItemName(option.value))
				{
					optionType = ConversationNode.Type.sell;
				}
				ConversationNode optionNode = new ConversationNode(option.value, option.value, option.actualValue, null, optionType, ConversationNode.Target.player);
				ConversationNode answerNode = conversation.FindNode(option.link) ?? ParseConversationNode(conversation, nodes[option.link], nodes);
				if (option.RemoveAfterUsed)
				{
					optionNode.DisableAfterChoosing = true;
				}
				if (option.dontShowAsLine)
				{
					optionNode.DontShowAsSpeech = true;
				}
				optionNode.AddChild(answerNode);
				actualNode.AddChild(optionNode);
			}
		}
		else if (type != ConversationNode.Type.jump && type != ConversationNode.Type.end && !isAction)
		{
			// A non-end line continues straight to its jump target's node as its only child.
			ConversationNode nextNode = conversation.FindNode(root.jumpTarget) ?? ParseConversationNode(conversation, nodes[root.jumpTarget], nodes);
			actualNode.AddChild(nextNode);
		}
		else if (isAction)
		{
			ConversationNode child = new ConversationNode(root.jumpTarget, null, root.jumpTarget, null, ConversationNode.Type.jump, ConversationNode.Target.owner);
			actualNode.AddChild(child);
		}
		return actualNode;
	}

	public bool IsValidConversation(string name)
	{
		return conversations.ContainsKey(name);
	}

	/// <summary>
	/// Indexes conversations directly, so the name must be registered; JumpToConversation checks
	/// with IsValidConversation first. The steps reset the per-conversation state, disable party
	/// controls when locksControls is set, then advance at once from the empty root to its first
	/// real node.
	/// </summary>
	public void StartConversation(string name, GameEntity owner, TalkingObject ownerObj, OnConversationEndCB endHandler, RandomEvent randomEvent, bool requiresConfirmation = false, bool locksControls = true)
	{
		currentConversation = conversations[name];
		currentNode = currentConversation.root;
		ownerEntity = owner;
		ownerObject = ownerObj;
		parentEvent = randomEvent;
		continueConversation = false;
		this.requiresConfirmation = requiresConfirmation;
		conversationLocksControls = locksControls;
		LandingPartyControlUI.instance.ToggleActive(!locksControls);
		MonoSingleton<CombatUI>.instance.SetScreenshotMode(MonoSingleton<CombatUI>.instance.actualScreenshotMode);
		EndHandler = endHandler;
		ProceedToNextNode();
	}

	private void ProceedToNextNode()
	{
		// Takes up any mode change requested during the previous node.
		currentDialogueMode = dialogueModeForNextNode;
		HideAllLabels();
		if (currentNode.hasOptions)
		{
			// Labels are placed from y = 100, and each one moves the next by its height plus 25.
			// Labels 30 high land at 100, 155 and 210 before the grid repositions them.
			Vector2 position = new Vector2(0f, 100f);
			for (int i = 0; i < currentNode.children.Count; i++)
			{
				ConversationNode conversationNode = currentNode.children[i];
				// Non-option children are skipped but still counted, so SetID(i) stores the child
				// index that votes and SelectDialogueOptionByVote use.
				if (conversationNode.type != ConversationNode.Type.option && conversationNode.type != ConversationNode.Type.sell)
				{
					continue;
				}
				if (conversationNode.Disabled)
				{
					continue;
				}
				string label;
				if (conversationNode.type == ConversationNode.Type.sell)
				{
					// A fresh item is rolled at the event's level every time the options are
					// shown. The label reads like "Name ($1,250)" because N0 rounds the price and
					// adds group separators.
					InventoryItem inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(conversationNode.value, parentEvent.eventLevel, null, true, true, true, true);
					conversationNode.AddItem(inventoryItem);
					string itemName = inventoryItem.name;
					float price = inventoryItem.ActualPrice();
					label = itemName + " ($" + price.ToString("N0") + ")";
				}
				else
				{
					label = conversationNode.value;
				}
				UIConversationLabel optionLabel = conversationLabels[activeLabels++];
				optionLabel.Add(label, position, isAllowedToVote);
				conversationNode.SetID(i);
				conversationNode.SetLabel(optionLabel);
				// In multiplayer a click casts a vote; in single player it selects the option
				// directly.
				if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
				{
					optionLabel.SetSelectHandler(OnVoteDialogueOption, conversationNode);
				}
				else
				{
					optionLabel.SetSelectHandler(OnSelectDialogueOption, conversationNode);
				}
				position.y += optionLabel.label.height + labelMargin;
			}
			conversationLabelParent.GetComponent<UIGrid>().Reposition();
			DialogBox.instance.Show();
			return;
		}
		// Finishing: both handlers get the node's value as the outcome, the outcome is recorded
		// against the event, controls come back unless a locking conversation ends during a
		// cutscene, and HasConversation turns false.
		if (currentNode.children.Count == 0 || currentNode.endNode)
		{
			EndHandler?.Invoke(currentNode.value);
			OnConversationEnd?.Invoke(currentNode.value);
			AddFinishedConversation(parentEvent, currentNode.value);
			LandingPartyControlUI.instance.ToggleActive(!LandingPartyControlUI.instance.cutscenePlaying || !conversationLocksControls);
			currentConversation = null;
			MonoSingleton<CombatUI>.instance.SetScreenshotMode(MonoSingleton<CombatUI>.instance.actualScreenshotMode);
			return;
		}
		// Non-option nodes carry a single child from parsing, so the first child is the next step.
		// Its global triggers fire on entry, before the line is spoken.
		currentNode = currentNode.children[0];
		currentNode.globaTriggers.ForEach(delegate(string s)
		{
			parentEvent.TriggerGlobalTrigger(s);
		});
		switch (currentNode.type)
		{
			case ConversationNode.Type.line:
				{
					// A passage with no text is passed through: Proceed flags the next node for
					// the following frame.
					if (currentNode.value == null)
					{
						Proceed();
						break;
					}
					GameEntity gameEntity = ownerEntity;
					TalkingObject talkingObject = ownerObject;
					if (currentNode.target == ConversationNode.Target.player)
					{
						gameEntity = MonoSingleton<LandingPartyHandler>.instance.leader;
						if (gameEntity.dead)
						{
							gameEntity = MonoSingleton<LandingPartyHandler>.instance.GetFirstCharacterAlive();
						}
					}
					else if (currentNode.target == ConversationNode.Target.playerRandom)
					{
						// Picks a random member other than the leader, unless only one member is
						// alive, in which case the leader speaks.
						gameEntity = ((MonoSingleton<LandingPartyHandler>.instance.aliveMembersCount != 1) ? MonoSingleton<LandingPartyHandler>.instance.GetRandomMember((Character c) => c != MonoSingleton<LandingPartyHandler>.instance.leader) : MonoSingleton<LandingPartyHandler>.instance.leader);
						if (gameEntity.dead)
						{
							gameEntity = MonoSingleton<LandingPartyHandler>.instance.GetFirstCharacterAlive();
						}
					}
					else if (currentNode.target == ConversationNode.Target.eventEntity)
					{
						// Falls back to the owner when the event entity is missing or dead.
						gameEntity = parentEvent.GetEntityByEventID(currentNode.targetEventID) as GameEntity;
						if (gameEntity == null || gameEntity.dead)
						{
							gameEntity = ownerEntity;
						}
					}
					else if (currentNode.target == ConversationNode.Target.eventObject)
					{
						// If the object isn't found or has no TalkingObject, the owner speaks
						// instead.
						GameObject eventObject = parentEvent.eventRoom.FindEventObjectByID(currentNode.targetEventID);
						if (eventObject != null)
						{
							TalkingObject eventTalkingObject = eventObject.GetComponent<TalkingObject>();
							if (eventTalkingObject != null)
							{
								talkingObject = eventTalkingObject;
								gameEntity = null;
							}
						}
					}
					if (gameEntity != null)
					{
						// Single player, or a host without confirmation, advances as soon as the
						// line is done. A host with confirmation first gathers ready votes through
						// OnReadyToProceed. A client starts no speech here but still takes the
						// speaker's most recent bubble as the confirmable one.
						if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !requiresConfirmation))
						{
							gameEntity.Say(currentNode, OnLineReadyToProceed, requiresConfirmation);
						}
						else if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
						{
							gameEntity.Say(currentNode, OnReadyToProceed, requiresConfirmation);
						}
						confirmableBubble = gameEntity.mostRecentBubble;
						confirmableButtonWasNotPressed = false;
					}
					else if (talkingObject != null)
					{
						if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || (!MonoSingletonMultiScene<NetworkManager>.instance.isClient && !requiresConfirmation))
						{
							talkingObject.Say(currentNode, OnLineReadyToProceed, requiresConfirmation);
						}
						else if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
						{
							talkingObject.Say(currentNode, OnReadyToProceed, requiresConfirmation);
						}
						confirmableBubble = talkingObject.mostRecentBubble;
						confirmableButtonWasNotPressed = false;
					}
					break;
				}
			case ConversationNode.Type.jump:
				// A jump node's value is the name of the conversation to start.
				JumpToConversation(currentNode.value);
				break;
			case ConversationNode.Type.end:
				EndHandler?.Invoke(currentNode.value);
				OnConversationEnd?.Invoke(currentNode.value);
				AddFinishedConversation(parentEvent, currentNode.value);
				LandingPartyControlUI.instance.ToggleActive(!LandingPartyControlUI.instance.cutscenePlaying || !conversationLocksControls);
				currentConversation = null;
				MonoSingleton<CombatUI>.instance.SetScreenshotMode(MonoSingleton<CombatUI>.instance.actualScreenshotMode);
				break;
		}
	}

	/// <summary>
	/// Restarts with the same owner, handler and event, but requiresConfirmation and locksControls
	/// go back to their defaults. An unknown name ends with a null outcome, and nothing is recorded
	/// for the event.
	/// </summary>
	public void JumpToConversation(string conversationName)
	{
		if (IsValidConversation(conversationName))
		{
			StartConversation(conversationName, ownerEntity, ownerObject, EndHandler, parentEvent);
			return;
		}
		EndHandler?.Invoke(null);
		OnConversationEnd?.Invoke(null);
		LandingPartyControlUI.instance.ToggleActive(!LandingPartyControlUI.instance.cutscenePlaying || !conversationLocksControls);
		currentConversation = null;
		MonoSingleton<CombatUI>.instance.SetScreenshotMode(MonoSingleton<CombatUI>.instance.actualScreenshotMode);
	}

	/// <summary>
	/// The first vote starts the 10-second timer. The host's own vote marks its option votedByHost,
	/// which breaks ties in CountVotes. An out-of-range index is stored but adds to no tally. The
	/// host counts early once everyone has voted.
	/// </summary>
	public void VoteDialogueOption(NetPlayer player, int option)
	{
		if (!currentNode.hasOptions)
		{
			return;
		}
		bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost;
		// In voteIgnoreSlow mode the host drops votes from clients whose rights were revoked.
		if (currentDialogueMode == MultiplayerDialogueMode.voteIgnoreSlow && isHost && player.client && playersWithoutVotingRights.Contains(player))
		{
			return;
		}
		if (!voteInProgress)
		{
			voteInProgress = true;
			votingEnds = Time.time + 10f;
			VoteTimerObject.SetActive(value: true);
		}
		voteOptions.Add(player, option);
		if (option < currentNode.children.Count)
		{
			currentNode.children[option].votes++;
			if (isHost)
			{
				currentNode.children[option].votedByHost = true;
			}
		}
		if (isHost && HasEveryoneVoted())
		{
			CountVotes();
		}
	}

	/// <summary>
	/// Example: in voteIgnoreSlow with three players, one revoked and two voted, this returns true.
	/// Other modes just compare the number of votes with the player count.
	/// </summary>
	private bool HasEveryoneVoted()
	{
		if (currentDialogueMode == MultiplayerDialogueMode.voteIgnoreSlow)
		{
			foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				if (!voteOptions.ContainsKey(player) && !playersWithoutVotingRights.Contains(player))
				{
					return false;
				}
			}
			return true;
		}
		return voteOptions.Count >= MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount;
	}

	/// <summary>
	/// Applies the result that came from the host. The vote state and tallies are cleared only if a
	/// vote was running; hostDecides picks arrive with no vote under way.
	/// </summary>
	public void SelectDialogueOptionByVote(int option)
	{
		if (!currentNode.hasOptions)
		{
			return;
		}
		if (voteInProgress)
		{
			voteInProgress = false;
			VoteTimerObject.SetActive(value: false);
			voteOptions.Clear();
			currentNode.children.ForEach(delegate(ConversationNode x)
			{
				x.votes = 0;
			});
		}
		if (option < currentNode.children.Count)
		{
			OnSelectDialogueOption(currentNode.children[option]);
		}
	}

	/// <summary>
	/// Runs on the host when a timer expires. In voteIgnoreSlow, each client player who hasn't
	/// voted, or hasn't confirmed while the proceed timer runs, loses voting rights and is told so.
	/// The host's own player is never a client, so it is never revoked.
	/// </summary>
	private void RevokeVotingRightsFromSlowPlayersIfNecessary()
	{
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isHost || currentDialogueMode != MultiplayerDialogueMode.voteIgnoreSlow)
		{
			return;
		}
		foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
		{
			if (player.client && !playersWithoutVotingRights.Contains(player) && ((voteInProgress && !voteOptions.ContainsKey(player)) || (confirmableBubbleVisible && !playersReadyToProceed.Contains(player))))
			{
				playersWithoutVotingRights.Add(player);
				HostSend.GameState.DialogueVotingRightsRevoked(player);
			}
		}
	}

	/// <summary>
	/// Sorts the children using ConversationNode's own ordering, then keeps every child whose vote
	/// count equals the first one's. Among these the host's pick wins, otherwise one is chosen at
	/// random. Tallies are reset before the chosen index is broadcast.
	/// </summary>
	private void CountVotes()
	{
		List<ConversationNode> sortedOptions = new List<ConversationNode>();
		currentNode.children.ForEach(delegate(ConversationNode x)
		{
			sortedOptions.Add(x);
		});
		sortedOptions.Sort();
		sortedOptions.RemoveAll((ConversationNode x) => x.votes != sortedOptions[0].votes);
		int option = (sortedOptions.Find((ConversationNode o) => o.votedByHost) ?? sortedOptions.GetRandom(false)).id;
		currentNode.children.ForEach(delegate(ConversationNode x)
		{
			x.votes = 0;
			x.votedByHost = false;
		});
		HostSend.GameState.SelectDialogueOptionByVote(option);
	}

	/// <summary>
	/// Disables every label after one click, so each display takes one vote per player. In
	/// hostDecides only the host's click counts, and it is sent as the final choice.
	/// </summary>
	private void OnVoteDialogueOption(ConversationNode option)
	{
		foreach (UIConversationLabel conversationLabel in conversationLabels)
		{
			conversationLabel.SetEnabled(isEnabled: false);
		}
		if (currentDialogueMode == MultiplayerDialogueMode.hostDecides)
		{
			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
			{
				HostSend.GameState.SelectDialogueOptionByVote(option.id);
			}
			return;
		}
		if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.GameState.VoteDialogueOption(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer, option.id);
		}
		else if (isAllowedToVote)
		{
			ClientSend.GameState.VoteDialogueOption(option.id);
		}
	}

	/// <summary>
	/// The leader speaks the option, or the first living member if the leader is dead. currentNode
	/// becomes the option, so the next advance enters its answer.
	/// </summary>
	private void OnSelectDialogueOption(ConversationNode option)
	{
		GameEntity gameEntity = MonoSingleton<LandingPartyHandler>.instance.leader;
		bool isClient = MonoSingletonMultiScene<NetworkManager>.instance.isClient;
		if (gameEntity.dead)
		{
			gameEntity = MonoSingleton<LandingPartyHandler>.instance.GetFirstCharacterAlive();
		}
		switch (option.type)
		{
			case ConversationNode.Type.option:
				// An %action% option isn't spoken. If its answer ends the conversation, the answer
				// becomes current and the dialog box closes immediately, so the next advance
				// finishes with the answer's value as the outcome.
				if (option.DontShowAsSpeech)
				{
					if (option.children[0].endNode)
					{
						currentNode = option.children[0];
						DialogBox.instance.Hide(immediate: true);
					}
					else
					{
						currentNode = option;
					}
					if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
					{
						Proceed();
					}
					else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
					{
						HostSend.GameState.ContinueConversation();
					}
				}
				else
				{
					if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer || (!isClient && !requiresConfirmation))
					{
						gameEntity.Say(option, OnLineReadyToProceed, requiresConfirmation);
					}
					else if (!isClient)
					{
						gameEntity.Say(option, OnReadyToProceed, requiresConfirmation);
					}
					if (!isClient)
					{
						confirmableBubble = gameEntity.mostRecentBubble;
						confirmableButtonWasNotPressed = false;
					}
					currentNode = option;
				}
				// A %once% option is disabled, so later displays of this node skip it.
				if (option.DisableAfterChoosing)
				{
					option.Disabled = true;
				}
				break;
			case ConversationNode.Type.sell:
				// Without enough credits the conversation fires its no_money trigger and stays on
				// this node. Otherwise the item becomes the event reward and the conversation
				// moves on next frame without speech.
				if (option.item.ActualPrice() > MonoSingletonMultiScene<GameManager>.instance.ship.credits)
				{
					currentConversation.Trigger("no_money");
					break;
				}
				parentEvent.SetRewardItem(option.item);
				currentNode = option;
				continueConversation = true;
				break;
		}
		// Labels are hidden after every choice, including the no_money case.
		HideAllLabels();
	}

	/// <summary>
	/// Bubble callback for a multiplayer line that needs confirmation. After a button press it
	/// detaches the bubble and the dialog close callback. It then continues at once in hostDecides,
	/// or casts the local player's ready vote in the other modes.
	/// </summary>
	public void OnReadyToProceed()
	{
		if (!confirmableButtonWasNotPressed && confirmableBubble != null)
		{
			confirmableBubble.RemoveAllSubscribers();
			confirmableBubble = null;
		}
		if (!confirmableButtonWasNotPressed)
		{
			DialogBox.instance.closeWindowCallback = null;
		}
		if (currentDialogueMode == MultiplayerDialogueMode.hostDecides)
		{
			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
			{
				HostSend.GameState.ContinueConversation();
			}
		}
		else if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
		{
			HostSend.GameState.VoteToProceed(MonoSingletonMultiScene<NetworkManager>.instance.host.localPlayer);
		}
		else if (isAllowedToVote)
		{
			ClientSend.GameState.VoteToProceed();
		}
	}

	/// <summary>
	/// Lets another caller supply the bubble that Proceed will force-confirm, and treats it as not
	/// timed out.
	/// </summary>
	public void RegisterConfirmableBubble(MessageDisplay.MessageBubble bubble)
	{
		confirmableBubble = bubble;
		confirmableButtonWasNotPressed = false;
	}

	/// <summary>
	/// Records a player as ready, at most once. The first ready vote that doesn't already complete
	/// the set starts the 10-second auto-proceed timer; with two players, the second vote completes
	/// it and starts no timer. Once all are ready, the host calls OnLineReadyToProceed via
	/// Utils.ExecuteAfter with a delay of 1.
	/// </summary>
	public void VoteToProceed(NetPlayer player)
	{
		bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost;
		if (currentDialogueMode == MultiplayerDialogueMode.voteIgnoreSlow && isHost && player.client && playersWithoutVotingRights.Contains(player))
		{
			return;
		}
		if (!playersReadyToProceed.Contains(player))
		{
			playersReadyToProceed.Add(player);
		}
		if (!confirmableBubbleVisible && !continueConversation && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && playersReadyToProceed.Count != MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount)
		{
			confirmableBubbleVisible = true;
			autoProceedIn = Time.time + 10f;
			VoteTimerObject.SetActive(value: true);
		}
		if (isHost && IsEveryoneReadyToProceed())
		{
			Utils.ExecuteAfter(OnLineReadyToProceed, 1);
		}
	}

	/// <summary>
	/// Same rule as HasEveryoneVoted, applied to ready votes.
	/// </summary>
	private bool IsEveryoneReadyToProceed()
	{
		if (currentDialogueMode == MultiplayerDialogueMode.voteIgnoreSlow)
		{
			foreach (NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
			{
				if (!playersReadyToProceed.Contains(player) && !playersWithoutVotingRights.Contains(player))
				{
					return false;
				}
			}
			return true;
		}
		return playersReadyToProceed.Count >= MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount;
	}

	/// <summary>
	/// Called when a line finishes or the proceed timer expires. The host broadcasts
	/// ContinueConversation, single player proceeds directly, and a client does nothing here.
	/// </summary>
	public void OnLineReadyToProceed()
	{
		if (!confirmableButtonWasNotPressed && confirmableBubble != null)
		{
			confirmableBubble.RemoveAllSubscribers();
			confirmableBubble = null;
		}
		if (!confirmableButtonWasNotPressed)
		{
			DialogBox.instance.closeWindowCallback = null;
		}
		if (!MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			if (MonoSingletonMultiScene<NetworkManager>.instance.isHost)
			{
				HostSend.GameState.ContinueConversation();
			}
			else
			{
				Proceed();
			}
		}
	}

	/// <summary>
	/// On a client, or while the proceed timer shows, this hides the timer. It then force-confirms
	/// the pending bubble after removing its subscribers, so confirming doesn't call back into the
	/// ready handlers; with no bubble, it closes a visible dialog box. The advance itself runs in
	/// the next Update.
	/// </summary>
	public void Proceed()
	{
		playersReadyToProceed.Clear();
		if (confirmableBubbleVisible || MonoSingletonMultiScene<NetworkManager>.instance.isClient)
		{
			confirmableBubbleVisible = false;
			VoteTimerObject.SetActive(value: false);
			if (confirmableBubble != null)
			{
				confirmableBubble.RemoveAllSubscribers();
				confirmableBubble.Confirm(ignoreVotingRights: true, forceConfirm: true);
				confirmableBubble = null;
			}
			else if (DialogBox.instance.visible)
			{
				DialogBox.instance.closeWindowCallback = null;
				DialogBox.instance.Hide(immediate: true);
			}
		}
		continueConversation = true;
	}

	/// <summary>
	/// Resets activeLabels so the next display fills the pool from index 0.
	/// </summary>
	private void HideAllLabels()
	{
		foreach (UIConversationLabel conversationLabel in conversationLabels)
		{
			if (conversationLabel.gameObject.activeSelf)
			{
				conversationLabel.gameObject.SetActive(value: false);
			}
		}
		activeLabels = 0;
	}

	/// <summary>
	/// Callers pass parentEvent as e, so the check on the field also covers e. The same outcome can
	/// be recorded more than once.
	/// </summary>
	private void AddFinishedConversation(RandomEvent e, string outcome)
	{
		if (!(parentEvent == null))
		{
			if (!endedConversations.ContainsKey(e))
			{
				endedConversations.Add(e, new List<string>());
			}
			endedConversations[e].Add(outcome);
		}
	}

	/// <summary>
	/// An empty outcome matches any recorded outcome, and consuming it clears the whole list. A
	/// named outcome removes one occurrence: ["win", "win"] queried for "win" leaves ["win"] and
	/// returns true.
	/// </summary>
	public bool HasConversationEndedWithOutcome(RandomEvent e, string outcome, bool consume = true)
	{
		if (!endedConversations.ContainsKey(e))
		{
			return false;
		}
		if (string.IsNullOrEmpty(outcome))
		{
			if (endedConversations[e].Count > 0)
			{
				if (consume)
				{
					endedConversations[e].Clear();
				}
				return true;
			}
		}
		else if (endedConversations[e].Contains(outcome))
		{
			if (consume)
			{
				endedConversations[e].Remove(outcome);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes effect at the next ProceedToNextNode, not immediately.
	/// </summary>
	public void SetMultiplayerDialogueMode(MultiplayerDialogueMode mode)
	{
		dialogueModeForNextNode = mode;
	}

	/// <summary>
	/// Client-side flag read by isAllowedToVote; nothing in this class resets it.
	/// </summary>
	public void SetLostVotingRights()
	{
		hasLostVotingRights = true;
	}

	/// <summary>
	/// Sets canbeAttacked on every crew member and on each of their child entities.
	/// </summary>
	private void SetPlayerTeamAttackable(bool attackable)
	{
		foreach (Character item in MonoSingleton<LandingPartyHandler>.instance.crew)
		{
			item.canbeAttacked = attackable;
			foreach (GameEntity childEntity in item.childEntities)
			{
				childEntity.canbeAttacked = attackable;
			}
		}
	}
}
