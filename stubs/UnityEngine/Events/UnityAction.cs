// Stand-in for Unity's UnityEngine.Events.UnityAction delegates: the engine can't be had here.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
}
