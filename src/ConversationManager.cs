using System.Collections.Generic;
using System.IO;
using System.Linq;
using Extensions;
using UnityEngine;

public class ConversationManager : MonoSingleton<ConversationManager>
{
	private const int labelMargin = 25;

	public const int ConfirmableBubbleTimeout = 10;

	public const int DialogueOptionTimeout = 10;

	private class RawNode
	{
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

	public delegate void OnConversationEndCB(string trigger);

	public GameObject VoteTimerObject;

	public GameObject conversationLabelPrefab;

	public UIRoot uiRoot;

	public UILabel voteLabel;

	public GameObject conversationLabelParent;

	private List<UIConversationLabel> conversationLabels;

	private int activeLabels;

	private Dictionary<string, Conversation> conversations;

	private Conversation currentConversation;

	private ConversationNode currentConvNode;

	private GameEntity ownerEntity;

	private TalkingObject ownerObject;

	private bool continueConversation;

	private OnConversationEndCB EndHandler;

	private RandomEvent parentEvent;

	private bool requiresConfirmation;

	private bool voteInProgress;

	private float votingEnds;

	private Dictionary<NetPlayer, int> voteOptions;

	private bool confirmableBubbleVisible;

	private bool confirmableButtonWasNotPressed;

	private MessageDisplay.MessageBubble confirmableBubble;

	private float autoProceedIn;

	private List<NetPlayer> playersReadyToProceed;

	private List<NetPlayer> playersWithoutVotingRights;

	private bool conversationLocksControls;

	private Dictionary<RandomEvent, List<string>> endedConversations;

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
		string[] filesInFolder = GameDataManager.instance.GetFilesInFolder("Data/Dialogue/", ".txt");
		string[] array = filesInFolder;
		for (int i = 0; i < array.Length; i++)
		{
			Dictionary<string, RawNode> nodes = new Dictionary<string, RawNode>();
			List<RawNode> conversations = new List<RawNode>();
			ParseConversationFile(array[i], nodes);
			FindConversations(nodes, conversations);
			ParseConversations(conversations, nodes);
		}
		for (int j = 0; j < 10; j++)
		{
			GameObject gameObject = NGUITools.AddChild(conversationLabelParent, conversationLabelPrefab);
			UIConversationLabel component = gameObject.GetComponent<UIConversationLabel>();
			if (component != null)
			{
				conversationLabels.Add(component);
				gameObject.SetActive(value: false);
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
			float num = votingEnds - Time.time;
			float num2 = num / 10f;
			voteLabel.text = "0:" + ((int)Mathf.Max(0f, num)).ToString("D2");
			VoteTimerObject.GetComponent<UISprite>().fillAmount = Mathf.Clamp01(num2);
			if (NetworkManager.instance.isHost && num <= 0f)
			{
				RevokeVotingRightsFromSlowPlayersIfNecessary();
				CountVotes();
			}
		}
		else if (confirmableBubbleVisible)
		{
			float num3 = autoProceedIn - Time.time;
			float num4 = num3 / 10f;
			voteLabel.text = "0:" + ((int)Mathf.Max(0f, num3)).ToString("D2");
			VoteTimerObject.GetComponent<UISprite>().fillAmount = Mathf.Clamp01(num4);
			if (NetworkManager.instance.isHost && num3 <= 0f)
			{
				RevokeVotingRightsFromSlowPlayersIfNecessary();
				confirmableButtonWasNotPressed = true;
				OnLineReadyToProceed();
			}
		}
	}

