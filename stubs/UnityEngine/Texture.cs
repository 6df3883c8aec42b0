// Stand-in for Unity's UnityEngine.Texture: the engine can't be had here; it holds no pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}
}
