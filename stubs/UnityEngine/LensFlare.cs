// Stand-in for Unity's UnityEngine.LensFlare: the engine can't be had here.
namespace UnityEngine
{
	public class LensFlare : Behaviour
	{
	}
}
