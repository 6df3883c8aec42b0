// Stand-in for Unity's UnityEngine.KeyCode: the engine can't be had here.
namespace UnityEngine
{
	public enum KeyCode
	{
		RightControl = 305,
		LeftControl = 306
	}
}
