// Stand-in for Unity's UnityEngine.SceneManagement namespace, which the game imports and uses
// nothing from: the engine can't be had here. An empty namespace isn't seen from another
// assembly, so it holds this one type.
namespace UnityEngine.SceneManagement
{
	internal static class SceneManagement
	{
	}
}
