// Stand-in for Unity's UnityEngine.WaitForFixedUpdate: the engine can't be had here.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
