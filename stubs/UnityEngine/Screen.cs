// Stand-in for Unity's UnityEngine.Screen: the engine can't be had here. The window is a fixed size.
namespace UnityEngine
{
	public class Screen
	{
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
	}
}
