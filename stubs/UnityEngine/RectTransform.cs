// Stand-in for Unity's UnityEngine.RectTransform: the engine can't be had here.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
	}
}
