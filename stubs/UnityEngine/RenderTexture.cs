// Stand-in for Unity's UnityEngine.RenderTexture (what Camera.targetTexture gives): the engine
// can't be had here.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
	}
}
