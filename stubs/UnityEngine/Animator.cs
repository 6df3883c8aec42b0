// Stand-in for Unity's UnityEngine.Animator: the engine can't be had here. It keeps the state
// played on its one layer, its triggers, bools and speed, and animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		AnimatorStateInfo state;
		readonly HashSet<string> triggers = new HashSet<string>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public float speed { get; set; } = 1f;
		public int layerCount { get { return 1; } }

		public void Play(string stateName)
		{
			state = new AnimatorStateInfo(stateName);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = new AnimatorStateInfo(stateName);
		}

		// A hash of 0 restarts the current state; other hashes name a state the stand-in can't tell.
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (stateNameHash != 0)
			{
				state = new AnimatorStateInfo(null);
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return state;
		}

		public void SetTrigger(string name)
		{
			triggers.Add(name);
		}

		public void SetBool(string name, bool value)
		{
			bools[name] = value;
		}

		// Float parameters are driven by clip curves, and there are no clips.
		public float GetFloat(string name)
		{
			return 0f;
		}
	}
}
