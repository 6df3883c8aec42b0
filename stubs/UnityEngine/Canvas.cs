// Stand-in for Unity's UnityEngine.Canvas: the engine can't be had here.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
	}
}