	private void ParseConversationFile(string fileName, Dictionary<string, RawNode> nodes)
	{
		// Dialogue files are line based. ":: name [tags]" opens a node, "[[...]]" lines add a jump
		// or an option, and any other non-empty line replaces the current node's text, so only the
		// last text line of a node is kept. A text or link line before the first header has no
		// node to attach to and throws.
		TextAsset textAsset = Resources.Load<TextAsset>(fileName.Split('.')[0]);
		StreamReader streamReader = new StreamReader(new MemoryStream(textAsset.bytes));
		RawNode rawNode = null;
		string text;
		while ((text = streamReader.ReadLine()) != null)
		{
			if (text.Length == 0)
			{
				continue;
			}
			if (text.StartsWith(":: "))
			{
				string[] array = text.Split(new char[1] { ' ' }, 3);
				if (array.Length <= 1)
				{
					continue;
				}
				string text2 = array[1];
				rawNode = new RawNode(text2);
				if (nodes.ContainsKey(text2))
				{
					UnityEngine.Debug.Log("OMG!");
				}
				// Dictionary.Add throws on a duplicate node name, so the log above is followed by
				// an exception and the rest of the file is not read.
				nodes.Add(text2, rawNode);
				if (array.Length <= 2)
				{
					continue;
				}
				// The tag part is split on brackets and spaces, so "[market entity:guard]" gives
				// the two tags "market" and "entity:guard".
				string[] array2 = array[2].Split(new char[3] { '[', ']', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				foreach (string item in array2)
				{
					rawNode.tags.Add(item);
				}
			}
			else if (!text.StartsWith("[["))
			{
				rawNode.value = text;
			}
			else
			{
				// "[[target]]" splits into one part and becomes the node's jump target.
				// "[[text|target]]" becomes an option whose shown text is the first part and whose
				// link is the second part. Any third part is ignored.
				string[] array3 = text.Split(new string[3] { "[[", "]]", "|" }, System.StringSplitOptions.RemoveEmptyEntries);
				if (array3.Length == 1)
				{
					rawNode.jumpTarget = array3[0];
					continue;
				}
				bool flag = array3[0].Contains("%once%");
				bool flag2 = array3[0].Contains("%action%");
				string text3 = array3[0];
				string text4 = null;
				string value = array3[1];
				// "text#actual" separates the text shown on the label from a second value stored
				// on the option node. Only the first two '#' parts are used.
				if (text3.Contains("#"))
				{
					string[] array4 = text3.Split('#');
					text3 = array4[0];
					if (array4.Length > 1)
					{
						text4 = array4[1];
					}
				}
				// The markers are only stripped from the text. The flags keep them, so "%once%"
				// makes the option single-use and "%action%" marks it as an action that is not
				// spoken.
				if (flag)
				{
					if (!string.IsNullOrEmpty(text3))
					{
						text3 = text3.Replace("%once%", string.Empty);
					}
					if (!string.IsNullOrEmpty(text4))
					{
						text4 = text4.Replace("%once%", string.Empty);
					}
				}
				if (flag2)
				{
					if (!string.IsNullOrEmpty(text3))
					{
						text3 = text3.Replace("%action%", string.Empty);
					}
					if (!string.IsNullOrEmpty(text4))
					{
						text4 = text4.Replace("%action%", string.Empty);
					}
				}
				rawNode.options.Add(new RawNode.Option(text3, text4, value, flag, flag2));
			}
		}
	}

	/// <summary>
	/// A node starts a conversation only if no jump or option in the same file links to it. Links
	/// to missing names are skipped here, but the later parse still looks them up with nodes[...]
	/// and throws.
	/// </summary>
	private void FindConversations(Dictionary<string, RawNode> nodes, List<RawNode> conversations)
	{
		foreach (KeyValuePair<string, RawNode> node in nodes)
		{
			RawNode value = node.Value;
			if (!string.IsNullOrEmpty(value.jumpTarget))
			{
				RawNode rawNode = (nodes.ContainsKey(value.jumpTarget) ? nodes[value.jumpTarget] : null);
				if (rawNode != null)
				{
					rawNode.SetLinked();
				}
			}
			if (value.options.Count == 0)
			{
				continue;
			}
			foreach (RawNode.Option option in value.options)
			{
				if (!string.IsNullOrEmpty(option.link))
				{
					RawNode rawNode2 = (nodes.ContainsKey(option.link) ? nodes[option.link] : null);
					if (rawNode2 != null)
					{
						rawNode2.SetLinked();
					}
				}
			}
		}
		foreach (KeyValuePair<string, RawNode> node2 in nodes)
		{
			RawNode value2 = node2.Value;
			if (value2.startsConversation)
			{
				conversations.Add(value2);
			}
		}
	}

	private void ParseConversations(List<RawNode> conversationList, Dictionary<string, RawNode> nodes)
	{
		foreach (RawNode conversation in conversationList)
		{
			// Conversation names are global across all files. A later start node with a name that
			// is already registered is skipped without any message.
			if (conversation.name == null || conversation.name.Length == 0 || conversations.ContainsKey(conversation.name))
			{
				continue;
			}
			// Every conversation gets an empty root node. ProceedToNextNode always moves to
			// children[0] before it acts, so the root is never displayed itself.
			ConversationNode conversationNode = new ConversationNode(conversation.name, null, null, null, ConversationNode.Type.empty, ConversationNode.Target.owner);
			Conversation conversation2 = new Conversation(conversation.name, conversationNode);
			conversations.Add(conversation.name, conversation2);
			foreach (string tag in conversation.tags)
			{
				if (tag.Contains(":"))
				{
					string[] array = tag.Split(':');
					// Only tags of the form "key:value" become conversation triggers. A tag with
					// more than one ':' keeps just its first two parts.
					conversation2.AddTrigger(array[0], array[1]);
				}
			}
			ConversationNode child = ParseConversationNode(conversation2, conversation, nodes);
			conversationNode.AddChild(child);
		}
	}

	/// <summary>
	/// Builds the graph depth first. FindNode is checked before recursing, so a node that is
	/// reached twice, or that loops back, is created only once and the recursion stops there.
	/// </summary>
	private ConversationNode ParseConversationNode(Conversation conversation, RawNode root, Dictionary<string, RawNode> nodes, ConversationNode.Type nodeType = ConversationNode.Type.line)
	{
		ConversationNode.Type type = nodeType;
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		bool flag4 = false;
		bool flag5 = false;
		bool flag6 = false;
		string talkingEntityID = null;
		List<string> list = new List<string>();
		foreach (string tag in root.tags)
		{
			if (tag == "market")
			{
				flag = true;
				continue;
			}
			if (tag == "player")
			{
				flag3 = true;
				continue;
			}
			if (tag == "player_random")
			{
				flag4 = true;
				continue;
			}
			if (tag.StartsWith("entity:"))
			{
				flag5 = true;
				talkingEntityID = tag.Remove(0, 7);
				continue;
			}
			if (tag.StartsWith("object:"))
			{
				flag6 = true;
				talkingEntityID = tag.Remove(0, 7);
				continue;
			}
			if (tag.StartsWith("globaltrigger:"))
			{
				string item = tag.Remove(0, 14);
				if (!string.IsNullOrEmpty(item))
				{
					list.Add(item);
				}
				continue;
			}
		}
		// A node with no options and no jump becomes an end node, whatever type was passed in.
		if (root.options.Count == 0 && root.jumpTarget == null)
		{
			type = ConversationNode.Type.end;
		}
		ConversationNode.Target target = ConversationNode.Target.owner;
		// Option and sell nodes are always spoken by the player. Among the tags, "player" takes
		// priority over "player_random", then "entity:", then "object:".
		if (type == ConversationNode.Type.option || type == ConversationNode.Type.sell || flag3)
		{
			target = ConversationNode.Target.player;
		}
		else if (flag4)
		{
			target = ConversationNode.Target.playerRandom;
		}
		else if (flag5)
		{
			target = ConversationNode.Target.eventEntity;
		}
		else if (flag6)
		{
			target = ConversationNode.Target.eventObject;
		}
		ConversationNode actualNode = new ConversationNode(root.name, root.value, null, talkingEntityID, type, target);
		list.ForEach(delegate(string s)
		{
			actualNode.AddGlobalTrigger(s);
		});
		conversation.AddNode(actualNode);
		if (root.options.Count != 0)
		{
			foreach (RawNode.Option option in root.options)
			{
				ConversationNode.Type type2 = ConversationNode.Type.option;
				// An option in a "market" node becomes a sell entry only if its text is a valid
				// loot item name. Otherwise it stays an ordinary answer.
				if (flag && MonoSingletonMultiScene<LootHandler>.instance.IsValidItemName(option.value))
				{
					type2 = ConversationNode.Type.sell;
				}
				ConversationNode conversationNode = new ConversationNode(option.value, option.value, option.actualValue, null, type2, ConversationNode.Target.player);
				// The option node sits between the question and its answer node, so choosing it
				// can show the player's line before the conversation goes on.
				ConversationNode conversationNode2 = conversation.FindNode(option.link) ?? ParseConversationNode(conversation, nodes[option.link], nodes);
				if (option.RemoveAfterUsed)
				{
					conversationNode.DisableAfterChoosing = true;
				}
				if (option.dontShowAsLine)
				{
					conversationNode.DontShowAsSpeech = true;
				}
				conversationNode.AddChild(conversationNode2);
				actualNode.AddChild(conversationNode);
			}
		}
		else if (type != ConversationNode.Type.jump && type != ConversationNode.Type.end && !flag2)
		{
			ConversationNode conversationNode3 = conversation.FindNode(root.jumpTarget) ?? ParseConversationNode(conversation, nodes[root.jumpTarget], nodes);
			actualNode.AddChild(conversationNode3);
		}
		else if (flag2)
		{
			// An "%action%" node with no options hands its jump target to a jump node, which
			// switches to another conversation by name. It is not followed as a node inside this
			// file.
			ConversationNode child = new ConversationNode(root.jumpTarget, null, root.jumpTarget, null, ConversationNode.Type.jump, ConversationNode.Target.owner);
			actualNode.AddChild(child);
		}
		return actualNode;
	}

	public bool IsValidConversation(string name)
	{
		return conversations.ContainsKey(name);
	}

	public void StartConversation(string name, GameEntity owner, TalkingObject ownerObj, OnConversationEndCB endHandler, RandomEvent randomEvent, bool requiresConfirmation = false, bool locksControls = true)
	{
		// Throws if the name is not loaded. Callers should check IsValidConversation first.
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
		// A mode change received during a node only takes effect here, so a vote already in
		// progress is never counted under a different mode.
		currentDialogueMode = dialogueModeForNextNode;
		HideAllLabels();
		if (currentNode.hasOptions)
		{
			Vector2 position = new Vector2(0f, 100f);
			for (int i = 0; i < currentNode.children.Count; i++)
			{
				ConversationNode conversationNode = currentNode.children[i];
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
					// A fresh random item is rolled every time the options are shown, so returning
					// to a market node prices new stock. This needs parentEvent to be set.
					InventoryItem inventoryItem = Singleton<InventoryManager>.instance.CreateRandomFromModel(conversationNode.value, parentEvent.eventLevel, null, true, true, true, true);
					conversationNode.AddItem(inventoryItem);
					string item = inventoryItem.name;
					float num = inventoryItem.ActualPrice();
					label = item + " ($" + num.ToString("N0") + ")";
				}
				else
				{
					label = conversationNode.value;
				}
				// Only ten labels are created in Start, so a node with more than ten options that
				// are enabled at once throws here.
				UIConversationLabel uIConversationLabel = conversationLabels[activeLabels++];
				uIConversationLabel.Add(label, position, isAllowedToVote);
				// The id is the index in children. Votes and SelectDialogueOptionByVote send this
				// index over the network, so every peer must build the same child order.
				conversationNode.SetID(i);
				conversationNode.SetLabel(uIConversationLabel);
				if (MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
				{
					uIConversationLabel.SetSelectHandler(OnVoteDialogueOption, conversationNode);
				}
				else
				{
					uIConversationLabel.SetSelectHandler(OnSelectDialogueOption, conversationNode);
				}
				position.y += uIConversationLabel.label.height + labelMargin;
			}
			conversationLabelParent.GetComponent<UIGrid>().Reposition();
			DialogBox.instance.Show();
			return;
		}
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
		// Nodes without options always follow their first child. Global triggers fire on entering
		// a node, before its line is spoken.
		currentNode = currentNode.children[0];
		currentNode.globaTriggers.ForEach(delegate(string s)
		{
			parentEvent.TriggerGlobalTrigger(s);
		});
		switch (currentNode.type)
		{
			case ConversationNode.Type.line:
				{
					// A line node with no text just moves on, so it can be used to run triggers
					// only.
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
						gameEntity = ((MonoSingleton<LandingPartyHandler>.instance.aliveMembersCount != 1) ? MonoSingleton<LandingPartyHandler>.instance.GetRandomMember((Character c) => c != MonoSingleton<LandingPartyHandler>.instance.leader) : MonoSingleton<LandingPartyHandler>.instance.leader);
						if (gameEntity.dead)
						{
							gameEntity = MonoSingleton<LandingPartyHandler>.instance.GetFirstCharacterAlive();
						}
					}
					else if (currentNode.target == ConversationNode.Target.eventEntity)
					{
						gameEntity = parentEvent.GetEntityByEventID(currentNode.targetEventID) as GameEntity;
						if (gameEntity == null || gameEntity.dead)
						{
							gameEntity = ownerEntity;
						}
					}
					else if (currentNode.target == ConversationNode.Target.eventObject)
					{
						GameObject gameObject = parentEvent.eventRoom.FindEventObjectByID(currentNode.targetEventID);
						if (gameObject != null)
						{
							TalkingObject talkingObject2 = gameObject.GetComponent<TalkingObject>();
							if (talkingObject2 != null)
							{
								talkingObject = talkingObject2;
								gameEntity = null;
							}
						}
					}
					if (gameEntity != null)
					{
						// Offline, or on a host without confirmation, the line moves on by itself.
						// A host that needs confirmation first collects votes to proceed. Clients
						// never make a line speak here and wait for the host to send
						// ContinueConversation.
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

	public void JumpToConversation(string conversationName)
	{
		// An unknown name ends the conversation with a null outcome and records no finished
		// conversation.
		if (IsValidConversation(conversationName))
		{
			// requiresConfirmation and locksControls fall back to their defaults on a jump, so the
			// settings of the calling conversation are not carried over.
			StartConversation(conversationName, ownerEntity, ownerObject, EndHandler, parentEvent);
			return;
		}
		EndHandler?.Invoke(null);
		OnConversationEnd?.Invoke(null);
		LandingPartyControlUI.instance.ToggleActive(!LandingPartyControlUI.instance.cutscenePlaying || !conversationLocksControls);
		currentConversation = null;
		MonoSingleton<CombatUI>.instance.SetScreenshotMode(MonoSingleton<CombatUI>.instance.actualScreenshotMode);
	}

	public void VoteDialogueOption(NetPlayer player, int option)
	{
		if (!currentNode.hasOptions)
		{
			return;
		}
		bool isHost = MonoSingletonMultiScene<NetworkManager>.instance.isHost;
		// In voteIgnoreSlow mode the host drops votes from clients that lost their voting rights.
		// Their own client also stops sending them through isAllowedToVote.
		if (currentDialogueMode == MultiplayerDialogueMode.voteIgnoreSlow && isHost && player.client && playersWithoutVotingRights.Contains(player))
		{
			return;
		}
		if (!voteInProgress)
		{
			voteInProgress = true;
			// The first vote starts a single ten-second window. Later votes do not extend it.
			votingEnds = Time.time + 10f;
			VoteTimerObject.SetActive(value: true);
		}
		// Dictionary.Add throws if the same player votes twice in one round. voteOptions is only
		// cleared in SelectDialogueOptionByVote.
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
		// In the other voting modes the round completes once the vote count reaches the player
		// count, so a player who has left still blocks the vote until the timer runs out.
		return voteOptions.Count >= MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount;
	}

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

	private void CountVotes()
	{
		List<ConversationNode> sortedOptions = new List<ConversationNode>();
		currentNode.children.ForEach(delegate(ConversationNode x)
		{
			sortedOptions.Add(x);
		});
		// Relies on ConversationNode's sort order. Keeping only the options that tie with the
		// first one assumes that order puts the most votes first.
		sortedOptions.Sort();
		sortedOptions.RemoveAll((ConversationNode x) => x.votes != sortedOptions[0].votes);
		// Ties go to the host's choice, and if the host did not pick among them, to a random one.
		// For votes 2, 2, 1 with the host on the second option, the second option wins.
		int option = (sortedOptions.Find((ConversationNode o) => o.votedByHost) ?? sortedOptions.GetRandom(false)).id;
		currentNode.children.ForEach(delegate(ConversationNode x)
		{
			x.votes = 0;
			x.votedByHost = false;
		});
		HostSend.GameState.SelectDialogueOptionByVote(option);
	}

	private void OnVoteDialogueOption(ConversationNode option)
	{
		foreach (UIConversationLabel conversationLabel in conversationLabels)
		{
			conversationLabel.SetEnabled(isEnabled: false);
		}
		// In host mode a client's click only disables its labels. Only the host's click selects an
		// option.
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
				if (option.DontShowAsSpeech)
				{
					// A silent option whose answer is an end node jumps straight to the end node,
					// so Proceed finishes the conversation without a speech bubble.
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
				if (option.DisableAfterChoosing)
				{
					option.Disabled = true;
				}
				break;
			case ConversationNode.Type.sell:
				// Not enough credits fires the "no_money" trigger and leaves the current node
				// unchanged.
				if (option.item.ActualPrice() > MonoSingletonMultiScene<GameManager>.instance.ship.credits)
				{
					currentConversation.Trigger("no_money");
					break;
				}
				parentEvent.SetRewardItem(option.item);
				currentNode = option;
				// The purchase goes on in the next Update, which enters the node after the sell
				// node.
				continueConversation = true;
				break;
		}
		HideAllLabels();
	}

	public void OnReadyToProceed()
	{
		if (!confirmableButtonWasNotPressed && confirmableBubble != null)
		{
			confirmableBubble.RemoveAllSubscribers();
			confirmableBubble = null;
		}
		// confirmableButtonWasNotPressed is true only after the timer ran out. In that case the
		// bubble and its subscribers are kept so that Proceed can force-confirm it.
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

	public void RegisterConfirmableBubble(MessageDisplay.MessageBubble bubble)
	{
		confirmableBubble = bubble;
		confirmableButtonWasNotPressed = false;
	}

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
		// The countdown starts only when a vote to proceed arrives and not everyone is ready yet.
		if (!confirmableBubbleVisible && !continueConversation && MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer && playersReadyToProceed.Count != MonoSingletonMultiScene<NetworkManager>.instance.peer.playerCount)
		{
			confirmableBubbleVisible = true;
			autoProceedIn = Time.time + 10f;
			VoteTimerObject.SetActive(value: true);
		}
		if (isHost && IsEveryoneReadyToProceed())
		{
			// Delayed by 1 before moving on.
			Utils.ExecuteAfter(OnLineReadyToProceed, 1);
		}
	}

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

	public void Proceed()
	{
		// Runs on every peer when the host continues. It resets readiness, closes the bubble or
		// dialog box, and lets the next Update move on, so nodes are never entered from inside a
		// callback.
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

	private void AddFinishedConversation(RandomEvent e, string outcome)
	{
		// This checks the field parentEvent, not the argument e. Conversations without an event
		// are not recorded.
		if (!(parentEvent == null))
		{
			if (!endedConversations.ContainsKey(e))
			{
				endedConversations.Add(e, new List<string>());
			}
			endedConversations[e].Add(outcome);
		}
	}

	public bool HasConversationEndedWithOutcome(RandomEvent e, string outcome, bool consume = true)
	{
		if (!endedConversations.ContainsKey(e))
		{
			return false;
		}
		// An empty outcome matches any recorded ending, and consuming it clears them all. A named
		// outcome removes only one copy of itself.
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

	public void SetMultiplayerDialogueMode(MultiplayerDialogueMode mode)
	{
		// Stored until the next node so that the node in progress keeps the mode it started with.
		dialogueModeForNextNode = mode;
	}

	public void SetLostVotingRights()
	{
		hasLostVotingRights = true;
	}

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
