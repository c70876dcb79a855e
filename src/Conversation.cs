/*
 * A named conversation that holds its root node, a lookup of its nodes by name, and a map from
 * trigger names to other conversation names; Trigger passes the mapped name to
 * ConversationManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class Conversation 
{
	private string conversationName;
	private ConversationNode rootNode;
	private Dictionary<string, string> triggers;
    private Dictionary<string, ConversationNode> nodes;

	public Conversation(string name, ConversationNode root)
	{
		rootNode = root;
		conversationName = name;
		triggers = new Dictionary<string,string>();
        nodes = new Dictionary<string, ConversationNode>();
	}
	
	public string name { get { return conversationName; } }
	public ConversationNode root { get { return rootNode; } }

	public void AddTrigger(string triggerName, string conversation)
	{
		// For a repeated trigger name, the first conversation added is kept and later ones are
		// ignored.
		if (!triggers.ContainsKey(triggerName))
		{
			triggers.Add(triggerName, conversation);
		}
	}

	public void Trigger(string trigger)
	{
		// An unknown trigger still calls JumpToConversation, passing null.
		string conversationName = null;

		if (triggers.ContainsKey(trigger))
		{
			conversationName = triggers[trigger];
		}
		
		ConversationManager.instance.JumpToConversation(conversationName);
	}

    public void AddNode(ConversationNode node)
    {
        // For a repeated node name, the first node added is kept.
        if (!nodes.ContainsKey(node.name))
        {
            nodes.Add(node.name, node);
        }
    }

    public ConversationNode FindNode(string name)
    {
        if (nodes.ContainsKey(name))
        {
            return nodes[name];
        }

        return null;
    }
}
