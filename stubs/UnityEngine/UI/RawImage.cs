// Stand-in for Unity's UnityEngine.UI.RawImage: the engine can't be had here.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
	}
}
