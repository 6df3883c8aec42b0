using UnityEngine;

/// <summary>
/// One kind of scenery in a Theme; its ThemeComponentData on the same object says what to place.
/// </summary>
public class ThemeComponent : MonoBehaviour
{
}
