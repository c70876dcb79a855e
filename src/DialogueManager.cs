/*
 * Loads quote pools from one dialogue XML resource at Start and returns random quotes on request.
 * Awake creates one name-keyed dictionary and one color for each dialogue class. LoadDialogue
 * fills the colors from a colors element and the pools from line elements, whose quote children
 * name one or more classes. GetLine then picks from a class's pool and falls back to the common
 * pool. The last DialogueManager to run Awake becomes instance, and a failed load leaves every
 * pool empty, so GetLine returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

// Handle dialogue during gameplay
public class DialogueManager : MonoBehaviour
{
  /// <summary>
  /// Size of both per-class arrays. Class indices below this value are cast to DialogueClass and
  /// used to index DialogueClassName.names, so that table needs at least this many entries.
  /// </summary>
  const int dialogueClassCount = 21;

  static DialogueManager myInstance;

  // Keep dialog lines organized by dialogue classes (determined by current map type)
  Dictionary<string, DialogueLine>[] lines;

  /// <summary>
  /// Default color for each class, black until the colors element sets it; used for quotes whose
  /// line has no color attribute.
  /// </summary>
  Color[] colors;

  public static DialogueManager instance { get { return myInstance; } }

  void Awake()
  {
    myInstance = this;

    lines = new Dictionary<string, DialogueLine>[dialogueClassCount];
    colors = new Color[dialogueClassCount];
    for (int i = 0; i < dialogueClassCount; i++)
    {
      lines[i] = new Dictionary<string, DialogueLine>();
      colors[i] = Color.black;
    }
  }

  void Start()
  {
    LoadDialogue();
  }

  void LoadDialogue()
  {
    XmlDocument xmlDoc = new XmlDocument();
    try
    {
      string dataPath = "Data/Dialogue/dialogue";
      TextAsset asset = Resources.Load<TextAsset>(dataPath);

      xmlDoc.LoadXml(asset.text);
    }
    catch (SystemException ex)
    {
      // Also catches a missing resource, because a null asset throws NullReferenceException on
      // .text; the pools then stay empty.
      Debug.LogError("DialogueManager: Failed to load dialogue: " + ex.Message);
      return;
    }

    // Load dialog colors
    XmlNodeList colorNodes = xmlDoc.GetElementsByTagName("colors");
    if (colorNodes != null && colorNodes.Count > 0)
    {
      // Only the first colors element is read. Each child needs a group attribute that names a
      // known class, otherwise its color is dropped.
      XmlNodeList childList = colorNodes[0].ChildNodes;
      if (childList != null)
      {
        foreach (XmlNode node in childList)
        {
          DialogueClass dClass = DialogueClass.invalid;
          Color color = Color.black;
          foreach (XmlAttribute attribute in node.Attributes)
          {
            if (attribute.Name == "group")
            {
              dClass = GetDialogueClass(attribute.InnerText);
            }
            else if (attribute.Name == "color")
            {
              color = Utils.ParseHexColor(attribute.InnerText);
            }
          }
          if (dClass != DialogueClass.invalid)
          {
            colors[(int)dClass] = color;
          }
        }
      }
    }


    XmlNodeList lineNodes = xmlDoc.GetElementsByTagName("line");

    if (lineNodes == null)
      return;

    foreach (XmlNode lineNode in lineNodes)
    {
      string name = null;
      float chance = 1f;
      Color color = Color.black;
      bool usesOverrideColor = false;
      bool deathMessage = false;
      foreach (XmlAttribute attribute in lineNode.Attributes)
      {
        if (attribute.Name == "name")
        {
          name = attribute.InnerText;
        }
        else if (attribute.Name == "chance")
        {
          // float.Parse uses the invariant culture and throws on bad input, which is not caught here
          // and aborts the rest of the load.
          chance = float.Parse(attribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (attribute.Name == "deathMessage")
        {
          // Any nonzero integer, e.g. "2", counts as true; non-numeric text throws out of the
          // whole load, as the chance parse does.
          deathMessage = (int.Parse(attribute.InnerText) == 0) ? false : true;
        }
        else if (attribute.Name == "color")
        {
          color = Utils.ParseHexColor(attribute.InnerText);
          usesOverrideColor = true;
        }
      }
      // A line without a name attribute is skipped along with all its quotes.
      if (name == null)
        continue;

      XmlNodeList quoteNodes = lineNode.ChildNodes;
      foreach (XmlNode quoteNode in quoteNodes)
      {
        if (quoteNode.Name != "quote")
        {
          continue;
        }
        // A quote with no group attribute, or whose groups all fail to match, is added to no pool.
        List<DialogueClass> groups = null;
        foreach (XmlAttribute attribute in quoteNode.Attributes)
        {
          if (attribute.Name == "group")
          {
            groups = GetDialogueClassList(attribute.InnerText);
          }
        }
        if (groups != null)
        {
          foreach (DialogueClass group in groups)
          {          
            if (usesOverrideColor)
              AddQuote(group, name, quoteNode.InnerText, chance, deathMessage, color);
            else
              AddQuote(group, name, quoteNode.InnerText, chance, deathMessage);
          }
        }
      }
    }
  }

  DialogueClass GetDialogueClass(string name)
  {
    for (int i = 0; i < dialogueClassCount; i++)
    {
      if (name.Equals(DialogueClassName.names[i]))
      {
        return (DialogueClass)i;
      }
    }
    return DialogueClass.invalid;
  }

  List<DialogueClass> GetDialogueClassList(string nameList)
  {
    List<DialogueClass> dialogueClasses = new List<DialogueClass>();
    // Each part is matched exactly, case and spaces included. "a|b" with both names known gives
    // two entries, and unknown parts are dropped. A repeated name gives a repeated entry, which
    // adds the quote twice to that pool.
    string[] names = nameList.Split('|');
    foreach (string name in names)
    {
      for (int i = 0; i < dialogueClassCount; i++)
      {
        if (name.Equals(DialogueClassName.names[i]))
        {
          dialogueClasses.Add((DialogueClass)i);
        }
      }
    }
    return dialogueClasses;
  }

  void AddQuote(DialogueClass group, string line, string message, float chance, bool deathMessage)
  {
    if (group == DialogueClass.invalid)
    {
      return;
    }

    if (message == null || message.Length == 0)
    {
      return;
    }

    int ilist = (int)group;
    // The first quote seen for a name in a class creates the DialogueLine, so that line's chance
    // and death flag win; later quotes for the same name only append text. A quote is appended
    // right after creation, so no stored line has an empty quote list.
    if (!lines[ilist].ContainsKey(line))
    {
      lines[ilist].Add(line, new DialogueLine(chance, deathMessage));
    }
    lines[ilist][line].quotes.Add(message);
  }

  void AddQuote(DialogueClass group, string line, string message, float chance, bool deathMessage, Color color)
  {
    if (group == DialogueClass.invalid)
    {
      return;
    }

    if (message == null || message.Length == 0)
    {
      return;
    }

    int ilist = (int)group;
    if (!lines[ilist].ContainsKey(line))
    {
      // The same first-wins rule applies to the override color when two line elements share a name
      // in one class.
      lines[ilist].Add(line, new DialogueLine(chance, deathMessage, color));
    }
    lines[ilist][line].quotes.Add(message);
  }

  // Get a random quote from the given pool (returns null if pool is empty)
  public string GetLine(DialogueClass group, string line, out Color color, out DialogueLine outLine)
  {
    int ilist = (int)group;
    int predefined = ilist;
    color = Color.black;
    outLine = null;

    if (group != DialogueClass.invalid && line != null)
    {
      // Fallback to casualtalk when there aren't any quotes defined for a group
      {
        // Falls back to the common pool when the group has no such line.
        if (!lines[predefined].ContainsKey(line))
          predefined = (int)DialogueClass.common;
        // Put quote on screen if it doesn't relate to a single event
        if (lines[predefined].ContainsKey(line))
        {
          DialogueLine dLine = lines[predefined][line];
          // Random.Range(0f, 1f) can return 1, so a chance of 1 passes on almost every call and 0
          // never does. With chance 0.3 the line is shown about three calls in ten; otherwise null
          // is returned.
          if (UnityEngine.Random.Range(0f, 1f) < dLine.chance)
          {
            outLine = dLine;
            // Without an override color, the requested group's color is used, even when the quote
            // came from the common pool.
            color = dLine.usesOverrideColor ? dLine.color : colors[ilist];
            // Integer Range excludes its maximum, so the index runs from 0 to Count - 1.
            return dLine.quotes[UnityEngine.Random.Range(0, dLine.quotes.Count)];
          }
        }
      }
    }

    return null;
  }

  public Color GetGroupColor(DialogueClass group)
  {
    // Returns black for the invalid group instead of indexing the array with it.
    return group == DialogueClass.invalid ? Color.black : colors[(int)group];
  }
}
