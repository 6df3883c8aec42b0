// Stand-in for Unity's UnityEngine.Input: the engine can't be had here. There is no keyboard, so no key goes down or up.
namespace UnityEngine
{
	public class Input
	{
		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return false;
		}
	}
}
