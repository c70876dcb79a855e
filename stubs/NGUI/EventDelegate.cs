// Stand-in for NGUI (UI toolkit): EventDelegate, a callback or a named method on a target with its parameters.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate {
	public delegate void Callback();

	[System.Serializable]
	public class Parameter {
		public Object obj;
		public string field;
		[SerializeField] object mValue;

		public Parameter() { }
		public Parameter(object value) { mValue = value; }
		// Bound to a member of an object (as the inspector binds a toggle's onChange to its value):
		// read when the delegate runs.
		public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }

		public object value {
			get {
				if (obj == null || string.IsNullOrEmpty(@field)) return mValue;
				System.Type t = obj.GetType();
				PropertyInfo p = t.GetProperty(@field);
				return p != null ? p.GetValue(obj) : t.GetField(@field).GetValue(obj);
			}
			set { mValue = value; }
		}
	}

	public Parameter[] parameters;
	Callback mCall;
	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	MethodInfo mMethod;

	public EventDelegate(Callback call) { mCall = call; parameters = new Parameter[0]; }

	public EventDelegate(MonoBehaviour target, string methodName) {
		mTarget = target;
		mMethodName = methodName;
		int n = Method() != null ? mMethod.GetParameters().Length : 0;
		parameters = new Parameter[n];
		for (int i = 0; i < n; i++) parameters[i] = new Parameter();
	}

	// Looked up by name, so a copy made by Instantiate finds the method on its own target.
	MethodInfo Method() {
		for (System.Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
			mMethod = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
		return mMethod;
	}

	public bool Execute() {
		if (mCall != null) { mCall(); return true; }
		if (mTarget == null || Method() == null) return false;
		object[] args = new object[parameters.Length];
		for (int i = 0; i < args.Length; i++) args[i] = parameters[i] != null ? parameters[i].value : null;
		mMethod.Invoke(mTarget, args);
		return true;
	}

	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray()) del.Execute();
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}
}
