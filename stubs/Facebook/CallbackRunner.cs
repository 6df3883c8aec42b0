// Part of the Facebook SDK stand-in: the SDK answers later, never inside the call, so answers
// wait in a queue that a hidden object drains in its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	class CallbackRunner : MonoBehaviour
	{
		const string ObjectName = "FacebookCallbacks";

		static readonly Queue<Action> pending = new Queue<Action>();
		static CallbackRunner runner;

		public static void Later(Action callback)
		{
			// A scene that no longer holds the runner was started over: its answers are dropped.
			if (runner == null || GameObject.Find(ObjectName) != runner.gameObject)
			{
				pending.Clear();
				runner = new GameObject(ObjectName).AddComponent<CallbackRunner>();
			}
			pending.Enqueue(callback);
		}

		void Update()
		{
			// Only what was queued before this frame runs now; answers queued by a callback wait
			// for the next frame.
			for (int count = pending.Count; count > 0; count--)
			{
				pending.Dequeue()();
			}
		}
	}
}
