// Stand-in for Unity's UnityEngine.Transform: the engine can't be had here.
namespace UnityEngine
{
	public class Transform : Component
	{
	}
}
