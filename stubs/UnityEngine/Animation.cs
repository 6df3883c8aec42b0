// Stand-in for Unity's UnityEngine.Animation: the engine can't be had here. It keeps the clip
// played and animates nothing.
namespace UnityEngine
{
	public class Animation : Behaviour
	{
		string playing;

		// Plays the default clip.
		public bool Play()
		{
			return Play(string.Empty);
		}

		public bool Play(string animation)
		{
			playing = animation;
			return true;
		}
	}
}
