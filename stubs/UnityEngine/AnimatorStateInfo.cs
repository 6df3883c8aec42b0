// Stand-in for Unity's UnityEngine.AnimatorStateInfo: the engine can't be had here. There are no
// clips, so a state has no length.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly string name;

		internal AnimatorStateInfo(string name)
		{
			this.name = name;
		}

		public float length { get { return 0f; } }

		public bool IsName(string name)
		{
			return this.name != null && this.name == name;
		}
	}
}
