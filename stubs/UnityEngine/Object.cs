// Stand-in for Unity's UnityEngine.Object: the engine can't be had here.
namespace UnityEngine
{
	public class Object
	{
	}
}
