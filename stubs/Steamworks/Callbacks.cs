// Stand-in for Steam (the Steamworks API): callbacks and call results, delivered by SteamAPI.RunCallbacks.
using System.Collections.Generic;

namespace Steamworks {
	public sealed class Callback<T> {
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> registered = new List<Callback<T>>();
		DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func) {
			Callback<T> callback = new Callback<T> { func = func };
			lock (registered) registered.Add(callback);
			return callback;
		}

		public void Unregister() {
			lock (registered) registered.Remove(this);
		}

		/// <summary>Calls every callback registered now; one unregistered by an earlier one is skipped.</summary>
		internal static void Run(T value) {
			Callback<T>[] now;
			lock (registered) now = registered.ToArray();
			foreach (Callback<T> callback in now) {
				bool live;
				lock (registered) live = registered.Contains(callback);
				if (live && callback.func != null) callback.func(value);
			}
		}
	}

	public sealed class CallResult<T> {
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		static readonly List<CallResult<T>> waiting = new List<CallResult<T>>();
		APIDispatchDelegate func;
		ulong handle;

		public static CallResult<T> Create(APIDispatchDelegate func = null) {
			return new CallResult<T> { func = func };
		}

		/// <summary>Waits for the result of one call, replacing any call it waited for before.</summary>
		public void Set(SteamAPICall_t call, APIDispatchDelegate func = null) {
			if (func != null) this.func = func;
			lock (waiting) {
				handle = call.handle;
				if (!waiting.Contains(this)) waiting.Add(this);
			}
		}

		public bool IsActive() {
			lock (waiting) return waiting.Contains(this);
		}

		public void Cancel() {
			lock (waiting) waiting.Remove(this);
		}

		/// <summary>Hands the result of a call to the call results of this type waiting for it.</summary>
		internal static void Run(ulong call, T value, bool ioFailure) {
			List<CallResult<T>> due;
			lock (waiting) {
				due = waiting.FindAll(r => r.handle == call);
				waiting.RemoveAll(r => r.handle == call);
			}
			foreach (CallResult<T> result in due) {
				if (result.func != null) result.func(value, ioFailure);
			}
		}
	}
}
