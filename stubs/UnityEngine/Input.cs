// Stand-in for Unity's UnityEngine.Input: the engine can't be had here. There is no keyboard, so no key goes
// down or up, and the gyroscope stays at rest.
namespace UnityEngine
{
	public class Input
	{
		static readonly Gyroscope device = new Gyroscope();

		public static Gyroscope gyro { get { return device; } }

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
