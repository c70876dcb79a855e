// Stand-in for NGUI (UI toolkit): UIEventTrigger, EventDelegate lists run when the pointer comes over
// the object and leaves it.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour {
	public static UIEventTrigger current;
	public List<EventDelegate> onHoverOver = new List<EventDelegate>();
	public List<EventDelegate> onHoverOut = new List<EventDelegate>();

	void OnHover(bool isOver) {
		current = this;
		EventDelegate.Execute(isOver ? onHoverOver : onHoverOut);
		current = null;
	}
}
