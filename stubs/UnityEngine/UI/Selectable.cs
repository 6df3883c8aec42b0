// Stand-in for Unity's UnityEngine.UI.Selectable: the engine can't be had here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public enum Transition
		{
			None,
			ColorTint
		}

		Image targetImage;

		public bool interactable { get; set; } = true;
		public Transition transition { get; set; } = Transition.ColorTint;

		// As the editor sets it up: the Image on the same object, unless another is given.
		public Image image
		{
			get
			{
				if (targetImage == null)
				{
					targetImage = GetComponent<Image>();
				}
				return targetImage;
			}
			set { targetImage = value; }
		}

		public virtual bool IsInteractable()
		{
			return interactable;
		}
	}
}
