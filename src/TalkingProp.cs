using UnityEngine;

/// <summary>
/// A prop that speaks locally only: neither method here sends anything to clients.
/// </summary>
public class TalkingProp : RoomEventElement {
	public Transform talkPosition;
	
	// Opposite of SayLine, where the line to be spoken is the actual text rather than an index to a value in the dialogue table
	public void SayLineActual(string line)
	{
		// Fixed orange used for every bubble from this prop.
		Color textColorShouldBe = new Color(1.0f, 0.3764706f, 0f, 1.0f);
		
		if (!string.IsNullOrEmpty(line))
		{
			// Convert from world space to camera space
			Vector3 talkPos = Camera.main.WorldToScreenPoint(talkPosition.position - new Vector3(0,0,6.0f));
			
			MessageDisplay.instance.AddBubble(line,
										talkPosition,
										talkPos,
										 0.05f,
										  0.0f,
										  textColorShouldBe,
										  false,
										  2.5f,
										  false);
		} 
    }
	
	// Takes a line of dialogue, chooses the right text based on "talking personality"/prerequisites/whatever, and shows it
	public void SayLine(string line)
	{
		Color textColorShouldBe = new Color(1.0f, 0.3764706f, 0f, 1.0f);
		
		DialogueLine lineVariables; // wasteful but whatever
		// GetLine writes the colour out, so every prop bubble uses the dialogue table's colour for
		// the line instead of a fixed one.
		var actualLine = DialogueManager.instance.GetLine(DialogueClass.common, line, out textColorShouldBe, out lineVariables);
		if (!string.IsNullOrEmpty(actualLine))
		{
			// Convert from world space to camera space
			Vector3 talkPos = Camera.main.WorldToScreenPoint(talkPosition.position - new Vector3(0,0,6.0f));
			
			MessageDisplay.instance.AddBubble(actualLine,
										talkPosition,
										talkPos,
										 0.05f,
										  0.0f,
										  textColorShouldBe,
										  false,
										  2.5f,
										  false);
		} 
    }
}
