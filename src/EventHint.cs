/*
 * Holds a hint's kind, name and broadcast distance, all fixed at construction; Validate performs
 * no checks.
 */
using UnityEngine;

public class EventHint{

	Type hintType;
	string hintName;
	int hintBroadcastDistance;

	public enum Type {dialogue, subEvent, generate};

	public EventHint(Type type, string name, int distance) {
		hintType = type;
		hintName = name;
		hintBroadcastDistance = distance;
	}

	public Type type{
		get {return hintType;}
	}

	public string name{
		get {return hintName;}
	}

	public int broadcastDistance{
		get {return hintBroadcastDistance;}
	}

	public void Validate(){
	}
}
