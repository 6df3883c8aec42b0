using UnityEngine;

/// <summary>
/// The tutorial's pointer at an object. TutorialManager finds it by its name
/// (TutorialManager.pointerPrefix plus the step's Pointer) and shows it for that step; it then
/// draws above its siblings.
/// </summary>
public class TutorialPointer : MonoBehaviour
{
	void OnEnable()
	{
		transform.SetAsLastSibling();
	}
}
