// Stand-in for Unity's UnityEngine.Sprite: the engine can't be had here; a sprite is a blank
// placeholder over a blank texture.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture { get; set; } = new Texture2D();
	}
}
