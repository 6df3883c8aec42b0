// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour, the base of the UI components: the
// engine can't be had here. It also makes the namespace that the game imports exist.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}
