// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer: the engine can't be had here.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Bounds localBounds { get; set; }
	}
}
