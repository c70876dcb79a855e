/*
 * One node of a conversation tree, holding its shown and actual text, a node type, a target, child
 * nodes, an optional inventory item and global trigger names. Children are added through AddChild,
 * which marks the node as offering choices once an option or sell child arrives. During voting,
 * the vote count is pushed to the attached UIConversationLabel, and CompareTo orders nodes by
 * votes, highest first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConversationNode : System.IComparable<ConversationNode> 
{	
	private string nodeValue;
	private string nodeActualValue;
	private bool hasOptionChildren = false;
	private Type nodeType;
	private Target nodeTarget;
	private List<ConversationNode> childNodes;
	private bool hasFormatting = false;
    private InventoryItem nodeItem;
    private int myID;
    private int voteCount;
    private bool wasVotedByHost;
    private UIConversationLabel label;
    private string nodeName;
    private string nodeTargetEventID;
    private List<string> globalTriggerList;
    public bool DisableAfterChoosing = false;
    public bool DontShowAsSpeech = false;
    public bool Disabled = false;

	public enum Type
	{
		empty,
		line,
		option,
		sell,
		jump,
		end
	}
	
	public enum Target
	{
		owner,
		player,
		playerRandom,
        eventEntity,
        eventObject
	}

    public ConversationNode(string name, string message, string actualMessage, string targetID, Type type, Target target)
    {
        nodeValue = message;
        nodeActualValue = actualMessage;
        nodeType = type;
        nodeTarget = target;
        nodeName = name;

        nodeTargetEventID = targetID;

		childNodes = new List<ConversationNode>();
        globalTriggerList = new List<string>();

		// Only message is scanned for placeholders, not actualMessage; a null message leaves
		// formatting false.
		if (message != null)
		{
			if (message.Contains("%name%") || message.Contains("%key=") || message.Contains("%map%") || message.Contains("%line="))
			{
				hasFormatting = true;
			}
		}
	}
	
	public string value { get { return nodeValue; } }
	public string actualValue { get { return nodeActualValue; } }

	public bool hasOptions { get { return hasOptionChildren; } }
	public bool endNode { get { return nodeType == Type.end; } }
	
	public Type type { get { return nodeType; } }

    public Target target { get { return nodeTarget; } }

	public List<ConversationNode> children { get { return childNodes; } }
	
	public bool formatting { get { return hasFormatting; } }

    public InventoryItem item { get { return nodeItem; } }

    public int id { get { return myID; } }

    public string name { get { return nodeName; } }

    public string targetEventID { get { return nodeTargetEventID; } }

    public List<string> globaTriggers { get { return globalTriggerList; } }

    /// <summary>
    /// SetLabel must be called before votes is set, because the setter calls the label directly.
    /// </summary>
    public int votes
    {
        set
        {
            voteCount = value;
            label.SetVoteCount(value);
        }
        get { return voteCount; }
    }

    public bool votedByHost
    {
        set
        {
            wasVotedByHost = value;
        }
        get {return wasVotedByHost;}
    }

    public void AddChild(ConversationNode node)
    {
        childNodes.Add(node);

		// Once set, hasOptions stays true; adding a later line or jump child does not clear it.
		if (node.type == Type.option || node.type == Type.sell)
		{
			hasOptionChildren = true;
		}
    }

    public void AddItem(InventoryItem item)
    {
        nodeItem = item;
    }

    public void SetID(int id)
    {
        myID = id;
    }

    public void SetLabel(UIConversationLabel convLabel)
    {
        label = convLabel;
    }

    /// <summary>
    /// Sorting with this comparer puts the most votes first: a node with 5 votes compared with one
    /// with 3 returns -1. Ties return 0, whatever votedByHost is.
    /// </summary>
    public int CompareTo(ConversationNode other)
    {
        if (voteCount < other.voteCount)
        {
            return 1;
        }
        else if (voteCount > other.voteCount)
        {
            return -1;
        }
       
        return 0;
    }

    public void AddGlobalTrigger(string name)
    {
        // Duplicate names are kept, because the list is not checked before adding.
        globalTriggerList.Add(name);
    }
}
