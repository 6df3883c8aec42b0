// Stand-in for Unity's UnityEngine.MonoBehaviour: the engine can't be had here.
namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
	}
}
