// Stand-in for Unity's UnityEngine.RenderSettings: the engine can't be had here.
namespace UnityEngine
{
	public class RenderSettings : Object
	{
		public static float ambientIntensity { get; set; } = 1f;
	}
}
