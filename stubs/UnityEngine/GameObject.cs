// Stand-in for Unity's UnityEngine.GameObject: the engine can't be had here.
namespace UnityEngine
{
	public class GameObject : Object
	{
	}
}
