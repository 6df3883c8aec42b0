// Stand-in for Unity's UnityEngine.MonoBehaviour: the engine can't be had here.
// Engine calls its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) by reflection.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.StopCoroutine(routine);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}

		// By name, private methods too; of overloads, the one without parameters.
		public void Invoke(string methodName, float time)
		{
			Engine.Invoke(this, methodName, time);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvoke(this, methodName);
		}
	}
}
