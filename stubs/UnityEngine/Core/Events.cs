// Part of the Unity stand-in (core): UnityEngine.Events — UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>Runtime listeners in the order added; Invoke calls the listeners present when it starts.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// Holds runtime listeners only. Unity's UnityEvent also invokes the persistent listeners
		/// set in the Inspector, which this class does not have.
		/// </summary>
		[NonSerialized] List<Delegate> m_calls = new List<Delegate>();

		protected void AddCall(Delegate d) { if (d != null) m_calls.Add(d); }
		protected void RemoveCall(Delegate d) { int i = m_calls.LastIndexOf(d); if (i >= 0) m_calls.RemoveAt(i); }
		protected Delegate[] Calls() { return m_calls.ToArray(); }

		/// <summary>A copy holding no runtime listeners (what Instantiate gives the copy of a component).</summary>
		internal UnityEventBase CloneEmpty()
		{
			UnityEventBase c = (UnityEventBase)MemberwiseClone();
			c.m_calls = new List<Delegate>();
			return c;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void Invoke(T0 arg0) { foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in Calls()) ((UnityAction<T0, T1>)d)(arg0, arg1); }
	}
}
