// Stand-in for Unity's UnityEngine.Shader: the engine can't be had here; it is a blank placeholder.
namespace UnityEngine
{
	public class Shader : Object
	{
	}
}
