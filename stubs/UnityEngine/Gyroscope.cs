// Stand-in for Unity's UnityEngine.Gyroscope: the engine can't be had here. The device has none
// that moves, so the attitude stays at rest.
namespace UnityEngine
{
	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get { return Quaternion.identity; } }
	}
}
