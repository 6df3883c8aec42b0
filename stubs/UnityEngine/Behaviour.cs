// Stand-in for Unity's UnityEngine.Behaviour: the engine can't be had here.
namespace UnityEngine
{
	public class Behaviour : Component
	{
	}
}
