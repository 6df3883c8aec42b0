// Stand-in for Unity's UnityEngine.AudioClip: the engine can't be had here; it is a blank placeholder.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
