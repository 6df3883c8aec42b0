// Stand-in for Unity's UnityEngine.Texture2D: the engine can't be had here.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
	}
}
