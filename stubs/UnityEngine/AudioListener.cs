// Stand-in for Unity's UnityEngine.AudioListener: the engine can't be had here.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
	}
}
