// Stand-in for Unity's UnityEngine.WaitForEndOfFrame: the engine can't be had here.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
