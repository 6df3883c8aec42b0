// Stand-in for Unity's UnityEngine.Renderer: the engine can't be had here; it draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Bounds bounds { get; set; }
	}
}
