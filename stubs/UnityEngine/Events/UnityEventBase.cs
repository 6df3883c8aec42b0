// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the engine can't be had here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		List<Delegate> listeners = new List<Delegate>();

		protected void Add(Delegate call)
		{
			listeners.Add(call);
		}

		// A copy, so that a listener may add or remove listeners while the event runs.
		protected Delegate[] Calls()
		{
			return listeners.ToArray();
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}
	}
}
