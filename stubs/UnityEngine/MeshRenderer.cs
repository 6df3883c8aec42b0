// Stand-in for Unity's UnityEngine.MeshRenderer: the engine can't be had here.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
