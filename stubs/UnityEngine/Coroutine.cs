// Stand-in for Unity's UnityEngine.Coroutine: the engine can't be had here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Engine.Wait wait;
		internal double until;
		internal Coroutine awaited;
		internal int steppedFrame;
	}
}
