// Stand-in for Unity's UnityEngine.Time: the engine can't be had here. Engine's frames move it.
namespace UnityEngine
{
	public class Time
	{
		internal static double now;

		public static float deltaTime { get; internal set; }

		public static float time { get { return (float)now; } }
	}
}
