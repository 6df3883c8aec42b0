// Stand-in for Unity's UnityEngine.Bounds: the engine can't be had here.
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
	}
}
