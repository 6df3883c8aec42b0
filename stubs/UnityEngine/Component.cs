// Stand-in for Unity's UnityEngine.Component: the engine can't be had here.
namespace UnityEngine
{
	public class Component : Object
	{
	}
}
