/*
 * A component with no methods that only groups the UI references a hero panel needs: button,
 * texts, portrait, stars, frames, busy overlay and tutorial pointer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeroPanel : MonoBehaviour
{
    public Button button;

    public TextMeshProUGUI heroName;
    public TextMeshProUGUI heroLevel;
    public TextMeshProUGUI additionalText;
    public Image heroIcon;
    public HeroIconStars stars;
    public List<Image> frames = new List<Image>();
    public GameObject busyPanel;

    public TutorialPointer tutorialPointer;
}
