// Stand-in for Unity's UnityEngine.Material: the engine can't be had here; it is a blank placeholder.
namespace UnityEngine
{
	public class Material : Object
	{
	}
}
