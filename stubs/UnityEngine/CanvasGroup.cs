// Stand-in for Unity's UnityEngine.CanvasGroup: the engine can't be had here.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
	}
}
