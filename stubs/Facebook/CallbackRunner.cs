// Part of the Facebook SDK stand-in: the SDK answers later, never inside the call, so answers
// wait in a queue that a hidden object drains in its Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	class CallbackRunner : MonoBehaviour
	{
		static readonly Queue<Action> pending = new Queue<Action>();

		public static void Later(Action callback)
		{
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
