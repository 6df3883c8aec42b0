// Stand-in for Unity's UnityEngine.RuntimePlatform: the engine can't be had here.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		Android = 11,
		LinuxPlayer = 13,
		WebGLPlayer = 17
	}
}
