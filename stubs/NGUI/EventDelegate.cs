// Stand-in for NGUI (UI toolkit): EventDelegate, a callback or a named method on a target with its parameters.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate {
	public delegate void Callback();

	public class Parameter {
		public Object obj;
		public string field;
		object mValue;

		public Parameter() { }
		public Parameter(object value) { mValue = value; }

		public object value {
			get {
				if (obj != null && !string.IsNullOrEmpty(this.field)) {
					FieldInfo f = obj.GetType().GetField(this.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f != null) return f.GetValue(obj);
					PropertyInfo p = obj.GetType().GetProperty(this.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (p != null) return p.GetValue(obj, null);
				}
				return mValue != null ? mValue : obj;
			}
			set { mValue = value; }
		}
	}

	public Parameter[] parameters;
	Callback mCall;
	MonoBehaviour mTarget;
	MethodInfo mMethod;

	public EventDelegate(Callback call) { mCall = call; parameters = new Parameter[0]; }

	public EventDelegate(MonoBehaviour target, string methodName) {
		mTarget = target;
		for (System.Type t = target.GetType(); t != null && mMethod == null; t = t.BaseType)
			mMethod = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
		int n = mMethod != null ? mMethod.GetParameters().Length : 0;
		parameters = new Parameter[n];
		for (int i = 0; i < n; i++) parameters[i] = new Parameter();
	}

	public bool Execute() {
		if (mCall != null) { mCall(); return true; }
		if (mMethod == null || mTarget == null) return false;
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
